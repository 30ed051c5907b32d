// Stand-in for Unity's physics queries and camera (Collider, BoxCollider, Physics, RaycastHit,
// LayerMask, Camera): rays against the enabled box colliders of active objects, turned and scaled
// with their transforms, and a perspective camera over the screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>Distance along the ray to the box, or null; a ray that starts inside does not hit.</summary>
        internal float? Intersect(Ray ray, float maxDistance)
        {
            Vector3 scale = transform.lossyScale;
            if (scale.x * scale.y * scale.z == 0) return null;
            Vector3 origin = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 along = transform.InverseTransformPoint(ray.origin + ray.direction) - center - origin;
            Vector3 half = size / 2;
            float enter = 0, exit = float.PositiveInfinity;
            bool inside = true;
            float[] o = { origin.x, origin.y, origin.z }, d = { along.x, along.y, along.z }, h = { half.x, half.y, half.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(o[i]) > h[i]) inside = false;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > h[i]) return null;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (inside || enter > exit || enter > maxDistance) return null;
            return enter;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// A fixed table of layer names; in Unity the names come from the project's tag and layer
        /// settings.
        /// </summary>
        static readonly string[] names = { "Default", "wall", "tail", "player", "shooter", "catcher", "multiplier", "sticker" };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, layer) => mask | 1 << layer);
    }

    public static class Physics
    {
        /// <summary>
        /// The overloads without a mask test every layer here, whereas Unity's default mask leaves
        /// out the Ignore Raycast layer.
        /// </summary>
        const int AllLayers = ~0;

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (BoxCollider box in Engine.Live<BoxCollider>())
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & 1 << box.gameObject.layer) == 0) continue;
                float? distance = box.Intersect(ray, maxDistance);
                if (distance.HasValue)
                {
                    hits.Add(new RaycastHit { collider = box, distance = distance.Value, point = ray.origin + ray.direction * distance.Value });
                }
            }
            // Hits are sorted nearest first here; Unity's RaycastAll returns them in no guaranteed
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
            Raycast(origin, direction, out hitInfo, Mathf.Infinity, AllLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, AllLayers);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera" && c.gameObject.activeInHierarchy);

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (2 * position.x / Screen.width - 1) * TanHalf * aspect;
            float y = (2 * position.y / Screen.height - 1) * TanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                (local.x / (local.z * TanHalf * aspect) + 1) * Screen.width / 2,
                (local.y / (local.z * TanHalf) + 1) * Screen.height / 2,
                local.z);
        }
    }
}
