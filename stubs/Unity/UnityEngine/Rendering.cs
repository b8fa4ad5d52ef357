// Stand-in for UnityEngine's renderers and Camera: plain components, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material instanceMaterial;

        public Material sharedMaterial { get; set; }

        /// <summary>Like Unity, the first read makes a per-renderer copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (instanceMaterial == null)
                    instanceMaterial = sharedMaterial != null ? Instantiate(sharedMaterial) : new Material();
                return instanceMaterial;
            }
            set => instanceMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>Ray from the camera position through the point; the screen has no projection here, so it points along the camera's forward.</summary>
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(transform.position, transform.forward);

        /// <summary>No projection here either: the point <c>position.z</c> ahead of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.forward * position.z;

        /// <summary>The first active camera; there are no tags here to pick the MainCamera one.</summary>
        public static Camera main => FindObjectOfType<Camera>();

        /// <summary>No projection: the point in the camera's local space, so a point straight ahead maps back as ScreenToWorldPoint made it.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => transform.InverseTransformPoint(position);
    }
}
