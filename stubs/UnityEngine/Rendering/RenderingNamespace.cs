// Stand-in for Unity's UnityEngine.Rendering namespace: JalvirelFinder.cs names it in a using; nothing in it is used.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
