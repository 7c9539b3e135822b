/*
 * Holds scene-wide settings, a set of ItemState modifications and a list of created objects that
 * are not saved. Instance is looked up lazily from JalvirelCoreSystems. The modification methods
 * replace any equal entry in the set and then notify listeners. Scene objects and canvases are
 * re-scanned at most once per frame by comparing Time.frameCount with the frame stored at the last
 * scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvirel.Serialization;
using UnityEngine;

namespace Jalvirel {
	/// <summary>
	/// An Jalvirel object that controls scene-wide variables.
	/// </summary>
	/// <seealso cref="Jalvirel.JalvirelComponent" />
	public class JalvirelSceneManager : JalvirelComponent, ICoreSystem {
		private static JalvirelSceneManager instance;

		public GameObject DialogBoxPrefab;
		public Material FontOverlayMaterial;
		public Material ImageOverlayMaterial;
		public AudioClip DefaultHoverSound;
		public AudioClip DefaultClickSound;
		public Shader[] RequiredShaders;

#pragma warning disable 0414
		public JalvirelFadeable.FadeSettings globalFadeSettings = new JalvirelFadeable.FadeSettings();
#pragma warning restore 0414

		public float DefaultPopupCloseTime = 0f;
		public bool DefaultPopupCloseIfLookAway = false;
		public float DefaultPopupCloseMovement = 1f;

		/// <summary>
		/// Fetches again from JalvirelCoreSystems in three cases: the field is null, it equals null
		/// because the Unity object was destroyed, or its gameObject is null. A
		/// MissingComponentException thrown by these checks also leads to one more fetch, with
		/// logging before and after.
		/// </summary>
		public static JalvirelSceneManager Instance {
			get {
				try {
					if (instance == null) {
						instance = JalvirelCoreSystems.Instance.SceneManager;
					} else if (instance.Equals(null)) { //Unity weirdness
						Debug.LogError("Caught Unity weirdness!  Let Alex know about this.");
						instance = JalvirelCoreSystems.Instance.SceneManager;
					} else if (instance.gameObject == null) { //Unity weirdness
						Debug.LogError("Caught Unity weirdness 2!  Let Alex know about this.");
						instance = JalvirelCoreSystems.Instance.SceneManager;
					}
				} catch (MissingComponentException e) {
					Debug.LogError("Caught Missing Component Exception!  Let Alex know about this:" + e.Message + "\n" + e.StackTrace);
					instance = JalvirelCoreSystems.Instance.SceneManager;
					Debug.LogError("Instance is now" + instance);
				}

				return instance;
			}
			set { instance = value; }
		}

		/// <summary>
		/// Only reads the field and never fetches, unlike Instance.
		/// </summary>
		public static bool IsInstantiated {
			get { return instance != null && !instance.Equals(null); }
		}

		/// <summary>
		/// Checks if the instance exists, and updates it if it does not
		/// </summary>
		public static bool CheckForInstance() {
			if (instance != null && !instance.Equals(null)) {
				return true;
			}
			// Falls back to searching the loaded scene rather than JalvirelCoreSystems, and
			// returns false when nothing is found.
			instance = FindObjectOfType<JalvirelSceneManager>();
			return instance != null;
		}

		/// <summary>
		/// The ModuleManager is only on the sceneManager's game object, so if we haven't found it yet we need to find it.
		/// </summary>
		static JalvirelModuleManager _moduleManager;

		/// <summary>
		/// Searches loaded objects first, then the Instance's children including inactive ones. If
		/// there are no children, indexing [0] throws; that is caught and logged, and null is
		/// returned. A found manager stays cached in the static field.
		/// </summary>
		public static JalvirelModuleManager ModuleManager {
			get {
				JalvirelDebug.Assert(() => Instance != null, "Jalvirel core systems failed to load.");

				if (_moduleManager == null) {
					_moduleManager = FindObjectOfType<JalvirelModuleManager>();
					if (_moduleManager == null) {
						try {
							_moduleManager = Instance.GetComponentsInChildren<JalvirelModuleManager>(true)[0];
						} catch (Exception e) {
							JalvirelDebug.LogException(e, "Couldn't find any module manager for Jalvirel when a module manager should be set up.");
						}
					}
				}
				return _moduleManager;
			}
		}

		void Awake() {
			instance = this;

			// Needs DialogBoxPrefab to be assigned before the component wakes.
			JalvirelDialogBox.Setup(DialogBoxPrefab);
		}

		List<GameObject> _gameObjectsInScene;
		int _lastCheckedGameObjectsInSceneFrameCount = -1;
		/// <summary>
		/// FindObjectsOfTypeAll also returns assets and inactive objects, so prefabs are filtered
		/// out. Within one frame every caller gets the same list.
		/// </summary>
		public List<GameObject> GameObjectsInScene {
			get {
				if (Time.frameCount != _lastCheckedGameObjectsInSceneFrameCount) {
					_gameObjectsInScene = Resources.FindObjectsOfTypeAll<GameObject>().Where(go => !go.IsPrefab()).ToList();
					_lastCheckedGameObjectsInSceneFrameCount = Time.frameCount;
				}
				return _gameObjectsInScene;
			}
		}

		/// <summary>
		/// Remove comes before Add because HashSet.Add keeps the existing equal element, so without
		/// it the new modification would be dropped. Listeners run after the set is updated.
		/// </summary>
		public void AddModification(ItemState modification) {
			bool fix = SceneModifications.Remove(modification);
			SceneModifications.Add(modification);
			JalvirelDebug.LogVerbose("Added a changed scene state to the queue: " + modification.GetType().Name + "(overwrote previous change: " + fix + "), number of changes is now " + SceneModifications.Count);
			if(OnSceneModified != null) {
				OnSceneModified(modification);
			}
		}

		/// <summary>
		/// Replaces an entry the same way as AddModification but never raises OnSceneModified.
		/// OnRemoteCreatedObject fires with the guid only when the state is a CreateDestroyState
		/// and isCreate is true.
		/// </summary>
		public void AddRemoteModification(ItemState modification, bool isCreate = false) {
			bool destroyPrevious = SceneModifications.Remove(modification);
			SceneModifications.Add(modification);
			if(modification is CreateDestroyState && isCreate && OnRemoteCreatedObject != null) {
				OnRemoteCreatedObject(modification.guid);
			}
		}

		/// <summary>
		/// Create/destroy records for these ids are kept, so only other state kinds with a matching
		/// guid are removed.
		/// </summary>
		public void RemoveModificationsForTargets(params string[] targetIds) {
			foreach (string id in targetIds) {
				SceneModifications.RemoveWhere(state => !(state is CreateDestroyState) && state.guid == id);
			}
		}

		HashSet<ItemState> SceneModifications = new HashSet<ItemState>();

		/// <summary>
		/// Returns the field itself, so a caller's changes alter the scene's record directly.
		/// </summary>
		public HashSet<ItemState> GetSceneModifications() {
			return SceneModifications;
		}

		/// <summary>
		/// Later Add and Remove calls act on the set passed here.
		/// </summary>
		public void SetSceneModifications(HashSet<ItemState> SceneModifications) {
			this.SceneModifications = SceneModifications;
		}

		GenericDelegate<ItemState> OnSceneModified;

		public void RegisterForSceneChangedEvent(GenericDelegate<ItemState> listener) {
			OnSceneModified += listener;
		}

		public void UnregisterForSceneChangedEvent(GenericDelegate<ItemState> listener) {
			OnSceneModified -= listener;
		}

		GenericDelegate<string> OnRemoteCreatedObject;

		public void RegisterForRemoteCreatedObjectEvent(GenericDelegate<string> listener) {
			OnRemoteCreatedObject += listener;
		}

		public void UnregisterForRemoteCreatedObjectEvent(GenericDelegate<string> listener) {
			OnRemoteCreatedObject -= listener;
		}


		static Canvas[] _activeCanvases;
		static int canvasesLastUpdatedFrameNumber = -1;
		/// <summary>
		/// FindObjectsOfType returns only active canvases. The static cache is refreshed on the
		/// first read in each frame.
		/// </summary>
		public static Canvas[] ActiveCanvases {
			get {
				if (canvasesLastUpdatedFrameNumber != Time.frameCount) {
					_activeCanvases = FindObjectsOfType<Canvas>();
					canvasesLastUpdatedFrameNumber = Time.frameCount;
				}
				return _activeCanvases;
			}
		}

		[SerializeField]
		List<GameObject> NonSerializedCreatedGameObjects = new List<GameObject>();
		public void AddNonSerializedCreatedGameObject(GameObject go) {
			NonSerializedCreatedGameObjects.Add(go);
		}

		/// <summary>
		/// Objects not in the list are ignored. List.Remove drops one occurrence, so an object
		/// added twice stays listed once.
		/// </summary>
		public void RemoveNonSerializedCreatedGameObjects(List<GameObject> gos) {
			foreach (GameObject go in gos) {
				if (NonSerializedCreatedGameObjects.Contains(go)) {
					NonSerializedCreatedGameObjects.Remove(go);
				}
			}
		}

		/// <summary>
		/// Destroys each tracked object and then empties the list, so a second call has nothing to
		/// destroy.
		/// </summary>
		public void DestroyNonSavedCreatedGameObjects() {
			for (int i = 0; i < NonSerializedCreatedGameObjects.Count; i++) {
				JalvirelGameObject.Destroy(NonSerializedCreatedGameObjects[i]);
			}
			NonSerializedCreatedGameObjects.Clear();
		}

		public static bool IsLoadingScene = false;
	}
}
