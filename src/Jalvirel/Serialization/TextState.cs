/*
 * Records the text of a note object identified by its unique id and writes it back through the
 * object's TaggerNote. An unresolved id goes to the failed-state cache and returns false. A
 * resolved object is recorded as a remote modification and returns true, even without a
 * TaggerNote.
 */
using UnityEngine;
using JsonFx.Json;
using System.ComponentModel;
using Jalvirel;
using Jalvirel.VR;
using Jalvirel.VR.Tools;

namespace Jalvirel.Serialization
{
	[JsonName("TextState")]
	public class TextState : ItemState
	{
		[JsonIgnore]
		public GameObject gameObject;

		/// <summary>
		/// Starts empty rather than null, so a state built with the empty constructor applies an
		/// empty note.
		/// </summary>
		[DefaultValue("")]
		public string text = "";

		public TextState () {}

		public TextState (GameObject gameObject, string text)
		{
			this.gameObject = gameObject;
			this.guid = SerializationUtils.GetUniqueId (gameObject);
			this.text = text;
		}

		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of their text data
		/// </summary>
		public override bool Equals(ItemState other)
		{
			TextState tOther = other as TextState;
			if (tOther == null) return false;
			if (ReferenceEquals(this, tOther)) return true;
			// Text is ignored: two states for the same note are equal whatever their text.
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
			
			if (this.gameObject == null) {
				JalvirelDebug.LogWarning("Couldn't find the target id " + guid + "for this Text State!  Adding failed state to cache.");
				JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
				return false;
			}
			
			TaggerNote tn = this.gameObject.GetComponent<TaggerNote>();
			// A missing TaggerNote only logs; the method still reports success.
			if (tn != null) {
				tn.SetNoteText(text);
									} else {
				Debug.Log("Target text null");
			}	

			JalvirelDebug.Log("Text ItemState id " + guid + " successfully applied back to target");
			JalvirelSceneManager.Instance.AddRemoteModification(this, false);
			
			return true;
		}
	}
}
