/*
 * A button that shows a scaled-down, locked copy of an asset prefab and spawns a full copy when
 * used. Setup stores the prefab, the button size and the label; OnEnable then builds the preview
 * once. Instantiate, or the start of a drag on the button, runs a create action with the preview's
 * transform as target. It plays any AudioSource on the result, raises OnItemInstantiated and
 * selects the object if it is shapable. On a drag it also hands the pointer's drag over to the new
 * object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Jalvirel.VR.Tools
{
    public class AssetsWidgetItemInstantiator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler
    {
        public Text ButtonText;
        public float transitionTime = .01f;

        /// <summary>
        /// Initialised with an empty delegate so raising it never hits a null event.
        /// </summary>
        public event ItemInstantiatedEventHandler OnItemInstantiated = delegate { };
        public GameObject HighlightCube;
        public GameObject visualIndicator;
        public Renderer HighlightCubeRenderer;
        private GameObject prefab;
        private GameObject prefabCopyInButton;
        private Vector3 scaleWhenInstantiated = Vector3.one;
        /// <summary>
        /// Edge length of the cube the preview is fitted into; set by Setup.
        /// </summary>
        private float scaleWhenInButton;
        public Transform ItemParent;
        private JalvirelAction.CreateOrDestroy createAction = new JalvirelAction.CreateOrDestroy();

        private void OnEnable()
        {

            // Needs a prefab from Setup and builds the preview only once, so re-enabling the
            // button doesn't duplicate it.
            if (prefab != null && prefabCopyInButton == null)
            {
                var bounds = ObjectSizer.GetTotalBounds(prefab);
                prefabCopyInButton = Instantiate(prefab, transform.position, transform.localRotation, transform);

                var dragScript = prefabCopyInButton.GetComponent<JalvirelVRDraggableObject>();
                if (dragScript != null)
                {
                    // The preview can't be dragged or tracked itself; drags on the button spawn a
                    // new object instead.
                    dragScript.IsDraggingLocked = true;
                    dragScript.IsTracked = false;
                }

                var targetSizeBounds = Vector3.one;
                targetSizeBounds *= scaleWhenInButton;
                targetSizeBounds.Scale(prefab.transform.localScale);

                // Uses the smallest ratio so every dimension fits. Example: size 0.1, prefab scale
                // 1 and bounds (2, 1, 0.5) give ratios 0.05, 0.1 and 0.2. The copy is scaled by
                // 0.05, so its 2-unit side becomes 0.1.
                var minScaleDimension = Mathf.Min(targetSizeBounds.x / bounds.size.x, targetSizeBounds.y / bounds.size.y, targetSizeBounds.z / bounds.size.z);
                prefabCopyInButton.transform.localScale *= minScaleDimension;

                var newBounds = ObjectSizer.GetTotalBounds(prefabCopyInButton);
                var localCenter = newBounds.center - prefabCopyInButton.transform.localPosition - new Vector3(0, -20f, 0);
                // Moves the copy by the gap between its bounds centre and its local position, plus
                // a fixed 20-unit vertical offset.
                prefabCopyInButton.transform.localPosition -= localCenter;
                // The highlight cube is 1.4 times the preview's fitting size, so it encloses the
                // preview.
                HighlightCube.transform.localScale = Vector3.one * scaleWhenInButton * 1.4f;
                prefabCopyInButton.transform.localRotation = Quaternion.Euler(0, 180, 0);
            }
        }

        /// <summary>
        /// Requires a non-null prefab, since its scale is read at once.
        /// </summary>
        public void Setup(GameObject prefabToInstantiate, float objectButtonSize, string itemName)
        {
            createAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Create;
            prefab = prefabToInstantiate;
            scaleWhenInstantiated = prefab.transform.localScale;
            scaleWhenInButton = objectButtonSize;
            ButtonText.text = itemName;
            gameObject.name = itemName;
            // OnEnable has already run for an enabled button before Setup set the prefab, so it is
            // called again here to build the preview; a button in a hidden panel builds it when shown.
            if (isActiveAndEnabled)
            {
                OnEnable();
            }
        }

        /// <summary>
        /// Spawns with no drag to hand over.
        /// </summary>
        public void Instantiate()
        {
            instantiate(null);
        }

        void instantiate(PointerEventData dragEventData)
        {
            createAction.PrefabCollection = new GameObjectCollection { SingleObject = prefab };
            createAction.parentTransform = ItemParent;
            createAction.targetTransform = prefabCopyInButton.transform;
            GameObject instantiatedGo = createAction.PerformCreateAction()[0];
            var source = instantiatedGo.GetComponent<AudioSource>();
            if (source != null) source.Play();


            new Task(PlaceInstantiatedObjectAndCleanUpInstantiation(instantiatedGo));

            if (dragEventData != null)
            {
                // Pointing pointerDrag at the new object makes the event system send the rest of
                // this drag to it instead of the button.
                dragEventData.pointerDrag = instantiatedGo;

                var jalvirelDrag = instantiatedGo.GetComponent<JalvirelVRDraggableObject>();

                if (jalvirelDrag != null)
                {
                    // These two steps are called by hand because the event system already ran them
                    // for the button, not for the new object.
                    jalvirelDrag.OnInitializePotentialDrag(dragEventData);
                    jalvirelDrag.OnBeginDrag(dragEventData);
                }
            }
        }

        /// <summary>
        /// Raises OnItemInstantiated before selecting a ShapableAsset, then yields one frame.
        /// </summary>
        private IEnumerator PlaceInstantiatedObjectAndCleanUpInstantiation(GameObject goToMove)
        {
            JalvirelVRDraggableObject drag = goToMove.GetComponent<JalvirelVRDraggableObject>();

            OnItemInstantiated(goToMove);

            if (goToMove.GetComponent<ShapableAsset>())
            {
                goToMove.GetComponent<ShapableAsset>().SelectObject();
            }

            yield return null;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            HighlightCubeRenderer.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HighlightCubeRenderer.enabled = false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {

            instantiate(eventData);
        }

        /// <summary>
        /// Implementing IDragHandler lets the event system pick this button as the drag target, so
        /// OnBeginDrag reaches it; the body has no work to do.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }


        /// <summary>
        /// Blends a dragged object from a start pose toward the controller's target while the drag
        /// begins. It hooks the drag move and rotate callbacks with priority 1000 until Stop
        /// unregisters them.
        /// </summary>
        class InstantiatedObjectPlacer
        {
            JalvirelVRDraggableObject dragScript;

            TransformValues start;

            float startTime;

            float transitionTime;

            public InstantiatedObjectPlacer(JalvirelVRDraggableObject dragScript, TransformValues start, float transitionTime)
            {
                dragScript.OnDragMove.Register(OnDrag, 1000);
                dragScript.OnDragRotate.Register(OnDrag, 1000);
                this.start = start;
                this.dragScript = dragScript;
                startTime = Time.time;
                this.transitionTime = transitionTime;
            }
            public void OnDrag(TransformValues ignored, TransformValues controllerTarget, JalvirelVRControllerEventData controllerData)
            {
                // Lerp clamps t to [0, 1]: with transitionTime 0.5, at 0.25 s the target is
                // halfway from the start pose, and from 0.5 s on it follows the controller fully.
                float t = (Time.time - startTime) / transitionTime;

                controllerTarget.worldPosition = Vector3.Lerp(start.worldPosition, controllerTarget.worldPosition, t);
                controllerTarget.worldRotation = Quaternion.Lerp(start.worldRotation, controllerTarget.worldRotation, t);
            }

            public void Stop()
            {
                dragScript.OnDragMove.Unregister(OnDrag);
                dragScript.OnDragRotate.Unregister(OnDrag);

            }
        }

    }
}
