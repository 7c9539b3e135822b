// Stand-in for Unity's LayerMask: int bit mask with layer name lookup (builtin names; user layers 8..31 named internally by the host).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // Layer names (Unity's Tags & Layers). Builtins; user layers 8..31 are set through SetLayerName.
        static readonly string[] s_Names = CreateNames();
        static string[] CreateNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            return n;
        }
        internal static void SetLayerName(int layer, string name)
        {
            if (layer < 8 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer), "Only user layers 8..31 can be named.");
            s_Names[layer] = string.IsNullOrEmpty(name) ? null : name;
        }

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        public static int NameToLayer(string layerName)
        {
            if (layerName == null) throw new ArgumentNullException(nameof(layerName));
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
