// Stand-in for Unity's Camera and Physics: the projection maths are computed for real (Unity's conventions:
// camera looks along +Z, screen origin bottom-left); rendering is not rebuilt, so a camera render leaves its target
// blank. Raycasts hit the colliders' world bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        private Matrix4x4? customProjection;

        public Camera() { all.Add(this); }

        /// <summary>The first enabled camera on an active object (the stand-in has no tags).</summary>
        public static Camera main => Array.Find(allCameras, c => true);

        public static Camera[] allCameras => all.FindAll(c => c && c.enabled && c.gameObject.activeInHierarchy).ToArray();

        internal override void OnDestroyInternal()
        {
            all.Remove(this);
            base.OnDestroyInternal();
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;

        /// <summary>
        /// Unity's pixelWidth and pixelHeight follow the camera's viewport rect; this stub has no
        /// rect, so the whole target texture or screen is used, and aspect and the screen
        /// conversions below follow from that.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelWidth / (float)pixelHeight;

        /// <summary>The camera's own projection, unless one was set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() => customProjection = null;

        /// <summary>
        /// Unity's CopyFrom also sets this camera's layer to match the other camera's; this stub
        /// copies only the settings listed here plus the transform's position and rotation, leaving
        /// targetTexture as it was.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            (fieldOfView, nearClipPlane, farClipPlane, orthographic, orthographicSize) = (other.fieldOfView, other.nearClipPlane, other.farClipPlane, other.orthographic, other.orthographicSize);
            (cullingMask, clearFlags, allowHDR, allowMSAA, customProjection) = (other.cullingMask, other.clearFlags, other.allowHDR, other.allowMSAA, other.customProjection);
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = transform.InverseTransformDirection(position - transform.position);
            var clip = projectionMatrix.MultiplyPoint(new Vector3(view.x, view.y, -view.z));
            return new Vector3((clip.x + 1) * 0.5f, (clip.y + 1) * 0.5f, view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            var inverse = projectionMatrix.inverse;
            float x = viewport.x * 2 - 1, y = viewport.y * 2 - 1;
            var near = inverse.MultiplyPoint(new Vector3(x, y, -1));
            var far = inverse.MultiplyPoint(new Vector3(x, y, 1));
            var nearWorld = transform.position + transform.TransformDirection(new Vector3(near.x, near.y, -near.z));
            var farWorld = transform.position + transform.TransformDirection(new Vector3(far.x, far.y, -far.z));
            return new Ray(nearWorld, farWorld - nearWorld);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0));
    }

    public struct Ray
    {
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;

        /// <summary>A hit at the distance along the ray, on the face of the collider's box that the point lies on.</summary>
        internal static RaycastHit On(Collider collider, Ray ray, float distance)
        {
            var point = ray.GetPoint(distance);
            var box = collider.worldBounds;
            var normal = Vector3.zero;
            float best = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float p = axis == 0 ? point.x : axis == 1 ? point.y : point.z;
                float low = axis == 0 ? box.min.x : axis == 1 ? box.min.y : box.min.z;
                float high = axis == 0 ? box.max.x : axis == 1 ? box.max.y : box.max.z;
                var unit = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
                if (Math.Abs(p - low) < best) (best, normal) = (Math.Abs(p - low), -unit);
                if (Math.Abs(p - high) < best) (best, normal) = (Math.Abs(p - high), unit);
            }
            return new RaycastHit { point = point, normal = normal, distance = distance, collider = collider };
        }
    }

    public static class Physics
    {
        /// <summary>The nearest enabled collider whose world bounds the ray enters.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool hit = false;
            // Unity tests the colliders' real shapes and honours layer masks; this stub has no
            // mask argument and tests every enabled collider's world bounds.
            foreach (var collider in Collider.all)
            {
                if (!collider || !collider.enabled || !collider.gameObject.activeInHierarchy) continue;
                if (collider.worldBounds.IntersectRay(ray, out float distance) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
                {
                    hitInfo = RaycastHit.On(collider, ray, distance);
                    hit = true;
                }
            }
            return hit;
        }

        /// <summary>Every enabled collider whose world bounds the ray enters within the distance, in no set order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => CastAll(ray, 0f, maxDistance);

        /// <summary>The sphere swept along the ray: the colliders' bounds grown by the radius.</summary>
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance) => CastAll(ray, radius, maxDistance);

        private static RaycastHit[] CastAll(Ray ray, float radius, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Collider.all.ToArray())
            {
                if (!collider || !collider.enabled || !collider.gameObject.activeInHierarchy) continue;
                var box = collider.worldBounds;
                box.extents += Vector3.one * radius;
                if (box.IntersectRay(ray, out float distance) && distance <= maxDistance) hits.Add(RaycastHit.On(collider, ray, distance));
            }
            return hits.ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude);

        /// <summary>The colliders read their transforms when asked, so there is nothing to copy.</summary>
        public static void SyncTransforms() { }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; } = 2;
    }
}
