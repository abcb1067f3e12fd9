// Stand-in for the Unity engine's 2D physics: plain boxes, gravity and forces, run once after
// each frame's updates. No rotation, friction or bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    /// <summary>
    /// A box of the given size around the object's position moved by offset.
    /// </summary>
    public class Collider2D : Component
    {
        public bool enabled = true;
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal float[] Box()
        {
            Vector3 at = transform.position;
            float x = at.x + offset.x;
            float y = at.y + offset.y;
            return new float[] { x - size.x / 2, y - size.y / 2, x + size.x / 2, y + size.y / 2 };
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
    }

    public class Rigidbody2D : Component
    {
        private const float Gap = 0.0001f;
        public Vector2 velocity;
        public RigidbodyConstraints2D constraints;
        public bool isKinematic;
        public float mass = 1;
        public float drag;
        private Vector2 force;

        public void AddForce(Vector2 push)
        {
            force = force + push;
        }

        /// <summary>
        /// Moves each dynamic body by its velocity, first along x, then along y; a move stops at
        /// every enabled collider of an active object that the body does not already overlap.
        /// </summary>
        internal static void Simulate(float time)
        {
            List<Component> active = GameObject.Active();
            List<Collider2D> colliders = active.OfType<Collider2D>().Where(c => c.enabled).ToList();
            foreach (Rigidbody2D body in active.OfType<Rigidbody2D>())
            {
                Vector2 push = body.force * (1 / body.mass);
                body.force = new Vector2(0, 0);
                if (body.isKinematic)
                    continue;
                if (body.constraints == RigidbodyConstraints2D.FreezeAll)
                {
                    body.velocity = new Vector2(0, 0);
                    continue;
                }
                body.velocity = (body.velocity + (push + new Vector2(0, -9.81f)) * time) * (1 / (1 + body.drag * time));
                var own = body.GetComponent(typeof(Collider2D)) as Collider2D;
                var others = new List<float[]>();
                if (own != null && own.enabled)
                {
                    float[] start = own.Box();
                    others = colliders.Where(c => c.gameObject != body.gameObject).Select(c => c.Box())
                        .Where(box => !Overlap(start, box)).ToList();
                }
                float dx = Along(body, own, others, 0, body.velocity.x * time);
                body.transform.position = body.transform.position + new Vector3(dx, 0, 0);
                float dy = Along(body, own, others, 1, body.velocity.y * time);
                body.transform.position = body.transform.position + new Vector3(0, dy, 0);
            }
        }

        private static bool Overlap(float[] a, float[] b)
        {
            return a[0] < b[2] - Gap && a[2] > b[0] + Gap && a[1] < b[3] - Gap && a[3] > b[1] + Gap;
        }

        /// <summary>
        /// How far the body can go along axis (0 x, 1 y) up to move; a stopped axis loses its speed.
        /// </summary>
        private static float Along(Rigidbody2D body, Collider2D own, List<float[]> others, int axis, float move)
        {
            if (others.Count == 0)
                return move;
            float[] me = own.Box();
            int other = 1 - axis;
            float allowed = move;
            foreach (float[] box in others)
            {
                if (me[other] >= box[other + 2] - Gap || me[other + 2] <= box[other] + Gap)
                    continue;
                if (allowed > 0 && box[axis] >= me[axis + 2] - Gap)
                    allowed = Math.Min(allowed, Math.Max(0, box[axis] - me[axis + 2]));
                if (allowed < 0 && box[axis + 2] <= me[axis] + Gap)
                    allowed = Math.Max(allowed, Math.Min(0, box[axis + 2] - me[axis]));
            }
            if (allowed != move)
            {
                if (axis == 0)
                    body.velocity.x = 0;
                else
                    body.velocity.y = 0;
            }
            return allowed;
        }
    }
}
