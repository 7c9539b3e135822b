/*
 * Captures one material slot of a renderer as a SerializedMaterial and rebuilds it on apply. A
 * state is keyed by the object's unique id and the slot index, so each slot can have its own
 * state. Apply first resolves the renderer. With batching on, it reuses a cached material.
 * Otherwise it builds one from the named shader and copies the serialized values onto it. The
 * material is then assigned to the slot.
 */
using UnityEngine;
using JsonFx.Json;
using System.ComponentModel;
using Jalvirel;
using Jalvirel.VR;

namespace Jalvirel.Serialization
{
	[JsonName("MaterialState")]
	public class MaterialState : ItemState
	{
		[JsonIgnore]
		public Renderer renderer;
	
		[DefaultValue(0)]
		public int materialIndex;
	
		public SerializedMaterial serializedMaterial;

		public MaterialState () {}

		public MaterialState (Renderer renderer, int materialIndex)
		{
			this.renderer = renderer;
			this.materialIndex = materialIndex;
			// Reads sharedMaterials, so capturing creates no renderer-owned instance;
			// materialIndex must be within that array.
			this.serializedMaterial = SerializedMaterial.SerializeMaterial(renderer.sharedMaterials[materialIndex]);
			this.guid = SerializationUtils.GetUniqueId (renderer.gameObject);
		}
		
		/// <summary>
		/// A ItemState is considered equal to another ItemState if their GUIDs match, regardless of their material data
		/// </summary>
		public override bool Equals(ItemState other)
		{
			MaterialState mOther = other as MaterialState;
			if (mOther == null) return false;
			if (ReferenceEquals(this, mOther)) return true;
			// Unlike the other states, equality also needs the same materialIndex, and the hash
			// adds the index's hash to the guid's.
			return (mOther.guid == this.guid && mOther.materialIndex == this.materialIndex);
		}
		
		public override int GetHashCode()
		{
			return this.guid.GetHashCode() + this.materialIndex.GetHashCode();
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
		/// Applies the material serialized in this ItemState to the target gameobject referenced by guid
		/// </summary>
		public override bool ApplyModificationBackToTarget()
		{
			if (this.renderer == null) {
				GameObject gameObject = SerializationUtils.FindInSceneById (guid);
				
				if (gameObject != null) {
					renderer = gameObject.GetComponent<Renderer> ();
					//find renderer
				}
				
				}
			
							
			if (renderer == null) {
				JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Material State!  Adding failed state to cache.");
				JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
				return false;
			}
			
			Material newMat;

            // With batching on, states with the same materialReference reuse one Material object
            // once the first has been built.
            if (SerializedMaterial.ShouldBatchMaterials &&
			    SerializedMaterial.BatchedDeserializedMaterials.TryGetValue(this.serializedMaterial.materialReference, out newMat)) {
				//found material, don't need to do anything extra
			} else {
				
				Shader shader = Shader.Find (serializedMaterial.shaderName);
				if (shader == null) 
				{
                        Debug.Log("Shader Not Found: Name = " + serializedMaterial.shaderName);
						// An unknown shader name falls back to "Standard", so a material is still
						// built.
						shader = Shader.Find ("Standard");

				}
				newMat = new Material(shader);
				newMat.name = serializedMaterial.materialName;

				SerializedMaterial.ApplySerializedMaterial(serializedMaterial, newMat);

				if (SerializedMaterial.ShouldBatchMaterials) {
					SerializedMaterial.BatchedDeserializedMaterials[serializedMaterial.materialReference] = newMat;
				}
			}

			// Slot 0 uses renderer.material. Other slots copy the materials array, replace one
			// entry and assign the whole array back, because changing the returned copy alone
			// leaves the renderer unchanged. An index past the array's end throws.
			if (this.materialIndex == 0) {
				renderer.material = newMat;
			} else {
				//beware accessing .materials creates a temporary .material instance...
				Material[] materials = renderer.materials;
				materials[this.materialIndex] = newMat;
				renderer.materials = materials;
			}

			JalvirelDebug.Log("Material ItemState id " + guid + " successfully applied back to target");
			JalvirelSceneManager.Instance.AddRemoteModification(this, false);

			return true;
		}
	}
}
