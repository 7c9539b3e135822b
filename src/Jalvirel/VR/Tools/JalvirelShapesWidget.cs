/*
 * Runs the shapes editing tool for a VR creator scene. Awake instantiates the two cursors, and
 * Start then builds the piece list, attaches menus and cursors to the controllers and registers
 * the button callbacks, so Awake must run first. Equip and UnEquip show or hide the UI, cursors,
 * transform box and the tool's virtual buttons. New and duplicated pieces are made through a
 * reused create action and registered by SetupPiece, which also hooks the shared static selection
 * event to SelectPiece. Deletion goes through a reused destroy action, and selection changes take
 * effect only while the tool is equipped.
 */
using Jalvirel.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
    /// <summary>
    /// Shapes tool: spawns, duplicates, deletes and selects ShapableObject pieces under
    /// JalvirelCreatorContainer, and drives the controller UI and cursors while it is equipped.
    /// </summary>
    public class JalvirelShapesWidget : JalvirelCreatorTool, IImerseCreatorToolUI
    {
        public ShapesUI ShapesUI;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public override event ObjectSelectedEventHandler OnObjectSelected = delegate (GameObject a) { };

        public override event ObjectUnSelectedEventHandler OnObjectUnSelected = delegate (GameObject a) { };

        public Transform JalvirelCreatorContainerParent;
        public Transform JalvirelCreatorContainer;

        public Grabber JalvirelCreatorContainerGrabber;

        public ShapesTransformBox ShapesTransformBox;

        public GameObject CursorPrefab;
        private GameObject LeftCursorObject;
        private Transform LeftCursor;
        private GameObject RightCursorObject;
        private Transform RightCursor;

        /// <summary>
        /// Filled by SetupPiece and reset by Init and RefreshPieces. Its count also supplies the
        /// default ids.
        /// </summary>
        public List<ShapableObject> Pieces;
        /// <summary>
        /// Set only by SelectPiece and cleared only after a delete. UnSelectSelectedPiece leaves it
        /// pointing at the old piece.
        /// </summary>
        public ShapableObject SelectedPiece;

        /// <summary>
        /// Placement helper: SpawnPiece moves it to the spawn point and hands it to the create
        /// action as the target.
        /// </summary>
        public Transform TargetTransform;

        /// <summary>
        /// These are reused for every spawn and delete. Init fixes their types once, and each call
        /// overwrites the per-call fields before performing the action.
        /// </summary>
        private JalvirelAction.CreateOrDestroy createAction = new JalvirelAction.CreateOrDestroy();
        private JalvirelAction.CreateOrDestroy destroyAction = new JalvirelAction.CreateOrDestroy();
        private JalvirelAction.MoveRotateScale scaleAction = new JalvirelAction.MoveRotateScale();

        /// <summary>
        /// Equip activates only the first entry, while UnEquip deactivates every entry.
        /// </summary>
        public RectTransform[] mainMenuUIPanels = new RectTransform[1];

        /// <summary>
        /// Uniform local scale given to newly spawned pieces that are not duplicates.
        /// </summary>
        float defaultPieceScale = .2f;

        GameObject prefab;

        /// <summary>
        /// SelectPiece ignores selections while this is false.
        /// </summary>
        private bool equipped;

        /// <summary>
        /// Built-in duplicate binding: the Oculus right thumbstick press, or on Vive a press on the
        /// left touchpad near (0, -0.75) within a tolerance of 0.5.
        /// </summary>
        private VirtualButton getDefaultDuplicateButton()
        {
            VirtualButton duplicateButton = new VirtualButton("Shapes Duplicate (Built-In)");
            OculusTouchUserInput right1 = new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.ThumbstickPress);
            duplicateButton.AddUserInput<OculusTouchUserInput>(right1);
            ViveControllerUserInput left1 = new ViveControllerUserInput(UserInput.Controller.Left, ViveControllerUserInput.ViveButton.Touchpad);
            left1.Mode = ViveControllerUserInput.ViveMode.TouchpadGesture;
            left1.GestureType = ViveControllerUserInput.TouchpadGestureType.Position;
            left1.PressGestureData.position = new Vector2(0f, -0.75f);
            left1.PressGestureData.allowedTolerance = 0.5f;
            duplicateButton.AddUserInput<ViveControllerUserInput>(left1);
            return duplicateButton;
        }

        /// <summary>
        /// Uses the same lookup-or-add pattern as the other buttons. It searches the input module's
        /// managed list by name on each access and adds the built-in default only if none is found,
        /// so the input module instance must exist.
        /// </summary>
        public VirtualButton duplicateButton
        {
            get
            {
                VirtualButton duplicateButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.FirstOrDefault(b => b.Name == "Shapes Duplicate (Built-In)");
                if (duplicateButton == null)
                {
                    duplicateButton = getDefaultDuplicateButton();
                    JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(duplicateButton);
                }
                return duplicateButton;
            }
        }

        /// <summary>
        /// The built-in delete binding mirrors the duplicate one but uses the right Vive touchpad.
        /// </summary>
        private VirtualButton getDefaultDeleteButton()
        {
            VirtualButton deleteButton = new VirtualButton("Shapes Delete (Built-In)");
            OculusTouchUserInput right1 = new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.ThumbstickPress);
            deleteButton.AddUserInput<OculusTouchUserInput>(right1);
            ViveControllerUserInput right2 = new ViveControllerUserInput(UserInput.Controller.Right, ViveControllerUserInput.ViveButton.Touchpad);
            right2.Mode = ViveControllerUserInput.ViveMode.TouchpadGesture;
            right2.GestureType = ViveControllerUserInput.TouchpadGestureType.Position;
            right2.PressGestureData.position = new Vector2(0f, -0.75f);
            right2.PressGestureData.allowedTolerance = 0.5f;
            deleteButton.AddUserInput<ViveControllerUserInput>(right2);
            return deleteButton;
        }

        public VirtualButton deleteButton
        {
            get
            {
                VirtualButton deleteButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.FirstOrDefault(b => b.Name == "Shapes Delete (Built-In)");
                if (deleteButton == null)
                {
                    deleteButton = getDefaultDeleteButton();
                    JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(deleteButton);
                }
                return deleteButton;
            }
        }

        /// <summary>
        /// On Vive the settings press sits on the left edge of the left touchpad, at (-0.75, 0).
        /// </summary>
        private VirtualButton getDefaultSettingsButton()
        {
            VirtualButton settingsButton = new VirtualButton("Shapes Settings (Built-In)");
            OculusTouchUserInput right1 = new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.ThumbstickPress);
            settingsButton.AddUserInput<OculusTouchUserInput>(right1);
            ViveControllerUserInput left1 = new ViveControllerUserInput(UserInput.Controller.Left, ViveControllerUserInput.ViveButton.Touchpad);
            left1.Mode = ViveControllerUserInput.ViveMode.TouchpadGesture;
            left1.GestureType = ViveControllerUserInput.TouchpadGestureType.Position;
            left1.PressGestureData.position = new Vector2(-0.75f, 0f);
            left1.PressGestureData.allowedTolerance = 0.5f;
            settingsButton.AddUserInput<ViveControllerUserInput>(left1);
            return settingsButton;
        }

        public VirtualButton settingsButton
        {
            get
            {
                VirtualButton settingsButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.FirstOrDefault(b => b.Name == "Shapes Settings (Built-In)");
                if (settingsButton == null)
                {
                    settingsButton = getDefaultSettingsButton();
                    JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(settingsButton);
                }
                return settingsButton;
            }
        }

        /// <summary>
        /// A held binding: its press and release drive FreeGrabOn and FreeGrabOff.
        /// </summary>
        private VirtualButton getDefaultFreeGrabButton()
        {
            VirtualButton freeGrabButton = new VirtualButton("Shapes Free Grab (Built-In)");
            OculusTouchUserInput right1 = new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.XorA);
            freeGrabButton.AddUserInput<OculusTouchUserInput>(right1);
            ViveControllerUserInput right2 = new ViveControllerUserInput(UserInput.Controller.Right, ViveControllerUserInput.ViveButton.TopMenu);
            freeGrabButton.AddUserInput<ViveControllerUserInput>(right2);
            return freeGrabButton;
        }

        public VirtualButton freeGrabButton
        {
            get
            {
                VirtualButton freeGrabButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.FirstOrDefault(b => b.Name == "Shapes Free Grab (Built-In)");
                if (freeGrabButton == null)
                {
                    freeGrabButton = getDefaultFreeGrabButton();
                    JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(freeGrabButton);
                }
                return freeGrabButton;
            }
        }


        private void Awake()
        {
            AwakeInit();
        }
        void Start()
        {
            Init();
        }

        /// <summary>
        /// Cursors are created here, before Start, because Init attaches them to the controllers.
        /// </summary>
        void AwakeInit()
        {


            LeftCursorObject = Instantiate(CursorPrefab, Vector3.zero, Quaternion.identity);
            LeftCursor = LeftCursorObject.transform;

            RightCursorObject = Instantiate(CursorPrefab, Vector3.zero, Quaternion.identity);
            RightCursor = RightCursorObject.transform;
        }

        /// <summary>
        /// Replaces the piece list, so pieces registered before Start are dropped from it.
        /// </summary>
        void Init()
        {
            Pieces = new List<ShapableObject>();

            JalvirelVRUtils.AttachToVRController(ShapesUI.MainMenuUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity, null);
            JalvirelVRUtils.AttachToVRController(ShapesUI.LeftControllerUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity, null);
            JalvirelVRUtils.AttachToVRController(ShapesUI.RightControllerUI.transform, VRControllerHand.Right, Vector3.zero, Quaternion.identity, null);

            // Each cursor sits 0.35 units ahead along the controller's local z axis at unit scale.
            // SpawnPiece(GameObject) uses the left one as its spawn point.
            JalvirelVRUtils.AttachToVRController(LeftCursor, VRControllerHand.Left, new Vector3(0, 0, 0.35f), null, Vector3.one);
            JalvirelVRUtils.AttachToVRController(RightCursor, VRControllerHand.Right, new Vector3(0, 0, 0.35f), null, Vector3.one);


            // Duplicate, delete and settings act on release. Free grab uses both press and
            // release, so rotation is unlocked only while the button is held.
            if (JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
            {
                duplicateButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(DuplicatePressed));
                deleteButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(DeletePressed));
                settingsButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(ToggleSettingsPressed));
                freeGrabButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(new GenericDelegate(FreeGrabOn));
                freeGrabButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(FreeGrabOff));
            }

            createAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Create;            

            destroyAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy;




        }

        /// <summary>
        /// The transform box is shown again only if a piece is still selected from before.
        /// </summary>
        public override void Equip()
        {
            equipped = true;
            ShapesUI.MainMenuUI.SetActive(true);
            ShapesUI.LeftControllerUI.SetActive(true);
            ShapesUI.RightControllerUI.SetActive(true);

            if (LeftCursor)
            {
                LeftCursor.gameObject.SetActive(true);
            }
            if (RightCursor)
            {
                RightCursor.gameObject.SetActive(true);
            }
            // Enables the duplicate, free-grab and settings buttons in the input module, and
            // UnEquip disables the same three.
            if (JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
            {
                JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(duplicateButton, true);
                JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(freeGrabButton, true);
                JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(settingsButton, true);
            }
            if (SelectedPiece)
            {
                ShapesTransformBox.gameObject.SetActive(true);
            }

            mainMenuUIPanels[0].gameObject.SetActive(true);
        }

        public override void UnEquip()
        {
            equipped = false;
            ShapesUI.MainMenuUI.SetActive(false);
            ShapesUI.LeftControllerUI.SetActive(false);
            ShapesUI.RightControllerUI.SetActive(false);

            if (LeftCursor)
            {
                LeftCursor.gameObject.SetActive(false);
            }
            if (RightCursor)
            {
                RightCursor.gameObject.SetActive(false);
            }
            if (JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
            {
                JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(duplicateButton, false);
                JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(freeGrabButton, false);
                JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(settingsButton, false);
            }
            ShapesTransformBox.gameObject.SetActive(false);

            foreach (RectTransform r in mainMenuUIPanels)
            {
                r.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Rebuilds the list from every active ShapableObject under the container parent, in the
        /// order GetComponentsInChildren returns them. Each one goes through SetupPiece with id 0,
        /// so ids are renumbered 1 to n in that order, and each is selected as it is set up. With
        /// no parent the list is left empty.
        /// </summary>
        public void RefreshPieces()
        {
            Pieces = new List<ShapableObject>();
            if (JalvirelCreatorContainerParent != null)
            {
                ShapableObject[] shapes = JalvirelCreatorContainerParent.GetComponentsInChildren<ShapableObject>();

                foreach (ShapableObject s in shapes)
                {
                    SetupPiece(s.gameObject);
                }

            }
        }

        /// <summary>
        /// Returns the field itself, not a copy, so callers share the same array.
        /// </summary>
        public RectTransform[] GetPanels()
        {
            return mainMenuUIPanels;
        }

        private void DuplicatePressed()
        {
            DuplicateSelectedPiece();
        }

        private void DeletePressed()
        {
            DeleteSelectedPiece();
        }

        private void ToggleSettingsPressed()
        {
            ShapesUI.ToggleSettings();
        }

        /// <summary>
        /// Unlocks only the piece selected when the button is pressed. FreeGrabOff freezes
        /// whichever piece is selected when it is released.
        /// </summary>
        void FreeGrabOn()
        {
            if (SelectedPiece)
            {
                SelectedPiece.DraggableLimits.XAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Unlimited;
                SelectedPiece.DraggableLimits.YAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Unlimited;
                SelectedPiece.DraggableLimits.ZAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Unlimited;
            }
        }

        void FreeGrabOff()
        {
            if (SelectedPiece)
            {
                SelectedPiece.DraggableLimits.XAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
                SelectedPiece.DraggableLimits.YAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
                SelectedPiece.DraggableLimits.ZAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
            }
        }

        public void SpawnPiece(GameObject pieceToCopy)
        {
            SpawnPiece(pieceToCopy, LeftCursor.position);
        }

        /// <summary>
        /// This changes the source piece. If it has no CreationPriority, one is added to it with
        /// priority 100 and the new piece is created with 100. Otherwise the new piece uses the
        /// source's priority plus one, so a source at 100 yields 101.
        /// </summary>
        public void SpawnPiece(GameObject pieceToCopy, Vector3 spawnLocation, bool isDuplicate = false)
        {
            int creationPriority = 1;
            CreationPriority priorityComponent = pieceToCopy.GetComponent<CreationPriority>();
            if (priorityComponent == null)
            {
                priorityComponent = pieceToCopy.AddComponent<CreationPriority>();
                creationPriority = priorityComponent.priority = 100;
            }
            else
            {
                creationPriority += priorityComponent.priority;
            }

            // The create action places the copy at TargetTransform under JalvirelCreatorContainer,
            // and only the first object it returns is used.
            TargetTransform.position = spawnLocation;
            createAction.PrefabCollection = new GameObjectCollection { SingleObject = pieceToCopy };
            createAction.targetTransform = TargetTransform;
            createAction.parentTransform = JalvirelCreatorContainer;
            createAction.priority = creationPriority;
            GameObject go = createAction.PerformCreateAction()[0];

            // Duplicates keep the source's local scale, while fresh pieces get 0.2 on every axis.
            if (isDuplicate)
            {
                go.transform.localScale = pieceToCopy.transform.localScale;


            }
            else
            {
                go.transform.localScale = Vector3.one * defaultPieceScale;

            }
            // The transform state is recorded after scaling, so it includes the final scale. The
            // shape change is then recorded with the id that SetupPiece assigns.
            SerializationUtils.RecordTransformState(go.transform);
            int shapeID = SetupPiece(go);


            go.RecordShapeChange(shapeID);

            // A duplicate is given a new Material copied from its first material, applied through
            // a serialized material swap action. Pieces without a Renderer skip this step.
            if (isDuplicate)
            {
                JalvirelAction.SwapAlternates sa = new JalvirelAction.SwapAlternates();
                sa.SwapAlternatesTargets.SingleObject = go;
                sa.IsSerialized = true;
                sa.swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Material;
                Renderer r = go.GetComponent<Renderer>();
                if (r != null)
                {
                    Material m = new Material(r.materials[0]);
                    sa.alternateMaterials = new List<Material>() { m };
                    sa.PerformAction();
                }
            }
        }

        /// <summary>
        /// Id 0 means take the next number, Pieces.Count + 1, so with three pieces registered the
        /// new one gets 4. The handler is removed before it is added, so the static OnSelected
        /// event holds SelectPiece once however many pieces are set up. The object must carry a
        /// ShapableObject; it is renamed to its PieceName, and the id used is returned.
        /// </summary>
        public int SetupPiece(GameObject pieceObject, bool selectAfterSetup = true, int Id = 0)
        {

            ShapableObject pieceComponent = pieceObject.GetComponent<ShapableObject>();
            pieceComponent.Id = Id == 0 ? Pieces.Count + 1 : Id;
            ShapableObject.OnSelected -= SelectPiece;
            ShapableObject.OnSelected += SelectPiece;

            pieceObject.name = pieceComponent.PieceName;


            Pieces.Add(pieceComponent);

            if (selectAfterSetup)
            {

                pieceComponent.Select();

            }

            return pieceComponent.Id;
        }

        /// <summary>
        /// Deselects first, but SelectedPiece still refers to the original afterwards. That
        /// original is what SpawnPiece copies, and its position is where the duplicate is placed.
        /// </summary>
        public void DuplicateSelectedPiece()
        {
            if (SelectedPiece)
            {
                UnSelectSelectedPiece();
                SpawnPiece(SelectedPiece.gameObject, SelectedPiece.transform.position, true);
            }
        }

        /// <summary>
        /// Does nothing for null or while the tool is unequipped. Otherwise the previous piece is
        /// deselected and the transform box is retargeted before the new selection is stored and
        /// announced.
        /// </summary>
        private void SelectPiece(ShapableObject piece)
        {
            if (piece == null)
                return;

            if (equipped)
            {
                if (SelectedPiece)
                {
                    UnSelectSelectedPiece();
                }

                ShapesTransformBox.SetTarget(piece.transform);
                ShapesTransformBox.gameObject.SetActive(true);
                SelectedPiece = piece;
                OnObjectSelected(piece.gameObject);
            }

        }

        /// <summary>
        /// Tells the piece and listeners that it is no longer selected and hides the transform box,
        /// but keeps SelectedPiece set. Callers that need it cleared do that themselves.
        /// </summary>
        public void UnSelectSelectedPiece()
        {
            if (SelectedPiece)
            {
                SelectedPiece.UnSelect();
                OnObjectUnSelected(SelectedPiece.gameObject);
            }
            ShapesTransformBox.gameObject.SetActive(false);

        }

        /// <summary>
        /// The piece is deselected and removed from the list while SelectedPiece still refers to
        /// it, then destroyed, and only then is the field cleared. The log line needs the piece to
        /// carry a UniqueId component.
        /// </summary>
        public void DeleteSelectedPiece()
        {
            if (SelectedPiece)
            {
                UnSelectSelectedPiece();
                Pieces.Remove(SelectedPiece);
                JalvirelDebug.LogVerbose("Destroy Shape: " + SelectedPiece.gameObject.name + " ID: " + SelectedPiece.GetComponent<UniqueId>().GUID);

                destroyAction.ToDestroyCollection = new GameObjectCollection() { SingleObject = SelectedPiece.gameObject };
                destroyAction.PerformAction();
                SelectedPiece = null;
            }
        }
    }
}
