// The "JalvirelCreator" scene (loaded by LoadSceneAdditive), built in code as the Unity scene and its prefabs would hold it:
// the core systems with the VR input modules on the EventSystem, an OvrAvatar whose controllers the modules use, the
// container parent the container manager looks up by name, a floor, and the JalvirelCreator with its prefabs (UI, selection
// and drag managers, container, the nine tools), each with the objects and children their code looks up, binds or
// instantiates. UI buttons are wired to the public methods the prefabs' inspector events name.
using System;
using System.Reflection;
using Jalvirel;
using Jalvirel.VR;
using Jalvirel.Serialization;
using Jalvirel.VR.Tools;
using Jalvirel.Widgets;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.SceneParts;

namespace Host
{
    public static class CreatorScene
    {
        public const string Name = "JalvirelCreator";

        public static void Build()
        {
            RegisterStandardAssets();
            // The core systems with the VR modules on the EventSystem.
            var core = SceneParts.Core(es =>
            {
                es.AddComponent<MultipleInputSystemSupport>();
                var vr = es.AddComponent<JalvirelVRControllerInputModule>();
                // The rig's laser pointer (a Laser, its LineRenderer and the line's material) and hover cursor (its visual the
                // first child), one of each made per hand.
                vr.LaserPointerPrefab = Prefab("Laser Pointer", typeof(Laser));
                vr.LaserPointerPrefab.GetComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                vr.cursorPrefab = Prefab("Cursor", typeof(RectTransform), typeof(JalvirelHoverCursor));
                Child(vr.cursorPrefab.transform, "Cursor Visual");
                vr.useSecondaryCursor = false;
            });
            core.SceneManager.DialogBoxPrefab = DialogBoxPrefab();
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 1.6f, -1);

            // The avatar's tracked controllers: left hand holding the menu, right hand pointing ahead.
            var avatar = new GameObject("OvrAvatar").AddComponent<OvrAvatar>();
            avatar.ControllerLeft = Child(avatar.transform, "controller_left").AddComponent<OvrAvatarTouchController>();
            avatar.ControllerRight = Child(avatar.transform, "controller_right").AddComponent<OvrAvatarTouchController>();
            avatar.ControllerLeft.transform.position = new Vector3(-0.3f, 1.2f, 0);
            avatar.ControllerRight.transform.position = new Vector3(0.3f, 1.2f, 0);

            var floor = GameObject.CreatePrimitive(PrimitiveType.Plane);
            floor.name = "Floor";
            floor.transform.localScale = new Vector3(2, 1, 2);

            // The containers root and the container prefab carry the ids that the saver's blank scene (New File) names.
            Id(new GameObject("Jalvirel Creator Containers(Clone)"), "7d7d51e2-aa51-4753-95e7-b7cfc3ad1d75");

            var creatorGo = new GameObject("Jalvirel Creator Root");
            creatorGo.SetActive(false);
            var creator = creatorGo.AddComponent<JalvirelCreator>();
            creator.JalvirelCreatorUIPrefab = UIPrefab();
            creator.JalvirelCreatorSelectionManagerPrefab = SelectionManagerPrefab();
            creator.JalvirelCreatorDragManagerPrefab = DragManagerPrefab();
            creator.JalvirelCreatorContainerPrefab = Id(Prefab("Jalvirel Creator Container", typeof(JalvirelCreatorContainer)), "b40322f1-1431-4752-a358-2aa83448e546");
            creator.MultiplayerToolPrefab = MultiplayerPrefab();
            creator.SelectorToolPrefab = SelectorPrefab();
            creator.LinesToolPrefab = LinesPrefab();
            creator.ShapesToolPrefab = ShapesPrefab();
            creator.TagsToolPrefab = TagsPrefab();
            creator.AssetsToolPrefab = AssetsPrefab();
            creator.MaterialsToolPrefab = MaterialsPrefab();
            creator.UtilitiesToolPrefab = UtilitiesPrefab();
            creator.SaverToolPrefab = SaverPrefab();
            creatorGo.SetActive(true);

            // Opened as a shared room (online), the scene's collaborative part: the communicator that shares the creator's changes
            // with the room and hands its containers' control to the network (ICNetworkedContainer).
            if (MSNetwork.IsOnline)
                Id(new GameObject("Item State Communicator")).AddComponent<MSNetworkDesignator>().gameObject.AddComponent<ICNetworkItemStateCommunicator>();
        }

        // ---- prefabs

        /// <summary>The pop-up dialog box: its text, a root for its buttons and the button prefab (a Button with its Text).</summary>
        static GameObject DialogBoxPrefab()
        {
            var root = EngineHost.CreatePrefab("Dialog Box");
            var canvas = Canvas(root.transform, "Dialog Canvas");
            var box = root.AddComponent(typeof(JalvirelSceneManager).Assembly.GetType("Jalvirel.JalvirelDialogBox"));
            Set(box, "DialogText", Text(canvas.transform, "Dialog Text"));
            Set(box, "DialogButtonsRoot", Rect(canvas.transform, "Dialog Buttons"));
            var button = EngineHost.CreatePrefab("Dialog Button");
            button.AddComponent<Text>();
            button.AddComponent<Button>();
            Set(box, "DialogButtonPrefab", button);
            return root;
        }

