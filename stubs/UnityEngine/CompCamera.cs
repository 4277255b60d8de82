// Stand-in for UnityEngine.Camera: holds its projection settings (orthographic by default, as this game's
// cameras are) and converts between world, viewport and screen points with real maths for the screen size
// the host sets (Screen.SetResolution). No pixels are drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private bool _orthographic = true;
        [SerializeField] private float _orthographicSize = 5f;
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private float _farClipPlane = 1000f;
        [SerializeField] private float _depth;
        [NonSerialized] private Matrix4x4? _customProjection;

        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var cameras = FindObjectsOfType<Camera>().Where(c => c.enabled).ToList();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public float orthographicSize
        {
            get => _orthographicSize;
            set => _orthographicSize = value;
        }

        public float depth
        {
            get => _depth;
            set => _depth = value;
        }

        private static float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        /// <summary>The projection built from the settings, or the matrix last assigned.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_customProjection.HasValue)
                    return _customProjection.Value;
                if (_orthographic)
                {
                    var halfWidth = _orthographicSize * aspect;
                    return Matrix4x4.Ortho(-halfWidth, halfWidth, -_orthographicSize, _orthographicSize, _nearClipPlane, _farClipPlane);
                }
                return Matrix4x4.Perspective(_fieldOfView, aspect, _nearClipPlane, _farClipPlane);
            }
            set => _customProjection = value;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var p = projectionMatrix;
            var z = -view.z;
            var cx = p.m00 * view.x + p.m01 * view.y + p.m02 * z + p.m03;
            var cy = p.m10 * view.x + p.m11 * view.y + p.m12 * z + p.m13;
            var cw = p.m30 * view.x + p.m31 * view.y + p.m32 * z + p.m33;
            if (Math.Abs(cw) < 1e-7f)
                cw = cw < 0f ? -1e-7f : 1e-7f;
            return new Vector3(cx / cw * 0.5f + 0.5f, cy / cw * 0.5f + 0.5f, view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>z is the distance in front of the camera, along its forward axis.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var p = projectionMatrix;
            var nx = position.x * 2f - 1f;
            var ny = position.y * 2f - 1f;
            var z = -position.z;
            // Solve the two clip-space equations for the view-space x and y at that depth.
            var a = p.m00 - nx * p.m30;
            var b = p.m01 - nx * p.m31;
            var c = p.m10 - ny * p.m30;
            var d = p.m11 - ny * p.m31;
            var e = nx * (p.m32 * z + p.m33) - (p.m02 * z + p.m03);
            var f = ny * (p.m32 * z + p.m33) - (p.m12 * z + p.m13);
            var det = a * d - b * c;
            var view = Math.Abs(det) < 1e-12f
                ? new Vector3(0f, 0f, position.z)
                : new Vector3((e * d - b * f) / det, (a * f - e * c) / det, position.z);
            return transform.position + transform.rotation * view;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var w = Screen.width == 0 ? 1f : Screen.width;
            var h = Screen.height == 0 ? 1f : Screen.height;
            return ViewportToWorldPoint(new Vector3(position.x / w, position.y / h, position.z));
        }
    }
}
