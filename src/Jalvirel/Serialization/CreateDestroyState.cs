/*
 * Describes either the creation of a clone of a project object or the destruction of scene
 * objects, and replays that change on apply. The create constructor captures the clone and source
 * ids, the parent id, the local transform, the group and the ids of direct children that carry a
 * UniqueId. The destroy constructor captures target ids and a destroy time.
 * ApplyModificationBackToTarget branches on type. Creation instantiates the source, restores ids,
 * priority, parent, transform and group, and registers the clone. Destruction unregisters the
 * targets and destroys them, possibly after a short delay.
 */
using UnityEngine;
using JsonFx.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using Jalvirel;
using Jalvirel.VR;
using System.Linq;
using Jalvirel.Assets;
using Jalvirel.VR.Tools;

namespace Jalvirel.Serialization
{
	[JsonName("CreateDestroyState")]
	public class CreateDestroyState : ItemState
	{
		/// <summary>
		/// Source object to clone for a Create state. It is excluded from JSON, so a received state
		/// finds it in the project through targetIds[0].
		/// </summary>
		[JsonIgnore]
		public GameObject gameObject;

		[DefaultValue(null)]
		public string cloneId;

		[DefaultValue(null)]
		public string parentId;

		public int priority;

		public Vector3Serializable localPos;
	
		public QuaternionSerializable localRot;
	
		public Vector3Serializable localScale;
	
		[DefaultValue(0.0)]
		public double timeSpanWithDelay;
	
		[DefaultValue(null)]
		public string group;

		[DefaultValue(CreateDestroyType.Create)]
		public CreateDestroyType type;

		[DefaultValue(null)]
		public List<string> targetIds = new List<string> ();

		/// <summary>
		/// The key is the child's sibling-index path, a '%' and the child's GUID; the value is the
		/// GUID alone. Apply cuts the '%' and the GUID off the key to recover the path.
		/// </summary>
		public Dictionary<string, string> childrenPathGuid_Dictionary = new Dictionary<string, string>();

		public CreateDestroyState () {}

		public CreateDestroyState (GameObject toCloneGO, Transform targetPositionTransform, GameObject clone, string group, string parentId, int priority)
		{
			Transform cloneTransform = clone.transform;
			this.gameObject = toCloneGO;
	
			this.priority = priority;
	
			// The source id is added first because Apply reads targetIds[0] for the project lookup
			// and the asset bundle URL.
			this.targetIds.Add (SerializationUtils.GetUniqueId (toCloneGO));
			this.cloneId = SerializationUtils.GetUniqueId (clone);
			// Using the clone id as guid makes Equals and GetHashCode follow the clone rather than
			// the source.
			this.guid = this.cloneId;
	
			if (parentId != null) {
				this.parentId = parentId;
								}

			// The local position is kept either way; on apply it is written back as localPosition.
			if (targetPositionTransform != null) {
				this.position = clone.transform.localPosition;
						} else {
				this.position = cloneTransform.localPosition;
						}

			// Rotation and scale are taken in local space, matching the localRotation and
			// localScale writes in Apply.
			this.rotation = cloneTransform.localRotation;
			this.scale = cloneTransform.localScale;
	
			this.group = group;

			// Only direct children are visited, and only those with a UniqueId are recorded;
			// deeper descendants are not.
			foreach (Transform child in cloneTransform) {
				int i = Utils.GetPathToChildBySiblingIndex(cloneTransform, child.transform).Length;

				UniqueId childNetId = child.GetComponent<UniqueId>();
				if (childNetId != null) {
					childrenPathGuid_Dictionary.Add(Utils.GetPathToChildBySiblingIndex(cloneTransform, child.transform) + "%" + childNetId.GUID, childNetId.GUID);
								}

						}
 
			this.type = CreateDestroyType.Create;
		}
		
		public CreateDestroyState (IEnumerable<GameObject> toDestroyGOs, double timestamp_delay)
		{
			// A Destroy state has no single object of its own, so it gets a fresh random guid; two
			// Destroy states for the same targets never compare equal.
			this.guid = System.Guid.NewGuid().ToString();
			
			foreach (GameObject go in toDestroyGOs) {
				targetIds.Add (SerializationUtils.GetUniqueId (go));
						}
			
			// An absolute time in seconds on the same scale as
			// TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds, which Apply subtracts from it.
			this.timeSpanWithDelay = timestamp_delay;
			this.type = CreateDestroyType.Destroy;
		}

