using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System;
using JsonFx.Json;


namespace Jalvirel.Serialization
{
    [Serializable]
    public class MaterialsDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Unity does not serialize Dictionary, so this is stored as JSON through serializedDict.
        /// </summary>
        public Dictionary<string, MaterialProperty[]> MaterialPropertiesPerShader = new Dictionary<string, MaterialProperty[]>();

        #region Standard DB Features
        private static MaterialsDatabase _databaseInstance;
        public static MaterialsDatabase databaseInstance
        {
            get
            {
                if (_databaseInstance == null)
                {
                    _databaseInstance = Resources.Load<ScriptableObject>("Materials Database") as MaterialsDatabase;
                }

                if (_databaseInstance == null)
                {
                    // The fallback instance exists only in memory and starts with an empty table.
                    _databaseInstance = CreateInstance<MaterialsDatabase>();
                }

                return _databaseInstance;
            }
        }
        private static string materialsDatabaseRelativePath = "Jalvirel/Jalvirel Framework/Resources";


        // JSON form of MaterialPropertiesPerShader, stored by Unity's serializer
        [SerializeField]
        private string serializedDict;

        public void OnBeforeSerialize()
        {
            serializedDict = JsonFx.Json.JsonWriter.Serialize(MaterialPropertiesPerShader);
        }

        public void OnAfterDeserialize()
        {
            // A null result is replaced so that lookups never meet a null dictionary.
            MaterialPropertiesPerShader = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, MaterialProperty[]>>(serializedDict);
            if (MaterialPropertiesPerShader == null)
                MaterialPropertiesPerShader = new Dictionary<string, MaterialProperty[]>();
        }

        #endregion


        /// <summary>
        /// Returns the default/base values of all the properties for the shader in the argument.  If nothing was found, an empty array is returned.
        /// </summary>
        ///<remarks>The main reason for this method is to ensure we always have a reference for what the defaults properties for a
        ///given material should look like.  Otherwise, we need to hardcode them into a 'database' ourselves.</remarks>
        public static MaterialProperty[] GetPropertiesFor(string shaderName)
        {
            MaterialProperty[] foundProps;
            // A null shaderName throws from the dictionary lookup.
            if (databaseInstance.MaterialPropertiesPerShader.TryGetValue(shaderName, out foundProps))
            {
                // The stored array is shared, so a caller changing it changes the defaults for
                // every later lookup.
                return foundProps;
            }
            else
            {
                JalvirelDebug.LogWarning("Missing Material!\nThis material wasn't found in the database of materials.  You probably need to add it via the Jalvirel Configuration Saver.\nShader: " + shaderName
                    + "\nMat'ls in database: " + MaterialsDatabase.databaseInstance.MaterialPropertiesPerShader.Count);
                // A missing shader yields a fresh empty array on each call, never null.
                foundProps = new MaterialProperty[0];
                return foundProps;
            }
        }





    }
}
