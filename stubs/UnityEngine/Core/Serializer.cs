// Stand-in for Unity's serialization as Instantiate uses it: copies serialized fields, remapping references inside the cloned hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serializer
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static bool IsStop(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all, Type stop = null, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && !IsStop(t) && t != stop; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsLiteral || (!all && !IsSerialized(f)))
						continue;
					if (f.IsInitOnly && !all)
						continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, all, depth + 1));
				}
			}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t))
				return false;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(object).Assembly)
				return false;
			return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool all, int depth)
		{
			// A null reference to a serializable class stays null in the copy; Unity's serializer
			// fills such a field with a new instance.
			if (v == null)
				return null;
			Object o = v as Object;
			if ((object)o != null)
			{
				Object r;
				return map != null && map.TryGetValue(o, out r) ? r : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 10)
				return v;
			Array a = v as Array;
			if (a != null)
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyValue(a.GetValue(i), map, all, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
					list.Add(CopyValue(item, map, all, depth + 1));
				return list;
			}
			if (t.IsValueType || all || !IsSerializableType(t))
				return v;
			object dst;
			try
			{
				dst = Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				dst = RuntimeHelpers.GetUninitializedObject(t);
			}
			CopyFields(v, dst, map, t.Assembly == typeof(Object).Assembly, null, depth);
			return dst;
		}
	}
}