		#region Serialization Members

		[Serializable]
		public class Vector3Serializable {
			public float x;
			public float y;
			public float z;
		}

		[Serializable]
		public class QuaternionSerializable {
			public float x;
			public float y;
			public float z;
			public float w;
		}

		[JsonIgnore]
		Vector3 position { 
			get { return new Vector3(localPos.x, localPos.y, localPos.z); }
			set { localPos = new Vector3Serializable { x = value.x, y = value.y, z = value.z }; }
		}

		[JsonIgnore]
		Quaternion rotation { 
			get { return new Quaternion(localRot.x, localRot.y, localRot.z, localRot.w); }
			set { localRot = new QuaternionSerializable { x = value.x, y = value.y, z = value.z, w = value.w }; }
		}

		[JsonIgnore]
		Vector3 scale { 
			get { return new Vector3(localScale.x, localScale.y, localScale.z); }
			set { localScale = new Vector3Serializable { x = value.x, y = value.y, z = value.z }; }
		}

		public enum CreateDestroyType { Create, Destroy };
		
		#endregion

		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of their transform data
		/// </summary>
		public override bool Equals(ItemState other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other as CreateDestroyState != null)
				return (other as CreateDestroyState).guid == guid;
			return false;
		}
		
		public override int GetHashCode()
		{
			// A null guid hashes to 0, so a state without an id can still go into hashed
			// collections.
			if (guid == null) return 0;
			return guid.GetHashCode ();
		}

		/// <summary>
		/// Custom serialization that longhands the values with their best-guess type
		/// </summary>
		public override string Serialize(bool useTypeHinting=false)
		{
			JsonWriterSettings settings = new JsonWriterSettings ();
			settings.PrettyPrint = false; //This means that json wont be formated nicely. 
						if (useTypeHinting)
								settings.TypeHintName = "__type";
												
			return JsonWriter.Serialize(this, settings);
		}

