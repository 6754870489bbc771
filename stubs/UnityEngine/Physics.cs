// A plain stand-in for the Unity engine, not Unity itself: bodies, circle and box colliders, touches and casts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1;
        public float drag;
        Vector2 force;

        public void AddForce(Vector2 f) => force += f;

        /// <summary>
        /// No gravity is applied in this stub, unlike Unity, where a body's default gravity scale
        /// of 1 pulls it down.
        /// </summary>
        internal void Move(float dt)
        {
            velocity += force / mass * dt;
            velocity *= 1 / (1 + drag * dt);
            force = default;
            transform.position += (Vector3)(velocity * dt);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;    // centred on its object
    }

    public class Collision2D
    {
        public Collision2D(Collider2D collider, Vector2 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider2D collider { get; }
        public Vector2 relativeVelocity { get; }
    }

    public struct RaycastHit2D
    {
        /// <summary>
        /// Only the collider is kept here; Unity's hit also gives the point, the normal, the
        /// distance and the fraction.
        /// </summary>
        public RaycastHit2D(Collider2D collider) => this.collider = collider;

        public Collider2D collider { get; }
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        const float Skin = 0.01f;    // a touch lasts until the two are this far apart
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders() => Engine.objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        // How far a circle at p reaches into the collider; n points from the collider to p.
        static float Depth(Vector2 p, float radius, Collider2D other, Vector2 q, out Vector2 n)
        {
            var reach = radius;
            if (other is BoxCollider2D box)
            {
                var h = box.size / 2;
                var d = p - q;
                float dx = h.x - Math.Abs(d.x), dy = h.y - Math.Abs(d.y);
                if (dx >= 0 && dy >= 0)
                {
                    // the centre is inside: leave by the nearest side
                    n = dx < dy ? new Vector2(d.x < 0 ? -1 : 1, 0) : new Vector2(0, d.y < 0 ? -1 : 1);
                    return radius + Math.Min(dx, dy);
                }
                q += new Vector2(Math.Clamp(d.x, -h.x, h.x), Math.Clamp(d.y, -h.y, h.y));
            }
            else
            {
                reach += ((CircleCollider2D)other).radius;
            }
            var v = p - q;
            var dist = v.magnitude;
            n = dist > 0 ? v / dist : new Vector2(1, 0);
            return reach - dist;
        }

        // After the scripts' FixedUpdate: moves the bodies, then sends the touches that begin.
        internal static void Step(float dt)
        {
            var all = Colliders();
            var bodies = all.Select(c => c.GetComponent<Rigidbody2D>()).ToArray();
            foreach (var body in bodies.Where(b => b is not null).Distinct())
                body.Move(dt);
            var positions = all.Select(c => (Vector2)c.transform.position).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (var i = 0; i < all.Count; i++)
            {
                // Only a circle with a body is ever the moving side of a test, so a box never
                // touches another box here, whereas Unity also detects a box that has a body.
                if (bodies[i] is null || all[i] is not CircleCollider2D a)
                    continue;
                Vector2 pa = a.transform.position;
                for (var j = 0; j < all.Count; j++)
                {
                    var b = all[j];
                    if (ReferenceEquals(b.gameObject, a.gameObject) || bodies[j] is not null && j < i)
                        continue;
                    var depth = Depth(pa, a.radius, b, bodies[j] is null ? positions[j] : b.transform.position, out var n);
                    if (depth <= -Skin)
                        continue;
                    var pair = (a, b);
                    var was = touching.Contains(pair);
                    if (depth <= 0 && !was)
                        continue;
                    now.Add(pair);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (!was)
                        {
                            Engine.Send(a.gameObject, "OnTriggerEnter2D", b);
                            Engine.Send(b.gameObject, "OnTriggerEnter2D", a);
                        }
                        continue;
                    }
                    var relative = bodies[i].velocity - (bodies[j] is null ? default : bodies[j].velocity);
                    if (depth > 0)
                    {
                        var share = bodies[j] is null ? depth : depth / 2;
                        Separate(bodies[i], n, share);
                        pa = a.transform.position;
                        if (bodies[j] is not null)
                            Separate(bodies[j], -n, share);
                    }
                    // For triggers and collisions alike this stub sends only the Enter message;
                    // Unity also sends Stay and Exit.
                    if (!was)
                    {
                        Engine.Send(a.gameObject, "OnCollisionEnter2D", new Collision2D(b, relative));
                        Engine.Send(b.gameObject, "OnCollisionEnter2D", new Collision2D(a, -relative));
                    }
                }
            }
            touching = now;
        }

        // Pushes the body out along n and takes away its velocity into the contact.
        static void Separate(Rigidbody2D body, Vector2 n, float depth)
        {
            body.transform.position += (Vector3)(n * depth);
            var into = body.velocity.x * n.x + body.velocity.y * n.y;
            if (into < 0)
                body.velocity -= n * into;
        }

        // The first collider, in the order they were added, that holds the origin: the click's ray points into the screen.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) =>
            new RaycastHit2D(Colliders().FirstOrDefault(c => Depth(origin, 0, c, c.transform.position, out _) > 0));

        // The first collider on the mask's layers that the circle touches as it moves along direction for distance.
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var masked = Colliders().Where(c => (layerMask >> c.gameObject.layer & 1) != 0).Select(c => (c, (Vector2)c.transform.position)).ToList();
            for (float t = 0; ; t = Math.Min(t + Math.Max(radius / 2, 0.01f), distance))
            {
                var hit = masked.FirstOrDefault(m => Depth(origin + direction * t, radius, m.c, m.Item2, out _) > 0);
                if (hit.c is not null || t >= distance)
                    return new RaycastHit2D(hit.c);
            }
        }
    }
}
