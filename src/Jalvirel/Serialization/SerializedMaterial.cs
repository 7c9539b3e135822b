using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using JsonFx.Json;

namespace Jalvirel.Serialization
{
    /// <summary>
    /// A material written out by shader name, material name, the values of the shader's properties
    /// (the ones the MaterialsDatabase lists for that shader) and its keywords. Each property is
    /// stored under "name|letter" with its values in a list: "_Color|C": ["RRGGBBAA"],
    /// "_MainTex|T": [textureName, offsetX, offsetY, scaleX, scaleY] (empty without a texture),
    /// "_Cutoff|F": [0.5], "_Mode|I": [0], "_Vec|V": [x, y, z, w]. Keywords map to whether they are
    /// enabled: "_EMISSION": true.
    /// </summary>
    public class SerializedMaterial
    {
        /// <summary>
        /// While this is on, MaterialState builds one Material per materialReference and shares it.
        /// </summary>
        public static bool ShouldBatchMaterials;

        /// <summary>
        /// The Materials built while batching, by materialReference.
        /// </summary>
        public static Dictionary<string, Material> BatchedDeserializedMaterials = new Dictionary<string, Material>();

        public string materialName;
        public string shaderName;
        public Dictionary<string, object[]> propertyValues = new Dictionary<string, object[]>();
        public Dictionary<string, bool> keywordValues = new Dictionary<string, bool>();

        /// <summary>
        /// Identifies the material by everything that is stored for it, so two serialized materials
        /// with the same shader, name, values and keywords share one reference (and one batched
        /// Material). It is worked out from the stored values, so it is not written out itself.
        /// </summary>
        [JsonIgnore]
        public string materialReference
        {
            get
            {
                StringBuilder reference = new StringBuilder();
                reference.Append(shaderName).Append('\n').Append(materialName);
                if (propertyValues != null)
                {
                    foreach (var property in propertyValues.OrderBy(p => p.Key, StringComparer.Ordinal))
                    {
                        reference.Append('\n').Append(property.Key).Append('=');
                        if (property.Value != null)
                        {
                            reference.Append(string.Join(",", property.Value.Select(v => ValueToString(v)).ToArray()));
                        }
                    }
                }
                if (keywordValues != null)
                {
                    foreach (var keyword in keywordValues.OrderBy(k => k.Key, StringComparer.Ordinal))
                    {
                        reference.Append('\n').Append(keyword.Key).Append('=').Append(keyword.Value);
                    }
                }
                return reference.ToString();
            }
        }

        /// <summary>
        /// Captures the material's name, shader name, the values of the properties the
        /// MaterialsDatabase lists for its shader, and its enabled keywords.
        /// </summary>
        public static SerializedMaterial SerializeMaterial(Material material)
        {
            if (material == null)
            {
                return null;
            }

            SerializedMaterial serialized = new SerializedMaterial();
            serialized.materialName = material.name;
            serialized.shaderName = material.shader != null ? material.shader.name : null;

            if (serialized.shaderName != null)
            {
                foreach (MaterialProperty property in MaterialsDatabase.GetPropertiesFor(serialized.shaderName))
                {
                    if (property == null || string.IsNullOrEmpty(property.Name))
                    {
                        continue;
                    }

                    switch (property.Type)
                    {
                        case MaterialPropertyType.Texture:
                            Texture texture = material.GetTexture(property.Name);
                            if (texture == null)
                            {
                                serialized.propertyValues[property.Name + "|T"] = new object[0];
                            }
                            else
                            {
                                Vector2 offset = material.GetTextureOffset(property.Name);
                                Vector2 scale = material.GetTextureScale(property.Name);
                                serialized.propertyValues[property.Name + "|T"] = new object[] { texture.name, offset.x, offset.y, scale.x, scale.y };
                            }
                            break;
                        case MaterialPropertyType.Color:
                            serialized.propertyValues[property.Name + "|C"] = new object[] { Utils.ColorToHex(material.GetColor(property.Name)) };
                            break;
                        case MaterialPropertyType.Float:
                            serialized.propertyValues[property.Name + "|F"] = new object[] { material.GetFloat(property.Name) };
                            break;
                        case MaterialPropertyType.Int:
                            serialized.propertyValues[property.Name + "|I"] = new object[] { material.GetInt(property.Name) };
                            break;
                        case MaterialPropertyType.Vector:
                            Vector4 vector = material.GetVector(property.Name);
                            serialized.propertyValues[property.Name + "|V"] = new object[] { vector.x, vector.y, vector.z, vector.w };
                            break;
                    }
                }
            }

            string[] keywords = material.shaderKeywords;
            if (keywords != null)
            {
                foreach (string keyword in keywords)
                {
                    serialized.keywordValues[keyword] = true;
                }
            }

            return serialized;
        }

