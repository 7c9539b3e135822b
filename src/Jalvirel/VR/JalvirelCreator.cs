/*
 * Builds the in-VR creation editor as a set of manager objects (containers, selection, drag
 * settings, container grabbing, tools and UI) under one parent object, then wires their events
 * together so that selecting, loading assets, loading a configuration or duplicating a container
 * updates the others. Each component sits in a serialized field behind a property whose getter
 * builds it on first read, either from an assigned prefab or as a new GameObject with the
 * component added, so reading a property can create objects. Awake sets the static Instance and
 * builds the UI so the main menu can be hooked. Start then places tool panels, attaches the menus
 * to the left controller, subscribes to events, starts a coroutine that may add a first container,
 * and equips the selector. UpdateContainers is the shared step that points the tools, the
 * selection manager and the grabber at the current container.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using Jalvirel.VR.Tools;

namespace Jalvirel.VR
{
    /// <summary>
    /// Owns every editor sub-object and is the only place in this class where their events are
    /// connected to each other. Because the getters build on demand, the order in which Awake,
    /// Start and the event handlers read properties decides when each object comes into existence.
    /// </summary>
    public class JalvirelCreator : JalvirelModule
    {
        /// <summary>
        /// Overwritten on every Awake, so with several creators in a scene it refers to whichever
        /// one woke last.
        /// </summary>
        public static JalvirelCreator Instance;

        #region Jalvirel Creator Parent
        /// <summary>
        /// Root transform that every manager, the tool manager and the UI are parented under;
        /// deactivating or destroying it affects them all at once.
        /// </summary>
        [SerializeField]protected Transform jalvirelCreatorParent;
        public Transform JalvirelCreatorParent
        {
            get
            {
                // Unity's overloaded null check also reports destroyed objects as null, so a
                // destroyed parent is rebuilt on the next read instead of being returned.
                if(jalvirelCreatorParent == null)
                {
                    SetupJalvirelCreatorParent();
                }
                return jalvirelCreatorParent;
            }
            set
            {
                jalvirelCreatorParent = value;
            }
        } 
        /// <summary>
        /// Creates an empty parent object under this component's transform, unless one is already
        /// assigned. On failure the exception is logged and the field stays null, so the getter
        /// then returns null.
        /// </summary>
        public void SetupJalvirelCreatorParent()
        {
            if(jalvirelCreatorParent != null) return;
            
            try
            {
                GameObject jalvirelCreatorParentGameObject = new GameObject("Jalvirel Creator");
                jalvirelCreatorParent = jalvirelCreatorParentGameObject.transform;
                // SetParent keeps the world pose by default, so the new object stays at the world
                // origin rather than taking this object's position.
                jalvirelCreatorParent.SetParent(transform);
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Jalvirel Creator Parent", gameObject);
            }
        }
        #endregion


        #region Container Management
        /// <summary>
        /// Built in code rather than from a prefab, so it starts with default settings; Start
        /// assigns its container prefab and UI afterwards.
        /// </summary>
        [SerializeField]protected JalvirelCreatorContainerManager containerManager;
        public JalvirelCreatorContainerManager ContainerManager
        {
            get
            {
                if(containerManager == null)
                {
                    SetupContainerManager();
                }
                return containerManager;
            }
            set
            {
                containerManager = value;
            }
        }
        /// <summary>
        /// Adds a container manager component to a new GameObject under the creator parent; does
        /// nothing if a manager is already assigned, and logs any failure, leaving the field null.
        /// </summary>
        public void SetupContainerManager()
        {
            if(containerManager != null) return;
            
            try
            {
                GameObject containerManagerGameObject = new GameObject("Jalvirel Creator Container Manager");
                // Reading JalvirelCreatorParent here builds the parent first if it does not exist
                // yet.
                containerManagerGameObject.transform.SetParent(JalvirelCreatorParent);
                containerManager = containerManagerGameObject.AddComponent<JalvirelCreatorContainerManager>();
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Container Manager", gameObject);
            }
        }
        #endregion

        #region Selection Management
        /// <summary>
        /// Must be assigned in the inspector and carry a JalvirelCreatorSelectionManager component.
        /// If it is missing, Instantiate throws, and the exception is caught and logged.
        /// </summary>
        public GameObject JalvirelCreatorSelectionManagerPrefab;
        [SerializeField]protected JalvirelCreatorSelectionManager selectionManager;
        public JalvirelCreatorSelectionManager SelectionManager
        {
            get
            {
                if(selectionManager == null)
                {
                    SetupSelectionManager();
                }
                return selectionManager;
            }
            set
            {
                selectionManager = value;
            }
        }
        /// <summary>
        /// Instantiates the selection manager prefab under the creator parent. It is built from a
        /// prefab, unlike the container manager, so the prefab's own settings and children come
        /// with it.
        /// </summary>
        public void SetupSelectionManager()
        {
            if(selectionManager != null) return;

            try
            {
                GameObject selectionManagerGameObject = Instantiate<GameObject>(JalvirelCreatorSelectionManagerPrefab);
                selectionManagerGameObject.name = "Jalvirel Creator Selection Manager";
                selectionManagerGameObject.transform.SetParent(JalvirelCreatorParent);
                // GetComponent returns null when the prefab lacks the component, and the getter
                // then keeps returning null, trying again on each read.
                selectionManager = selectionManagerGameObject.GetComponent<JalvirelCreatorSelectionManager>();
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Selection Manager", gameObject);
            }
        }
        #endregion

        #region Drag Manager



        /// <summary>
        /// Must be assigned and carry a JalvirelCreatorDragManager; the drag manager's limit
        /// settings and its menu panel are read from it in Start and on every selection.
        /// </summary>
        public GameObject JalvirelCreatorDragManagerPrefab;
        [SerializeField]protected JalvirelCreatorDragManager dragManager;
        public JalvirelCreatorDragManager DragManager
        {
            get
            {
                if(dragManager == null)
                {
                    SetupDragManager();
                }
                return dragManager;
            }
            set
            {
                dragManager = value;
            }
        }
         
        /// <summary>
        /// Instantiates the drag manager prefab under the creator parent. Same guard and logging as
        /// the other setup methods: an existing instance is kept, and failures leave the field
        /// null.
        /// </summary>
        public void SetupDragManager()
        {
            if(dragManager != null) return;

            try
            {
                GameObject dragManagerGameObject =  Instantiate<GameObject>(JalvirelCreatorDragManagerPrefab);
                dragManagerGameObject.name = "Jalvirel Creator Drag Manager";
                dragManagerGameObject.transform.SetParent(JalvirelCreatorParent);
                dragManager = dragManagerGameObject.GetComponent<JalvirelCreatorDragManager>();
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Drag Manager", gameObject);
            }
        }
        #endregion

        #region Container Grabber
        /// <summary>
        /// Moves the current container when grabbed: Start gives it both controller transforms, and
        /// UpdateContainers sets the transform it grabs.
        /// </summary>
        [SerializeField]protected Tools.Grabber containerGrabber;
        public Tools.Grabber ContainerGrabber
        {
            get
            {
                if(containerGrabber == null)
                {
                    SetupContainerGrabber();
                }
                return containerGrabber;
            }
            set
            {
                containerGrabber = value;
            }
        }

        /// <summary>
        /// Builds the grabber as a new GameObject with the component added under the creator
        /// parent; the grabbed transform stays unset until UpdateContainers runs.
        /// </summary>
        public void SetupContainerGrabber()
        {
            if(containerGrabber != null) return;
            
            try
            {
                GameObject containerGrabberGameObject = new GameObject("Jalvirel Creator Container Grabber");
                containerGrabberGameObject.transform.SetParent(JalvirelCreatorParent);
                containerGrabber = containerGrabberGameObject.AddComponent<Tools.Grabber>();
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Container Grabber", gameObject);
            }
        }
        #endregion
        #region Tools

        #region Container Prefab
        /// <summary>
        /// Handed to the container manager in Start, before any container can be added by the
        /// startup coroutine.
        /// </summary>
        public GameObject JalvirelCreatorContainerPrefab;
        #endregion

        #region Jalvirel Creator UI
        /// <summary>
        /// Source of the UI built in Awake; the main menu, container and selected-object panels
        /// Start uses all come from it.
        /// </summary>
        public GameObject JalvirelCreatorUIPrefab;
        #endregion

        #region Tool Manager
        /// <summary>
        /// Each tool prefab is instantiated under the tool manager's transform by its own setup
        /// method and must carry the widget type of the matching field below.
        /// </summary>
        public GameObject MultiplayerToolPrefab;
        public GameObject SelectorToolPrefab;
        public GameObject LinesToolPrefab;
        public GameObject ShapesToolPrefab;
        public GameObject TagsToolPrefab;
        public GameObject AssetsToolPrefab;
        public GameObject MaterialsToolPrefab;
        public GameObject UtilitiesToolPrefab;
        public GameObject SaverToolPrefab;
        /// <summary>
        /// Created in code; every tool setup method reads ToolManager, so building any tool also
        /// builds the tool manager first.
        /// </summary>
        [SerializeField]protected Tools.JalvirelCreatorToolManager toolManager;
        [SerializeField]protected Tools.JalvirelMultiplayerWidget multiplayerTool;
        [SerializeField]protected Tools.JalvirelSelectorWidget selectorTool;
        [SerializeField]protected Tools.JalvirelLinesWidget linesTool;
        [SerializeField]protected Tools.JalvirelShapesWidget shapesTool;
        [SerializeField]protected Tools.JalvirelTagsWidget tagsTool;
        [SerializeField]protected Tools.JalvirelAssetsWidget assetsTool;
        [SerializeField]protected Tools.JalvirelMaterialsPainterWidget materialsTool;
        [SerializeField]protected Tools.JalvirelTapeMeasureUtility utilitiesTool;
        [SerializeField]protected Jalvirel.Widgets.JalvirelConfigurationSaverWidget saverTool;
        public Tools.JalvirelCreatorToolManager ToolManager
        {
            get
            {
                if(toolManager == null)
                {
                    SetupToolManager();
                }
                return toolManager;
            }
            set
            {
                toolManager = value;
            }
        }
        /// <summary>
        /// Adds the tool manager component to a new GameObject under the creator parent. The tool
        /// objects are later parented under this transform, not under the creator parent directly.
        /// </summary>
        public void SetupToolManager()
        {
            if(toolManager != null) return;
            
            try
            {
                GameObject toolManagerGameObject = new GameObject("Jalvirel Creator Tool Manager");
                toolManagerGameObject.transform.SetParent(JalvirelCreatorParent);
                toolManager = toolManagerGameObject.AddComponent<Tools.JalvirelCreatorToolManager>();
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Tool Manager", gameObject);
            }
        }

        public Tools.JalvirelMultiplayerWidget MultiplayerTool
        {
            get
            {
                if(multiplayerTool == null)
                {
                    SetupMultiplayerTool();
                }
                return multiplayerTool;
            }
            set
            {
                multiplayerTool = value;
            }
        }
        /// <summary>
        /// Instantiates the multiplayer widget under the tool manager and registers it there, so
        /// that EquipMultiplayer in SelectTool has a widget to act on.
        /// </summary>
        public void SetupMultiplayerTool()
        {
            if(multiplayerTool != null) return;

            try
            {
                GameObject multiplayerGameObject = Instantiate<GameObject>(MultiplayerToolPrefab);
                multiplayerGameObject.name = "Multiplayer";
                multiplayerGameObject.transform.SetParent(ToolManager.transform);
                multiplayerTool = multiplayerGameObject.GetComponent<Tools.JalvirelMultiplayerWidget>();
                // Reading MultiplayerTool here returns the field just set, because it is no longer
                // null.
                ToolManager.MultiplayerTool = MultiplayerTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Multiplayer Tool", gameObject);
            }
        }

        public Tools.JalvirelSelectorWidget SelectorTool
        {
            get
            {
                if(selectorTool == null)
                {
                    SetupSelectorTool();
                }
                return selectorTool;
            }
            set
            {
                selectorTool = value;
            }
        }
        /// <summary>
        /// Same pattern as the multiplayer tool: instantiate under the tool manager, take the
        /// widget component, register it on the manager.
        /// </summary>
        public void SetupSelectorTool()
        {
            if(selectorTool != null) return;
            
            try
            {
                GameObject selectorGameObject = Instantiate<GameObject>(SelectorToolPrefab);
                selectorGameObject.name = "Selector";
                selectorGameObject.transform.SetParent(ToolManager.transform);
                selectorTool = selectorGameObject.GetComponent<Tools.JalvirelSelectorWidget>();
                ToolManager.SelectorTool = SelectorTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Selector Tool", gameObject);
            }
        }
        public Tools.JalvirelLinesWidget LinesTool
        {
            get
            {
                if(linesTool == null)
                {
                    SetupLinesTool();
                }
                return linesTool;
            }
            set
            {
                linesTool = value;
            }
        }
        /// <summary>
        /// Instantiates the lines widget under the tool manager and registers it; its container is
        /// assigned later by UpdateContainers.
        /// </summary>
        public void SetupLinesTool()
        {
            if(linesTool != null) return;
            
            try
            {
                GameObject linesGameObject = Instantiate<GameObject>(LinesToolPrefab);
                linesGameObject.name = "Lines";
                linesGameObject.transform.SetParent(ToolManager.transform);
                linesTool = linesGameObject.GetComponent<Tools.JalvirelLinesWidget>();
                ToolManager.LinesTool = LinesTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Lines Tool", gameObject);
            }
        }
        public Tools.JalvirelShapesWidget ShapesTool
        {
            get
            {
                if(shapesTool == null)
                {
                    SetupShapesTool();
                }
                return shapesTool;
            }
            set
            {
                shapesTool = value;
            }
        }
        /// <summary>
        /// Instantiates the shapes widget under the tool manager and registers it. Start later
        /// gives it the container parent and refreshes its pieces.
        /// </summary>
        public void SetupShapesTool()
        {
            if(shapesTool != null) return;
            
            try
            {
                GameObject shapesGameObject = Instantiate<GameObject>(ShapesToolPrefab);
                shapesGameObject.name = "Shapes";
                shapesGameObject.transform.SetParent(ToolManager.transform);
                shapesTool = shapesGameObject.GetComponent<Tools.JalvirelShapesWidget>();
                ToolManager.ShapesTool = ShapesTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Shapes Tool", gameObject);
            }
        }
        public Tools.JalvirelTagsWidget TagsTool
        {
            get
            {
                if(tagsTool == null)
                {
                    SetupTagsTool();
                }
                return tagsTool;
            }
            set
            {
                tagsTool = value;
            }
        }
        /// <summary>
        /// Instantiates the tags widget under the tool manager and registers it; UpdateContainers
        /// later tells it which container is its parent.
        /// </summary>
        public void SetupTagsTool()
        {
            if(tagsTool != null) return;
                        
            try
            {
                GameObject tagsGameObject = Instantiate<GameObject>(TagsToolPrefab);
                tagsGameObject.name = "Tags";
                tagsGameObject.transform.SetParent(ToolManager.transform);
                tagsTool = tagsGameObject.GetComponent<Tools.JalvirelTagsWidget>();

                ToolManager.TagsTool = TagsTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Tags Tool", gameObject);
            }
        }

        public Tools.JalvirelAssetsWidget AssetsTool
        {
            get
            {
                if(assetsTool == null)
                {
                    SetupAssetsTool();
                }
                return assetsTool;
            }
            set
            {
                assetsTool = value;
            }
        }
        /// <summary>
        /// Instantiates the assets widget under the tool manager and registers it; Start subscribes
        /// to its selection and asset-loaded events.
        /// </summary>
        public void SetupAssetsTool()
        {

            if(assetsTool != null) return;
            
            try
            {
                GameObject assetsGameObject = Instantiate<GameObject>(AssetsToolPrefab);
                assetsGameObject.name = "Assets";
                assetsGameObject.transform.SetParent(ToolManager.transform);
                assetsTool = assetsGameObject.GetComponent<Tools.JalvirelAssetsWidget>();
                ToolManager.AssetsTool = AssetsTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Assets Tool", gameObject);
            }
        }
        public Tools.JalvirelMaterialsPainterWidget MaterialsTool
        {
            get
            {
                if(materialsTool == null)
                {
                    SetupMaterialsTool();
                }
                return materialsTool;
            }
            set
            {
                materialsTool = value;
            }
        }
        /// <summary>
        /// Instantiates the materials painter widget under the tool manager and registers it. Only
        /// its selection event is used by this class.
        /// </summary>
        public void SetupMaterialsTool()
        {
            
            if(materialsTool != null) return;
            
            try
            {
                GameObject materialsGameObject = Instantiate<GameObject>(MaterialsToolPrefab);
                materialsGameObject.name = "Materials";
                materialsGameObject.transform.SetParent(ToolManager.transform);
                materialsTool = materialsGameObject.GetComponent<Tools.JalvirelMaterialsPainterWidget>();
                ToolManager.MaterialsTool = MaterialsTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Materials Tool", gameObject);
            }
        }
        public Tools.JalvirelTapeMeasureUtility UtilitiesTool
        {
            get
            {
                if(utilitiesTool == null)
                {
                    SetupUtilitiesTool();
                }
                return utilitiesTool;
            }
            set
            {
                utilitiesTool = value;
            }
        }
        /// <summary>
        /// The utilities slot holds a tape measure widget; it is instantiated and registered like
        /// the other tools.
        /// </summary>
        public void SetupUtilitiesTool()
        {
            if(utilitiesTool != null) return;
            
            try
            {
                GameObject utilitiesGameObject = Instantiate<GameObject>(UtilitiesToolPrefab);
                utilitiesGameObject.name = "Utilities";
                utilitiesGameObject.transform.SetParent(ToolManager.transform);
                utilitiesTool = utilitiesGameObject.GetComponent<Tools.JalvirelTapeMeasureUtility>();
                ToolManager.UtilitiesTool = UtilitiesTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Utilities Tool", gameObject);
            }
        }
        public Jalvirel.Widgets.JalvirelConfigurationSaverWidget SaverTool
        {
            get
            {
                if(saverTool == null)
                {
                    SetupSaverTool();
                }
                return saverTool;
            }
            set
            {
                saverTool = value;
            }
        }
        /// <summary>
        /// The saver widget lives in the Jalvirel.Widgets namespace rather than Tools, but it is
        /// instantiated and registered the same way; its configuration-loaded event drives
        /// RefreshScene.
        /// </summary>
        public void SetupSaverTool()
        {
            if(saverTool != null) return;
            
            try
            {
                GameObject saverGameObject = Instantiate<GameObject>(SaverToolPrefab);
                saverGameObject.name = "Saver";
                saverGameObject.transform.SetParent(ToolManager.transform);
                saverTool = saverGameObject.GetComponent<Jalvirel.Widgets.JalvirelConfigurationSaverWidget>();
                ToolManager.SaverTool = SaverTool;
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Saver Tool", gameObject);
            }
        }

        #endregion
        #endregion

        #region Set Tool Panels
        /// <summary>
        /// Moves a tool panel into a menu panel and resets its local transform, so the panel lines
        /// up with the menu panel whatever pose it had before.
        /// </summary>
        private void SetupPanel(RectTransform panel, Transform parent)
        {
            panel.SetParent(parent);
            panel.localScale = new Vector3(1,1,1);
            panel.localPosition = new Vector3(0,0,0);
            panel.localEulerAngles = new Vector3(0,0,0);
            // A zero sizeDelta makes the panel match its parent's size only when its anchors
            // stretch to the parent; the anchors are left as the panel already has them.
            panel.sizeDelta = new Vector2(0,0);
        }
        #endregion

        #region Controller Variables
        /// <summary>
        /// Filled in Start from the VR controller input module. They stay null when that module has
        /// no instance, and then the menus below are moved to the scene root.
        /// </summary>
        private Transform LeftController;
        private Transform RightController;
        #endregion

        #region Jalvirel Creator UI
        /// <summary>
        /// Built in Awake, because the main menu event must be hooked before OnEnable and Start
        /// run.
        /// </summary>
        [SerializeField]protected JalvirelCreatorUI ui;
        public JalvirelCreatorUI UI
        {
            get
            {
                if(ui == null)
                {
                    SetupJalvirelCreatorUI();
                }
                return ui;
            }
            set
            {
                ui = value;
            }
        }
        /// <summary>
        /// Instantiates the UI prefab under the creator parent. If this fails, the UI stays null,
        /// and OnEnable then disables the creator.
        /// </summary>
        public void SetupJalvirelCreatorUI()
        {
            if(ui != null) return;
            
            try
            {
                GameObject uiGameObject = Instantiate<GameObject>(JalvirelCreatorUIPrefab);
                uiGameObject.name = "Jalvirel Creator UI";
                uiGameObject.transform.SetParent(JalvirelCreatorParent);                
                ui = uiGameObject.GetComponent<JalvirelCreatorUI>();
            }
            catch(Exception ex)
            {
                JalvirelDebug.LogException(ex, "Couldn't create the Jalvirel Creator UI", gameObject);
            }
        }
        #endregion

        #region Setup Events
        void Awake()
        {
             // Set before anything else, so code run while the UI is being built can already find
             // this instance.
             Instance = this;
             // Reading UI here builds the UI and, with it, the creator parent, so both exist
             // before OnEnable checks them.
             UI.MainMenu.OnMenuItemSelected += SelectTool;
        }
        /// <summary>
        /// Runs after every Awake and OnEnable, so the UI already exists. Reading each tool
        /// property here instantiates the tool prefabs on first use.
        /// </summary>
        public override void Start()
        {
            base.Start();

            // The input module is a generic singleton; its left and right controller transforms
            // become the anchor for the menus and the grabber.
            if(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance != null)
            {
                LeftController = JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.LeftHandController.Transform;
                RightController = JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.RightHandController.Transform;
            }


            //setup the panels
            foreach(RectTransform panel in MultiplayerTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuMultiplayerPanel.transform);
            }
            foreach(RectTransform panel in SelectorTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuSelectorPanel.transform);
            }
            foreach(RectTransform panel in LinesTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuLinesPanel.transform);
            }
            foreach(RectTransform panel in ShapesTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuShapesPanel.transform);
            }
            foreach(RectTransform panel in TagsTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuTagsPanel.transform);
            }
            foreach(RectTransform panel in UtilitiesTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuUtilitiesPanel.transform);
            }
            foreach(RectTransform panel in AssetsTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuAssetsPanel.transform);
            }
            foreach(RectTransform panel in MaterialsTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuMaterialsPanel.transform);
            }
            foreach(RectTransform panel in SaverTool.GetPanels())
            {
                SetupPanel(panel, UI.MainMenu.JalvirelCreatorUIMainMenuSaverPanel.transform);
            }
            // The drag manager's settings panel goes into the Settings menu panel, which
            // SelectTool shows for Tool.Settings instead of equipping a tool.
            SetupPanel(DragManager.DragManagerMenuPanel, UI.MainMenu.JalvirelCreatorUIMainMenuSettingsPanel.transform);

            //attach the menus to the left controller
            UI.MainMenu.transform.SetParent(LeftController);
            // The position is reset after reparenting because SetParent keeps the world position,
            // which would leave the menu offset from the controller; rotation and scale are left
            // as they are.
            UI.MainMenu.transform.localPosition = Vector3.zero;

            UI.Containers.transform.SetParent(LeftController);
            UI.Containers.transform.localPosition = Vector3.zero;

            UI.SelectedObject.transform.SetParent(LeftController);
            UI.SelectedObject.transform.localPosition = Vector3.zero;

            //Container Grabber//
            //*****************//
            ContainerGrabber.LeftGrabber = LeftController;
            // Both hands are given to the grabber, but it only gets a grabbed transform once
            // UpdateContainers runs.
            ContainerGrabber.RightGrabber = RightController;

            //Container Manager//
            //*****************//
            //Container Prefab
            ContainerManager.ContainerPrefab = JalvirelCreatorContainerPrefab;
            // The prefab is set before the event handlers and before the coroutine can call
            // AddContainer. UpdateContainers is subscribed so that changing the current container
            // retargets every tool.
            ContainerManager.OnSelectedContainerChanged += UpdateContainers;
            ContainerManager.OnContainerDuplicated += ContainerDuplicated;
            ContainerManager.ContainersUI = UI.Containers;
            // Called only after ContainersUI is assigned, since the events being set up belong to
            // that UI.
            ContainerManager.SetupUIEvents();

            //Selection Manager//
            //*****************//
            //Selected Object UI//
            SelectionManager.SelectedObjectUI = UI.SelectedObject; 

            //Selector//
            //******************//
            SelectorTool.OnObjectSelected += SelectObject;
            SelectorTool.OnObjectUnSelected += UnSelectObject;

            //Shapes Tool//
            //******************//
            ShapesTool.OnObjectSelected += SelectObject;
            ShapesTool.OnObjectUnSelected += UnSelectObject;
            // Must be set before RefreshPieces, which refreshes the pieces under this parent.
            ShapesTool.JalvirelCreatorContainerParent = ContainerManager.ContainerParent;
            ShapesTool.RefreshPieces();

            // The assets tool reports selections, but no unselect handler is attached to it;
            // OnAssetLoaded retargets the tools through AssetsUpdated.
            AssetsTool.OnObjectSelected += SelectObject;
            AssetsTool.OnAssetLoaded += AssetsUpdated;

            // The materials tool also has only its selection event connected.
            MaterialsTool.OnObjectSelected += SelectObject;


            // Loading a saved configuration refreshes the containers and the shapes pieces but
            // does not call UpdateContainers.
            SaverTool.OnConfigurationLoaded += RefreshScene;

            // The coroutine is handed to a Task object instead of StartCoroutine; because its
            // first step yields a frame, SelectTool below runs before any container is added.
            new Task(DetermineIfContainerShouldBeAdded(),true);

            //Tool Manager//
            //************//
            SelectTool(Tool.Selector);
            
        }

        /// <summary>
        /// Decides whether this client should create a first container. Offline it always refreshes
        /// and ensures one container exists. Online it waits for the avatar list and only acts when
        /// this client is alone, for example a count of 1 adds a container when none exist, while a
        /// count of 3 adds nothing.
        /// </summary>
        private System.Collections.IEnumerator DetermineIfContainerShouldBeAdded () {
            // Waits one frame so the rest of Start and other components' Start calls finish first.
            yield return null;
            if (MSNetwork.IsOnline)
            {
                Debug.Log("Online! Waiting for avatar list...");
                //if multiplayer, check the avatar list to see if its more than me
                yield return new WaitUntil(() => MSNetwork.avatarList != null);
                // One further frame after the list appears, before its count is read.
                yield return null;
                Debug.Log("There are " + MSNetwork.avatarList.Count + " Avatars in the room.");
                // A count of 0 or 1 is treated as being alone in the room.
                if (MSNetwork.avatarList.Count <= 1)
                {
                    Debug.Log("You are the only avatar in the room. Avatar list count = " + MSNetwork.avatarList.Count);

                    ContainerManager.RefreshContainers();
                    if (ContainerManager.Containers.Count == 0)
                    {
                        Debug.Log("There are no containers. Add and Update Containers.");
                        ContainerManager.AddContainer();
                        // Online, UpdateContainers runs only when a container was just added here;
                        // otherwise the tools are retargeted later, for example through
                        // AssetsUpdated or the container-changed event.
                        UpdateContainers(false);
                    }
                }
                else{
                    Debug.Log("There are " + MSNetwork.avatarList.Count + " avatar(s) in this room. Do not add a container.");

                }
            }
            else
            {
                // The offline branch calls UpdateContainers even when containers already existed,
                // so the tools always get a current container.
                Debug.Log("Not online. Refresh, Add and Update Container");

                ContainerManager.RefreshContainers();
                if (ContainerManager.Containers.Count == 0)
                {
                    ContainerManager.AddContainer();
                }
                // clearSelection is false, so no selection exists yet to be cleared.
                UpdateContainers(false);
            }
        }
        #endregion

        #region Update Containers
        /// <summary>
        /// Runs after Awake and before Start. It guards against a failed UI build by disabling the
        /// component, which also keeps Start from running.
        /// </summary>
        public override void OnEnable()
        {
            // The UI getter tries to build the UI again before this check, so null here means the
            // prefab could not produce a JalvirelCreatorUI.
            if (UI == null)
            {
                JalvirelDebug.LogError("UI is not set for JalvirelCreator.  JalvirelCreator will not work.", gameObject);
                enabled = false;
                return;
            }


            //unequip all the tools//
            LinesTool.Unequip();
            // The widgets spell the method both Unequip and UnEquip. Each tool except the
            // multiplayer and selector tools is unequipped here, so only what SelectTool later
            // equips is active.
            ShapesTool.UnEquip();
            TagsTool.Unequip();
            AssetsTool.UnEquip();
            MaterialsTool.UnEquip();
            UtilitiesTool.UnEquip();
            SaverTool.UnEquip();

        }
        /// <summary>
        /// Deactivates the parent hierarchy first, then destroys it. Destroy cannot be used outside
        /// play mode, which is why edit mode takes the DestroyImmediate branch.
        /// </summary>
        public override void OnDestroy()
        {
            OnDisable();
            
            if(jalvirelCreatorParent != null)
            {
                if(Application.isPlaying)
                {
                    Destroy(jalvirelCreatorParent.gameObject);
                }
                else
                {
                    DestroyImmediate(jalvirelCreatorParent.gameObject);
                }
            }
        }
        /// <summary>
        /// Reads the field directly rather than the property, so disabling never creates a parent
        /// that does not exist yet.
        /// </summary>
        public override void OnDisable()
        {
            if(jalvirelCreatorParent != null)
            {
                // Deactivating the parent hides and stops every manager, tool and UI object under
                // it together.
                jalvirelCreatorParent.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Handler for a loaded configuration. The containers are refreshed first, then the
        /// selected piece is released before the pieces are refreshed against the new scene.
        /// </summary>
        private void RefreshScene()
        {
            ContainerManager.RefreshContainers();
            ShapesTool.UnSelectSelectedPiece();
            ShapesTool.RefreshPieces();
        }
        /// <summary>
        /// Points every container-dependent part at ContainerManager.CurrentContainer. Called with
        /// true when the selection should be dropped, for example after assets load, and with false
        /// at startup.
        /// </summary>
        private void UpdateContainers(bool clearSelection)
        {   
            // When no container is current, the first one in the list is made current; this relies
            // on at least one container existing, which the startup coroutine and AssetsUpdated
            // check before calling.
            if(ContainerManager.CurrentContainer == null) ContainerManager.SetSelectedContainer(ContainerManager.Containers[0].ContainerId, false);
            // The shapes piece is released before the general selection, so both tools agree that
            // nothing is selected.
            if(clearSelection)
            {
                ShapesTool.UnSelectSelectedPiece();
                SelectionManager.UnSelect();
            }

            // Each assignment below takes the same current container transform, so lines, shapes
            // scaling, selection, asset spawning, tags and grabbing all work on one container.
            LinesTool.JalvirelCreatorContainer = ContainerManager.CurrentContainer.transform;
            ShapesTool.ShapesTransformBox.ScalingObject = ContainerManager.CurrentContainer.transform;
            ShapesTool.JalvirelCreatorContainer = ContainerManager.CurrentContainer.transform;
            SelectionManager.JalvirelCreatorContainer = ContainerManager.CurrentContainer.transform;
            AssetsTool.ItemPanelController.SetItemButtonsIntantiatorParent(ContainerManager.CurrentContainer.transform);
            TagsTool.UpdateParentContainer(ContainerManager.CurrentContainer.transform);
            // After this, grabbing moves the whole current container.
            ContainerGrabber.GrabbedTransform = ContainerManager.CurrentContainer.transform; 
        }
        #endregion

        #region Update Selection
        /// <summary>
        /// Shared handler for the selector, shapes, assets and materials selection events. The
        /// container manager is updated from the object's transform first, then the object is
        /// selected, then its drag limits are refreshed from the current drag settings.
        /// </summary>
        private void SelectObject(GameObject go)
        {
            //different types of object can be selected//
            
            
            //Pieces//
            ContainerManager.SetSelectedContainerFromParent(go.transform);
            SelectionManager.Select(go);

            // Done on every selection, so changes made in the drag settings panel take effect the
            // next time an object is selected.
            UpdateDragableObject(go);
        }
        /// <summary>
        /// The object argument is not used; whatever is selected is released.
        /// </summary>
        private void UnSelectObject(GameObject go)
        {   
            SelectionManager.UnSelect();
        }
        #endregion

        #region Dragging
        /// <summary>
        /// Copies the drag manager's settings onto the object's limit components; objects without
        /// them are left alone.
        /// </summary>
        private void UpdateDragableObject(GameObject go)
        {
            JalvirelVRDraggableLimits draggableLimits = go.GetComponent<JalvirelVRDraggableLimits>();

            if(draggableLimits != null)
            {
                draggableLimits.useLocalAxes = DragManager.LimitUseLocalAxis;
                draggableLimits.limitPositionToGrid = DragManager.LimitPositionToGrid;
                draggableLimits.PositionGridSize = DragManager.LimitPositionGridSize;
                draggableLimits.LimitPositionUseLocalGrid = DragManager.LimitPositionUseLocalGrid;
                // Each boolean freeze flag maps to Freeze when true and Unlimited when false; for
                // example, LimitPositionFreezeY true with X and Z false allows movement only along
                // X and Z.
                draggableLimits.XAxisMoveMode = (DragManager.LimitPositionFreezeX) ? JalvirelVRDraggableLimits.AxisMode.Freeze : JalvirelVRDraggableLimits.AxisMode.Unlimited;
                draggableLimits.YAxisMoveMode = (DragManager.LimitPositionFreezeY) ? JalvirelVRDraggableLimits.AxisMode.Freeze : JalvirelVRDraggableLimits.AxisMode.Unlimited;
                draggableLimits.ZAxisMoveMode = (DragManager.LimitPositionFreezeZ) ? JalvirelVRDraggableLimits.AxisMode.Freeze : JalvirelVRDraggableLimits.AxisMode.Unlimited;

                // Rotation limits follow the same mapping as position, using the rotation grid
                // size and freeze flags.
                draggableLimits.limitRotationToGrid = DragManager.LimitRotationToGrid;
                draggableLimits.RotationGridSize = DragManager.LimitRotationGridSize;
                draggableLimits.LimitRotationUseLocalGrid = DragManager.LimitRotationUseLocalGrid;
                draggableLimits.XAxisRotateMode = (DragManager.LimitRotationFreezeX) ? JalvirelVRDraggableLimits.AxisMode.Freeze : JalvirelVRDraggableLimits.AxisMode.Unlimited;
                draggableLimits.YAxisRotateMode = (DragManager.LimitRotationFreezeY) ? JalvirelVRDraggableLimits.AxisMode.Freeze : JalvirelVRDraggableLimits.AxisMode.Unlimited;
                draggableLimits.ZAxisRotateMode = (DragManager.LimitRotationFreezeZ) ? JalvirelVRDraggableLimits.AxisMode.Freeze : JalvirelVRDraggableLimits.AxisMode.Unlimited;
            }

            JalvirelVRDraggableRaycastLimits raycastLimits = go.GetComponent<JalvirelVRDraggableRaycastLimits>();
            if(raycastLimits != null)
            {
                // The raycast limit component is switched on or off, not configured, by the drag
                // manager's setting.
                raycastLimits.enabled = DragManager.LimitPositionToRaycast;
            }

        }
        #endregion



        #region Container Management
        /// <summary>
        /// After a duplicate, the shapes tool re-reads its pieces so that pieces in the new
        /// container are known.
        /// </summary>
        private void ContainerDuplicated()
        {
            // The getter builds the tool if needed, so this is null only when the tool could not
            // be created.
            if (ShapesTool != null)
            {
                ShapesTool.RefreshPieces();
            }
        }
        #endregion

        #region Assets Management
        /// <summary>
        /// Handler for the assets tool's loaded event: clears the selection and retargets the tools
        /// at the current container.
        /// </summary>
        private void AssetsUpdated()
        {
            // Online the containers come after the avatar list, which can be after the bundles; adding them updates the tools.
            if (ContainerManager.Containers.Count == 0) return;
            UpdateContainers(true);
            SelectionManager.JalvirelCreatorContainer = ContainerManager.CurrentContainer.transform;
        }
        #endregion

        #region Tool Management
        /// <summary>
        /// Handler for main menu selections and the startup call. Everything is unequipped and the
        /// drag settings are hidden first, so at most one tool or the settings panel is active
        /// afterwards.
        /// </summary>
        private void SelectTool(Tool tool)
        {
            ToolManager.UnEquip();
            DragManager.HideDragSettingsUI();

            switch(tool)
            {
                case Tool.Multiplayer:
                    ToolManager.EquipMultiplayer();
                break;
                case Tool.Selector:
                    ToolManager.EquipSelector();
                break;
                case Tool.Lines:
                    ToolManager.EquipLines();
                break;
                case Tool.Shapes:
                    ToolManager.EquipShapes();
                break;
                case Tool.Tags:
                    ToolManager.EquipTags();
                break;
                case Tool.Assets:
                    ToolManager.EquipAssets();
                break;
                case Tool.Materials:
                    ToolManager.EquipMaterials();
                break;
                case Tool.Utilities:
                    ToolManager.EquipUtilities();
                break;
                // The load buttons are set up before the saver is equipped, so the list reflects
                // the saved configurations at the time the tool opens.
                case Tool.Saver:
                    SaverTool.SetupLoadButtons();
                    ToolManager.EquipSaver();
                break;
                // Settings equips no tool; it only shows the drag settings panel that Start placed
                // in the Settings menu panel.
                case Tool.Settings:
                    DragManager.ShowDragSettingsUI();
                break;
                // None and any unknown value leave every tool unequipped and the settings hidden.
                case Tool.None:
                default:
                break;
            }
        }
        #endregion
    }
}
