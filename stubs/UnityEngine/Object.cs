// Stand-in for Unity's UnityEngine.Object and ScriptableObject: names, Unity's null check for destroyed objects, Instantiate (deep copy of a GameObject tree), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextId;
        private int id = ++nextId;
        private string objectName = "";
        internal bool destroyed, dying;

        public virtual string name { get => objectName; set => objectName = value; }
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed object equals null, as with Unity's null check.
        public static bool operator ==(Object a, Object b) => (object)a == null ? (object)b == null || b.destroyed : (object)b == null ? a.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => exists != null;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Copy(original, null, position, rotation);

        public static void Destroy(Object obj)
        {
            // Destroying a Transform is silently ignored here, where Unity logs an error instead.
            if (obj is GameObject go)
            {
                Engine.DestroyTree(go);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                Engine.Kill(component);
                // The component leaves its object's list at once here, so GetComponent stops
                // finding it within the same call. Unity defers the destruction until after the
                // current frame's update.
                component.gameObject.components.Remove(component);
            }
            else if (obj && !(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        private static T Copy<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object clone = original.Clone();
                clone.name = original.name + "(Clone)";
                return (T)clone;
            }

            // Every object of the tree is cloned first, then references into the tree are remapped to the copies.
            var map = new Dictionary<Object, Object>();
            CollectClones(source, map);
            foreach (Object clone in map.Values)
            {
                RemapFields(clone, map, 0);
            }
            var root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            root.transform.parentTransform = null;
            if (parent)
            {
                root.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            Engine.all.AddRange(map.Values.OfType<Component>());
            Engine.Refresh(root);
            return (T)map[original];
        }

        private Object Clone()
        {
            var clone = (Object)MemberwiseClone();
            clone.id = ++nextId;
            clone.destroyed = clone.dying = false;
            return clone;
        }

        private static void CollectClones(GameObject go, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)go.Clone();
            copy.prefab = Engine.prefabMode;
            map[go] = copy;
            foreach (Component c in go.components)
            {
                var k = (Component)c.Clone();
                k.awoken = k.started = k.onEnabled = false;
                map[c] = k;
            }
            go.transform.children.ForEach(child => CollectClones(child.gameObject, map));
        }

        private static void RemapFields(object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string))
                    {
                        f.SetValue(target, Remap(f.GetValue(target), map, depth));
                    }
                }
            }
        }

        // Unity copies serialized arrays and lists rather than sharing them; structs are walked for references too.
        private static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                case string _:
                case Delegate _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length && depth < 4; i++)
                    {
                        copy.SetValue(Remap(copy.GetValue(i), map, depth + 1), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType && depth < 4:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Remap(item, map, depth + 1));
                    }
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && depth < 4 && type.Namespace != "UnityEngine")
            {
                RemapFields(value, map, depth + 1);
            }
            return value;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }
}
