// Stand-in for the Unity engine (not Unity's code): 2D bodies moved by their velocity, circle colliders and their contacts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic }
    public enum RigidbodyConstraints2D { FreezeRotation = 4, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public RigidbodyType2D bodyType;
        public RigidbodyConstraints2D constraints;
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }
    }

    public class Collider2D : Behaviour { }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
    public struct ContactPoint2D { public Vector2 point; }
    public class Collision2D { public Transform transform; public ContactPoint2D[] contacts; }

    public static class Physics2D
    {
        static IEnumerable<CircleCollider2D> Live() => Engine.colliders.Where(c => c.enabled && c.gameObject.activeInHierarchy);

        /// <summary>
        /// Only circle colliders are found here, while Unity also checks its other collider shapes.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Live().Where(c => Vector2.Distance(c.transform.position, point) <= radius + c.radius).ToArray();

        static bool Dynamic(Collider2D c) => c.GetComponent<Rigidbody2D>() is Rigidbody2D b && b.bodyType == RigidbodyType2D.Dynamic;

        // One physics step: bodies move by their velocity, then each overlapping pair with a dynamic body hears of it.
        internal static void Step()
        {
            // No gravity is applied and bodies are never pushed apart. Only OnCollisionStay2D is
            // sent, never Enter or Exit, unlike Unity.
            foreach (Rigidbody2D b in Engine.Live<Rigidbody2D>())
                if (b.constraints != RigidbodyConstraints2D.FreezeAll) b.position += b.velocity * Time.deltaTime;
            CircleCollider2D[] all = Live().ToArray();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    CircleCollider2D a = all[i], b = all[j];
                    Vector2 pa = a.transform.position, pb = b.transform.position;
                    if (Vector2.Distance(pa, pb) >= a.radius + b.radius || !Dynamic(a) && !Dynamic(b)) continue;
                    ContactPoint2D[] contacts = { new ContactPoint2D { point = pa + (pb - pa) * (a.radius / (a.radius + b.radius)) } };
                    Engine.Send(a.gameObject.comps.OfType<MonoBehaviour>(), "OnCollisionStay2D", new Collision2D { transform = b.transform, contacts = contacts });
                    Engine.Send(b.gameObject.comps.OfType<MonoBehaviour>(), "OnCollisionStay2D", new Collision2D { transform = a.transform, contacts = contacts });
                }
        }
    }
}
