// Stand-in for the Unity engine: colliders, Physics.Raycast against boxes, layers and the perspective Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Only box colliders override this, so Physics.Raycast never hits any other collider in
        /// this stub, unlike Unity, which tests each collider's own shape.
        /// </summary>
        internal virtual bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        // Ray against the box in the box's own frame (slab test); a ray starting inside does not hit, as in the engine.
        internal override bool Intersect(Ray ray, out float distance)
        {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 half = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
            Vector3 origin = inverse * (ray.origin - transform.TransformPoint(m_Center)), direction = inverse * ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float h = Math.Abs(half[i]), o = origin[i], d = direction[i];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < -h || o > h) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0f;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal float m_Distance;
        public Collider collider => m_Collider;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (GameObject go in Engine.Scene)
            {
                if (go.Destroyed || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.Components)
                    if (c is Collider collider && !c.Destroyed && collider.enabled && collider.Intersect(ray, out float d) && d <= maxDistance
                        && (hitInfo.m_Collider is null || d < hitInfo.m_Distance))
                        hitInfo = new RaycastHit { m_Collider = collider, m_Distance = d };
            }
            return !(hitInfo.m_Collider is null);
        }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> Layers = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };

        // Layer names get numbers on first use, from 8 up to 31.
        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            if (Layers.TryGetValue(layerName, out int layer)) return layer;
            // Unity gives -1 for a name not set in the project's layers; here an unknown name
            // takes the next number: with the five built-in names the first new name gets 8, the
            // next 9.
            int next = Math.Max(8, Layers.Count + 3);
            if (next > 31) return -1;
            Layers[layerName] = next;
            return next;
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        internal float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Scene)
                    if (!go.Destroyed && go.tag == "MainCamera" && go.activeInHierarchy)
                        foreach (Component c in go.Components)
                            if (c is Camera camera && !c.Destroyed && camera.enabled) return camera;
                return null;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        float TanHalf => (float)Math.Tan(m_FieldOfView * Math.PI / 360.0);
        float Aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (2f * pos.x / Screen.width - 1f) * TanHalf * Aspect, y = (2f * pos.y / Screen.height - 1f) * TanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = p.x / (p.z * TanHalf * Aspect), y = p.y / (p.z * TanHalf);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, p.z);
        }
    }
}