        static GameObject UIPrefab()
        {
            var root = EngineHost.CreatePrefab("Jalvirel Creator UI");
            var ui = root.AddComponent<JalvirelCreatorUI>();

            var menuGo = Canvas(root.transform, "Main Menu");
            var menu = menuGo.AddComponent<JalvirelCreatorUIMainMenu>();
            menu.JalvirelCreatorUIMainMenuFullPanelBottom = Child(menuGo.transform, "Full Panel Bottom").AddComponent<Image>();
            menu.JalvirelCreatorUIMainMenuCollapsedPanel = Child(menuGo.transform, "Collapsed Panel").AddComponent<Image>();
            string[] tools = { "Lines", "Shapes", "Tags", "Assets", "Materials", "Saver", "Multiplayer", "Utilities", "Settings" };
            Set(menu, "JalvirelCreatorUIMainMenuSelectorPanel", Rect(menuGo.transform, "Selector Panel").gameObject);
            for (int i = 0; i < tools.Length; i++)
            {
                string t = tools[i];
                Set(menu, "JalvirelCreatorUIMainMenu" + t + "Panel", Rect(menuGo.transform, t + " Panel").gameObject);
                // The tool's menu button: shown unselected (click opens its panel) or selected (click closes it).
                var open = Button(menuGo.transform, t + " Button", new Vector2(-300 + 75 * i, 200), Delegate<UnityAction>(menu, "OpenMainMenu" + t + "Panel"));
                var close = Button(menuGo.transform, t + " Button Selected", new Vector2(-300 + 75 * i, 200), Delegate<UnityAction>(menu, "CloseMainMenu" + t + "Panel"));
                Set(menu, "JalvirelCreatorUIMainMenuButton" + t + "UnSelected", open.gameObject);
                Set(menu, "JalvirelCreatorUIMainMenuButton" + t + "Selected", close.gameObject);
                var anim = Child(menuGo.transform, t + " Panel Animator").AddComponent<Animator>();
                anim.AddParameter("PanelOpen", AnimatorControllerParameterType.Bool);
                Set(menu, "JalvirelCreatorUI" + t + "PanelAnimator", anim);
            }
            ui.MainMenu = menu;

            var containersGo = Canvas(root.transform, "Containers");
            var containers = containersGo.AddComponent<JalvirelCreatorUIContainers>();
            containers.ContainersBackground = Child(containersGo.transform, "Background").AddComponent<Image>();
            containers.ContainersBackground.rectTransform.anchoredPosition = new Vector2(600, 0);
            containers.ContainersBackground.rectTransform.sizeDelta = new Vector2(300, 60);
            containers.ContainerUIParent = Rect(containersGo.transform, "Container List");
            // The list's entries in rows of three (100 by 100 cells) at the top of the background.
            ((RectTransform)containers.ContainerUIParent).anchoredPosition = new Vector2(600, 200);
            ((RectTransform)containers.ContainerUIParent).sizeDelta = new Vector2(300, 100);
            containers.ContainerUIParent.gameObject.AddComponent<GridLayoutGroup>();
            containers.ContainerUIPrefab = ContainerUIPrefab();
            // To the right of the menu, on the container list's background (whose height the list sets).
            Button(containersGo.transform, "Add Container", new Vector2(500, -250), containers.AddContainer);
            Button(containersGo.transform, "Duplicate Container", new Vector2(600, -250), containers.DuplicateContainer);
            Button(containersGo.transform, "Remove Container", new Vector2(700, -250), containers.RemoveSelectedContainer);
            ui.Containers = containers;

            var selectedGo = Canvas(root.transform, "Selected Object");
            var selected = selectedGo.AddComponent<JalvirelCreatorUISelectedObject>();
            selected.SelectedObjectPanel = Rect(selectedGo.transform, "Selected Object Panel").gameObject;
            foreach (var f in new[] { "Name", "UniqueId", "PositionX", "PositionY", "PositionZ", "RotationX", "RotationY", "RotationZ", "ScaleX", "ScaleY", "ScaleZ" })
                Set(selected, "SelectedObject" + f, Text(selected.SelectedObjectPanel.transform, f));
            Button(selected.SelectedObjectPanel.transform, "Duplicate", new Vector2(-100, -350), selected.DuplicateSelected);
            Button(selected.SelectedObjectPanel.transform, "Delete", new Vector2(100, -350), selected.DeleteSelected);
            ui.SelectedObject = selected;
            return root;
        }

        static GameObject ContainerUIPrefab()
        {
            var root = EngineHost.CreatePrefab("Container UI");
            root.AddComponent<RectTransform>();
            var cui = root.AddComponent<JalvirelCreatorContainerUI>();
            cui.ContainerLabelText = Text(root.transform, "Label");
            cui.Selector = Child(root.transform, "Selector");
            var b = root.AddComponent<Image>();
            UnityEventTools.AddBoolPersistentListener(root.AddComponent<Button>().onClick, cui.SelectContainer, true);
            return root;
        }

        static GameObject SelectionManagerPrefab()
        {
            var root = EngineHost.CreatePrefab("Selection Manager");
            var sm = root.AddComponent<JalvirelCreatorSelectionManager>();
            sm.SelectionBoundingBox = Child(root.transform, "Selection Bounding Box");
            return root;
        }

        static GameObject DragManagerPrefab()
        {
            var root = EngineHost.CreatePrefab("Drag Manager");
            var dm = root.AddComponent<JalvirelCreatorDragManager>();
            dm.DragManagerMenuPanel = Rect(root.transform, "Drag Settings Panel");
            var p = dm.DragManagerMenuPanel.transform;
            int i = 0; // the toggles in two rows of six under the menu's buttons, the sliders under them
            foreach (var f in new[] { "LimitUseLocalAxis", "LimitPositionToGrid", "LimitPositionUseLocalGrid", "LimitPositionFreezeX", "LimitPositionFreezeY",
                "LimitPositionFreezeZ", "LimitRotationToGrid", "LimitRotationUseLocalGrid", "LimitRotationFreezeX", "LimitRotationFreezeY", "LimitRotationFreezeZ",
                "LimitPositionToRaycast" })
            {
                var toggle = Control<Toggle>(p, f, new Vector2(-300 + 75 * (i % 6), 100 - 50 * (i++ / 6)), new Vector2(60, 40));
                UnityEventTools.AddVoidPersistentListener(toggle.onValueChanged, Delegate<UnityAction>(dm, "Toggle" + f));
                Set(dm, f + "Toggle", toggle);
            }
            // Each slider's range as the grid it sets is used: a position grid of 0.1 to 1 m (rounded to 0.1), a rotation grid of
            // 1 to 90 degrees (rounded to whole ones); pressed or dragged along its fill's container (the slider itself).
            foreach (var (f, min, max, y) in new[] { ("LimitPositionGridSize", 0.1f, 1f, -50), ("LimitRotationGridSize", 1f, 90f, -100) })
            {
                var slider = Control<Slider>(p, f, new Vector2(0, y), new Vector2(300, 20));
                (slider.minValue, slider.maxValue) = (min, max);
                slider.fillRect = Rect(slider.transform, "Fill");
                slider.fillRect.sizeDelta = Vector2.zero;
                slider.fillRect.gameObject.AddComponent<Image>();
                UnityEventTools.AddVoidPersistentListener(slider.onValueChanged, Delegate<UnityAction>(dm, f + "Changed"));
                Set(dm, f + "Slider", slider);
                var value = Text(p, f + " Value");
                value.rectTransform.anchoredPosition = new Vector2(200, y);
                Set(dm, f + "Value", value);
            }
            return root;
        }

