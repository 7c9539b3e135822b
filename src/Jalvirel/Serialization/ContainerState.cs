/*
 * Records a container number for a scene object identified by its unique id and writes it back
 * onto that object's JalvirelCreatorContainer. When no object reference is held, apply looks the
 * target up by guid. A failed lookup goes to the serialization manager's failed-state cache. A
 * successful apply refreshes the container manager and is recorded as a remote modification.
 */
using UnityEngine;
using System.ComponentModel;
using Jalvirel;
using Jalvirel.VR;
using JsonFx.Json;

namespace Jalvirel.Serialization
{
	[JsonName("ContainerState")]
	public class ContainerState : ItemState
	{
		/// <summary>
		/// Kept out of the JSON, so a deserialized state starts with this null and resolves its
		/// target from guid on apply.
		/// </summary>
		[JsonIgnore]
		public GameObject gameObject;
		
		public int containerNumber;
		
		public ContainerState () {}
		
		public ContainerState (GameObject gameObject, int number)
		{
			this.gameObject = gameObject;
			this.containerNumber = number;
			this.guid = SerializationUtils.GetUniqueId (gameObject);
		}
		
		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of their container data
		/// </summary>
		public override bool Equals(ItemState other)
		{
			// Only another ContainerState can be equal, and the container number is ignored: two
			// states for one object with different numbers compare equal.
			ContainerState cOther = other as ContainerState;
			if (cOther == null) return false;
			if (ReferenceEquals(this, cOther)) return true;
			return cOther.guid == this.guid;
		}
		
		public override int GetHashCode()
		{
			return this.guid.GetHashCode();
		}

		/// <summary>
		/// Custom serialization that longhands the values with their best-guess type
		/// </summary>
		public override string Serialize(bool useTypeHinting=false)
		{
			JsonWriterSettings settings = new JsonWriterSettings ();
			settings.PrettyPrint = false;
						if (useTypeHinting)
								settings.TypeHintName = "__type";
			
			return JsonWriter.Serialize(this, settings);
		}
		
		/// <summary>
		/// Matches the target Container with the data serialized in this state
		/// </summary>
		public override bool ApplyModificationBackToTarget()
		{
			if (this.gameObject == null)
				this.gameObject = SerializationUtils.FindInSceneById(guid);
			
			// On an unresolved id nothing on the target changes; the state is cached as failed and
			// false is returned.
			if (this.gameObject == null) {
				JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Container State!  Adding failed state to cache.");
				JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
				return false;
			}

			JalvirelCreatorContainer gameObjectIC = gameObject.GetComponent<JalvirelCreatorContainer>();
			if (gameObjectIC != null) {
				gameObjectIC.ContainerNumber = containerNumber;
				gameObjectIC.ContainerId = guid;
						} 
			// The manager is refreshed even when the object had no container component; a missing
			// manager is skipped.
			JalvirelCreatorContainerManager ICContainerManager = GameObject.FindObjectOfType<JalvirelCreatorContainerManager>();
			if (ICContainerManager != null)
				ICContainerManager.RefreshContainers();

			JalvirelDebug.Log("Container ItemState id " + guid + " successfully applied back to target");
			JalvirelSceneManager.Instance.AddRemoteModification(this, false);
			
			return true;
		}
	}
}