		/// <summary>
		/// Adds or removes a GameObject from the scene and any cache
		/// </summary>
		public override bool ApplyModificationBackToTarget()
		{
			switch (type) {
			case CreateDestroyType.Create:
				
				// Creation happens once per clone id: if the clone is already in the scene,
				// nothing changes and false is returned.
				if (SerializationUtils.FindInSceneById(this.cloneId) != null)
					return false;

				if (this.gameObject == null)
					this.gameObject = SerializationUtils.FindInProjectById(this.targetIds[0]);

				// The source is missing from the project. The state is cached as failed under the
				// source id. If an asset bundle manager knows a URL for that id, the bundle is
				// downloaded and loaded. False is returned either way.
				if (this.gameObject == null) {
					//if this is the case we try to download the prefab from the asset bundle, we failed a asset or more we are missing
					JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Create State!  Adding failed state to cache.");
					JalvirelSerializationManager.Instance.AddFailedItemState(this, targetIds[0]);

					ICAssetBundleManager manager = GameObject.FindObjectOfType<ICAssetBundleManager>();
					if (manager != null) {
						string bundleUrl = manager.GetURLFromUniqueID(targetIds[0]);
		
						if (bundleUrl != null)
							GameObject.FindObjectOfType<JalvirelAssetsWidget>().DownloadAssetBundleWithOutSavingAndLoad(bundleUrl);
					}
					return false;
				}

				// Example: a source without CreationPriority gets one set to 100, and the clone
				// also gets 100; a source with priority 5 gives the clone 6.
				int finalPriority = 1;
				CreationPriority creationPriority = gameObject.GetComponent<CreationPriority>();
				if (creationPriority == null) { // We haven't set the creation priory of this instance AND its original
					// The component is added to the source before Instantiate, so the clone gets
					// its own copy, which is overwritten further down.
					creationPriority = gameObject.AddComponent<CreationPriority>();
					finalPriority = creationPriority.priority = 100;
				} else 
					finalPriority += creationPriority.priority;

				GameObject clone;
				clone = GameObject.Instantiate(gameObject);
				JalvirelVRDraggableObject dragScript = clone.GetComponent<JalvirelVRDraggableObject>();
				if (dragScript != null)
					dragScript.IsTracked = true;
				// Without a parent the clone stays at the scene root, so the local values below
				// then act as world values.
				GameObject parentToClone = SerializationUtils.FindInSceneById (this.parentId);
				if (parentToClone != null) {
					 	clone.transform.SetParent(parentToClone.transform);
									} else {
					Debug.Log("Parent is null");
									}

				clone.transform.localPosition = this.position;
				clone.transform.localRotation = this.rotation;
				clone.transform.localScale = this.scale;
	
						// Direct children without a UniqueId get one added; only the clone's own
						// id and the recorded children get their ids set below.
						foreach (Transform child in clone.transform) {
								UniqueId childNetworkId = child.GetComponent<UniqueId>();
						if (childNetworkId == null) {
							childNetworkId = child.gameObject.AddComponent<UniqueId> ();
								}
						}

                    // The clone must carry a UniqueId copied from the source, or this call throws.
                    clone.GetComponent<UniqueId>().Setup(this.cloneId);

				creationPriority = clone.GetComponent<CreationPriority> ();
				if (creationPriority != null) {
					creationPriority.priority = finalPriority;
								}

				// multiplayer specific
				MSNetworkDesignator msNetworkDesignator = clone.GetComponent<MSNetworkDesignator> ();
				if (msNetworkDesignator)
					msNetworkDesignator.sceneId = cloneId;

				//  Set Group info if Group Exists
				if (group != null) {
					GroupsDatabase.groupDatabaseInstance.GetOrAddGroupByName(group);
					clone.AddComponent<JalvirelGroup>().AddGroupName(group);
				}

				if (childrenPathGuid_Dictionary.Count > 0) {

					foreach (KeyValuePair<string, string> pair in childrenPathGuid_Dictionary) {

                        // Example: for a key made of a path P, '%' and a 5-character GUID, Remove
                        // starts at the '%' and drops 6 characters, leaving P.
                        string childPath = pair.Key.Remove(pair.Key.IndexOf("%"), pair.Value.Length + 1);

                        // Each recorded path must lead to a child with a UniqueId, which the loop
                        // above gives every direct child.
                        Utils.GetChildBySiblingIndexPath(clone.transform, childPath).GetComponent<UniqueId>().Setup(pair.Value);

					}

				}
			
				// The clone is registered with the scene manager and the gathered ids before the
				// modification is recorded and the failed states stored for this guid are applied.
				JalvirelSceneManager.Instance.AddNonSerializedCreatedGameObject(clone);
				
				SerializationUtils.AddCreatedGOToGatheredIds(clone);
				JalvirelSceneManager.Instance.AddRemoteModification(this, true);
				
				JalvirelDebug.Log("Create ItemState id " + guid + " successfully applied back to target");
				
				JalvirelSerializationManager.Instance.ApplyFailedItemStatesForId(this.guid);
				
				return true;
				
			case CreateDestroyType.Destroy:
				
				List<GameObject> gosForRemoval = new List<GameObject>();
				
				// Each id adds one entry, whatever FindInSceneById returns for it.
				foreach (string id in targetIds)
					gosForRemoval.Add (SerializationUtils.FindInSceneById(id));
				
				JalvirelSceneManager.Instance.RemoveNonSerializedCreatedGameObjects(gosForRemoval);
				JalvirelSceneManager.Instance.RemoveModificationsForTargets(targetIds.ToArray());

                System.TimeSpan epochTicks = System.TimeSpan.FromTicks(System.DateTime.Now.Ticks);
                // Seconds left until the stored destroy time. Example: a time 3 s ahead gives 3. A
                // time already past or more than 10 s ahead gives 0, which destroys at once.
                float delayToDestroy = (float)(timeSpanWithDelay - epochTicks.TotalSeconds);

                foreach (GameObject tempGO in gosForRemoval) {
					
					if (gosForRemoval.Count > 0) {
						
						gosForRemoval.ForEach(g => {
                            JalvirelGameObject.Destroy(g, (delayToDestroy <= 0 || delayToDestroy > 10) ? 0 : delayToDestroy);
                        });
						
					}
	
				}
				
				JalvirelDebug.Log("Destroy ItemState id " + guid + " successfully applied back to target");
				JalvirelSceneManager.Instance.AddRemoteModification(this, false);
				
				return true;
				
				default:
				return false;
				}
		}

	}
}