        static GameObject SelectorPrefab()
        {
            var root = EngineHost.CreatePrefab("Selector");
            var s = root.AddComponent<JalvirelSelectorWidget>();
            s.SelectableLayers = ~0;
            s.mainMenuUIPanels[0] = Rect(root.transform, "Selector Menu Panel");
            return root;
        }

        static GameObject LinesPrefab()
        {
            var root = EngineHost.CreatePrefab("Lines");
            var w = root.AddComponent<JalvirelLinesWidget>();
            w.mainMenuUIPanels[0] = Rect(root.transform, "Lines Menu Panel");
            w.RightControllerItems = Child(root.transform, "Right Controller Items");
            w.drawTarget = Child(w.RightControllerItems.transform, "Pen Tip").transform;
            w.drawTarget.localPosition = new Vector3(0, 0, 0.05f);
            var color = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            color.name = "Pen Colour";
            color.transform.SetParent(w.RightControllerItems.transform, false);
            color.GetComponent<Renderer>().material.color = Color.blue;
            w.colorTarget = color;
            var eraser = Child(w.RightControllerItems.transform, "Eraser");
            w.eraser = eraser.AddComponent<LinesEraser>();
            TouchCollider(eraser);
            TouchCollider(Child(w.RightControllerItems.transform, "Right Hand"));
            var rui = Child(w.RightControllerItems.transform, "Right Controller UI").AddComponent<LinesRightControllerUI>();
            foreach (var f in new[] { "Draw", "StraightEdge", "StraightEdgeLocked", "StraightEdgeUnlocked", "Eraser" })
                Set(rui, f, Child(rui.transform, f));
            w.RightControllerUI = rui;
            w.LeftControllerUI = Child(root.transform, "Left Controller UI");
            // The right hand's touch on a zone over the menu (in front of it, on the left hand) gives the right click back to the
            // menu while there, and the trigger back to the pen on leaving it.
            var zone = Child(w.LeftControllerUI.transform, "Menu Zone").AddComponent<UICollider>();
            var box = zone.gameObject.AddComponent<BoxCollider>();
            (box.isTrigger, box.size, box.center) = (true, new Vector3(0.8f, 0.8f, 0.6f), new Vector3(0, 0, -0.3f));
            zone.colliderName = "Right Hand";
            UnityEventTools.AddPersistentListener(zone.OnNamedCollision, w.EnableUIInteraction);
            UnityEventTools.AddPersistentListener(zone.OnNamedExit, w.DisableUIInteraction);
            w.MainMenuUI = Child(root.transform, "Main Menu UI");
            var panel = w.mainMenuUIPanels[0].transform;
            Button(panel, "Draw", new Vector2(-100, 0), w.SetToDraw);
            Button(panel, "Straight Edge", new Vector2(0, 0), w.SetToStraightEdge);
            Button(panel, "Eraser", new Vector2(100, 0), w.SetToEraser);

            var line = EngineHost.CreatePrefab("Line");
            line.tag = "MarkupLine"; // what the eraser erases
            line.AddComponent<LineRenderer>();
            line.AddComponent<TaggerMarkupLineCollider>();
            line.AddComponent<MeshCollider>();
            Id(line);
            w.linePrefab = line;
            return root;
        }

        /// <summary>A small trigger sphere on a kinematic Rigidbody, touching what the hand it rides on reaches.</summary>
        static void TouchCollider(GameObject go)
        {
            var sphere = go.AddComponent<SphereCollider>();
            (sphere.isTrigger, sphere.radius) = (true, 0.02f);
            go.AddComponent<Rigidbody>().isKinematic = true;
        }

        static GameObject ShapesPrefab()
        {
            var root = EngineHost.CreatePrefab("Shapes");
            root.SetActive(false);
            var w = root.AddComponent<JalvirelShapesWidget>();
            w.mainMenuUIPanels[0] = Rect(root.transform, "Shapes Menu Panel");
            w.CursorPrefab = Prefab("Shapes Cursor");
            w.TargetTransform = Child(root.transform, "Target").transform;
            var ui = Child(root.transform, "Shapes UI").AddComponent<ShapesUI>();
            ui.MainMenuUI = Child(ui.transform, "Main Menu UI");
            ui.LeftControllerUI = Child(ui.transform, "Left Controller UI");
            ui.RightControllerUI = Child(ui.transform, "Right Controller UI");
            ui.MainMenuPanel = Child(ui.transform, "Main Menu Panel");
            ui.SettingsPanel = Child(ui.transform, "Settings Panel");
            w.ShapesUI = ui;
            w.ShapesTransformBox = TransformBox(root.transform);
            var panel = w.mainMenuUIPanels[0].transform;
            int i = 0;
            foreach (var shape in new[] { PrimitiveType.Cube, PrimitiveType.Sphere, PrimitiveType.Cylinder })
            {
                var piece = Piece(shape);
                UnityEventTools.AddObjectPersistentListener<GameObject>(Button(panel, shape + " Button", new Vector2(-100 + 100 * i++, 0), null).onClick, w.SpawnPiece, piece);
            }
            root.SetActive(true);
            return root;
        }

        /// <summary>A shape piece prefab: a primitive with ShapableObject, UniqueId and drag limits.</summary>
        static GameObject Piece(PrimitiveType shape)
        {
            var primitive = GameObject.CreatePrimitive(shape);
            var prefab = EngineHost.CreatePrefab(shape.ToString());
            var mesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(primitive.GetComponent<Renderer>().sharedMaterial);
            prefab.AddComponent<BoxCollider>().size = mesh.bounds.size;
            UnityEngine.Object.DestroyImmediate(primitive);
            Id(prefab);
            prefab.AddComponent<JalvirelVRDraggableObject>();
            prefab.AddComponent<ShapableObject>().DraggableLimits = prefab.AddComponent<JalvirelVRDraggableLimits>();
            return prefab;
        }

