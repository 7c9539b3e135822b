// Stand-in for Unity's BaseRaycaster and PhysicsRaycaster: raycasters register while enabled; PhysicsRaycaster casts the event camera's ray with Physics.RaycastAll.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        // Enabled raycasters in the order they were enabled (Unity's RaycasterManager).
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Raycasters.RemoveAll(r => r == null);
            if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString() => "Name: " + gameObject + "\n" + "eventCamera: " + eventCamera + "\n" +
                                             "sortOrderPriority: " + sortOrderPriority + "\n" + "renderOrderPriority: " + renderOrderPriority;
    }

    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        protected const int kNoEventMaskSet = -1;

        [NonSerialized] protected Camera m_EventCamera;
        [SerializeField] protected LayerMask m_EventMask = kNoEventMaskSet;

        protected PhysicsRaycaster() { }

        public override Camera eventCamera
        {
            get
            {
                if (m_EventCamera == null) m_EventCamera = GetComponent<Camera>();
                return m_EventCamera != null ? m_EventCamera : Camera.main;
            }
        }

        public virtual int depth => eventCamera != null ? (int)eventCamera.depth : 0xFFFFFF;

        // The event mask restricted to the layers the camera renders.
        public int finalEventMask => eventCamera != null ? eventCamera.cullingMask & m_EventMask : kNoEventMaskSet;

        public LayerMask eventMask { get => m_EventMask; set => m_EventMask = value; }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (eventCamera == null) return;

            // Unlike Unity, this stub does not first check that eventData.position lies inside the
            // camera's pixel rect, so a position outside the viewport still casts a ray.
            var ray = eventCamera.ScreenPointToRay(eventData.position);
            // The cast length is the plain far-minus-near span. Unity divides that span by the
            // absolute z of the ray direction, and makes it infinite when that z is near zero, so
            // off-axis rays reach the far plane there but stop short of it here.
            float dist = eventCamera.farClipPlane - eventCamera.nearClipPlane;
            var hits = Physics.RaycastAll(ray, dist, finalEventMask);
            if (hits.Length > 1) Array.Sort(hits, (r1, r2) => r1.distance.CompareTo(r2.distance));

            for (int b = 0; b < hits.Length; ++b)
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hits[b].collider.gameObject,
                    module = this,
                    distance = hits[b].distance,
                    worldPosition = hits[b].point,
                    worldNormal = hits[b].normal,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    sortingLayer = 0,
                    sortingOrder = 0
                });
            }
        }
    }
}
