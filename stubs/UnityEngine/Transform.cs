// Stands in for the Unity engine's Transform: the hierarchy and a position that follows its parent.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return this.parentTransform; }
            set { this.SetParent(value, true); }
        }

        public Transform root { get { return this.parentTransform == null ? this : this.parentTransform.root; } }
        public int childCount { get { return this.children.Count; } }
        public Transform GetChild(int index) { return this.children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(this.children).GetEnumerator(); }

        public Vector3 lossyScale
        {
            get { return this.parentTransform == null ? this.localScale : Vector3.Scale(this.parentTransform.lossyScale, this.localScale); }
        }

        public Vector3 position
        {
            get { return this.parentTransform == null ? this.localPosition : this.parentTransform.TransformPoint(this.localPosition); }
            set { this.localPosition = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value); }
        }

        /// <summary>
        /// World rotation is just the local one here, and position and TransformPoint ignore
        /// rotation entirely; in Unity every parent's rotation folds into both.
        /// </summary>
        public Quaternion rotation
        {
            get { return this.localRotation; }
            set { this.localRotation = value; }
        }

        public Vector3 TransformPoint(Vector3 point) { return this.position + Vector3.Scale(this.lossyScale, point); }

        public Vector3 TransformDirection(Vector3 direction) { return this.rotation * direction; }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 s = this.lossyScale;
            Vector3 d = point - this.position;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public void SetParent(Transform newParent) { this.SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = this.position;
            bool wasActive = this.gameObject.activeInHierarchy;
            if (this.parentTransform != null) this.parentTransform.children.Remove(this);
            this.parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) this.position = world;
            bool isActive = this.gameObject.activeInHierarchy;
            if (!wasActive && isActive) this.gameObject.Wake();
            else if (wasActive && !isActive) this.gameObject.Sleep();
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

    }
}
