// Stand-in for the Unity engine: Camera, with a real perspective projection. The camera looks
// along its transform's +Z; viewport (0,0) is bottom-left, (1,1) top-right, and a viewport z is
// the distance along the view axis. The transform's scale is ignored, as in Unity.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? m_Aspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => FindObjectsByType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Width over height of the camera's part of the screen, unless a value was set.</summary>
        public float aspect
        {
            get => m_Aspect ?? rect.width * Screen.width / (rect.height * Screen.height);
            set => m_Aspect = value;
        }

        internal Rect PixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);

        /// <summary>World to view space, where the camera looks down -Z (OpenGL convention, as Unity's).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                view.m20 = -view.m20; view.m21 = -view.m21; view.m22 = -view.m22; view.m23 = -view.m23;
                return view;
            }
        }

        internal Matrix4x4 ProjectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        private float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = TanHalfFov;
            return new Vector3(0.5f + 0.5f * local.x / (local.z * tan * aspect), 0.5f + 0.5f * local.y / (local.z * tan), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float tan = TanHalfFov;
            var local = new Vector3((2f * position.x - 1f) * tan * aspect * position.z, (2f * position.y - 1f) * tan * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>A ray from the near plane through the viewport point (its z is ignored).</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        /// <summary>A ray through a point in pixels, measured from the screen's bottom-left corner.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Rect pixels = PixelRect;
            return ViewportPointToRay(new Vector3((pos.x - pixels.x) / pixels.width, (pos.y - pixels.y) / pixels.height, pos.z));
        }
    }
}
