// Stand-in for the Unity engine's scene objects: only the members the robot cell's scripts and the
// example call. A destroyed object compares equal to null, as in the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        // A copy of a Transform's object (the scripts copy Transforms) at the given pose, named as the
        // engine names its copies.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only Transform originals work here, and the copy is a bare object with no children
            // or other components; Unity clones the whole object.
            Transform source = (Transform)(Object)original;
            Transform copy = new GameObject(source.name + "(Clone)").transform;
            copy.SetPositionAndRotation(position, rotation);
            return (T)(Object)copy;
        }

        public static void Destroy(Object obj)
        {
            // Takes effect at once and leaves child objects alive; Unity destroys at the end of
            // the frame, children included.
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Component component in go.components) component.destroyed = true;
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>
        /// Only sets the flag: children stay active and no OnEnable or OnDisable runs, unlike
        /// Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.Register(behaviour);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }
    }

    // Position and rotation in the parent's space; no scale.
    public sealed class Transform : Component
    {
        private Transform parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        // Keeps the world pose, as the engine does by default.
        public void SetParent(Transform newParent)
        {
            GetPositionAndRotation(out Vector3 worldPosition, out Quaternion worldRotation);
            parent = newParent;
            SetPositionAndRotation(worldPosition, worldRotation);
        }

        public void GetPositionAndRotation(out Vector3 worldPosition, out Quaternion worldRotation)
        {
            worldPosition = position;
            worldRotation = rotation;
        }

        public void SetPositionAndRotation(Vector3 worldPosition, Quaternion worldRotation)
        {
            position = worldPosition;
            rotation = worldRotation;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(routine);
    }

    // Plays nothing: the scripts only set its triggers.
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }
}
