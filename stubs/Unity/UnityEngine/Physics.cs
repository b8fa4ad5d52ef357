// Stand-in for UnityEngine's physics: Ray and Plane compute real values; there are no collider shapes, so Physics.Raycast returns only
// the hit a caller plays (Physics.PlayHit) for the next frame, when that collider is enabled and its object's layer is in the mask.
namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction { get; set; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        readonly Vector3 normal;
        readonly float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float dist = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = dist / along;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public float distance { get; set; }

        public Transform transform { get; set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }

    /// <summary>Has no shape here; only its enabled flag is kept.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public static class Physics
    {
        static Collider playedHit;
        static int playedFrame = -1;

        /// <summary>Plays a raycast hit on a collider: it is under the pointer during the next frame of the player loop.</summary>
        public static void PlayHit(Collider collider)
        {
            playedHit = collider;
            playedFrame = Time.frameCount + 1;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (Time.frameCount != playedFrame || !playedHit || !playedHit.enabled || (layerMask & (1 << playedHit.gameObject.layer)) == 0)
                return false;
            hitInfo = new RaycastHit { transform = playedHit.transform, point = playedHit.transform.position };
            return true;
        }
    }
}
