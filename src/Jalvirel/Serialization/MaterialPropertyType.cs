/*
 * Serializable material property kinds, each valued as a distinct power of two.
 */
using System;

namespace Jalvirel.Serialization
{
    [Serializable]
    public enum MaterialPropertyType
    {
        Texture = 1,
        Color = 2,
        Float = 4,
        Int = 8,
        Vector = 32
    }
}
