// Stand-in for Unity's serializer as Instantiate and AddComponent use it: cloning GameObjects with remapped references, filling null serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;
        static readonly Assembly standIns = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            if (original is ScriptableObject so)
            {
                Object copy = (Object)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, map, 0);
                copy.name = so.name + "(Clone)";
                Host.Call(copy, "Awake");
                Host.Call(copy, "OnEnable");
                return copy;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(source, map, pairs);
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map, 0);
            clone.name = source.name + "(Clone)";

            Transform src = source.m_transform, t = clone.m_transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.children.Add(t);
            }
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent == null || worldSpace)
            {
                t.position = src.position;
                t.rotation = src.rotation;
                if (parent != null)
                {
                    Vector3 s = src.lossyScale, ps = parent.lossyScale;
                    t.m_localScale = new Vector3(ps.x == 0f ? 0f : s.x / ps.x, ps.y == 0f ? 0f : s.y / ps.y, ps.z == 0f ? 0f : s.z / ps.z);
                }
            }

            if (clone.activeInHierarchy) Host.ActivationChanged(clone, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            Transform st = source.m_transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            Transform t = go.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            map[st] = t;
            pairs.Add((st, t));
            foreach (Component c in source.components)
            {
                if (c == (object)st || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = go;
                go.components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneTree(child.m_gameObject, map, pairs);
                cc.m_transform.m_parent = t;
                t.children.Add(cc.m_transform);
            }
            return go;
        }

        // Fields Unity would serialize: for stand-in types every field not marked [NonSerialized];
        // for the game's types public or [SerializeField] fields of a serializable type.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) return false;
            if (f.DeclaringType.Assembly == standIns) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsFramework(Type t)
        {
            return t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"));
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as int[][] or List<List<int>> count as serializable here,
            // though Unity's serializer does not serialize them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (IsList(t)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (IsFramework(t) || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Assembly == standIns) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance))
                    if (IsSerialized(f)) f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (IsList(t))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CloneValue(item, map, depth));
                return copy;
            }
            if (depth >= MaxDepth || !IsSerializableType(t)) return value;
            if (t.IsValueType)
            {
                CopyFields(value, value, map, depth + 1);
                return value;
            }
            // The copy takes the value's runtime type, so a derived instance stays derived,
            // whereas Unity's serializer without SerializeReference keeps only the field's
            // declared type.
            object n = New(t);
            CopyFields(value, n, map, depth + 1);
            return n;
        }

        static object New(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // As Unity's serializer leaves them: null strings become "", null arrays and lists empty ones,
        // null serializable class fields (UnityEvent among them) a new instance.
        internal static void FillSerializedFields(object obj, int depth)
        {
            for (Type t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AnyInstance))
                {
                    if (!IsSerialized(f)) continue;
                    Type ft = f.FieldType;
                    if (ft.IsValueType || typeof(Object).IsAssignableFrom(ft)) continue;
                    object value = f.GetValue(obj);
                    if (value == null)
                    {
                        if (ft == typeof(string)) value = "";
                        else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (IsList(ft)) value = Activator.CreateInstance(ft);
                        else if (IsSerializableType(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                            value = Activator.CreateInstance(ft, true);
                        else continue;
                        f.SetValue(obj, value);
                    }
                    if (depth < MaxDepth && !(value is string) && !(value is IList) && IsSerializableType(ft))
                        FillSerializedFields(value, depth + 1);
                }
            }
        }
    }
}
