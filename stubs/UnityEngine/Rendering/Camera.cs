// Stand-in for Unity's Camera and CameraClearFlags: no rendering; perspective/orthographic screen<->world maths from the transform, fieldOfView and aspect.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Screen points become viewport points by dividing by the screen size, then camera-local
    /// points by scaling by half height and aspect (and by depth when perspective), then world
    /// points through the transform's rotation and position. The inverse conversions undo the same
    /// steps, and the rays reuse the viewport-to-world conversion at the near plane.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    // The camera looks along its transform's forward; the view ignores the transform's scale, as in Unity.
    // Pixel size is the whole screen (Screen.width x Screen.height); aspect follows it until set.
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_Near = 0.3f;
        [SerializeField] float m_Far = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_Depth;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] bool m_UseOcclusionCulling = true;
        [SerializeField] float m_Aspect;
        [SerializeField] bool m_AspectSet;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_Near; set => m_Near = value; }
        public float farClipPlane { get => m_Far; set => m_Far = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public bool useOcclusionCulling { get => m_UseOcclusionCulling; set => m_UseOcclusionCulling = value; }
        public float aspect
        {
            get => m_AspectSet ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set { m_Aspect = value; m_AspectSet = true; }
        }
        public void ResetAspect() => m_AspectSet = false;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // First enabled camera on an active GameObject tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var cam in Enabled()) if (cam.gameObject.tag == "MainCamera") return cam;
                return null;
            }
        }
        public static Camera[] allCameras => Enabled().ToArray();
        public static int allCamerasCount => Enabled().Count;

        static List<Camera> Enabled()
        {
            var list = new List<Camera>();
            foreach (var cam in Object.FindObjectsOfType<Camera>())
                if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy) list.Add(cam);
            return list;
        }

        // View-space half extents of the view at distance 1 (perspective) or absolute (orthographic).
        float HalfHeight => m_Orthographic ? m_OrthographicSize : Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        // Viewport (0..1, z = distance along forward) to world.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight, hw = hh * aspect;
            float x = (position.x * 2f - 1f), y = (position.y * 2f - 1f), z = position.z;
            Vector3 local = m_Orthographic ? new Vector3(x * hw, y * hh, z) : new Vector3(x * hw * z, y * hh * z, z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight, hw = hh * aspect;
            float sx = m_Orthographic ? v.x / hw : v.x / (hw * v.z);
            float sy = m_Orthographic ? v.y / hh : v.y / (hh * v.z);
            return new Vector3((sx + 1f) * 0.5f, (sy + 1f) * 0.5f, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewport(position));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * pixelWidth, vp.y * pixelHeight, vp.z);
        }

        // The ray starts on the near plane and points away from the camera (along forward when orthographic).
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 p = new Vector3(position.x, position.y, m_Near);
            Vector3 origin = ViewportToWorldPoint(p);
            Vector3 dir = m_Orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewport(position));

        Vector3 ScreenToViewport(Vector3 p) => new Vector3(
            pixelWidth > 0 ? p.x / pixelWidth : 0f, pixelHeight > 0 ? p.y / pixelHeight : 0f, p.z);
    }
}