        /// <summary>
        /// Writes the stored property values and keywords onto the material. A texture is looked up
        /// among the loaded textures by its name; an empty texture entry clears the texture.
        /// </summary>
        public static void ApplySerializedMaterial(SerializedMaterial serializedMaterial, Material material)
        {
            if (serializedMaterial == null || material == null)
            {
                return;
            }

            if (serializedMaterial.propertyValues != null)
            {
                foreach (var property in serializedMaterial.propertyValues)
                {
                    int separator = property.Key.LastIndexOf('|');
                    if (separator < 0)
                    {
                        continue;
                    }

                    string name = property.Key.Substring(0, separator);
                    string type = property.Key.Substring(separator + 1);
                    object[] values = property.Value ?? new object[0];

                    try
                    {
                        switch (type)
                        {
                            case "T":
                                if (values.Length == 0)
                                {
                                    material.SetTexture(name, null);
                                    break;
                                }
                                string textureName = ValueToString(values[0]);
                                Texture texture = Resources.FindObjectsOfTypeAll<Texture>().FirstOrDefault(t => t != null && t.name == textureName);
                                if (texture != null)
                                {
                                    material.SetTexture(name, texture);
                                }
                                else
                                {
                                    JalvirelDebug.LogWarning("Couldn't find the texture '" + textureName + "' for " + name + " of the material " + serializedMaterial.materialName);
                                }
                                if (values.Length >= 5)
                                {
                                    material.SetTextureOffset(name, new Vector2(ValueToFloat(values[1]), ValueToFloat(values[2])));
                                    material.SetTextureScale(name, new Vector2(ValueToFloat(values[3]), ValueToFloat(values[4])));
                                }
                                break;
                            case "C":
                                if (values.Length > 0)
                                {
                                    material.SetColor(name, Utils.HexToColor(ValueToString(values[0])));
                                }
                                break;
                            case "F":
                                if (values.Length > 0)
                                {
                                    material.SetFloat(name, ValueToFloat(values[0]));
                                }
                                break;
                            case "I":
                                if (values.Length > 0)
                                {
                                    material.SetInt(name, Convert.ToInt32(values[0], CultureInfo.InvariantCulture));
                                }
                                break;
                            case "V":
                                if (values.Length >= 4)
                                {
                                    material.SetVector(name, new Vector4(ValueToFloat(values[0]), ValueToFloat(values[1]), ValueToFloat(values[2]), ValueToFloat(values[3])));
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        JalvirelDebug.LogWarning("Couldn't apply " + property.Key + " to the material " + serializedMaterial.materialName + ": " + e.Message);
                    }
                }
            }

            if (serializedMaterial.keywordValues != null)
            {
                foreach (var keyword in serializedMaterial.keywordValues)
                {
                    if (keyword.Value)
                    {
                        material.EnableKeyword(keyword.Key);
                    }
                    else
                    {
                        material.DisableKeyword(keyword.Key);
                    }
                }
            }
        }

        // Values read back from JSON arrive as strings, doubles, longs or ints, whatever the reader made of them.
        private static float ValueToFloat(object value)
        {
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        private static string ValueToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
