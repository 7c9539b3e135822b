/*
 * Captures an object's position, rotation and scale under its unique id and writes them back to
 * the object with that id. Vectors and quaternions are stored in plain nested classes for JSON,
 * and private properties convert both ways. It keeps no GameObject reference, so each apply looks
 * the target up by guid.
 */
using UnityEngine;
using JsonFx.Json;
using Jalvirel;
using Jalvirel.VR;

namespace Jalvirel.Serialization
{
	[JsonName("TransformState")]
	public class TransformState : ItemState
	{

		#region Serialization Members
		
		/// <summary>
		/// Holds the local position, local scale and world rotation. The constructor and Apply use
		/// the same spaces, so the pairing must stay matched if either side changes.
		/// </summary>
		public Vector3Serializable pos;
	
		public QuaternionSerializable rot;
	
		public Vector3Serializable lScale;
		
		/// <summary>
		/// Getters read the serializable fields directly and throw when those were never filled, as
		/// in a state from the empty constructor with no JSON data.
		/// </summary>
		[JsonIgnore]
		Vector3 position {
			get { return new Vector3(pos.x, pos.y, pos.z); }
			set { pos = new Vector3Serializable { x = value.x, y = value.y, z = value.z }; }
		}
		
		[JsonIgnore]
		Quaternion rotation {
			get { return new Quaternion(rot.x, rot.y, rot.z, rot.w); }
			set { rot = new QuaternionSerializable { x = value.x, y = value.y, z = value.z, w = value.w }; }
		}
		
		[JsonIgnore]
		Vector3 localScale {
			get { return new Vector3(lScale.x, lScale.y, lScale.z); }
			set { lScale = new Vector3Serializable { x = value.x, y = value.y, z = value.z }; }
		}
		
		[System.Serializable]
		public class Vector3Serializable {
			public float x;
			public float y;
			public float z;
		}

		[System.Serializable]
		public class QuaternionSerializable {
			public float x;
			public float y;
			public float z;
			public float w;
		}
		
		#endregion

		public TransformState () {}

		public TransformState (Transform transform)
		{
			this.guid = SerializationUtils.GetUniqueId (transform.gameObject);
			this.position = transform.localPosition;
			// World rotation, unlike the local position and scale captured beside it.
			this.rotation = transform.rotation;
			this.localScale = transform.localScale;
		}
    
		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of their transform data
		/// </summary>
		public override bool Equals(ItemState other)
		{
			TransformState tOther = other as TransformState;
			if (tOther == null) return false;
			if (ReferenceEquals(this, tOther)) return true;
			return tOther.guid == this.guid;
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
		/// Sets the transform data of the GameObject referenced by guid to match the data contained herein
		/// </summary>
		public override bool ApplyModificationBackToTarget()
		{
			GameObject gameObject;
			// No cached reference is kept, so the target is looked up by guid on every call.
			gameObject = SerializationUtils.FindInSceneById(guid);
							
			if (gameObject == null) {
				JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Transform State!  Adding failed state to cache.");
				JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
				return false;
			}
		
			Transform transform = gameObject.transform;
                    
                    // Position is local to the parent, so the same values give a different world
                    // position under a different parent, while rotation is set in world space.
                    gameObject.transform.localPosition = position;
                    
                    transform.rotation = rotation;
					transform.localScale = localScale;
			
			JalvirelDebug.Log("Transform ItemState id " + guid + " successfully applied back to target");
			JalvirelSceneManager.Instance.AddRemoteModification(this, false);
			
			return true;
		}
	}
}