        static ShapesTransformBox TransformBox(Transform parent)
        {
            var go = Child(parent, "Shapes Transform Box");
            go.SetActive(false);
            var box = go.AddComponent<ShapesTransformBox>();
            box.GizmoAnchorBox = Child(go.transform, "Gizmo Anchor Box").transform;
            box.Gizmos = Child(go.transform, "Gizmos").transform;
            box.tempObject = Child(go.transform, "Temp");
            foreach (var f in typeof(ShapesTransformBox).GetFields())
            {
                if (f.Name.StartsWith("GizmoAnchor") && f.FieldType == typeof(Transform) && f.GetValue(box) == null)
                    f.SetValue(box, Child(box.GizmoAnchorBox, f.Name).transform);
                else if (f.FieldType == typeof(Gizmo))
                {
                    var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    g.name = f.Name;
                    g.transform.SetParent(box.Gizmos, false);
                    g.transform.localScale = Vector3.one * 0.02f;
                    f.SetValue(box, g.AddComponent<Gizmo>());
                    g.AddComponent<JalvirelVRDraggableObject>(); // the handle follows the controller while dragged
                }
            }
            // The +X/+Y/+Z scale handles shift the centre the other way, so the face opposite the dragged one stays put.
            box.ScaleGizmoXRight.Direction = box.ScaleGizmoYUp.Direction = box.ScaleGizmoZForward.Direction = -1;
            return box;
        }

        static GameObject TagsPrefab()
        {
            var root = EngineHost.CreatePrefab("Tags");
            var w = root.AddComponent<JalvirelTagsWidget>();
            w.mainMenuUIPanels[0] = Rect(root.transform, "Tags Menu Panel");
            w.LeftControllerUI = Child(root.transform, "Left Controller UI");
            w.MainMenuUI = Child(root.transform, "Main Menu UI");
            var hudGo = Child(root.transform, "Tags HUD");
            hudGo.SetActive(false);
            var hud = hudGo.AddComponent<TaggerHUD>();
            hud.noteCanvas = Canvas(hudGo.transform, "Note Canvas").GetComponent<Canvas>();
            hud.displayText = TypedText(hud.noteCanvas.transform, "Display Text", Vector2.zero, new Vector2(0, -300));
            Button(hud.noteCanvas.transform, "Close", new Vector2(-100, -200), hud.CloseNote);
            Button(hud.noteCanvas.transform, "Delete", new Vector2(100, -200), hud.DeleteNote);
            hudGo.SetActive(true);
            w.TagsHUD = hudGo;

            // The note prefab: a small board with its title; clicking it selects the note.
            var note = EngineHost.CreatePrefab("Note");
            note.SetActive(false);
            note.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.01f);
            Id(note);
            var tn = note.AddComponent<TaggerNote>();
            tn.noteTitle = Text(note.transform, "Title");
            UnityEventTools.AddPersistentListener(note.AddComponent<Button>().onClick, tn.SelectNote);
            note.SetActive(true);

