// Stand-in for Unity's Light: keeps intensity, colour and range (lights nothing).
using System;

namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Range = 10f;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float range { get => m_Range; set => m_Range = value; }
    }
}
