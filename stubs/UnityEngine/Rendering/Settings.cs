// Stand-in for Unity's RenderSettings and QualitySettings: values are kept, nothing is rendered.
using System;

namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
    }

    // Unity's default levels; the current level starts at the highest ("Ultra"), the default for desktop.
    public sealed class QualitySettings : Object
    {
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = s_Names.Length - 1;

        public static string[] names => (string[])s_Names.Clone();
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_Level + 1, applyExpensiveChanges);
        public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_Level - 1, applyExpensiveChanges);
    }
}
