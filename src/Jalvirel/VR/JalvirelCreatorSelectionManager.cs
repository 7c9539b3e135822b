using System.Collections.Generic;
using Jalvirel;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Jalvirel.VR
{
/// <summary>
/// The selection manager
/// </summary>
public class JalvirelCreatorSelectionManager : MonoBehaviour
{
    public GameObject selectedObject;
    public GameObject SelectionBoundingBox;
    public Renderer SelectedObjectRenderer;
    public Material Highlight;
    public Transform JalvirelCreatorContainer;
    public JalvirelCreatorUISelectedObject SelectedObjectUI;

    private int materialCount;
    /// <summary>
    /// Added to each axis of the bounds so the box sits slightly outside the object.
    /// </summary>
    private float BoundingBoxPadding = 0.04f;
    private JalvirelAction.CreateOrDestroy destroyAction = new JalvirelAction.CreateOrDestroy();
    private JalvirelAction.CreateOrDestroy createAction = new JalvirelAction.CreateOrDestroy();

    /// <summary>
    /// Init Actions
    /// </summary>
    void Start()
    {
        createAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Create;
        destroyAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy;
    }

    /// <summary>
    /// Subscribe to events
    /// </summary>
    void OnEnable()
    {
        //duplicate and delete is done by the selected object panel.  bings takes place here
        JalvirelCreatorUISelectedObject.OnDuplicate += DuplicateSelectedObject;
        // These are static events, so they must be removed in OnDisable to avoid calls on a
        // disabled or destroyed manager.
        JalvirelCreatorUISelectedObject.OnDelete += DeleteSelectedObject;

        //select when a shapable asset is selected (a selectable jalvirel asset)
        global::ShapableAsset.OnSelect += Select;
    }

    /// <summary>
    /// Unsubscribe from events
    /// </summary>
    void OnDisable()
    {
        //unsubscribe from delete and duplicate events
        JalvirelCreatorUISelectedObject.OnDuplicate -= DuplicateSelectedObject;
        JalvirelCreatorUISelectedObject.OnDelete -= DeleteSelectedObject;
        global::ShapableAsset.OnSelect -= Select;
    }

    /// <summary>
    /// On Updates
    /// </summary>
    void LateUpdate()
    {
        // The box is shown only while something is selected.
        SelectionBoundingBox.SetActive(selectedObject != null);
        if (selectedObject != null)
        {
            //transform update the selection bounding box
            var size = selectedObject.transform.GetBoundsOfObjectAndChildren();
            SelectionBoundingBox.transform.position = size.center;
            SelectionBoundingBox.transform.rotation = selectedObject.transform.rotation;
            // Size comes from combined bounds of the object and its children, plus padding on
            // every axis.
            SelectionBoundingBox.transform.localScale = size.size + Vector3.one * BoundingBoxPadding;
        }
    }

    /// <summary>
    /// Select an object
    /// </summary>
    /// <param name="go"></param>
    public void Select(GameObject go)
    {
        // The previous selection is cleared before the new one is stored.
        UnSelect();
        selectedObject = go;
        SelectedObjectUI.SelectObject(go);
    }

    /// <summary>
    /// Unselect an Object
    /// </summary>
    public void UnSelect()
    {
        if (SelectedObjectRenderer)
        {
            // Rebuilds the renderer's materials from the first materialCount entries, dropping any
            // beyond that count.
            var mats = new Material[materialCount];
            for (int i = 0; i < materialCount; i++)
            {
                mats[i] = SelectedObjectRenderer.materials[i];
            }

            SelectedObjectRenderer.materials = mats;
        }
        SelectedObjectUI.UnSelectObject();
        selectedObject = null;
    }

    #region Object Manipulation

    /// <summary>
    /// duplicate the selected object
    /// </summary>
    void DuplicateSelectedObject()
    {
        // A duplicate gets one more than the source's priority; a source without one is first
        // given priority 100.
        int newPriority = 1;
        var priority = selectedObject.GetComponent<global::CreationPriority>();
        if (priority == null)
        {
            priority = selectedObject.AddComponent<global::CreationPriority>();
            newPriority = priority.priority = 100;
        } else
        {
            newPriority += priority.priority;
        }
        
        createAction.PrefabCollection = new GameObjectCollection{SingleObject = selectedObject};
        createAction.targetTransform = selectedObject.transform;
        // The duplicate is placed under the JalvirelCreatorContainer transform, not under the
        // source's parent.
        createAction.parentTransform = this.JalvirelCreatorContainer;
        createAction.priority = newPriority;
        var newCreation = createAction.PerformCreateAction()[0];
        // Scale is copied explicitly after creation.
        newCreation.transform.localScale = selectedObject.transform.localScale;
        
        var swapAlt = new JalvirelAction.SwapAlternates();
        swapAlt.SwapAlternatesTargets.SingleObject = newCreation;
        swapAlt.IsSerialized = true;
        swapAlt.swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Material;
        var rend = newCreation.GetComponent<Renderer>();
        if (rend != null)
        {
            // A copy of the first material is applied so the duplicate does not share material
            // edits with the source.
            var mat = new Material(rend.materials[0]);
            swapAlt.alternateMaterials = new List<Material> {mat};
            swapAlt.PerformAction();
        }
        
        // The new copy becomes the selection.
        Select(newCreation);
    }

    /// <summary>
    /// delete the selected object
    /// </summary>
    void DeleteSelectedObject()
    {
        destroyAction.ToDestroyCollection = new GameObjectCollection {SingleObject = selectedObject};
        destroyAction.PerformAction();
        // Unselect runs after the destroy action, so it must not depend on the destroyed object.
        UnSelect();
    }

    #endregion
}
}
