/*
 * Serialization helpers: a GameObject list type, a dictionary that Unity's serializer can store by
 * mirroring its pairs into two parallel lists, and an attribute that records former class names.
 */
using System.Collections.Generic;
using System;
using JsonFx.Json;
using UnityEngine;

namespace Jalvirel.Serialization
{	
	[Serializable]
	public class GroupGameObjectCollection : List<GameObject>
	{
	}

	[Serializable]
	public class SerializableDictionary<TKey,TValue> :
		Dictionary<TKey,TValue>, ISerializationCallbackReceiver {
		[SerializeField]
		List<TKey> keys = new List<TKey>();
		[SerializeField]
		List<TValue> values = new List<TValue>();
		
		#region ISerializationCallbackReceiver implementation
		
		/// <summary>
		/// Refills both lists from the current pairs, in matching order, just before Unity writes
		/// them.
		/// </summary>
		public void OnBeforeSerialize() {
			keys.Clear();
			values.Clear();
			foreach(KeyValuePair<TKey,TValue> pair in this) {
				keys.Add(pair.Key);
				values.Add(pair.Value);
			}
		}
		
		public void OnAfterDeserialize() {
			this.Clear();
			
			// A count mismatch means one side failed to serialize; a duplicate key in the lists
			// makes Add throw.
			if(keys.Count != values.Count)
				throw new System.Exception(string.Format("There are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
			
			for(int i = 0; i < keys.Count; i++)
				this.Add(keys[i], values[i]);
		}
		
		#endregion
	}

	/// <summary>
	/// May be put on one class several times to record several old names, and is not inherited by
	/// subclasses.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public class ClassFormerlySerializedAsAttribute : Attribute
	{
		private string m_oldName;
		
		public ClassFormerlySerializedAsAttribute(string oldName)
		{
			this.m_oldName = oldName;
		}
		
		public string oldName
		{
			get
			{
				return this.m_oldName;
			}
		}
	}
}
