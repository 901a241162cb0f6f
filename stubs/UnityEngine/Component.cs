// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the per-object lifecycle state the engine loop drives.
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject gameObjectField;
        internal bool awoken, started, onEnabled;

        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField.transform;
        public override string name { get => gameObjectField.name; set => gameObjectField.name = value; }

        public T GetComponent<T>() => gameObjectField.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectField.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectField.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => gameObjectField.TryGetComponent(type, out component);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObjectField.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledField = true;

        /// <summary>
        /// Here this reads the onEnabled lifecycle flag, whereas Unity derives it from
        /// active-in-hierarchy and enabled.
        /// </summary>
        public bool isActiveAndEnabled => onEnabled;
    }

    public partial class MonoBehaviour : Behaviour
    {
    }
}
