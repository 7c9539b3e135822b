/*
 * Turns pointer clicks into material edits on the clicked renderer's sub-mesh, either painting the
 * brush material onto it or picking that material up onto the brush. Start locates the brush
 * renderer, keeps a copy of its material for ResetPaintBrush, and registers OnClick with the input
 * manager. OnClick and OnPointerDown find the sub-mesh under the pointer with FindSubmeshIndex,
 * then call GrabMaterial or SetMaterial depending on the UI's grab mode. SetMaterial records the
 * replaced material on undoHistory, and Undo and Redo move entries between undoHistory and
 * redoHistory. Update mirrors the brush material onto the selected palette swatch, and
 * ToolEquipped, set by Equip and UnEquip, gates Update, OnClick and OnPointerDown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Jalvirel.VR.Tools
{
    public class JalvirelMaterialsPainterWidget : JalvirelCreatorTool, IImerseCreatorToolUI
    {
        #region IImerseCreatorToolUI

        /// <summary>
        /// One-slot panel array, filled on first GetPanels call with the RectTransform of
        /// materialsPainter_UI when it has not been assigned in the inspector.
        /// </summary>
        public UnityEngine.RectTransform[] mainMenuUIPanels = new UnityEngine.RectTransform[1];
        public UnityEngine.RectTransform[] GetPanels()
        {
            if (mainMenuUIPanels[0] == null)
            {
                mainMenuUIPanels[0] = materialsPainter_UI.GetComponent<RectTransform>();
            }
            return mainMenuUIPanels;
        }

        #endregion

        public override event ObjectSelectedEventHandler OnObjectSelected = delegate { };
        public override event ObjectUnSelectedEventHandler OnObjectUnSelected = delegate { };

        public JalvirelMaterialsPainterUI materialsPainter_UI;

        public UnityEngine.Canvas ConfiguratorRoot;
        public UnityEngine.Renderer paintBrush;

        [SerializeField]
        public List<ConfigSettings> configs = new List<ConfigSettings>();
        /// <summary>
        /// Each entry holds an object, a sub-mesh index and the material that slot had before a
        /// change, and the newest entry is at the end; SetMaterial never touches redoHistory.
        /// </summary>
        private List<UndoRedoData> undoHistory = new List<UndoRedoData>();
        private List<UndoRedoData> redoHistory = new List<UndoRedoData>();

        /// <summary>
        /// Copy of the brush material taken in Start, and left unset if no brush renderer is found;
        /// ResetPaintBrush puts it back on the brush.
        /// </summary>
        private Material baseMaterial;

        /// <summary>
        /// An unassigned brush falls back to the renderer of the first JalvirelPaintBrushOrb in the
        /// scene, and whichever brush results is also handed to the UI.
        /// </summary>
        void Start()
        {
            if (paintBrush == null)
            {
                JalvirelPaintBrushOrb paintBrushOrb = FindObjectOfType<JalvirelPaintBrushOrb>();
                if (paintBrushOrb != null)
                {
                    paintBrush = paintBrushOrb.ren;
                }
            }
            if (paintBrush != null)
            {
                baseMaterial = new Material(paintBrush.material);
                materialsPainter_UI.paintBrush = paintBrush;
            }
            JalvirelInputManager.Instance.RegisterForInputEvent<IPointerClickHandler>(OnClick);
        }
        /// <summary>
        /// While equipped, copies the brush material onto the swatch for the current palette choice
        /// each frame, assigning only when the swatch holds a different material object.
        /// </summary>
        void Update()
        {
            if (ToolEquipped)
            {
                switch (materialsPainter_UI.paletteChoice)
                {
                    case JalvirelMaterialsPainterUI.PalletChoice.one:
                        if (!materialsPainter_UI.paletteOne.material.Equals(paintBrush.material))
                            materialsPainter_UI.paletteOne.material = paintBrush.material;
                        break;
                    case JalvirelMaterialsPainterUI.PalletChoice.two:
                        if (!materialsPainter_UI.paletteTwo.material.Equals(paintBrush.material))
                            materialsPainter_UI.paletteTwo.material = paintBrush.material;
                        break;
                    case JalvirelMaterialsPainterUI.PalletChoice.three:
                        if (!materialsPainter_UI.paletteThree.material.Equals(paintBrush.material))
                            materialsPainter_UI.paletteThree.material = paintBrush.material;
                        break;
                    case JalvirelMaterialsPainterUI.PalletChoice.four:
                        if (!materialsPainter_UI.paletteFour.material.Equals(paintBrush.material))
                            materialsPainter_UI.paletteFour.material = paintBrush.material;
                        break;

                }

            }
        }

        /// <summary>
        /// Handles clicks registered in Start; clicks on an object named "SunDirectional", and
        /// clicks where FindSubmeshIndex returns -1, change nothing.
        /// </summary>
        void OnClick(JalvirelEventData eventData)
        {
            if (ToolEquipped)
            {

                GameObject target = eventData.pointerPress;
                if (target != null)
                {
                    if(target.name == "SunDirectional")
                    {
                        return;
                    }
                    Vector3 rayDir = eventData.pointerPressRaycast.worldNormal;
                    // Starts the probe ray 0.10 units out along the surface normal, so that
                    // FindSubmeshIndex, which casts back along the negated normal, hits the same
                    // surface again.
                    Vector3 rayPos = eventData.pointerPressRaycast.worldPosition + (rayDir * 0.10f);
                    int materialIndex = FindSubmeshIndex(rayPos, rayDir);

                    if (materialIndex == -1)
                    {
                        return;
                    }
                    // Each paint gets its own copy of the brush material, so later edits to the
                    // brush do not change surfaces already painted.
                    Material paintBrushMat = new Material(paintBrush.material);

                    if (materialsPainter_UI.IsGrabbing)
                    {
                        GrabMaterial(target, materialIndex);
                    }
                    else
                    {
                        SetMaterial(target, paintBrushMat, materialIndex);
                    }
                }
            }
        }

        void OnPointerDown(JalvirelEventData eventData)
        {
            if (ToolEquipped)
            {
                GameObject target = eventData.pointerPress;
                if (target != null)
                {
                    Vector3 rayDir = eventData.pointerPressRaycast.worldNormal;
                    Vector3 rayPos = eventData.pointerPressRaycast.worldPosition + (rayDir * 0.10f);

                    int materialIndex = FindSubmeshIndex(rayPos, rayDir);
                    if (materialIndex == -1)
                        return;
                    Material paintBrushMat = new Material(paintBrush.material);

                    if (materialsPainter_UI.IsGrabbing)
                    {
                        GrabMaterial(target, materialIndex);
                    }
                    else
                    {
                        SetMaterial(target, paintBrushMat, materialIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a ray hit to a sub-mesh index by walking the sub-meshes' index lists in order.
        /// Example: sub-mesh 0 has 300 indices and a hit on triangle 120 gives index 360; 360 is
        /// not below 300, so 300 is subtracted to leave 60, and if sub-mesh 1 holds 90 indices the
        /// loop stops and returns 1. It returns -1 when the hit collider has no MeshRenderer or
        /// MeshFilter, 0 when the ray hits nothing, and subMeshCount if the index runs past every
        /// sub-mesh.
        /// </summary>
        int FindSubmeshIndex(Vector3 pos, Vector3 direction)
        {
            Ray screenPosToRay = new Ray(pos, -direction);

            RaycastHit hit;
            if (Physics.Raycast(screenPosToRay, out hit))
            {
                int triangle = hit.triangleIndex;
                MeshRenderer objMeshRenderer = hit.collider.GetComponent<MeshRenderer>();
                MeshFilter objMeshFilter = hit.collider.GetComponent<MeshFilter>();
                if (!objMeshRenderer ||!objMeshFilter )
                {
                    return -1;
                }
                Mesh objMesh = objMeshFilter.sharedMesh;


                // Each triangle takes three entries in the index lists, so this is the position of
                // the hit triangle's first index.
                int index = hit.triangleIndex * 3;
                int subMeshIndex;
                for (subMeshIndex = 0; subMeshIndex < objMesh.subMeshCount; subMeshIndex++)
                {
                    int indicesCount = objMesh.GetTriangles(subMeshIndex).Length;

                    if (indicesCount > index)
                        break;

                    index -= indicesCount;
                }

                JalvirelDebug.LogVerbose("We hit material index " + subMeshIndex);
                return subMeshIndex;
            }
            return 0;
         }

        void GrabMaterial(GameObject target, int materialIndex)
        {
            if(target != null)
            {
                Renderer ren = target.GetComponent<Renderer>();
                if(ren == null)
                {
                    return;
                }
                // Picks the clicked slot's material up onto the brush; Renderer.materials hands
                // back per-renderer material instances.
                paintBrush.material = ren.materials[materialIndex];
                OnObjectSelected(target.gameObject);
            }
        }

        /// <summary>
        /// Paints through a SwapAlternates action rather than assigning Renderer.materials
        /// directly. Undo passes undo as false so that restoring a material records no new undo
        /// entry.
        /// </summary>
        void SetMaterial(GameObject target, Material material, int materialIndex, bool undo = true)
        {
            Renderer ren = target.GetComponent<Renderer>();
            if (ren == null)
            {
                return;
            }

            JalvirelDebug.LogVerbose("Setting Material: " + material.name + " on " + target.name + " on index " + materialIndex);

            if (undo)
                AddUndo(target, materialIndex);

            // set material via SwapAlternates for serialization
            int submeshIndices = 1 << materialIndex;
            // The action takes a bitmask of sub-mesh slots, so one bit is set for the painted
            // slot; index 2 gives 1 << 2 = 4.
            JalvirelAction.SwapAlternates action = new JalvirelAction.SwapAlternates();
            action.rendererMaterialIndices = submeshIndices;
            action.SwapAlternatesTargets.SingleObject = target;
            action.IsSerialized = true;
            action.swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Material;
            action.alternateMaterials = new List<Material> { material };
            action.PerformAction();

            OnObjectSelected(target);
        }

        /// <summary>
        /// Must run before the swap, so the entry holds the material being replaced rather than the
        /// new one.
        /// </summary>
        void AddUndo(GameObject target, int materialIndex)
        {
            Renderer ren = target.GetComponent<Renderer>();
            if (ren == null)
            {
                return;
            }
            Material[] mats = ren.materials;

            UndoRedoData data = new UndoRedoData(target, mats[materialIndex], materialIndex);
            undoHistory.Add(data);

        }

        /// <summary>
        /// Pops the newest undo entry, saves the slot's current material to redoHistory and puts
        /// the recorded material back.
        /// </summary>
        public void Undo()
        {
            //if the History is empty end here
            if (Utils.IsNullOrEmpty(undoHistory))
            {
                Debug.Log("Undo History is Empty");
                return;
            }


            //get the index we are going to swap out
            int index = undoHistory.Count - 1;

            GameObject obj = undoHistory[index].gameObject;
            // An object that has lost its renderer leaves the entry on the list; a destroyed
            // object's entry is dropped, so the next Undo reaches the older entries.
            if (obj != null)
            {
                Renderer ren = obj.GetComponent<Renderer>();
                if (ren == null)
                {
                    return;
                }
                int materialIndex = undoHistory[index].materialIndex;
                //Store the data of the object we are swapping to be able to reverse the swap
                UndoRedoData data = new UndoRedoData(undoHistory[index].gameObject, ren.materials[materialIndex], materialIndex);
                // The material now in the slot is saved before the restore, so Redo can put it
                // back later.
                redoHistory.Add(data);
                                JalvirelDebug.LogVerbose("Undo set material on " + undoHistory[index].gameObject);
                //Get the game object and swap back the material
                SetMaterial(obj, undoHistory[index].material, materialIndex, false);
            }
            undoHistory.RemoveAt(index);
        }

        /// <summary>
        /// Reapplies the newest redo entry with undo set to true, so the redone change lands on
        /// undoHistory again and can itself be undone; an entry whose object has lost its renderer
        /// stays on the list.
        /// </summary>
        public void Redo()
        {
            if (Utils.IsNullOrEmpty(redoHistory))
            {
                Debug.Log("Redo History is Empty");
                return;
            }

            int index = redoHistory.Count - 1;
            GameObject obj = redoHistory[index].gameObject;
            if (obj != null)
            {
                Renderer ren = obj.GetComponent<Renderer>();
                if (ren == null)
                {
                    return;
                }
                SetMaterial(obj, redoHistory[index].material, redoHistory[index].materialIndex, true);
            }
            redoHistory.RemoveAt(index);
            


        }

        /// <summary>
        /// Shares the baseMaterial object with the brush rather than copying it, which is harmless
        /// while painting copies the brush material each time.
        /// </summary>
        public void ResetPaintBrush()
        {
            paintBrush.material = baseMaterial;
        }

        /// <summary>
        /// Shows the panel and brush; the ToolEquipped flag set here is what lets Update and
        /// OnClick act.
        /// </summary>
        public override void Equip()
        {
            GetPanels()[0].gameObject.SetActive(true);
            paintBrush.gameObject.SetActive(true);
            ToolEquipped = true;
        }

        public override void UnEquip()
        {
            GetPanels()[0].gameObject.SetActive(false);
            paintBrush.gameObject.SetActive(false);
            ToolEquipped = false;
        }
    }



}
