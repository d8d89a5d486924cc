// Part of the engine stand-in (UnityEngine): which fields the engine serializes, and copying them for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        // Public or [SerializeField] instance fields of a serializable type, up to the engine's base classes.
        // The engine's own components (this assembly) keep their state in private fields: all of those count.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !IsSerializable(f.FieldType))
                    {
                        continue;
                    }
                    if (f.IsPublic || engineType || f.IsDefined(typeof(SerializeField), true))
                    {
                        fields.Add(f);
                    }
                }
            }
            fieldCache[type] = fields;
            return fields;
        }

        internal static bool IsSerializable(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            Type element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsPointer)
            {
                return false;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                return false;
            }
            return t.Assembly == typeof(Object).Assembly && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // The element type of an array or List<T>, else null.
        internal static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> clones)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CloneValue(f.GetValue(from), f.FieldType, clones, 0));
            }
        }

        // References to objects of the cloned hierarchy point to their clones; lists and [Serializable] classes are copied.
        static object CloneValue(object value, Type type, Dictionary<Object, Object> clones, int depth)
        {
            // Null stays null here for any type, whereas Unity's serializer gives a null array,
            // list or [Serializable] class field a new empty instance when it copies.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return clones.TryGetValue(o, out Object clone) ? clone : o;
            }
            if (value is string || type.IsValueType)
            {
                return value;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                IList source = (IList)value;
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, source.Count);
                    for (int i = 0; i < source.Count; i++)
                    {
                        array.SetValue(CloneValue(source[i], element, clones, depth + 1), i);
                    }
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in source)
                {
                    list.Add(CloneValue(item, element, clones, depth + 1));
                }
                return list;
            }
            if (depth > 7)
            {
                return null;
            }
            object copy = NewInstance(value.GetType());
            foreach (FieldInfo f in SerializedFields(value.GetType()))
            {
                f.SetValue(copy, CloneValue(f.GetValue(value), f.FieldType, clones, depth + 1));
            }
            return copy;
        }
    }
}
