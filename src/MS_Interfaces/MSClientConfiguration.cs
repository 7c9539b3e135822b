/*
 * Finds, loads and starts a class library at runtime. Initialize picks a network fallback location
 * from marker GameObjects in the scene. It then tries a raw .bytes file under the data path, then
 * a local asset bundle, then the network bundle, and records the source in loadType. The bytes,
 * plus symbols when the raw file has a matching .pdb, are loaded as an assembly, and its
 * controller type is added as a component to the given GameObject. Both methods are coroutines, so
 * they must be driven by StartCoroutine.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace MS_Interfaces
{
	public static class MSClientConfiguration
	{
		public static MSSceneConfiguration[] sceneDefinitions;
		public static string sceneToLoadAfterLogin;

		public enum ConnectionType { PublicServer, DevelopmentServer, DevelopmentConnectionError, BetaServer, BetaServerBluebox }
		public static ConnectionType connectionType;
		public enum LoadType { LocalBundle, WebBundle, LocalRaw }
		public static LoadType loadType;

		/// <summary>
		/// Downloads a bundle and loads all its assets, logging and stopping if the download
		/// reports an error.
		/// </summary>
		private static IEnumerator LoadAssetBundle(string baseurl)
		{
			UnityEngine.Debug.Log("loading bundle from " + baseurl);
			WWW www = new WWW(baseurl);
            UnityEngine.Debug.Log("Wait...");
			// Wait for download to complete
			yield return www;

			// Handle errors
			if (www.error != null)
			{
				Debug.LogError("WWW error: " + www.error);
				yield break;
			}
            // Get the asset bundle
            UnityEngine.Debug.Log("Got main...");
            var mainBundle = www.assetBundle;
            mainBundle.LoadAllAssets();
		}

		static string currentVersionPostfix
		{
			get
			{
				var version = Assembly.GetExecutingAssembly().GetName().Version;
				return "-"+version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
			}
		}
		public static IEnumerator Initialize(GameObject gameObject)
		{
			UnityEngine.Debug.Log("Interface version: " + currentVersionPostfix);

			string msdynamic = "msdynamic" + currentVersionPostfix;
			// Default network location, which the marker checks below can replace; it is used only
			// if both local sources fail.
			var networkurl = "http://203.0.113.10/" + msdynamic;

			// And preload our classes
			if (GameObject.Find("===DEV SERVER ERROR==="))
			{
				// Markers are checked in order and the first one found wins; with none found,
				// connectionType keeps whatever value it already had.
				UnityEngine.Debug.Log("Simulating base connection error");
				connectionType = ConnectionType.DevelopmentConnectionError;
				networkurl = "http://192.168.0.9/3030/" + msdynamic;
			}
			else if (GameObject.Find("===DEV SERVER==="))
			{
				Debug.LogWarning("USING DEV SERVER");
				networkurl = "http://192.168.0.9/" + msdynamic;
				connectionType = ConnectionType.DevelopmentServer;
			}
            else if(GameObject.Find("===BETA SERVER==="))
            {
                Debug.LogWarning("USING BETA SERVER");
                networkurl = "http://203.0.113.10/BETA/" + msdynamic;
                connectionType = ConnectionType.BetaServer;
            }
            else if (GameObject.Find("===BETA SERVER BLUEBOX==="))
            {
                Debug.LogWarning("USING BETA SERVER, forcing Bluebox");
                networkurl = "http://203.0.113.10/3030/BETA/" + msdynamic;
                connectionType = ConnectionType.BetaServerBluebox;
            }
            var baseurl = "file:///" + Application.dataPath + "/Jalvirel/Jalvirel Collaborative/Plugins/MS_ClassLibrary.bytes";
			byte[] classBytes = null;
			byte[] pdbBytes = null;
			UnityEngine.Debug.Log("Base URL: " + baseurl);

			// loadType is set before each attempt, so it names the last source tried.
			loadType = LoadType.LocalRaw;
			WWW www = new WWW(baseurl);

            UnityEngine.Debug.Log("Waiting for local...");
            // WWW reports failure through error rather than by throwing, so each stage checks
            // error to decide whether to fall back.
            yield return www;
			// Wait for download to complete
			// Handle errors
			if (www.error != null)
			{
				// The raw file failed, so the next attempt is a local asset bundle named with the
				// version suffix.
				loadType = LoadType.LocalBundle;
				baseurl = "file:///" + Application.dataPath + "/../AssetBundles/" + msdynamic;
                 www = new WWW(baseurl);
                UnityEngine.Debug.Log("Wait2...");
                yield return www;
                if (www.error != null)
				{
					// Last resort; if this fails too, the coroutine ends with no component added.
					loadType = LoadType.WebBundle;
					baseurl = networkurl;
                    www = new WWW(baseurl);
                    UnityEngine.Debug.Log("Wait...");
                    yield return www;
                    // Check for any errors from the baseurl
                    if (www.error != null)
					{
						Debug.LogError("Couldn't load official network version: " + www.error);
						yield break;
					}
				}
                    UnityEngine.Debug.Log("Got main...");

            }
			else 
			{
				// Only the raw-file path looks for symbols, by swapping the extension to .pdb; a
				// missing .pdb just leaves pdbBytes null.
				WWW symbols = new WWW(baseurl.Replace(".bytes", ".pdb"));
				yield return symbols;
                if (symbols.error == null)
				{
					pdbBytes = symbols.bytes;
				}
			}
			UnityEngine.Debug.Log("Got bundle? " + (www.assetBundle!=null));
			// From a bundle, the library comes out as a TextAsset stored inside it; from the raw
			// file, the downloaded bytes are used directly.
			if (www.assetBundle != null)
			{
				var ab = www.assetBundle;
                ab.LoadAllAssets();
				var tool = ab.LoadAsset("MS_ClassLibrary.bytes", typeof(TextAsset)) as TextAsset;
				classBytes = tool.bytes;
			}
			else if (www.bytes != null)
			{
				classBytes = www.bytes;
			}
			else
			{
				Debug.LogError("MS Class Loader is having issues...");
			}

			UnityEngine.Debug.Log("Load assembly, symbols? " + (pdbBytes != null));
			Assembly assembly = Assembly.Load(classBytes, pdbBytes);
			UnityEngine.Debug.Log("Get type");
			var type = assembly.GetType("JalvirelCollaborative.MSController");
			// The controller is looked up by full type name; if it is missing, the method logs and
			// stops without adding anything.
			if (type == null)
			{
				Debug.LogError("MSController doesn't exist...");
				yield break;
			}
			gameObject.AddComponent(type);
			Debug.Log("Collaborative controller found");
		}
	}
}
