using UnityEngine;
using Jalvirel;
using JsonFx.Json;
using Jalvirel.VR.Tools;
using Jalvirel.VR;

namespace Jalvirel.Serialization
{
	/// <summary>
	/// Carries the shape id used to set up the object whose id is guid.
	/// </summary>
	[JsonName("ShapeState")]
	public class ShapeState : ItemState
	{
		[JsonIgnore]
		public GameObject gameObject;
		
		/// <summary>
		/// Passed to SetupPiece as it stands.
		/// </summary>
		public int Id;
		
		public ShapeState () {}
		
		public ShapeState (GameObject gameObject, int Id)
		{
			this.gameObject = gameObject;
			this.Id = Id;
			this.guid = SerializationUtils.GetUniqueId (gameObject);
		}
		
		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of the type of geometry it is
		/// </summary>
		public override bool Equals(ItemState other)
		{
			ShapeState sOther = other as ShapeState;
			if (sOther == null) return false;
			if (ReferenceEquals(this, sOther)) return true;
			return sOther.guid == this.guid;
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
		/// Sets up the target GameObject referenced by guid as the shape piece serialized in this ItemState
		/// </summary>
		public override bool ApplyModificationBackToTarget()
		{
			if (this.gameObject == null)
				this.gameObject = SerializationUtils.FindInSceneById(guid);
			
			if (this.gameObject == null) {
				JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Shape State!  Adding failed state to cache.");
				JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
				return false;
			}
			
			JalvirelShapesWidget shapesWidget = GameObject.FindObjectOfType<JalvirelShapesWidget>();
			// Without a shapes widget in the scene, nothing is set up but the entry still counts
			// as applied.
			if (shapesWidget != null) {
				shapesWidget.SetupPiece(gameObject, false, Id);
						}

			JalvirelDebug.Log("Shape ItemState id " + guid + " successfully applied back to target");
			JalvirelSceneManager.Instance.AddRemoteModification(this, false);
			
			return true;
		}
	}
}
