using System;

namespace Jalvirel.Serialization
{
    /// <summary>
    /// A shader property by name and type, as listed per shader in the MaterialsDatabase.
    /// </summary>
    [Serializable]
    public class MaterialProperty
    {
        public string Name;
        public MaterialPropertyType Type;
    }
}