            var create = Child(w.mainMenuUIPanels[0].transform, "Create Note");
            create.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(60, 40);
            w.createButton = create.AddComponent<JalvirelUIButton>();
            var action = new JalvirelAction.CreateOrDestroy { Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Create };
            action.PrefabCollection.SingleObject = note;
            action.targetTransform = w.LeftControllerUI.transform;
            w.createButton.actionCollection.Add(new JalvirelAction(action));
            return root;
        }

        /// <summary>A store row: the pack's name, amount and price, and its Get button.</summary>
        static GameObject StorePackItemPrefab()
        {
            var root = EngineHost.CreatePrefab("Store Pack Item");
            root.AddComponent<RectTransform>();
            var name = Text(root.transform, "Name");
            var amount = Text(root.transform, "Amount");
            var price = Text(root.transform, "Price");
            var get = Button(root.transform, "Get", new Vector2(150, 0), null);
            var item = root.AddComponent<AssetWidgetStoreBundlePackItem>();
            (item.packName_Text, item.packAmount_Text, item.price_Text, item.aquirePack_Button) = (name, amount, price, get);
            return root;
        }

        static GameObject AssetsPrefab()
        {
            var root = EngineHost.CreatePrefab("Assets");
            root.AddComponent<ICAssetBundleManager>();
            var w = root.AddComponent<JalvirelAssetsWidget>();
            var uiGo = Rect(root.transform, "Assets UI").gameObject;
            var ui = uiGo.AddComponent<JalvirelAssetsWidgetUI>();
            ui.Item_Panel = Rect(uiGo.transform, "Item Panel");
            ui.Group_Panel = Rect(uiGo.transform, "Group Panel");
            ui.Store_Panel = Rect(uiGo.transform, "Store Panel");
            var store = ui.Store_Panel.gameObject.AddComponent<AssetWidgetStorePanel>();
            store.ScrollViewContentRoot = Rect(ui.Store_Panel, "Content");
            // The packs one under another (a grid one row wide), from under the tab buttons.
            ((RectTransform)store.ScrollViewContentRoot).sizeDelta = new Vector2(360, 200);
            store.ScrollViewContentRoot.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(360, 50);
            store.AssetStoreBundlePackItem_Prefab = StorePackItemPrefab();
            var confirm = Rect(ui.Store_Panel, "Confirm Panel");
            var texts = new[] { Text(confirm, "Pack Name"), Text(confirm, "Price"), Text(confirm, "Notes") };
            var confirmButton = Button(confirm, "Confirm", new Vector2(0, -60), null);
            store.ConfirmPanel = confirm.gameObject.AddComponent<AssetWidgetUIConfirmPanel>();
            (store.ConfirmPanel.packName, store.ConfirmPanel.price, store.ConfirmPanel.notes) = (texts[0], texts[1], texts[2]);
            store.ConfirmPanel.confirmButton = confirmButton;
            ui.Tab_Panel = Rect(uiGo.transform, "Tab Panel");
            Button(ui.Tab_Panel, "Inventory", new Vector2(100, 150), ui.OpenInventoryPanel);
            Button(ui.Tab_Panel, "Store", new Vector2(175, 150), ui.OpenStorePanel);
            w.Asset_UI = ui;
            w.ItemButtonSize = 60;
            w.ItemPanelController = Child(root.transform, "Item Panel Controller").AddComponent<AssetsWidgetItemPanelController>();
            // The item buttons' root, turned to face the user (the code turns each button round), and the item button prefab.
            var items = Child(ui.Item_Panel, "Items").AddComponent<AssetsWidgetItemPanel>();
            items.rootPanel = Rect(items.transform, "Item Buttons").gameObject;
            items.rootPanel.transform.localRotation = Quaternion.Euler(0, 180, 0);
            // Six to a row from its upper right corner (the user's upper left), the first at the hand.
            var grid = items.rootPanel.AddComponent<GridLayoutGroup>();
            (grid.startCorner, grid.childAlignment, grid.cellSize) = (GridLayoutGroup.Corner.UpperRight, TextAnchor.UpperRight, new Vector2(80, 80));
            ((RectTransform)grid.transform).anchoredPosition = new Vector2(200, -80);
            ((RectTransform)grid.transform).sizeDelta = new Vector2(480, 240);
            w.ItemPanelController.rootPanel = items;
            w.ItemPanelController.button_Prefab = ItemButtonPrefab();
            // The group panels and buttons sit on the group panel, each level's buttons a row below its parent's.
            var groups = Rect(ui.Group_Panel, "Group Panel Controller");
            groups.anchoredPosition = new Vector2(-200, 100);
            w.GroupPanelController = groups.gameObject.AddComponent<AssetsWidgetGroupNavigationController>();
            w.GroupPanelController.ItemsPanelController = w.ItemPanelController;
            var panel = EngineHost.CreatePrefab("Group Panel");
            var buttonsRoot = Rect(panel.transform, "Buttons");
            panel.AddComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
            panel.AddComponent<AssetWidgetGroupPanel>().ButtonsRoot = buttonsRoot.gameObject;
            w.GroupPanelController.groupChildPanel_Prefab = panel;
            var groupButton = EngineHost.CreatePrefab("Group Button");
            var arrow = Child(groupButton.transform, "Arrow");
            var label = Text(groupButton.transform, "Label");
            groupButton.AddComponent<RectTransform>().sizeDelta = new Vector2(60, 40);
            groupButton.AddComponent<Image>();
            var gb = groupButton.AddComponent<AssetsWidgetGroupButton>();
            gb.button = groupButton.AddComponent<Button>();
            gb.buttonText = label;
            gb.arrow = arrow;
            w.GroupPanelController.groupChildButton_Prefab = groupButton;
            return root;
        }

        /// <summary>An item button: clicking it places the item (its inspector event), a highlight cube shown on hover.</summary>
        static GameObject ItemButtonPrefab()
        {
            var root = EngineHost.CreatePrefab("Item Button");
            var label = Text(root.transform, "Label");
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = "Highlight Cube";
            cube.transform.SetParent(root.transform, false);
            UnityEngine.Object.DestroyImmediate(cube.GetComponent<Collider>());
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(80, 80);
            root.AddComponent<Image>();
            var it = root.AddComponent<AssetsWidgetItemInstantiator>();
            it.ButtonText = label;
            it.HighlightCube = cube;
            it.HighlightCubeRenderer = cube.GetComponent<Renderer>();
            it.HighlightCubeRenderer.enabled = false;
            UnityEventTools.AddPersistentListener(root.AddComponent<Button>().onClick, it.Instantiate);
            return root;
        }

        /// <summary>
        /// The "standard" bundle's assets (Data/StreamingAssets/standard lists them by name): placeholder furniture, each a
        /// primitive's mesh scaled to size, in its groups, with the UniqueId the saved scenes know it by.
        /// </summary>
        static void RegisterStandardAssets()
        {
            AssetBundle.RegisterAssetFactory("Chair", () => Asset("Chair", PrimitiveType.Cube, new Vector3(0.5f, 0.9f, 0.5f), "Furniture/Chairs"));
            AssetBundle.RegisterAssetFactory("Table", () => Asset("Table", PrimitiveType.Cube, new Vector3(1.2f, 0.75f, 0.8f), "Furniture"));
        }

        static GameObject Asset(string name, PrimitiveType shape, Vector3 size, string group)
        {
            var primitive = GameObject.CreatePrimitive(shape);
            var asset = EngineHost.CreatePrefab(name);
            asset.AddComponent<MeshFilter>().sharedMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            asset.AddComponent<MeshRenderer>().sharedMaterial = new Material(primitive.GetComponent<Renderer>().sharedMaterial);
            UnityEngine.Object.DestroyImmediate(primitive);
            asset.transform.localScale = size;
            asset.AddComponent<Jalvirel.Assets.JalvirelGroup>().AddGroupName(group);
            return Id(asset);
        }

        static GameObject MaterialsPrefab()
        {
            var root = EngineHost.CreatePrefab("Materials");
            var w = root.AddComponent<JalvirelMaterialsPainterWidget>();
            w.mainMenuUIPanels[0] = Rect(root.transform, "Materials Menu Panel");
            var brush = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            brush.name = "Paint Brush";
            brush.transform.SetParent(root.transform, false);
            UnityEngine.Object.DestroyImmediate(brush.GetComponent<Collider>());
            brush.GetComponent<Renderer>().material.color = Color.red;
            brush.transform.localScale = Vector3.one * 0.03f;
            w.paintBrush = brush.AddComponent<JalvirelPaintBrushOrb>().ren = brush.GetComponent<Renderer>();
            var panel = w.mainMenuUIPanels[0].transform;
            var ui = Child(panel, "Materials Painter UI").AddComponent<JalvirelMaterialsPainterUI>();
            ui.grabSetSwitch = Child(ui.transform, "Grab Set Switch").AddComponent<Image>();
            ui.grabSetSwitch.rectTransform.anchoredPosition = new Vector2(-200, 100);
            ui.grabSetSwitch.rectTransform.sizeDelta = new Vector2(60, 40);
            Text(ui.grabSetSwitch.transform, "Label");
            ui.paletteOne = Palette(ui.transform, "Palette One", -100);
            ui.paletteTwo = Palette(ui.transform, "Palette Two", 0);
            ui.paletteThree = Palette(ui.transform, "Palette Three", 100);
            ui.paletteFour = Palette(ui.transform, "Palette Four", 200);
            // Each palette is chosen by pressing it (its inspector event, with the palette's number).
            int number = 1;
            foreach (var palette in new[] { ui.paletteOne, ui.paletteTwo, ui.paletteThree, ui.paletteFour })
                UnityEventTools.AddIntPersistentListener(palette.gameObject.AddComponent<Button>().onClick, ui.ChangePalette, number++);
            w.materialsPainter_UI = ui;
            Button(panel, "Grab Or Set", new Vector2(-150, 0), ui.ToggleGrabbingAndSetting);
            Button(panel, "Undo", new Vector2(-50, 0), w.Undo);
            Button(panel, "Redo", new Vector2(50, 0), w.Redo);
            Button(panel, "Reset Brush", new Vector2(150, 0), w.ResetPaintBrush);
            return root;
        }

        static Image Palette(Transform parent, string name, float x)
        {
            var img = Child(parent, name).AddComponent<Image>();
            img.rectTransform.anchoredPosition = new Vector2(x, 100);
            img.rectTransform.sizeDelta = new Vector2(60, 40);
            img.material = new Material(Shader.Find("Standard"));
            Child(img.transform, "Swatch").AddComponent<RawImage>();
            return img;
        }

        static GameObject UtilitiesPrefab()
        {
            var root = EngineHost.CreatePrefab("Utilities");
            var w = root.AddComponent<JalvirelTapeMeasureUtility>();
            w.mainMenuUIPanels[0] = Rect(root.transform, "Utilities Menu Panel");
            w.LeftControllerUI = Child(root.transform, "Left Controller UI");
            w.lengthDisplayMetric = Text(w.LeftControllerUI.transform, "Length Metric");
            w.lengthDisplayImperial = Text(w.LeftControllerUI.transform, "Length Imperial");
            w.hitIndicator = Child(root.transform, "Hit Indicator");
            var panel = w.mainMenuUIPanels[0].transform;
            Button(panel, "New Measurement", new Vector2(-100, 0), w.CreateNewMeasurement);
            Button(panel, "Change Units", new Vector2(100, 0), w.ChangeUnits);
            UnityEventTools.AddBoolPersistentListener(Button(panel, "Snap To Vertices", new Vector2(-100, -60), null).onClick, w.SetVertexSnapping, true);
            UnityEventTools.AddBoolPersistentListener(Button(panel, "Free Points", new Vector2(100, -60), null).onClick, w.SetVertexSnapping, false);

            var line = EngineHost.CreatePrefab("Measurement");
            line.SetActive(false);
            var tml = line.AddComponent<TapeMeasureLine>();
            tml.rend = line.AddComponent<LineRenderer>();
            tml.rend.numPositions = 2;
            tml.measurementUI = Child(line.transform, "Measurement UI");
            tml.lengthTextMetric = Text(tml.measurementUI.transform, "Metric");
            tml.lengthTextImperial = Text(tml.measurementUI.transform, "Imperial");
            tml.startPointIndicator = Child(line.transform, "Start");
            tml.endPointIndicator = Child(line.transform, "End");
            // Pressing an end point moves that end again (its inspector event, with the point's index).
            int index = 0;
            foreach (var end in new[] { tml.startPointIndicator, tml.endPointIndicator })
            {
                end.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
                UnityEventTools.AddIntPersistentListener(end.AddComponent<Button>().onClick, tml.BeginMeasurementEdit, index++);
            }
            line.SetActive(true);
            w.linePrefab = line;
            return root;
        }

        static GameObject MultiplayerPrefab()
        {
            var root = EngineHost.CreatePrefab("Multiplayer");
            var w = root.AddComponent<JalvirelMultiplayerWidget>();
            w.leftControllerUI = Child(root.transform, "Left Controller UI");
            w.mainUIPanels = new[] { Rect(root.transform, "Multiplayer Menu Panel") };
            foreach (var f in new[] { "avatarTab", "visitorsTab", "settingsTab", "enterTab", "exitTab" })
                Set(w, f, Child(w.mainUIPanels[0].transform, f));
            w.micStatusTexture = Child(w.mainUIPanels[0].transform, "Mic Status").AddComponent<Image>();
            w.micStatusTexture.rectTransform.sizeDelta = new Vector2(20, 20);
            w.micStatusTexture.rectTransform.anchoredPosition = new Vector2(0, -60);
            w.avatarBodies = new GameObject[0];
            // One marker per avatar body of the scene controller (TourScene.SceneController has three), and the three finish demos,
            // in a row on the avatar tab.
            w.bodyPositionMarkers = new Transform[3];
            w.avatarMaterialDemos = new GameObject[3];
            w.materialPositionMarkers = new Transform[3];
            for (int i = 0; i < 3; i++)
            {
                w.bodyPositionMarkers[i] = Child(w.avatarTab.transform, "Body Marker " + i).transform;
                w.bodyPositionMarkers[i].localPosition = new Vector3(-60 + 60 * i, -160, 0);
                w.avatarMaterialDemos[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                w.avatarMaterialDemos[i].name = "Finish Demo " + i;
                w.avatarMaterialDemos[i].transform.SetParent(w.avatarTab.transform, false);
                w.materialPositionMarkers[i] = Child(w.avatarTab.transform, "Finish Marker " + i).transform;
                w.materialPositionMarkers[i].localPosition = new Vector3(-60 + 60 * i, -220, 0);
            }
            // One colour block per colour the collaboration controller offers (eight), in a row beside the colour steps.
            w.colorChoiceBlocks = new Transform[8];
            for (int i = 0; i < w.colorChoiceBlocks.Length; i++)
            {
                var block = GameObject.CreatePrimitive(PrimitiveType.Cube);
                block.name = "Colour Block " + i;
                UnityEngine.Object.DestroyImmediate(block.GetComponent<Collider>());
                block.transform.SetParent(w.avatarTab.transform, false);
                block.transform.localPosition = new Vector3(130 + 35 * i, -110, 0);
                w.colorChoiceBlocks[i] = block.transform;
            }
            w.selectedAvatarPosition = Child(w.avatarTab.transform, "Selected Avatar").transform;
            w.selectedAvatarPosition.localPosition = new Vector3(180, -160, 0);
            w.selectedFinishPosition = Child(w.avatarTab.transform, "Selected Finish").transform;
            w.selectedFinishPosition.localPosition = new Vector3(180, -220, 0);
            w.selectedColorPosition = Child(root.transform, "Selected Colour").transform;

            // The tab buttons, each showing its own tab (inspector events); the avatar tab's body and colour steps; the visitors
            // tab's row that each visitor's row is copied from; the settings tab's microphone and admin buttons.
            var panel = w.mainUIPanels[0].transform;
            var tabs = new[] { w.avatarTab, w.visitorsTab, w.settingsTab };
            for (int t = 0; t < tabs.Length; t++)
            {
                var b = Button(panel, tabs[t].name + " Button", new Vector2(-60 + 60 * t, 60), null);
                foreach (var tab in tabs) UnityEventTools.AddBoolPersistentListener(b.onClick, tab.SetActive, tab == tabs[t]);
            }
            Button(w.avatarTab.transform, "Previous Body", new Vector2(-60, -60), w.DecrementModelBody);
            Button(w.avatarTab.transform, "Next Body", new Vector2(60, -60), w.IncrementModelBody);
            Button(w.avatarTab.transform, "Previous Colour", new Vector2(-60, -110), w.DecrementColor);
            Button(w.avatarTab.transform, "Next Colour", new Vector2(60, -110), w.IncrementColor);
            Button(w.avatarTab.transform, "Previous Finish", new Vector2(-60, -270), w.DecrementFinish);
            Button(w.avatarTab.transform, "Next Finish", new Vector2(60, -270), w.IncrementFinish);
            var list = w.visitorsTab.transform;
            foreach (var n in new[] { "Visitor List", "Scroll View", "Viewport", "List Contents" }) list = Child(list, n).transform;
            // One row under another (a grid one row wide), the first in line with the tab's buttons.
            var rows = list.gameObject.AddComponent<GridLayoutGroup>();
            list = rows.transform;
            rows.cellSize = new Vector2(180, 50);
            ((RectTransform)list).anchoredPosition = new Vector2(0, -50);
            ((RectTransform)list).sizeDelta = new Vector2(180, 150);
            // The template row stays active (the widget reads its copies' labels before showing them), blank until copied.
            var row = Child(list, "Visitor Definition");
            row.AddComponent<RectTransform>();
            Button(row.transform, "Button Name", new Vector2(-60, 0), null).GetComponentInChildren<Text>().text = "";
            Button(row.transform, "Button Mute", new Vector2(0, 0), null).GetComponentInChildren<Text>().text = "M";
            Button(row.transform, "Button Kick", new Vector2(60, 0), null).GetComponentInChildren<Text>().text = "K";
            Button(w.settingsTab.transform, "Microphone", new Vector2(-60, -60), w.ToggleMicrophone);
            Button(w.settingsTab.transform, "Admin", new Vector2(60, -60), w.InvokePasscodeEntry);
            w.passcodeEntry = Keypad(root.transform);
            return root;
        }

        /// <summary>The passcode keypad the admin button opens: digits, Submit and Reset on its canvas.</summary>
        static PasscodeEntry Keypad(Transform parent)
        {
            var go = Child(parent, "Passcode Entry");
            go.SetActive(false);
            var canvas = Canvas(go.transform, "Keypad");
            var keypad = go.AddComponent<PasscodeEntry>();
            keypad.passcode = Text(canvas.transform, "Passcode");
            keypad.statusText = Text(canvas.transform, "Status");
            for (int d = 0; d < 10; d++)
            {
                string digit = d.ToString();
                UnityEventTools.AddStringPersistentListener(Button(canvas.transform, "Digit " + digit, new Vector2(-225 + 50 * d, -60), null).onClick, keypad.NumberEntry, digit);
            }
            Button(canvas.transform, "Submit", new Vector2(-50, -110), keypad.SubmitPasscode);
            Button(canvas.transform, "Reset", new Vector2(50, -110), keypad.ResetPasscode);
            go.SetActive(true);
            return keypad;
        }

        static GameObject SaverPrefab()
        {
            var root = EngineHost.CreatePrefab("Saver");
            var w = root.AddComponent<JalvirelConfigurationSaverWidget>();
            // In a shared room, the client of the room's saves (it turns the saver online), after the widget on its object: it starts
            // once the widget has set up its UI.
            if (MSNetwork.IsOnline) root.AddComponent<ICRoomDataClient>();
            // No menu panel of its own: GetPanels hands out the saver UI.
            var uiGo = Rect(root.transform, "Saver UI").gameObject;
            var ui = uiGo.AddComponent<ConfigurationSaverUI>();
            foreach (var f in new[] { "LoadPanel_Offline", "LoadPanel_Online", "SavePanel", "ButtonViewPanel_Offline", "ButtonViewPanel_Online", "MainPanel",
                "SaveButtons_Offline", "SaveButtons_Online" })
            {
                var p = Child(uiGo.transform, f);
                p.SetActive(f == "MainPanel");
                Set(ui, f, p);
            }
            ui.saveFileNameField = TypedText(ui.SavePanel.transform, "File Name", new Vector2(-200, 0), new Vector2(0, -210));
            ui.saveFileNameField.text = "My Scene";
            ui.loadFileButtonsRoot = FileRows(ui.ButtonViewPanel_Offline.transform, "Load Buttons");
            ui.loadFileButtonsRoot_Online = FileRows(ui.ButtonViewPanel_Online.transform, "Load Buttons Online");
            ui.loadFileButtonsRoot_Online.localPosition = new Vector3(-200, 0, 0); // beside the local files' list, shown with it
            w.saverUI = uiGo;
            w.saveFileNameField = ui.saveFileNameField;
            w.LoadFileButtonsRoot = ui.loadFileButtonsRoot;
            w.LoadFileButtonsRoot_Online = ui.loadFileButtonsRoot_Online;
            Button(ui.MainPanel.transform, "Open Save", new Vector2(-100, 0), ui.OpenSavePanel);
            Button(ui.MainPanel.transform, "Open Load", new Vector2(100, 0), ui.OpenLoadPanel);
            UnityEventTools.AddBoolPersistentListener(Button(ui.SaveButtons_Offline.transform, "Save", new Vector2(0, -100), null).onClick, w.SaveFile, false);
            UnityEventTools.AddBoolPersistentListener(Button(ui.SaveButtons_Online.transform, "Save", new Vector2(0, -100), null).onClick, w.SaveWithDialog, true);
            Button(ui.SavePanel.transform, "Back", new Vector2(100, -100), ui.ClosePanelBackToMain);
            // The load views' buttons stand beside the lists (whose rows go down as far as there are files), not under them.
            Button(ui.LoadPanel_Offline.transform, "Back", new Vector2(200, -100), ui.ClosePanelBackToMain);
            // The room's load view: back, the room's new file set to this scene, and no more loading of a save on entering.
            Button(ui.LoadPanel_Online.transform, "Back", new Vector2(200, -100), ui.ClosePanelBackToMain);
            Button(ui.LoadPanel_Online.transform, "Set New File", new Vector2(200, -20), w.SetNewFile);
            Button(ui.LoadPanel_Online.transform, "Remove Auto Load", new Vector2(200, 20), w.RemoveAutoLoad);
            Button(uiGo.transform, "New File", new Vector2(200, -60), w.NewFile);

            // The delete confirmation on the saver UI, above its buttons: its "DeleteButton" gets the file's Delete when opened.
            var dialog = Rect(uiGo.transform, "Delete Dialog").gameObject;
            Button(dialog.transform, "DeleteButton", new Vector2(-50, 100), null);
            UnityEventTools.AddBoolPersistentListener(Button(dialog.transform, "Cancel", new Vector2(50, 100), null).onClick, dialog.SetActive, false);
            dialog.SetActive(false);
            w.deleteDialogBox = dialog;

            w.LoadFileButtonPrefab = LoadFileButtonPrefab("Load File Button", false);
            w.LoadFileButtonPrefab_Online = LoadFileButtonPrefab("Load File Button Online", true);
            return root;
        }

        /// <summary>A load list: one file a row, from 60 above the panel's middle down.</summary>
        static RectTransform FileRows(Transform parent, string name)
        {
            var rows = Rect(parent, name);
            rows.sizeDelta = new Vector2(60, 160);
            rows.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(60, 40);
            return rows;
        }

        /// <summary>A saved file's button: its name, pressed to load it, and its Delete; online, the room's file.</summary>
        static GameObject LoadFileButtonPrefab(string name, bool online)
        {
            var load = EngineHost.CreatePrefab(name);
            load.AddComponent<RectTransform>().sizeDelta = new Vector2(60, 40);
            var lb = load.AddComponent<JalvirelConfigurationLoadButton>();
            lb.LoadFileName = Text(load.transform, "File Name");
            load.AddComponent<Image>();
            lb.button = load.AddComponent<Button>();
            lb.deleteButton = Button(load.transform, "Delete", new Vector2(100, 0), null);
            lb.onlineButton = online;
            return load;
        }

        // ---- helpers

        /// <summary>A UniqueId kept from run to run (as the scene and prefab files keep it): the one given, or one made from the object's name.</summary>
        static GameObject Id(GameObject go, string id = null)
        {
            var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("JalvirelCreator/" + go.name));
            go.AddComponent<UniqueId>().Setup(id ?? new Guid(hash).ToString());
            return go;
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            var go = EngineHost.CreatePrefab(name);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        static RectTransform Rect(Transform parent, string name)
        {
            var go = Child(parent, name);
            return go.AddComponent<RectTransform>();
        }

        /// <summary>A world-space canvas (0.001 m a unit) that the laser pointers can click.</summary>
        static GameObject Canvas(Transform parent, string name)
        {
            var go = Child(parent, name);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(800, 800);
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            go.AddComponent<GraphicRaycaster>();
            go.transform.localScale = Vector3.one * 0.001f;
            return go;
        }

        static Text Text(Transform parent, string name)
        {
            var t = Child(parent, name).AddComponent<Text>();
            t.raycastTarget = false;
            return t;
        }

        /// <summary>A text the user types: pressing it opens the keyboard beside it on the text.</summary>
        static Text TypedText(Transform parent, string name, Vector2 position, Vector2 keyboardPosition)
        {
            var field = Button(parent, name, position, null);
            var text = field.GetComponentInChildren<Text>();
            UnityEventTools.AddObjectPersistentListener<Text>(field.onClick, Keyboard(parent, keyboardPosition).OpenKeyboard, text);
            return text;
        }

        /// <summary>The project's keyboard, hidden until opened, kept on its panel: a key a letter and the space bar, Delete, Clear, Submit.</summary>
        static Keyboard Keyboard(Transform parent, Vector2 position)
        {
            var rt = Rect(parent, "Keyboard");
            rt.anchoredPosition = position;
            var keyboard = rt.gameObject.AddComponent<Keyboard>();
            keyboard.SnapKeyboardToController = false;
            keyboard.userInputText = Text(rt, "Typed Text");
            // Three rows of ten keys, 65 apart.
            Vector2 Key(int i) => new Vector2(65 * (i % 10 - 4.5f), 50 - 50 * (i / 10));
            const string keys = "QWERTYUIOPASDFGHJKL ZXCVBNM";
            for (int i = 0; i < keys.Length; i++)
                UnityEventTools.AddStringPersistentListener(Button(rt, keys[i].ToString(), Key(i), null).onClick, keyboard.CharEntry, keys[i].ToString());
            Button(rt, "Delete", Key(27), keyboard.Delete);
            Button(rt, "Clear", Key(28), keyboard.ClearAll);
            Button(rt, "Submit", Key(29), keyboard.SubmitEntry);
            rt.gameObject.SetActive(false);
            return keyboard;
        }

        static Button Button(Transform parent, string name, Vector2 position, UnityAction onClick)
        {
            var b = Control<Button>(parent, name, position, new Vector2(60, 40));
            if (onClick != null) UnityEventTools.AddPersistentListener(b.onClick, onClick);
            return b;
        }

        /// <summary>A control as the menus' buttons are built: sized and placed, an Image to press, and its label.</summary>
        static T Control<T>(Transform parent, string name, Vector2 position, Vector2 size) where T : Selectable
        {
            var go = Child(parent, name);
            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = size;
            rt.anchoredPosition = position;
            go.AddComponent<Image>();
            var control = go.AddComponent<T>();
            var label = Text(go.transform, "Label");
            label.text = name;
            label.rectTransform.sizeDelta = rt.sizeDelta;
            return control;
        }

        static void Set(object target, string field, object value)
        {
            var f = target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?? throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(target, value);
        }

        static T Delegate<T>(object target, string method) where T : System.Delegate =>
            (T)System.Delegate.CreateDelegate(typeof(T), target, method);
    }
}
