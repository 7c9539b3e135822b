/*
 * Records whether one scene GameObject, identified by a unique id, is active, and serializes that
 * as JSON. On apply it finds the object again by id and sets its active flag.
 */
using UnityEngine;
using JsonFx.Json;
using System.ComponentModel;

namespace Jalvirel.Serialization
{
    [JsonName("ToggleState")]
    public class ToggleState: ItemState
    {
        [JsonIgnore]
        public GameObject gameObject;


        [DefaultValue(false)]
        public bool isOn;


        public ToggleState() { }
        public ToggleState(GameObject gameObject, bool isOn)
        {
            this.gameObject = gameObject;
            this.guid = SerializationUtils.GetUniqueId(gameObject);
            this.isOn = isOn;
        }




        /// <summary>
        /// Two toggle states are equal when they share a guid, whatever their isOn values. This
        /// matches GetHashCode, which hashes the guid alone.
        /// </summary>
        public override bool Equals(ItemState other)
        {
            if (other == null)
                return false;

            if (object.ReferenceEquals(this, other))
                return true;

            if (other is ToggleState && (other as ToggleState).guid == this.guid)
                return true;

            return false;
        }


        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        public override string Serialize(bool useTypeHinting = false)
        {
            var settings = new JsonWriterSettings();
            settings.PrettyPrint = prettyPrint;

            // With type hinting, the writer emits the type under a __type property so a reader can
            // pick the concrete class.
            if (useTypeHinting)
            {
                settings.TypeHintName = "__type";
            }


            return JsonFx.Json.JsonWriter.Serialize(this, settings);
        }

        public override bool ApplyModificationBackToTarget()
        {
            // gameObject is not serialized, so a received state arrives with it null and must look
            // the object up by guid.
            if (this.gameObject == null)
                this.gameObject = SerializationUtils.FindInSceneById(guid);

            if (this.gameObject == null)
            {
                JalvirelDebug.LogWarning("Couldn't find the target id " + guid + " for this Toggle State!  Adding failed state to cache.");
                // On failure the state goes to the serialization manager's failed-state cache, and
                // false is returned.
                JalvirelSerializationManager.Instance.AddFailedItemState(this, null);
                return false;
            }

            gameObject.SetActive(isOn);

            JalvirelDebug.Log("Toggle ItemState id " + guid + " successfully applied back to target");
            JalvirelSceneManager.Instance.AddRemoteModification(this, false);
            return true;
        }
    }
}
