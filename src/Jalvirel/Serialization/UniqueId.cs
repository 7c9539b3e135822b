/*
 * Gives a GameObject a persistent string id: a new GUID is generated when the component is
 * created, stored next to the serialized instance id of the component that owns it. In edit mode,
 * Awake removes extra copies on the same object. It also issues a fresh GUID when the stored
 * instance id differs from the current one, so duplicated objects do not share an id.
 * RefreshVisibility shows or hides the component in the inspector according to a per-scene
 * setting.
 */
using UnityEngine;
using System;

namespace Jalvirel.Serialization
{
    [ExecuteInEditMode]
    public class UniqueId : MonoBehaviour
    {

        [UnityEngine.SerializeField]
        private int instanceID;

        [UnityEngine.SerializeField]
        private string _GUID = Guid.NewGuid().ToString();

        public void Setup()
        {
            _GUID = Guid.NewGuid().ToString();
            // Storing the current instance id marks this GUID as owned by this component, so Awake
            // will not regenerate it.
            instanceID = GetInstanceID();
        }
        public void Setup(string id)
        {
            _GUID = id;
            instanceID = GetInstanceID();
        }

        public string GUID
        {
            get { return _GUID; }
        }

        public void RefreshVisibility()
        {
            // The component is visible in the inspector only when the scene setting allows it;
            // otherwise it is hidden there but still serialized.
            if(JalvirelSerializationManager.Instance.UniqueIdsVisibleThisScene)
            {
                this.hideFlags = HideFlags.None;
            }
            else
            {
                this.hideFlags = HideFlags.HideInInspector;
            }
        }


        void Awake()
        {
            // Runs only outside play mode; at runtime the saved ids are left untouched.
            if(Application.isPlaying) return;
            if(GetComponents<UniqueId>().Length > 1)
            {
                Debug.LogWarning("More than one Unique Id! (" + GetComponents<UniqueId>().Length + ")", this.gameObject);
                DestroyImmediate(this);
                return;
            }
            if(instanceID == 0)
            {
                // this is a new one, assume that we're instantiating from a prefab.
                instanceID = GetInstanceID();
            }
            else if(instanceID != GetInstanceID() && GetInstanceID() < 0) // don't attempt on prefabs!
            {
                // this uid is being copy/pasted in the new object's uid
                Setup();
            }
        }
        public override string ToString()
        {
            return _GUID;
        }
    }
}
