// Stand-in for UnityEngine's Transform: keeps parent, children and local position/rotation/scale; world values are computed from the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal List<Transform> Children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => Children.Count;

        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        /// <summary>
        /// Internal in this stub, whereas Unity exposes lossyScale as a public read-only property.
        /// </summary>
        internal Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentTransform == newParent)
                return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy;

            parentTransform?.Children.RemoveAll(c => ReferenceEquals(c, this));
            parentTransform = newParent;
            newParent?.Children.Add(this);

            // Only world position and rotation are restored here, and localScale keeps its old
            // value, whereas Unity also changes the local scale so the world scale stays the same.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            if (wasActive != gameObject.activeInHierarchy)
                PlayerLoop.HierarchyActiveChanged(gameObject);
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is in this stub, whereas Unity reorders root
            // objects within their scene.
            if (parentTransform == null)
                return;
            var siblings = parentTransform.Children;
            siblings.RemoveAll(c => ReferenceEquals(c, this));
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(
                scale.x == 0 ? 0 : local.x / scale.x,
                scale.y == 0 ? 0 : local.y / scale.y,
                scale.z == 0 ? 0 : local.z / scale.z);
        }

        public Vector3 TransformVector(float x, float y, float z) => rotation * Vector3.Scale(lossyScale, new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        /// <summary>Rotates about an axis given in local space.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        /// <summary>Moves parent, children and local values over from the transform this one replaces.</summary>
        internal void TakeHierarchyFrom(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
                parentTransform.Children[parentTransform.Children.IndexOf(old)] = this;
            foreach (var child in old.Children)
            {
                child.parentTransform = this;
                Children.Add(child);
            }
            old.Children.Clear();
            old.parentTransform = null;
        }

        /// <summary>Detaches from the parent without any activation messages (used on destroy).</summary>
        internal void Detach()
        {
            parentTransform?.Children.RemoveAll(c => ReferenceEquals(c, this));
            parentTransform = null;
        }

        /// <summary>A copy gets its own, empty hierarchy.</summary>
        internal override void AfterClone()
        {
            Children = new List<Transform>();
            parentTransform = null;
        }

        /// <summary>Attaches under a parent without any activation messages (used while cloning).</summary>
        internal void SetParentSilently(Transform newParent)
        {
            parentTransform = newParent;
            newParent.Children.Add(this);
        }
    }
}
