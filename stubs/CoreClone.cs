// Plain stand-in for Unity's Object.Instantiate: copies serialized fields (public or [SerializeField]) into new objects,
// pointing references inside the cloned tree at the clones, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var created = new List<Component>();
            GameObject root = Shell(source, null, map, created);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            }

            Transform t = root.transform;
            if (parent == null || worldSpace)
            {
                t._localPosition = source.transform.position;
                t._localRotation = source.transform.rotation;
            }
            if (parent != null) t.SetParent(parent, worldSpace);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;

            foreach (Component c in created) EngineHost.OnComponentAdded(c);
            return map[original];
        }

        private static GameObject Shell(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> created)
        {
            var go = new GameObject(source.name, true) { layer = source.layer, tag = source.tag };
            go._activeSelf = source._activeSelf;
            map[source] = go;
            foreach (Component c in source._components)
            {
                if (c._destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone._gameObject = go;
                go._components.Add(clone);
                EngineHost.RegisterComponent(clone);
                created.Add(clone);
                map[c] = clone;
            }
            Transform t = go.transform, s = source.transform;
            t._localPosition = s._localPosition;
            t._localRotation = s._localRotation;
            t._localScale = s._localScale;
            t._parent = parent;
            parent?._children.Add(t);
            foreach (Transform child in s._children) Shell(child.gameObject, t, map, created);
            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    object value = Copy(f.GetValue(source), map);
                    if (value != Skip) f.SetValue(target, value);
                }
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            // Null is returned as null, so a null field of a [Serializable] class stays null on
            // the clone; Unity's serializer gives such a field a new empty instance instead.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            // Every struct is copied as-is, even one without [Serializable]; Unity does not
            // serialize such a struct, so its clone keeps the initializer value.
            if (type.IsValueType || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Copy(item, map));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
