using JsonFx.Json;
using Jalvirel.Serialization;
using Jalvirel.VR;
using System.Linq;
using System;
using System.Diagnostics;
using Jalvirel.VR.Tools;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Jalvirel.Widgets
{
    /// <summary>
    ///  Save/Export the current state of all the content in the demo to a file on the local machine.
    ///  Can also be loaded by named file.
    /// </summary>
    [ExecuteInEditMode]
    public class JalvirelConfigurationSaverWidget : JalvirelComponent, IImerseCreatorToolUI
    {
        /// <summary>
        /// Callback
        /// </summary>
        public delegate void CallBack();
        /// <summary>
        /// Occurs when a configuration is loaded.
        /// </summary>
        public event ConfigurationLoadedEventHandler OnConfigurationLoaded = ()=>{ };

        /// <summary>
        /// What to do with the current save state while exporting.
        /// </summary>
        public  enum Mode
        {
            /// <summary>
            /// Save only changed items in the scene.
            /// </summary>
            SaveOnlyChangedItems,
            /// <summary>
            /// Save the current visible state of all the items in the scene.
            /// </summary>
            SaveStateOfAllChangeableItems
        }
        /// <summary>
        /// The UI mode.
        /// </summary>
        public enum UIMode
        {
            /// <summary>
            /// A default style UI.
            /// </summary>
            Basic,

            /// <summary>
            /// A custom UI.
            /// </summary>
            Custom
        }

        /// <summary>
        /// Occurs when the on load.
        /// </summary>
        public CallBack onLoad;
        /// <summary>
        /// The saver UI.
        /// </summary>
        public GameObject saverUI;
        /// <summary>
        /// The name of the default save file.
        /// </summary>
        public string defaultSaveFileName = "Scene Configuration.ims";

        /// <summary>
        /// Whether to save complete current item states at time of save.
        /// </summary>
        public Mode mode;
        /// <summary>
        /// The user mode.
        /// </summary>
        public UIMode ui_mode;

        /// <summary>
        /// The panels for the configurator.
        /// </summary>
        public RectTransform[] mainMenuUIPanels = new RectTransform[1];

        /// <summary>
        /// Indicates whether this instance is online - used for webGL.
        /// </summary>
        private bool ic_online;

        /// <summary>
        /// Sets whether this instance is online - used for webGL.
        /// </summary>
        public bool IC_Online
        {
            get
            {
                return ic_online;
            }

            set
            {
                // The setter writes through to the saver UI, so it throws if saver is still null;
                // SetupBasicSaverUI runs in Start, which is after OnEnable.
                ic_online = saver.Online = value;
            }
        }

        /// <summary>
        /// The dialog box deletion confirmation UI.
        /// </summary>
        // user interface element indicating the need to confirm deletion of a configuration file.
        public GameObject deleteDialogBox;

        /// <summary>
        /// Changes whether we are currently setting up the items in the scene - used when loading a save state.
        /// </summary>
        public static bool isLoading
        {
            // Backed by the scene manager's static flag, so every instance of this widget shares
            // the same loading state.
            get { return JalvirelSceneManager.IsLoadingScene; }
            set { JalvirelSceneManager.IsLoadingScene = value; }
        }

        /// <summary>
        /// Contains the serialized state of a new (blank) scene - used to revert to a new file state.
        /// </summary>
        private string SinglePlayerNewFile =  "{\"toggleModifications\":[{\"isOn\":true,\"guid\":\"d657ead2-4d15-476b-a29a-820ea17e7f28\"},{\"guid\":\"31aa5296-fb5f-4a76-9ced-0f29e181938e\"},],\"materialModifications\":[{\"serializedMaterial\":{\"materialName\":\"Sherwin_Williams_Spare_White_SW_6203 (Instance) (Instance)\",\"shaderName\":\"Standard\",\"propertyValues\":{\"_Color|C\":[\"FFFFFFFF\"],\"_MainTex|T\":[\"Sherwin_Williams_Spare_White_SW_6203\",0,0,1,1],\"_Cutoff|F\":[0.5],\"_Glossiness|F\":[0.5],\"_GlossMapScale|F\":[1],\"_SmoothnessTextureChannel|F\":[0],\"_Metallic|F\":[0],\"_MetallicGlossMap|T\":[\"PaintedWalls_MTL\",0,0,1,1],\"_SpecularHighlights|F\":[1],\"_GlossyReflections|F\":[1],\"_BumpScale|F\":[0],\"_BumpMap|T\":[],\"_Parallax|F\":[0.02],\"_ParallaxMap|T\":[],\"_OcclusionStrength|F\":[1],\"_OcclusionMap|T\":[],\"_EmissionColor|C\":[\"000000FF\"],\"_EmissionMap|T\":[],\"_DetailMask|T\":[],\"_DetailAlbedoMap|T\":[],\"_DetailNormalMapScale|F\":[1],\"_DetailNormalMap|T\":[],\"_UVSec|F\":[0],\"_Mode|F\":[0],\"_SrcBlend|F\":[1],\"_DstBlend|F\":[0],\"_ZWrite|F\":[1]},\"keywordValues\":{\"_EMISSION\":true,\"_METALLICGLOSSMAP\":true}},\"guid\":\"7abda2c2-313d-4706-8d9e-51e28721c37d\"}],\"createDestroyModifications\":[{\"targetIds\":[\"b40322f1-1431-4752-a358-2aa83448e546\"],\"cloneId\":\"3c4ba454-7718-4074-a5c5-dd3f2b703184\",\"parentId\":\"7d7d51e2-aa51-4753-95e7-b7cfc3ad1d75\",\"priority\":2,\"localPos\":{\"x\":0,\"y\":0,\"z\":0},\"localRot\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1},\"localScale\":{\"x\":1,\"y\":1,\"z\":1},\"childrenPathGuid_Dictionary\":{},\"guid\":\"3c4ba454-7718-4074-a5c5-dd3f2b703184\"}],\"transformModifications\":[{\"pos\":{\"x\":0,\"y\":0,\"z\":0},\"rot\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1},\"lScale\":{\"x\":1,\"y\":1,\"z\":1},\"guid\":\"3c4ba454-7718-4074-a5c5-dd3f2b703184\"},{\"pos\":{\"x\":-0.0673432648,\"y\":1.93501914,\"z\":2.15534735},\"rot\":{\"x\":-0.219732538,\"y\":0.108953185,\"z\":-0.0462430045,\"w\":0.96835345},\"lScale\":{\"x\":0.3,\"y\":0.299999952,\"z\":0.3},\"guid\":\"73026c25-fcac-4910-a795-5241e80f3bd6\"},{\"pos\":{\"x\":-341.0806,\"y\":-132.729218,\"z\":11.2184544},\"rot\":{\"x\":0.170628116,\"y\":-0.0903863162,\"z\":-0.0245006382,\"w\":0.9808752},\"lScale\":{\"x\":215.634689,\"y\":242.628891,\"z\":27.1053219},\"guid\":\"8527abd1-e205-48d3-84db-63166044a1c4\"},{\"pos\":{\"x\":0,\"y\":0,\"z\":0},\"rot\":{\"x\":-0.00132644176,\"y\":0.021291256,\"z\":-0.0014424324,\"w\":0.9997714},\"lScale\":{\"x\":1,\"y\":1,\"z\":1},\"guid\":\"4eb35f9d-fb69-40d1-a087-3c94d260e9d9\"}],\"textModifications\":[],\"lineModifications\":[],\"containerModifications\":[{\"containerNumber\":1,\"guid\":\"3c4ba454-7718-4074-a5c5-dd3f2b703184\"}],\"shapeModifications\":[]}";

        /// <summary>
        /// Used to add unserialized modifications back into the mix.
        /// </summary>
        private class SceneModifications
        {
            /// <summary>
            /// Gets the number of modifications found in this scene.
            /// </summary>
            public int ModificationsCount
            {
                get
                { 
                    // A total over all eight sets; used only for the log line in SerializeScene.
                    return toggleModifications.Count +
                        materialModifications.Count +
                        createDestroyModifications.Count +
                        transformModifications.Count +
                        textModifications.Count +
                        lineModifications.Count +
                        containerModifications.Count +
                        shapeModifications.Count; 
                }
            }

            /// <summary>
            /// Adds the modifications.
            /// </summary>
            /// <param name="updatedStates">Updated states.</param>
            public void AddModifications(IEnumerable<ItemState> updatedStates)
            {
                foreach (var state in updatedStates)
                {
                    AddModification(state);
                }
            }

            /// <summary>
            /// Adds the modification to the list of modifications in the save state.
            /// </summary>
            /// <param name="updatedState">Updated state.</param>
            public void AddModification(ItemState updatedState)
            {
                // A state matching none of these types is dropped without warning, so a new
                // ItemState subtype needs a branch here and a set below, or it is never saved.
                if (updatedState is CreateDestroyState)
                {
                    createDestroyModifications.Add(updatedState as CreateDestroyState);
                }
                else if (updatedState is ToggleState)
                {
                    toggleModifications.Add(updatedState as ToggleState);
                }
                else if (updatedState is MaterialState)
                {
                    materialModifications.Add(updatedState as MaterialState);
                }
                else if (updatedState is TransformState)
                {
                    transformModifications.Add(updatedState as TransformState);
                }
                else if (updatedState is TextState)
                {
                    textModifications.Add(updatedState as TextState);
                }
                else if (updatedState is LineState)
                {
                    lineModifications.Add(updatedState as LineState);
                }
                else if (updatedState is ContainerState)
                {
                    containerModifications.Add(updatedState as ContainerState);
                }
                else if (updatedState is ShapeState)
                {
                    shapeModifications.Add(updatedState as ShapeState);
                }
            }
            /// <summary>
            /// Adds all the serialized modifications back into the scene.
            /// </summary>
            public void ApplyModificationsBackToTargets()
            {
                UnityEngine.Debug.Log("Toggles: " + toggleModifications.Count +
                        " Material: " + materialModifications.Count +
                        " Create/Destroy: " + createDestroyModifications.Count +
                        " Transform: " + transformModifications.Count +
                        " Tag Text: " + textModifications.Count +
                        " LineState: " + lineModifications.Count +
                     " ContainerState: " + containerModifications.Count +
                        " ShapeState: " + shapeModifications.Count);

                // Collects every applied state so the scene manager's record of modifications
                // matches exactly what was loaded.
                var oldMods = new HashSet<ItemState>();

                // Create/destroy states are split so non-destroy ones run first and destroys run
                // last, after every other state has been applied.
                List<CreateDestroyState> destroyes = new List<CreateDestroyState>();
                List<CreateDestroyState> renames = new List<CreateDestroyState>();
                foreach (var cd in createDestroyModifications)
                {
                    if (cd.type == CreateDestroyState.CreateDestroyType.Destroy)
                    {
                        destroyes.Add(cd);
                    }
                    else
                    {
                        renames.Add(cd);
                    }
                }

                var communicator = FindObjectOfType<ICNetworkItemStateCommunicator>();
                // Lower priority runs first, so an item can be created before one that is parented
                // to it; the blank-scene data uses priority 2.
                foreach (var cd in renames.OrderBy(o => o.priority))
                {
                    oldMods.Add(cd);

                    cd.ApplyModificationBackToTarget();

                    if (communicator != null)
                    {
                        // Only runs when a network communicator exists in the scene; without one,
                        // clones are created locally but not networked.
                        new Task(communicator.FindCloneAndNetwork(cd.guid), true);
                    }
                }

                // Toggles, materials, transforms, text, lines, containers and shapes come after
                // creation, because their targets may be clones made above.
                foreach (var toggle in this.toggleModifications)
                {
                    oldMods.Add(toggle);
                    toggle.ApplyModificationBackToTarget();
                }
                foreach (var material in this.materialModifications)
                {
                    oldMods.Add(material);
                    material.ApplyModificationBackToTarget();
                }
                foreach (var transform in this.transformModifications)
                {
                    oldMods.Add(transform);
                    transform.ApplyModificationBackToTarget();
                }
                foreach (var tagText in this.textModifications)
                {
                    oldMods.Add(tagText);
                    tagText.ApplyModificationBackToTarget();
                }
                foreach (var line in this.lineModifications)
                {
                    oldMods.Add(line);
                    line.ApplyModificationBackToTarget();
                }

                foreach (var container in this.containerModifications)
                {
                    oldMods.Add(container);
                    container.ApplyModificationBackToTarget();
                }

                foreach (var shape in this.shapeModifications)
                {
                    oldMods.Add(shape);
                    shape.ApplyModificationBackToTarget();
                }

                // Destroys run last so every other state has already been applied before its
                // target is removed.
                foreach (var cd in destroyes)
                {
                    oldMods.Add(cd);
                    cd.ApplyModificationBackToTarget();
                }

                // Replaces the scene manager's modification set with what was just loaded, so a
                // save made right after loading reproduces this file.
                JalvirelSceneManager.Instance.SetSceneModifications(oldMods);
            }

            /// <summary>
            /// The toggle modifications.
            /// </summary>
            public HashSet<ToggleState> toggleModifications = new HashSet<ToggleState>();

            /// <summary>
            /// The material modifications.
            /// </summary>
            public HashSet<MaterialState> materialModifications = new HashSet<MaterialState>();

            /// <summary>
            ///  The create/destroy modifications.
            /// </summary>
            public HashSet<CreateDestroyState> createDestroyModifications = new HashSet<CreateDestroyState>();

            /// <summary>
            /// The transform modifications.
            /// </summary>
            public HashSet<TransformState> transformModifications = new HashSet<TransformState>();

            /// <summary>
            /// The tagText modifications.
            /// </summary>
            public HashSet<TextState> textModifications = new HashSet<TextState>();
            /// <summary>
            /// The line modifications.
            /// </summary>
            public HashSet<LineState> lineModifications = new HashSet<LineState>();
            /// <summary>
            /// The container modifications.
            /// </summary>
            public HashSet<ContainerState> containerModifications = new HashSet<ContainerState>();
            /// <summary>
            /// The shape modifications.
            /// </summary>
            public HashSet<ShapeState> shapeModifications = new HashSet<ShapeState>();
        }

        /// <summary>
        /// The name of the save file.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("userEnteredSaveFile")]
        public UnityEngine.UI.Text saveFileNameField;
        /// <summary>
        /// The load file buttons root.
        /// </summary>
        public Transform LoadFileButtonsRoot;
        /// <summary>
        /// The load file buttons root when online.
        /// </summary>
        public Transform LoadFileButtonsRoot_Online;
        /// <summary>
        /// The load file button prefab.
        /// </summary>
        public GameObject LoadFileButtonPrefab;
        /// <summary>
        /// The load file button prefab when online.
        /// </summary>
        public GameObject LoadFileButtonPrefab_Online;

        /// <summary>
        /// The saver UI.
        /// </summary>
        [SerializeField]
        private ConfigurationSaverUI saver;

        /// <summary>
        /// Raised when a configuration was saved online (file name, data).
        /// </summary>
        public GenericDelegate<string, string> OnConfigurationWasSaved;

        /// <summary>
        /// Raised when a configuration was loaded (file name, data).
        /// </summary>
        public GenericDelegate<string, string> OnConfigurationWasLoaded;

        /// <summary>
        /// Raised when an online configuration should be loaded (file name).
        /// </summary>
        public GenericDelegate<string> OnConfigurationToLoad;

        /// <summary>
        /// Raised when an online configuration was deleted (file name).
        /// </summary>
        public GenericDelegate<string> OnConfigurationWasDeleted;

        /// <summary>
        /// Raised to reset the scene data externally.
        /// </summary>
        public GenericDelegate OnConfigurationResetData;

        /// <summary>
        /// Raised to set the reset data externally (serialized scene).
        /// </summary>
        public GenericDelegate<string> OnConfigurationSetResetData;

        /// <summary>
        /// Raised to remove auto-loading of a data file.
        /// </summary>
        public GenericDelegate OnConfiguratioRemoveAutoLoad;

        /// <summary>
        /// Raised when a new item is created (guid).
        /// </summary>
        public GenericDelegate<string> OnCreateObject;

        /// <summary>
        /// List of saved configurations stored online - these are populated by the JalvirelNetworkFileAccessor script when used.
        /// </summary>
        public List<string> OnlineSavedConfigurations = new List<string>();


        /// <summary>
        /// Sets up the basic saver UI - make sure to call this when overriding the save/load UIs.
        /// </summary>
        public void SetupBasicSaverUI()
        {
            // With no saverUI assigned, the fields set in the inspector are kept as they are.
            if (saverUI != null)
            {
                saver = saverUI.GetComponent<ConfigurationSaverUI>();
                if (saver != null)
                {
                    saveFileNameField = saver.SaveFileNameField;
                    LoadFileButtonsRoot = saver.LoadFileButtonsRoot;
                    LoadFileButtonsRoot_Online = saver.LoadFileButtonsRoot_Online;
                }
            }
        }


        /// <summary>
        /// Unity.OnEnable - set up the load buttons.
        /// </summary>
        private void OnEnable()
        {
            // Runs before Start, so on the first enable this uses the inspector-assigned button
            // roots rather than those copied from saver.
            SetupLoadButtons();
        }

        /// <summary>
        /// Unity.Start - Sets up the basic UI.
        /// </summary>
        private void Start()
        {
            SetupBasicSaverUI();
        }

        /// <summary>
        /// Gets the save file directory - different for the Editor.
        /// </summary>
        public string saveFileDirectory
        {
            get
            {
                // In the Editor the folder sits next to Assets, for example Project/Scene
                // Configurations/; in a build it sits inside the data folder.
                return Application.dataPath + (Application.isEditor ? "/../" : "/") + "Scene Configurations/";
            }
        }

        /// <summary>
        /// Sets up the full, absolute path of the save directory.
        /// </summary>
        private void SetupFullSavePath()
        {
           
            // Does nothing if the folder already exists, so it is called before every local write.
            Directory.CreateDirectory(saveFileDirectory);
        }

        /// <summary>
        /// Raised to create a new item in the scene based upon a cloning action. 
        /// </summary>
        /// <param name="guid">The guid for the newly created item.</param>

        public void OnCreate( string guid)
        {
            if( OnCreateObject != null)
            {
                OnCreateObject(guid);
            }

           
          
        }

        /// <summary>
        /// Serializes the current scene to a string in JSON format.
        /// </summary>
        /// <returns>The scene serialized to the type in JalvirelSerializationManager.</returns>
        public string SerializeScene()
        {
            SceneModifications sceneModifications = new SceneModifications();


            // Full mode gathers the live state of every serializable action's targets, then adds
            // recorded scene modifications on top.
            if (mode == Mode.SaveStateOfAllChangeableItems)
            {
               

                var gameObjects = JalvirelSceneManager.Instance.GameObjectsInScene;

                foreach (var go in gameObjects)
                {
                    IActionOriginator[] actors = go.GetComponents<IActionOriginator>();
                    foreach (var actor in actors)
                    {
                        var actions = actor.GetActions();
                        foreach (var action in actions)
                        {
                            if (action != null)
                            {
                                // Create/destroy actions are skipped here; created items come only
                                // from the scene manager's recorded modifications below.
                                if (action.ActionType == typeof(JalvirelAction.CreateOrDestroy))
                                {
                                    continue;
                                }
                                if (action.CurrentAction.Data is ISerializableAction
                                    && (action.CurrentAction.Data as ISerializableAction).IsSerialized)
                        {
                            var currentStateOfAllTargets = (action.CurrentAction.Data as ISerializableAction).GetCurrentStateOfAllTargets();

                                    sceneModifications.AddModifications(
                                        currentStateOfAllTargets);

                                }
                            }
                        }
                    }
                }

                // Toggle and transform states are not taken from recorded modifications in this
                // mode; only the live action states above supply them.
                foreach( var mod in JalvirelSceneManager.Instance.GetSceneModifications())
                {
                    
                    
                    if (mod is CreateDestroyState)
                    {
                        sceneModifications.createDestroyModifications.Add(mod as CreateDestroyState);
                    }

                    if (mod is MaterialState)
                    {
                        sceneModifications.materialModifications.Add(mod as MaterialState);
                    }
                    
                    if (mod is TextState)
                    {
                        sceneModifications.textModifications.Add(mod as TextState);
                    }

                    if (mod is LineState)
                    {
                        sceneModifications.lineModifications.Add(mod as LineState);
                    }

                    if (mod is ContainerState)
                    {
                        sceneModifications.containerModifications.Add(mod as ContainerState);
                    }

                    if (mod is ShapeState)
                    {
                        sceneModifications.shapeModifications.Add(mod as ShapeState);
                    }

                }
            }
            else
            {
                // Changed-only mode saves just the recorded modifications, sorted by type.
                foreach (var mod in JalvirelSceneManager.Instance.GetSceneModifications())
                {
                    sceneModifications.AddModification(mod);
                }
            }


            JalvirelDebug.Log("Found " + sceneModifications.ModificationsCount + " state changes to save");
            // The private set field names become the JSON keys, so renaming a field breaks loading
            // of existing files.
            return JsonWriter.Serialize(sceneModifications);
        }

        /// <summary>
        /// Saves the file with splash screen.
        /// </summary>
        /// <param name="online">Whether this is web saving - false = desktop (local storage), else server.</param>
        public void SaveWithDialog(bool online)
        {
            StartCoroutine(waitThenSave(online));
        }
        IEnumerator waitThenSave(bool online)
        {
            JalvirelDialogBox.ShowPopup("Saving the scene...\n\n(This can take several seconds)");
            // Waits one frame so the popup is drawn before the blocking serialize and write.
            yield return null;
            try
            {
                SaveFile(online);
            }
            finally
            {
                JalvirelDialogBox.Close();
            }
        }

        /// <summary>
        /// Saves the current scene configuration to a file whose name is taken from the save file name field.
        /// </summary>
        /// <param name="online">Whether this is web saving - false = desktop (local storage), else server.</param>
        public void SaveFile( bool online)
        {
            // An empty text field gives an empty name; locally that becomes the file ".ims".
            string fileName =null;

            if( saveFileNameField != null)
            {
                fileName = saveFileNameField.text;
            }
            else
            {
                fileName = defaultSaveFileName;
            }
            
            string configFile = SerializeScene();




            JalvirelDebug.LogVerbose("Serializing scene changes to: " + saveFileDirectory + fileName + "\n" + configFile);

            if (!online)
            {
                // The extension is added only for local saves; online callbacks get the name as
                // typed.
                if (!fileName.EndsWith(".ims"))
                {
                    fileName += ".ims";
                }

                SetupFullSavePath();

                File.WriteAllText(saveFileDirectory + fileName, configFile);
            }
            else if (OnConfigurationWasSaved != null)
            {
                OnConfigurationWasSaved(fileName, configFile);
            }
            SetupLoadButtons();
        }

        /// <summary>
        /// Sets up the load buttons from the list of current saved files.
        /// </summary>
        public void SetupLoadButtons()
        {
            ClearLoadButtons();

            foreach (var file in SavedConfigurations)
            {
                // A file named "New~~~File.ims" never gets a load button.
                if( file.Replace(".ims", String.Empty) == "New~~~File" )
                {
                    continue;
                }

                JalvirelDebug.LogVerbose("Setting up button for save file: " + file);
                if (LoadFileButtonPrefab != null)
                {

                    GameObject loadButton = Instantiate(LoadFileButtonPrefab);
                    // If LoadFileButtonsRoot is null the button is left at the scene root.
                    loadButton.transform.SetParent(LoadFileButtonsRoot, false);
                    JalvirelConfigurationLoadButton button = loadButton.GetComponentInChildren<JalvirelConfigurationLoadButton>(true);
                    if (button == null)
                    {
                        JalvirelDebug.LogWarning("Couldn't find the configuration saver button script to set things up!  You may not be able to load files.");
                    }
                    else
                    {
                        // Buttons get the name without ".ims"; loading and deleting add it back.
                        button.Setup(this, file.Replace(".ims", String.Empty));
                    }
                }
            }

            // Online buttons are listed only when IC_Online is on, and they come from
            // OnlineSavedConfigurations, not the disk.
            if (IC_Online)
            {
                foreach (var file in OnlineSavedConfigurations)
                {
                    JalvirelDebug.LogVerbose("Setting up button for save file: " + file);
                    if (LoadFileButtonPrefab_Online != null)
                    {

                        GameObject loadButton = Instantiate(LoadFileButtonPrefab_Online);
                        loadButton.transform.SetParent(LoadFileButtonsRoot_Online, false);
                        JalvirelConfigurationLoadButton button = loadButton.GetComponentInChildren<JalvirelConfigurationLoadButton>(true);
                        if (button == null)
                        {
                            JalvirelDebug.LogWarning("Couldn't find the configuration saver button script to set things up!  You may not be able to load files.");
                            continue;
                        }
                        button.Setup(this, file);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the load buttons.
        /// </summary>
        public void ClearLoadButtons()
        {
            if(LoadFileButtonsRoot == null)
            {
                UnityEngine.Debug.LogWarning("HOLY COW!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }

            try
            {
                // A null root throws here, and the catch below only logs it, so no buttons are
                // cleared.
                foreach (var child in LoadFileButtonsRoot.GetAllImmediateChildren())
                {
                    // Buttons are destroyed now, not at the end of the frame, so the rebuild that
                    // follows does not sit beside old ones.
                    DestroyImmediate(child.gameObject);
                }

                if (IC_Online)
                {
                    foreach (var child in LoadFileButtonsRoot_Online.GetAllImmediateChildren())
                    {
                        DestroyImmediate(child.gameObject);
                    }
                }
            }

            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("EXCEPTION :::::::::::::::::: " + e);
               
            }

            


        }


        /// <summary>
        /// Given a file from the Basic UI, loads the configuration file 
        /// </summary>
        /// <param name="fileName">File name of scene configuration file.</param>
        /// 
        public void LoadOnlineFile(string fileName)
        {
            if (OnConfigurationToLoad != null)
            {
                OnConfigurationToLoad(fileName);
            }
        }

        /// <summary>
        /// This callback used to revert to a new scene file.
        /// </summary>
        /// <param name="fileName">File name - always NewFile</param>
        /// <param name="data">The actual state of the scene when load happened.</param>
        public void LoadResetFile(string fileName, string data)
        {
            // Load runs as a coroutine, so this callback fires before the scene is actually
            // applied.
            Load(fileName, data, false);

            if (OnConfigurationWasLoaded != null)
            {
                OnConfigurationWasLoaded(fileName, data);
            }
        }

        /// <summary>
        /// Gets the local file from the filename.
        /// </summary>
        /// <returns>The configuration data read from the file.</returns>
        /// <param name="fileName">Filename.</param>
        private string GetLocalFileFromFilename(string fileName)
        {

            try
            {
                // With no name, the first saved file is used; if there are none, the null name
                // throws below and null is returned.
                if (fileName == null)
                {
                    var configs = SavedConfigurations;
                    if (configs.Length > 0)
                    {
                        fileName = configs[0];
                    }
                }

                if (!fileName.EndsWith(".ims"))
                {
                    fileName += ".ims";
                }

                string fullPath = saveFileDirectory + fileName;
                if (!File.Exists(fullPath))
                {
                    UnityEngine.Debug.LogError("Can't load the saved configuration - the save file wasn't found at " + fullPath);
                    return null;
                }
                UnityEngine.Debug.Log("Found file and returning");
                return File.ReadAllText(fullPath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }

            return null; 
        }

        /// <summary>
        /// Loads the specified fileName.  Does nothing if the file is not found. Seperated from the json parsing..
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="data">The data from the online loading.</param>
        /// <param name="newFileOffline">Whether the desktop should load the new file - used for webGL.</param>
        public void Load(string fileName, string data = null, bool newFileOffline = false)
        {
            StartCoroutine(waitThenLoad(fileName, data, newFileOffline));
        }
        IEnumerator waitThenLoad(string fileName, string data, bool newFileOffline)
        {
            JalvirelDialogBox.ShowPopup("Loading the file...\n\n(This can take several seconds)");
            // The flag stays set until LoadFromJson finishes; if the load fails before then it is
            // never cleared.
            isLoading = true;
           

            // Waits until the end of the frame so the popup is drawn before the blocking file
            // read.
            yield return new WaitForEndOfFrame();

            LoadFromFile(fileName, data, newFileOffline);

            // Runs when the load is started, not when it finishes; OnConfigurationLoaded marks
            // completion.
            if (onLoad != null)
                onLoad();

            JalvirelDialogBox.Close();
        }

        /// <summary>
        /// Given a file name of a scene configuration, loads the configuration file 
        /// </summary>
        /// <param name="fileName">Scene configuration file.</param>
        /// <param name="data">The data from the online loading.</param>
        /// <param name="newFileOffline">Whether the desktop should load the new file - used for webGL.</param>
        public void LoadFromFile(string fileName, string data, bool newFileOffline)
        {
           
            SetupLoadButtons();

            try
            {
                string json = data;
                if (json == null)
                {
                    // With no name and no saved files, fileName stays null and the EndsWith call
                    // throws into the catch below.
                    if (fileName == null)
                    {
                        var configs = SavedConfigurations;
                        if (configs.Length > 0)
                        {
                            fileName = configs[0];
                        }
                    }

                    if (!fileName.EndsWith(".ims"))
                    {
                        fileName += ".ims";
                    }

                    string fullPath = saveFileDirectory + fileName;
                    if (!File.Exists(fullPath))
                    {
                        UnityEngine.Debug.LogError("Can't load the saved configuration - the save file wasn't found at " + fullPath);
                        isLoading = false;
                        return;
                    }

                    JalvirelDebug.Log("Loading saved scene configuration: " + fullPath);
                    json = File.ReadAllText(fullPath);

                    if( OnConfigurationWasLoaded != null)
                    {
                        OnConfigurationWasLoaded(fileName, json);
                    }
                }
                else
                {
                    // Online data without newFileOffline is applied but does not raise
                    // OnConfigurationWasLoaded.
                    if (newFileOffline)
                    {
                        json = data;
                        if (OnConfigurationWasLoaded != null)
                        {
                            OnConfigurationWasLoaded("NewFile", json);
                        }
                    }
                }

                // Applies in a separate task, so this method and its caller return before the
                // scene changes.
                var l = new Task(LoadFromJson(json), true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);

            }

           

            
        }

        /// <summary>
        /// Loads the serialized data from the specified fileName in JSON format.
        /// </summary>
        /// <returns>The coroutine IEnumerator.</returns>
        /// <param name="json">Json data to load.</param>
        public IEnumerator LoadFromJson(string json)
        {
             // Removes previously created items before the new state goes in.
             JalvirelSceneManager.Instance.DestroyNonSavedCreatedGameObjects();
             JalvirelSerializationManager.Instance.ClearFailedItemStates();

            JalvirelCreator.Instance.ToolManager.UnEquip();

           

            
            // The tool is unequipped again after the wait, in case one was equipped during it.
            yield return new WaitForSeconds(2);
            JalvirelCreator.Instance.ToolManager.UnEquip();

            
            var timer = new Stopwatch();

            timer.Start();
            // A parse failure throws inside this coroutine, so isLoading stays true and
            // OnConfigurationLoaded is not raised.
            var mod = JsonReader.Deserialize<SceneModifications>(json);
            long time1 = timer.ElapsedMilliseconds;
            mod.ApplyModificationsBackToTargets();
            timer.Stop();

            JalvirelDebug.LogVerbose("Loading took " + time1 + " (Deserializing), then " + (timer.ElapsedMilliseconds - time1) + " (Applying)");
            
            isLoading = false;
            yield return null;

            if( OnConfigurationLoaded != null )
            {
                OnConfigurationLoaded();
            }
        }

        /// <summary>
        /// Opens the delete dialog box.  Handles missing dialog box without query user.
        /// </summary>
        /// <param name="fileName">The filename from which to delete.</param>
        /// <param name="online">Whether this is a web session.</param>
        /// 
        public void OpenDeleteDialog(string fileName , bool online = false )
        {
            UnityEngine.Debug.Log("Deleting file? " + fileName);
            if (deleteDialogBox != null)
            {
                deleteDialogBox.gameObject.SetActive(true);

                foreach (Transform  c in deleteDialogBox.transform)
                {
                    if(c.name == "DeleteButton")
                    {
                        c.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                        // Old listeners are removed first so a click deletes only the file most
                        // recently offered.
                        c.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => Delete(fileName, online));
                    }
                }
            }
            else
            {
                // With no dialog the file is deleted at once, without asking.
                Delete(fileName, online);
            }
        }


        /// <summary>
        /// Deletes the specified fileName.  Does nothing if the file is not found.
        /// </summary>
        /// <param name="fileName">Scene configuration file to remove.</param>
        /// <param name="online">Handles online removal of the file from the web server if webGL.</param> 
        public void Delete(string fileName, bool online = false)
        {
            UnityEngine.Debug.Log("Deleting file: " + fileName);

            if (deleteDialogBox != null)
            {
                deleteDialogBox.gameObject.SetActive(false);
            }

            if (!online)
            {


                // Local deletion mirrors how saving names files, so a name shown without ".ims"
                // still matches.
                if (!fileName.EndsWith(".ims"))
                {
                    fileName += ".ims";
                }

                string fullPath = saveFileDirectory + fileName;
                if (!File.Exists(fullPath))
                {
                    UnityEngine.Debug.LogError("Can't delete the saved configuration - the save file wasn't found at " + fullPath);
                    return;
                }

                File.Delete(fullPath);
            }
            else if (OnConfigurationWasDeleted!= null)
            {
                OnConfigurationWasDeleted(fileName);
            }

            SetupLoadButtons();
        }

        /// <summary>
        /// Loads a data file representing a blank (new) scenario.
        /// Can also invoke an external callback to reset the scene data.
        /// </summary>
        public void NewFile()
        {
            if (OnConfigurationResetData != null)
            {
                OnConfigurationResetData();
            }
            else
            {
                // Uses the built-in blank-scene JSON and raises OnConfigurationWasLoaded with
                // "NewFile".
                Load("NewFile", SinglePlayerNewFile, true);
            }
        }

        /// <summary>
        /// Callback to set a new data file.
        /// </summary>
        public void SetNewFile()
        {
            if (OnConfigurationSetResetData != null)
            {
                OnConfigurationSetResetData(SerializeScene());
            }
        }

        /// <summary>
        /// Callback to remove auto-loading of a data file.
        /// </summary>
        public void RemoveAutoLoad()
        {
            if (OnConfiguratioRemoveAutoLoad != null)
            {
                OnConfiguratioRemoveAutoLoad();
            }
        }

        /// <summary>
        /// Gets the saved configuration files.
        /// </summary>
        /// <value>The configuration files as an array.</value>
        public string[] SavedConfigurations
        {
            get
            {
                try
                {
                    // Returns only the file names, with extensions, not full paths.
                    return Directory.GetFiles(saveFileDirectory, "*.ims").Select(Path.GetFileName).ToArray();
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing folder means nothing has been saved yet, so an empty list is
                    // returned.
                    return new string[0];
                }
                catch (Exception e)
                {
                    JalvirelDebug.LogError("Couldn't get files in save directory: " + e.GetType() + " : " +  e.Message);
                    return new string[0];
                }
            }
        }

        /// <summary>
        /// This script is used by the creator tools system to enable and disable tools.
        /// See JalvirelCreatorToolsManager.
        /// </summary>
        /// <returns> void</returns>
        public void Equip()
        {

            SetupLoadButtons();
            saverUI.gameObject.SetActive(true);
        }
      

        /// <summary>
        /// This script is used by the creator tools system to enable and disable tools.
        /// See JalvirelCreatorToolsManager.
        /// </summary>
        /// <returns> void</returns>
        public void UnEquip()
        {
             saverUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// This script is used by the creator tools system to enable and disable tools.
        /// Gets the panels for the configurator.
        /// </summary>
        /// <returns> Array of RectTransforms</returns>
        public RectTransform[] GetPanels()
        {

            // Only the first slot is filled, and only when it is null.
            if(mainMenuUIPanels[0] == null)
            {
                mainMenuUIPanels[0] = saverUI.GetComponent<RectTransform>();
            }
            

            return mainMenuUIPanels;
        }
    }
}
