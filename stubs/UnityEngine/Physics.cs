// Stand-in for Unity's physics queries: a flat ground plane at y = 0 on the world layer for Raycast, OverlapSphere over live colliders, gravity; LayerMask, Ray, RaycastHit and the collider components.
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public partial struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }

    public partial struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction.normalized);

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static partial class Physics
    {
        // The layer of the ground plane (RoR2's "World" layer).
        public const int GroundLayer = 11;
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// The queryTriggerInteraction argument is ignored in this stub, and only the ground plane
        /// can be hit, whereas Unity's Raycast tests the mask's colliders and honors the trigger
        /// setting.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 origin = ray.origin, dir = ray.direction;
            // The ground is hit from above only, like a one-sided mesh.
            if ((layerMask & (1 << GroundLayer)) == 0 || origin.y < 0f || dir.y >= 0f)
            {
                return false;
            }
            float distance = -origin.y / dir.y;
            if (distance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit { point = new Vector3(origin.x + dir.x * distance, 0f, origin.z + dir.z * distance), normal = Vector3.up, distance = distance };
            return true;
        }

        // Live, enabled colliders on the mask's layers whose reach (position plus extent) meets the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Engine.all.OfType<Collider>().Where(c => c.enabled && c.gameObject.Live && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                && Vector3.Distance(c.transform.position, position) <= radius + c.Extent).ToArray();

        /// <summary>
        /// Unlike Unity, which tests each collider's actual shape, this stub tests distance to the
        /// transform plus an extent, so a box or mesh collider counts only at its position.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] found = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int count = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, count);
            return count;
        }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // How far the collider reaches beyond its transform's position, for overlap tests.
        internal virtual float Extent => 0f;
    }

    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override float Extent => radius * MaxScale(transform.lossyScale);
        internal static float MaxScale(Vector3 s) => Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
    }

    public partial class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override float Extent => Mathf.Max(radius, height * 0.5f) * SphereCollider.MaxScale(transform.lossyScale);
    }
}
