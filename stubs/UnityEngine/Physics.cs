// Stand-in for Unity: colliders, rigid bodies and raycasts. A collider is its object's mesh bounds in
// the world; a rigid body of mass 1 without gravity moves under its forces once a frame.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// With no mesh, the bounds here have zero size at the object's position; Unity's box
        /// collider keeps its own size, one unit by default.
        /// </summary>
        public Bounds bounds { get { return Mesh.WorldBounds(Mesh.Of(gameObject), transform); } }
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        [NonSerialized] Vector3 force;

        public Vector3 velocity;

        public void AddForce(Vector3 f) { force += f; }

        internal void Step(float dt)
        {
            velocity += force * dt;
            force = Vector3.zero;
            transform.position += velocity * dt;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance);
        }

        // the nearest enabled collider whose world bounds the ray enters, not counting those it starts in
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (Component c in Engine.components)
            {
                Collider col = c as Collider;
                if (col == null || !col.enabled || !col.gameObject.activeInHierarchy) continue;
                float t;
                if (Enter(ray, col.bounds, out t) && t <= nearest)
                {
                    nearest = t;
                    hitInfo.collider = col;
                    hitInfo.distance = t;
                    hitInfo.point = ray.origin + ray.direction * t;
                }
            }
            return hitInfo.collider != null;
        }

        static bool Enter(Ray ray, Bounds b, out float t)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z };
            float[] hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            t = tMin;
            return tMin <= tMax && tMin >= 0;
        }
    }
}
