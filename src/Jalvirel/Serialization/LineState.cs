/*
 * Captures a line's vertex list and color for a scene object identified by its unique id and
 * replays them onto that object's LineRenderer. Vectors and colors are stored as plain nested
 * classes for JSON and converted back on apply. Apply also rebuilds the TaggerMarkupLineCollider
 * mesh from the same vertices when one is present. A successful apply is recorded as a remote
 * modification.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;
using Jalvirel;
using Jalvirel.VR;
using Jalvirel.VR.Tools;

namespace Jalvirel.Serialization
{
	[JsonName("LineState")]
	public class LineState : ItemState
	{
		[JsonIgnore]
		public GameObject gameObject;

		public ColorSerializable col;

		/// <summary>
		/// Vertices in draw order, converted back to Vector3 values before they are passed to the
		/// LineRenderer.
		/// </summary>
		public List<Vector3Serializable> verts;

		public LineState () {}

		public LineState (GameObject gameObject, List<Vector3> vertices, Color color)
		{
			this.gameObject = gameObject;
			this.guid = SerializationUtils.GetUniqueId (gameObject);
			this.verts = SerializeVectorList (vertices);
			this.color = color;
		}



		#region Serialization Fields
		
		[System.Serializable]
		public class Vector3Serializable {
			public float x;
			public float y;
			public float z;
		}
		
		[System.Serializable]
		public class ColorSerializable {
			public float r;
			public float g;
			public float b;
			public float a;
		}

		/// <summary>
		/// Wraps col; reading it while col is null throws.
		/// </summary>
		[JsonIgnore]
		Color color {
			get { return new Color(col.r, col.g, col.b, col.a); }
			set { col = new ColorSerializable { r = value.r, g = value.g, b = value.b, a = value.a }; }
		}
		
		#endregion
		
		/// <summary>
		/// Copies element by element, so the result keeps the input's count and order;
		/// DeserializeVectorList does the reverse.
		/// </summary>
		private List<Vector3Serializable> SerializeVectorList(List<Vector3> vectorList) {
			List<Vector3Serializable> listToReturn = new List<Vector3Serializable>();
			foreach (Vector3 v in vectorList)
				listToReturn.Add (new Vector3Serializable{x = v.x, y = v.y, z = v.z});

			return listToReturn;
		}

		private List<Vector3> DeserializeVectorList(List<Vector3Serializable> vectorList) {
			List<Vector3> listToReturn = new List<Vector3>();
			foreach (Vector3Serializable v in vectorList)
				listToReturn.Add (new Vector3(v.x, v.y, v.z));
			
			return listToReturn;
		}

		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of their line data
		/// </summary>
		public override bool Equals(ItemState other)
		{
			LineState tOther = other as LineState;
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
		
		public override bool ApplyModificationBackToTarget()
		{
			if (this.gameObject == null)
				this.gameObject = SerializationUtils.FindInSceneById(guid);
			
			// An unresolved id is cached as failed. A resolved object without a LineRenderer
			// returns false and is not cached.
			if (this.gameObject == null) {
				JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Line State!  Adding failed state to cache.");
				JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
				return false;
			}

			LineRenderer lr = this.gameObject.GetComponent<LineRenderer>();
			if (lr != null) {

				List<Vector3> vecs = DeserializeVectorList(verts);

				// The position count must be set first, because SetPosition only accepts indices
				// below it; an empty list gives a line with no points.
				lr.numPositions = vecs.Count;
				for (int i = 0; i < vecs.Count; i++) {
					lr.SetPosition(i, vecs[i]);
				}

				// Start and end get the same color, so the whole line is one color.
				lr.startColor = this.color;
				lr.endColor = this.color;

				TaggerMarkupLineCollider markupLineCollider = gameObject.GetComponent<TaggerMarkupLineCollider>();
				if(markupLineCollider != null)
				{
					// The collider mesh is rebuilt from the same vertices so that it follows the
					// new shape.
					markupLineCollider.CreateMesh(vecs);

				}

			} else {
				Debug.Log("Target line null");
				return false;
			}

			JalvirelDebug.Log("Line ItemState id " + guid + " successfully applied back to target");
			JalvirelSceneManager.Instance.AddRemoteModification(this, false);
			
			return true;
		}
	}
}
