using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Jalvirel.Serialization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Jalvirel {
	/// <summary>
	/// An Jalvirel core system that maintains core serialization
	/// </summary>
	/// <seealso cref="Jalvirel.JalvirelCore" />
	/// <seealso cref="Jalvirel.ICoreSystem" />
	public class JalvirelSerializationManager : JalvirelComponent, ICoreSystem {
		private static JalvirelSerializationManager instance;
		/// <summary>
		/// Keyed by target id; each list holds states that could not be applied yet and waits for
		/// that target to appear.
		/// </summary>
		public Dictionary<string, List<ItemState>> FailedAppliedItemStates = new Dictionary<string, List<ItemState>>();
		[SerializeField]
		bool _uniqueIdsVisibleThisScene;

		public bool UniqueIdsVisibleThisScene {
			get {
				return _uniqueIdsVisibleThisScene;
			}
			set {
				_uniqueIdsVisibleThisScene = value;
				toggleUniqueIdsVisible();
			}
		}

		/// <summary>
		/// Only adds missing UniqueId components; the visibility flag itself is applied elsewhere.
		/// </summary>
		void toggleUniqueIdsVisible() {
			foreach(GameObject go in Resources.FindObjectsOfTypeAll<GameObject>().Where(gameObj => !gameObj.IsPrefab())) {
				var uniqueId = go.GetComponent<UniqueId>();
				if(uniqueId == null) {
					uniqueId = go.AddComponent<UniqueId>();
				}
			}
		}

		public static void CheckUniqueIdsOnAllObjectsInScene () {
			var stopwatch = new System.Diagnostics.Stopwatch();
			stopwatch.Start();
			var allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
			int idsAdded = 0;
			int idsFixed = 0;
			// Prefabs are skipped so assets don't receive ids. An empty GUID is regenerated, and
			// outside play mode that change can be saved with the scene.
			foreach (GameObject go in allObjects.Where(g => !g.IsPrefab())) {
				var uniqueId = go.GetComponent<UniqueId>();
				if(uniqueId == null) {
					uniqueId = go.AddComponent<UniqueId>();
					uniqueId.Setup();
					idsAdded++;
				} else {
					if(string.IsNullOrEmpty(uniqueId.GUID)) {
						uniqueId.Setup();
						idsFixed++;
					}
					uniqueId.RefreshVisibility();
				}
			}
			stopwatch.Stop();
			JalvirelDebug.LogVerbose("Total time: " + stopwatch.ElapsedTicks + " ticks to add unique Ids for " + idsAdded + " gameObjects (out of " + allObjects.Length + " total)");
			
			if(idsFixed > 0) {
				if(!Application.isPlaying) {
					Debug.LogWarning("Had to fix " + idsFixed + " bad Unique Ids!");
				} else {
					Debug.LogWarning(idsFixed + " objects in the scene have bad Unique Ids!  This means that configuration saving probably won't work.  You should select the serialization settings while the scene isn't playing to allow it to fix the Unique Ids for you.");
				}
			}
		}


		public static JalvirelSerializationManager Instance {
			get {
				if (instance == null || instance.Equals(null)) {
					instance = JalvirelCoreSystems.Instance.SerializationManager;
				}

				return instance;
			}
			set { instance = value; }
		}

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
			instance = FindObjectOfType<JalvirelSerializationManager>();
			return instance != null;
		}

		/// <summary>
		/// Applies any item states which were kept due to failure in both loading part B and spawning.
		/// The item state instances are probably invalid as the data has been retrieved from the serialized scene file instead of the actual scene file.
		/// Therefore, they will be reacquired on a successful load as they need to be updated anyway (it is possible the item state has changed before the creation of the object which would not be serialized this time).
		/// </summary>
		public void ApplyFailedItemStatesForId(string id) {
			if (!FailedAppliedItemStates.ContainsKey(id)) {
				return;
			}
			var items = FailedAppliedItemStates[id];
			// Iterates backwards because successful states are removed from the same list during
			// the loop.
			for (int i = items.Count - 1; i >= 0; i--) {
				bool result = items[i].ApplyModificationBackToTarget();
				if (result) {
					FailedAppliedItemStates[id].Remove(items[i]);
					// The key is dropped once its list empties, so later iterations in this loop
					// see no entry and log zero.
					if (FailedAppliedItemStates[id].Count <= 0) {
						FailedAppliedItemStates.Remove(id);
					}
				}
				Debug.Log("Retrying failed ItemState: " + i + " for ID: " + id);
				Debug.Log("Failed ItemState: with ID: " + id + " now has " + (FailedAppliedItemStates.ContainsKey(id) ? FailedAppliedItemStates[id].Count : 0) + " failed ItemStates awaiting it's creation.");
			}
		}

		public void RetryFailedItemStatesWithIds(List<string> ids) {
			foreach (string id in ids) {
				ApplyFailedItemStatesForId(id);
			}
		}

		public void AddFailedItemState(ItemState itemState, string targetId = null) {
			// With no explicit target, the state waits on its own guid.
			targetId = targetId == null ? itemState.guid : targetId;
			if (FailedAppliedItemStates.ContainsKey(targetId)) {
				// Duplicate states for the same target are ignored, so each is retried once per
				// attempt.
				if (!FailedAppliedItemStates[targetId].Contains(itemState)) {
					FailedAppliedItemStates[targetId].Add(itemState);
				}

			} else {
				FailedAppliedItemStates[targetId] = new List<ItemState> {itemState};
			}
			Debug.Log("Adding failed ItemState: " + itemState.ToString() + " to cache for ID: " + targetId + ". Total target ID's: " + FailedAppliedItemStates.Count());
			Debug.Log("Failed ItemState: with ID: " + targetId + " now has " + FailedAppliedItemStates[targetId].Count + " failed ItemStates awaiting it's creation.");
		}

		public void ClearFailedItemStates() {
			FailedAppliedItemStates.Clear();
		}
	}
}
