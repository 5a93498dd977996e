// Stand-in for the Unity engine: Camera, with its settings and the screen/world point conversions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// What a camera clears its view with before drawing.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    /// <summary>
    /// A view of the scene. Nothing is drawn; the camera keeps its settings and converts points
    /// between world, screen and viewport from its transform and projection.
    /// </summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> Cameras = new List<Camera>();

        private float _aspect = -1f;

        public Camera()
        {
            Cameras.Add(this);
        }

        /// <summary>
        /// The first enabled camera tagged "MainCamera", or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                Cameras.RemoveAll(camera => camera == null);
                return Cameras.Find(camera => camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera");
            }
        }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        internal float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        public float stereoSeparation { get; set; } = 0.022f;

        /// <summary>
        /// Part of the screen drawn into, from 0 to 1.
        /// </summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Part of the screen drawn into, in pixels.
        /// </summary>
        public Rect pixelRect
        {
            get
            {
                float width = Screen.width;
                float height = Screen.height;
                Rect r = rect;
                return new Rect(r.x * width, r.y * height, r.width * width, r.height * height);
            }
            set
            {
                float width = Screen.width;
                float height = Screen.height;
                rect = new Rect(value.x / width, value.y / height, value.width / width, value.height / height);
            }
        }

        /// <summary>
        /// Width over height; follows the pixel rect until set.
        /// </summary>
        public float aspect
        {
            get
            {
                if (_aspect > 0f)
                {
                    return _aspect;
                }
                Rect pixels = pixelRect;
                return pixels.height > 0f ? pixels.width / pixels.height : 1f;
            }
            set { _aspect = value; }
        }

        public Matrix4x4 cullingMatrix { get; set; }

        /// <summary>
        /// From world to camera space, where the camera looks down -z.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                Vector3 right = t.right;
                Vector3 up = t.up;
                Vector3 back = -t.forward;
                Vector3 position = t.position;
                Matrix4x4 m = Matrix4x4.identity;
                m.m00 = right.x;
                m.m01 = right.y;
                m.m02 = right.z;
                m.m03 = -Vector3.Dot(right, position);
                m.m10 = up.x;
                m.m11 = up.y;
                m.m12 = up.z;
                m.m13 = -Vector3.Dot(up, position);
                m.m20 = back.x;
                m.m21 = back.y;
                m.m22 = back.z;
                m.m23 = -Vector3.Dot(back, position);
                return m;
            }
        }

        /// <summary>
        /// A screen point (pixels, z = distance in front of the camera) to the world.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            float x = pixels.width > 0f ? (position.x - pixels.x) / pixels.width : 0f;
            float y = pixels.height > 0f ? (position.y - pixels.y) / pixels.height : 0f;
            return ViewportToWorld(x, y, position.z);
        }

        /// <summary>
        /// A world point to the screen (pixels, z = distance in front of the camera).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + viewport.x * pixels.width, pixels.y + viewport.y * pixels.height, viewport.z);
        }

        /// <summary>
        /// A world point to the viewport (0 to 1 across the view, z = distance in front of the camera).
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 offset = position - t.position;
            float x = Vector3.Dot(offset, t.right);
            float y = Vector3.Dot(offset, t.up);
            float z = Vector3.Dot(offset, t.forward);
            float halfHeight = HalfHeightAt(z);
            float halfWidth = halfHeight * aspect;
            float viewportX = halfWidth != 0f ? 0.5f + 0.5f * x / halfWidth : 0.5f;
            float viewportY = halfHeight != 0f ? 0.5f + 0.5f * y / halfHeight : 0.5f;
            return new Vector3(viewportX, viewportY, z);
        }

        private Vector3 ViewportToWorld(float x, float y, float distance)
        {
            Transform t = transform;
            float halfHeight = HalfHeightAt(distance);
            float halfWidth = halfHeight * aspect;
            return t.position
                + t.right * ((x * 2f - 1f) * halfWidth)
                + t.up * ((y * 2f - 1f) * halfHeight)
                + t.forward * distance;
        }

        /// <summary>
        /// Half the height of the view at a distance in front of the camera.
        /// </summary>
        private float HalfHeightAt(float distance)
        {
            if (orthographic)
            {
                return orthographicSize;
            }
            return distance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
        }
    }
}
