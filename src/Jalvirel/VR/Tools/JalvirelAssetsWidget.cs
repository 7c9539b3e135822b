/*
 * Loads asset bundles of prefab GameObjects, either from the streaming assets folder or from URLs,
 * and readies each prefab for the scene by adding mesh colliders, drag components limited to the
 * floor layer and a ShapableAsset. Start initialises the group and item panels, hooks the
 * platform-manifest check to the bundle manager, loads the local bundles and then shows every item
 * group. Bundles loaded from disk fill StreamingAssets. Bundles downloaded without saving fill
 * TemporaryAssets and are remembered by URL in TemporaryUrls. After each load, the ids of newly
 * added prefabs go to the serialization manager to retry failed item states. As a creator tool it
 * shows or hides its UI panels on Equip and UnEquip.
 */
using Jalvirel.Assets;
using Jalvirel.Serialization;
using static Jalvirel.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Jalvirel.VR.Tools
{
    [Serializable]
    public class JalvirelAssetsWidget : JalvirelCreatorTool,
        IImerseCreatorToolUI
    {
        public float ItemButtonSize;

        public JalvirelAssetsWidgetUI Asset_UI;
        public AssetsWidgetItemPanelController ItemPanelController;
        public AssetsWidgetGroupNavigationController GroupPanelController;

        /// <summary>
        /// Looked up in Start on this GameObject; if no such component exists it stays null and the
        /// platform-manifest check is never hooked up.
        /// </summary>
        public ICAssetBundleManager AssetBundleManager;

        public LayerMask Layers;

        /// <summary>
        /// Prefabs from bundles loaded from disk, each added once by reference; only this list is
        /// returned by GetInventory.
        /// </summary>
        [SerializeField] private List<GameObject> StreamingAssets = new List<GameObject>();
        /// <summary>
        /// Prefabs from bundles downloaded without saving, kept apart from StreamingAssets so they
        /// are not part of the inventory.
        /// </summary>
        private List<GameObject> TemporaryAssets = new List<GameObject>();
        /// <summary>
        /// Maps each downloaded URL to the name of the bundle it held; a URL already present is not
        /// fetched again.
        /// </summary>
        private Dictionary<string, string> TemporaryUrls = new Dictionary<string, string>();

        public List<GameObject> EditorInventoryManagement = new List<GameObject>();

        public List<string> allGroups = new List<string>();

        public GenericDelegate OnAssetLoaded;
        /// <summary>
        /// Static, so bundle names recorded by every instance share one list; a name is appended
        /// after each successful load.
        /// </summary>
        public static List<string> LoadedAssetsBundles = new List<string>();

        /// <summary>
        /// Starting with an empty delegate lets ItemInstantiated raise the event with no null
        /// check.
        /// </summary>
        public override event ObjectSelectedEventHandler OnObjectSelected = delegate { };
        public override event ObjectUnSelectedEventHandler OnObjectUnSelected = delegate { };

        private IEnumerator Start()
        {
            GroupPanelController.Init(this);
            ItemPanelController.Init(this);

            AssetBundleManager = GetComponent<ICAssetBundleManager>();
            if (AssetBundleManager != null)
            {
                // Removing before adding keeps a single subscription even if the handler is
                // already attached.
                AssetBundleManager.OnUpdatedAssetBundleAssortments -= VerifyPlatformManifest;
                AssetBundleManager.OnUpdatedAssetBundleAssortments += VerifyPlatformManifest;
            }       

            // Waits for the standard bundle and for the other bundle loads to be started, not for
            // them to finish, so saved bundles may still be loading when "Show All" is toggled.
            yield return LoadAllLocalAssetBundles();
            ItemPanelController.ToggleOnItemsForGroup("Show All");

            yield return null;
        }

        void VerifyPlatformManifest(List<AssetBundleAssortment> assortments)
        {
            // Any saved file name containing "Windows" counts as the manifest being present;
            // otherwise each URL is saved under the name at the same index, so
            // PlatformManifestNames needs at least as many entries as PlatformManifestURLs.
            if (!SavedAssetBundleNames.Any(n => n.Contains("Windows")))
            {
                for (int i = 0; i < AssetBundleManager.PlatformManifestURLs.Count; i++)
                {
                    // Handed to a Task and not waited on, so the downloads run side by side; the
                    // saved files are not loaded afterwards.
                    new Task(DownloadAndSaveAssetBundle(AssetBundleManager.PlatformManifestURLs[i], AssetBundleManager.PlatformManifestNames[i]));
                }
            }
        }

        /// <summary>
        /// Reads the directory on each access and returns the file names, without folders, of the
        /// *.dat files directly in the streaming assets folder. A missing folder quietly gives an
        /// empty array; any other error is logged and also gives an empty array.
        /// </summary>
        public string[] SavedAssetBundleNames
        {
            get
            {
                try
                {
                    string[] files = Directory.GetFiles(
                          Application.streamingAssetsPath, "*.dat",
                          SearchOption.TopDirectoryOnly)
                           .Select(Path.GetFileName).ToArray();
                    Utils.ForEach(files, s => s.Replace(".dat", string.Empty));
                    return files;
                }
                catch(DirectoryNotFoundException)
                {
                    return new string[0];
                }
                catch (Exception e)
                {
                    JalvirelDebug.LogError("Couldn't get files in save directory: " + e.GetType() + " : "+ e.Message);
                    return new string[0];
                }
            }
        }

        IEnumerator LoadAllLocalAssetBundles()
        {
            Debug.Log("Loading Standard Asset Bundle");
            // The standard bundle is awaited so its prefabs are in place before the saved bundles
            // start loading.
            yield return LoadAssetBundleFromStreamingAssetsFolder("standard");
            Debug.Log("Loading Local Asset Bundles");
            var savedNames = SavedAssetBundleNames;
            foreach (var assetName in savedNames)
            {
                if(assetName == "Windows.manifest.dat")
                {
                    continue;
                }
                Debug.Log("Loading Asset Bundle: " + assetName);
                // The remaining loads are started without waiting, so they finish in any order
                // after this coroutine has moved on.
                new Task(LoadAssetBundleFromStreamingAssetsFolder(assetName));
            }

            yield return null;
        }

        public void DownloadAssetBundleSaveAndLoad(string url, string name)
        {
            // Checked against the saved file names, so a name that already exists on disk is not
            // downloaded again.
            if (!SavedAssetBundleNames.Contains(name))
            {
                new Task(DownloadSaveAndLoadAssetBundle(url, name));
            }
            else
            {
                Debug.LogWarning("The AssetBundle: " + name + " as already been downloaded.");
            }
        }             

        public void DownloadAssetBundleWithOutSavingAndLoad(string url)
        {
            Debug.Log("Downloading Asset Bundle to load but not save.");
            new Task(LoadAssetBundleFromDownload(url));
        }

        /// <summary>
        /// Downloads a bundle straight into memory, readies its prefabs, adds them to
        /// TemporaryAssets and records the URL. Nothing is written to disk and OnAssetLoaded is not
        /// raised, unlike a load from the streaming assets folder.
        /// </summary>
        IEnumerator LoadAssetBundleFromDownload(string url)
        {
            if (TemporaryUrls.ContainsKey(url))
            {
                Debug.LogWarning("This asset has already been downloaded.");
                yield break;
            }
            AssetBundle myLoadedAssetBundle = null;
            // The using block disposes the request on every exit, including the early yield
            // breaks.
            using (UnityWebRequest request = UnityWebRequest.GetAssetBundle(url))
            {
                yield return request.Send();
                if (request.isError)
                {
                    Debug.Log(request.error);
                    yield break;
                }
                else
                {
                    myLoadedAssetBundle = ((DownloadHandlerAssetBundle)request.downloadHandler).assetBundle;
                }

                if (myLoadedAssetBundle == null)
                {
                    Debug.Log("Failed to load AssetBundle");
                    yield break;
                }

                AssetBundleRequest assetLoadRequest = myLoadedAssetBundle.LoadAllAssetsAsync<GameObject>();
                yield return assetLoadRequest;

                // The name is read here, after the assets are loaded and before the bundle is
                // unloaded below.
                LoadedAssetsBundles.Add(myLoadedAssetBundle.name);

                var assetList = new List<string>();

                foreach (GameObject obj in assetLoadRequest.allAssets.OfType<GameObject>())
                {
                    GameObject go = null;
                    go = (obj != null) ? obj : null;
                    if (go == null) continue;

                    SetupCollidersOnGameObject(go);
                    SetupDraggableOnGameObject(go);
                    SetupShapableOnGameObject(go);

                    // The reference check keeps a prefab from being listed twice, and only newly
                    // added prefabs have their ids sent for retry.
                    if (!TemporaryAssets.Contains(go))
                    {
                        TemporaryAssets.Add(go);
                        assetList.Add(go.GetUniqueId());
                    }

                    //Cleanup
                    JalvirelGroup jalvirelGroup = go.GetComponent<JalvirelGroup>();
                    if (jalvirelGroup != null)
                    {
                        // Passing true for allowDestroyingAssets is needed because go is a loaded
                        // asset, not a scene instance; this removal happens only for downloaded
                        // bundles.
                        DestroyImmediate(jalvirelGroup, true);
                    }
                }

                JalvirelSerializationManager.Instance.RetryFailedItemStatesWithIds(assetList);

                // The URL is recorded only after a full load, so a failed download leaves it free
                // to be tried again.
                TemporaryUrls[url] = myLoadedAssetBundle.name;

                // Unload(false) releases the bundle but keeps the already loaded prefabs, so the
                // objects in TemporaryAssets stay usable.
                myLoadedAssetBundle.Unload(false);

                Debug.Log("Completed downloading and loading Asset Bundle without saving.");
            }
        }

        IEnumerator DownloadSaveAndLoadAssetBundle(string url, string name)
        {
            // The name is turned into a path inside the streaming assets folder before any network
            // request; a name that resolves outside it stops the download.
            string path = GetPathInStreamingAssets(name);
            if (path == null)
            {
                Debug.LogWarning("Invalid AssetBundle name: " + name);
                yield break;
            }

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.Send();
                // A response with an HTTP status of 400 or more is treated as a failure, just like
                // a request error, so an error page is never written as a bundle file.
                if (request.isError || request.responseCode >= 400)
                {
                    Debug.Log("Couldn't download AssetBundle: " + request.error);
                    yield break;
                }

                // The load below runs even if the write failed.
                try
                {
                    var bytes = request.downloadHandler.data;
                    File.WriteAllBytes(path, bytes);
                }
                catch (Exception e)
                {
                    Debug.Log("Couldn't save file: " + Environment.NewLine + e);
                }

                // Loads the bundle from the file just written under the same name, so its prefabs
                // go into StreamingAssets like bundles found at startup.
                new Task(LoadAssetBundleFromStreamingAssetsFolder(name));
            }
        }

        /// <summary>
        /// Follows the same download-and-write steps as DownloadSaveAndLoadAssetBundle but loads
        /// nothing afterwards; VerifyPlatformManifest uses it for the manifest files.
        /// </summary>
        IEnumerator DownloadAndSaveAssetBundle(string url, string name)
        {
            string path = GetPathInStreamingAssets(name);
            if (path == null)
            {
                Debug.LogWarning("Invalid AssetBundle name: " + name);
                yield break;
            }

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.Send();
                if (request.isError || request.responseCode >= 400)
                {
                    Debug.Log("Couldn't download file: " + request.error);
                    yield break;
                }

                try
                {
                    var bytes = request.downloadHandler.data;
                    File.WriteAllBytes(path, bytes);
                }
                catch (Exception e)
                {
                    Debug.Log("Couldn't save file: " + Environment.NewLine + e);
                }         
            }
        }

        /// <summary>
        /// Loads a bundle from disk by file name, readies its prefabs and adds new ones to
        /// StreamingAssets. It then raises OnAssetLoaded, retries failed item states with the new
        /// ids, and unloads the bundle data while keeping the prefabs.
        /// </summary>
        IEnumerator LoadAssetBundleFromStreamingAssetsFolder(string assetBundleName)
        {
            Debug.Log("Attempting to load AssetBundle:" + assetBundleName);
            if (assetBundleName == "Windows.dat")
            {
                yield break;
            }
            string bundlePath = GetPathInStreamingAssets(assetBundleName);
            if (bundlePath == null)
            {
                Debug.Log("Failed to load AssetBundle: " + assetBundleName);
                yield break;
            }
            var bundleLoadRequest = AssetBundle.LoadFromFileAsync(bundlePath);
            yield return bundleLoadRequest;
            var myLoadedAssetBundle = bundleLoadRequest.assetBundle;

            if (myLoadedAssetBundle == null)
            {
                Debug.Log("Failed to load AssetBundle: " + assetBundleName);
                yield break;
            }

            AssetBundleRequest assetLoadRequest = myLoadedAssetBundle.LoadAllAssetsAsync<GameObject>();
            yield return assetLoadRequest;

            LoadedAssetsBundles.Add(myLoadedAssetBundle.name);

            var assetList = new List<string>();

            foreach (GameObject obj in assetLoadRequest.allAssets.OfType<GameObject>())
            {
                GameObject go = null;
                go = (obj != null) ? obj : null;
                if (go == null) continue;
                
                SetupCollidersOnGameObject(go);
                SetupDraggableOnGameObject(go);
                SetupShapableOnGameObject(go);
                
                if (!StreamingAssets.Contains(go))
                {
                    StreamingAssets.Add(go);
                    assetList.Add(go.GetUniqueId());
                }
            }

            // Raised after every successful load from disk, even when no new prefab was added.
            if (OnAssetLoaded != null)
            {
                OnAssetLoaded.Invoke();
            }

            JalvirelSerializationManager.Instance.RetryFailedItemStatesWithIds(assetList);

            myLoadedAssetBundle.Unload(false);

            Debug.Log("Successfully loaded AssetBundle:" + assetBundleName);
        }

        /// <summary>
        /// Resolves the name against the streaming assets folder and returns it only if the result
        /// stays inside that folder; for example "../other.dat" resolves outside and gives null. A
        /// separator is appended to the prefix so that a sibling folder starting with the same text
        /// does not match. Names that make GetFullPath throw also give null.
        /// </summary>
        private static string GetPathInStreamingAssets(string name)
        {
            try
            {
                string basePath = Path.GetFullPath(Application.streamingAssetsPath);
                string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
                string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? basePath
                    : basePath + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(prefix, StringComparison.Ordinal) ? fullPath : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a MeshCollider to the GameObject of each renderer in the hierarchy, root included,
        /// unless that GameObject already has one.
        /// </summary>
        void SetupCollidersOnGameObject(GameObject obj)
        {
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                if (!renderer.gameObject.GetComponent<MeshCollider>())
                {
                    renderer.gameObject.AddComponent<MeshCollider>();
                }
            }
        }

        /// <summary>
        /// Adds each of the three drag components only where missing, then sets them all
        /// regardless. Rotation is frozen on X and Z so the object turns only about Y, the dead
        /// zone is 0.05, and raycast targets are limited to the "Floor" layer.
        /// </summary>
        void SetupDraggableOnGameObject(GameObject obj)
        {
            JalvirelVRDraggableObject dragObj = obj.GetComponent<JalvirelVRDraggableObject>();
            JalvirelVRDraggableLimits limitObj = obj.GetComponent<JalvirelVRDraggableLimits>();
            JalvirelVRDraggableRaycastLimits rayObj = obj.GetComponent<JalvirelVRDraggableRaycastLimits>();

            if (dragObj == null)
                dragObj = obj.AddComponent<JalvirelVRDraggableObject>();

            if (limitObj == null)
                limitObj = obj.AddComponent<JalvirelVRDraggableLimits>();

            if (rayObj == null)
                rayObj = obj.AddComponent<JalvirelVRDraggableRaycastLimits>();

            limitObj.XAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
            limitObj.ZAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
            limitObj.limitDeadZone = true;
            limitObj.deadZoneThreshold = 0.05f;

            // Turns the layer index into a one-bit mask; if Floor were layer 8, the mask would be
            // 1 << 8 = 256.
            rayObj.ValidTargetsLayers = 1 << LayerMask.NameToLayer("Floor");

            dragObj = null;
            limitObj = null;
            rayObj = null;
        }

        void SetupShapableOnGameObject(GameObject obj)
        {
            obj.AddComponent<ShapableAsset>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller change the inventory;
        /// download-only prefabs are not included.
        /// </summary>
        public List<GameObject> GetInventory()
        {
            return StreamingAssets;
        }

        #region Implement IImerseCreatorToolUI

        public override void Equip()
        {
            Asset_UI.EquipPanels();
        }

        public override void UnEquip()
        {
            Asset_UI.UnEquipPanels();
        }

        void ItemInstantiated(GameObject go)
        {
            OnObjectSelected(go);
        }

        /// <summary>
        /// The RectTransform of Asset_UI is the only panel reported.
        /// </summary>
        public RectTransform[] GetPanels()
        {
            return new RectTransform[]
            {
                Asset_UI.GetComponent<RectTransform>()
            };
        }
        #endregion

    }
}
