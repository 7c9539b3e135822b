/*
 * Follows a sibling object's position and rotation every frame and swaps the materials on the
 * sibling's renderers to show hover and invalid-drop states. Setup must run first. It stores the
 * sibling with its draggable and raycast-limit components, hides this object's own renderer,
 * scales this object to 1.2 times the given scale and records each sibling renderer with its
 * current material. Update works out a state from the draggable and the limits, then applies the
 * hover or invalid material or puts the recorded materials back.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalvirel.VR;


    public class JalvirelVRVisualIndicator : MonoBehaviour
    {
        private JalvirelVRDraggableRaycastLimits draggableRayCastLimits;
        private JalvirelVRDraggableObject draggableObject;
        public Material onHoverMaterial;
        public Material invalidPlacementMaterial;
        public Material invalidPlacementGOMaterial;
        private Renderer ren;
        [SerializeField]
        private GameObject siblingGameObject;

        /// <summary>
        /// Keys are the sibling's renderers and values are their materials as read at Setup, which
        /// is what the unapply step restores.
        /// </summary>
        private Dictionary<Renderer, Material> siblingsRenderers = new Dictionary<Renderer, Material>();

        public enum VisualIndicatorState { none, onHover, onDragValid, onDragInvalid }
        /// <summary>
        /// Recomputed on each Update, but only while a draggable object is present.
        /// </summary>
        public VisualIndicatorState indicatorState;

        public void Setup(GameObject siblingGameObject, Vector3 siblingScale) {
            Debug.Log("Setting up Visual Indicator");
            this.siblingGameObject = siblingGameObject;
            // Either component may be absent: with no draggable, Update changes no materials; with
            // no limits, a drag shows state none.
            draggableRayCastLimits = siblingGameObject.GetComponent<JalvirelVRDraggableRaycastLimits>();
            draggableObject = siblingGameObject.GetComponent<JalvirelVRDraggableObject>();
            ren = GetComponent<Renderer>();
            if (ren != null) {
                ren.enabled = false;
            }
            // Each axis is scaled by 1.2, e.g. a sibling scale of (1,2,1) gives (1.2,2.4,1.2).
            transform.localScale = new Vector3((siblingScale[0] * 1.2f), (siblingScale[1] * 1.2f), (siblingScale[2] * 1.2f));
            FindRenderesOnGameObject(siblingGameObject);
            UpdateBoundsOfBox();
        }

        private void UpdateBoundsOfBox() {

        }


        private void Update() {

            // Without a sibling this object stays wherever it is.
            if (siblingGameObject != null) {
                transform.position = siblingGameObject.transform.position;
                transform.rotation = siblingGameObject.transform.rotation;
            }

            if (draggableObject != null) {
                if (draggableObject.IsBeingDragged) {
                    // A drag is shown as valid or invalid only when the limits component exists
                    // and its layer mask has at least one layer set.
                    if (draggableRayCastLimits && draggableRayCastLimits.ValidTargetsLayers.value > 0) {
                        if (draggableRayCastLimits.IsValidDrag) {
                            indicatorState = VisualIndicatorState.onDragValid;
                        } else {
                            indicatorState = VisualIndicatorState.onDragInvalid;
                        }
                    } else {
                        indicatorState = VisualIndicatorState.none;
                    }
                } else if (draggableObject.IsBeingHoveredOn) {
                    indicatorState = VisualIndicatorState.onHover;

                } else {
                    indicatorState = VisualIndicatorState.none;
                }

                // onDragValid and none both restore the recorded materials; onDragInvalid uses
                // invalidPlacementGOMaterial and onHover uses onHoverMaterial.
                switch (indicatorState) {
                    case VisualIndicatorState.onDragInvalid:
                        ApplyInvalidPlacementHighlightToSiblingRenderers();
                        break;
                    case VisualIndicatorState.onDragValid:
                        UnApplyInvalidPlacementHighlightToSiblingRenderers();
                        break;
                    case VisualIndicatorState.onHover:
                        ApplyOnHoverHighlightToSiblingRenderers();
                        break;
                    case VisualIndicatorState.none:
                        UnApplyInvalidPlacementHighlightToSiblingRenderers();
                        break;
                }
            }

        }

        /// <summary>
        /// Covers renderers on the sibling itself and on all its children, keyed by renderer.
        /// </summary>
        private void FindRenderesOnGameObject(GameObject siblingGo) {
            foreach (Renderer retrievedRenderer in siblingGo.GetComponentsInChildren<Renderer>()) {
                siblingsRenderers.Add(retrievedRenderer, retrievedRenderer.material);
            }
        }

        private void ApplyOnHoverHighlightToSiblingRenderers() {
            foreach (KeyValuePair<Renderer, Material> sibling in siblingsRenderers) {
                sibling.Key.material = onHoverMaterial;
            }
        }
        private void ApplyInvalidPlacementHighlightToSiblingRenderers() {
            foreach (KeyValuePair<Renderer, Material> sibling in siblingsRenderers) {
                sibling.Key.material = invalidPlacementGOMaterial;
            }
        }
        private void UnApplyInvalidPlacementHighlightToSiblingRenderers() {
            foreach (KeyValuePair<Renderer, Material> sibling in siblingsRenderers) {
                sibling.Key.material = sibling.Value;
            }
        }


    }
