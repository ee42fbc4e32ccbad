using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests.JobsWorld
{
	// What a scene or prefab file gives a component: serialized arrays, lists and strings are never
	// null (empty when unset), also inside serializable nested classes. Added while the object is
	// inactive, so that Awake sees the fields the test sets, as in a loaded scene.
	static class WorldBuilder
	{
		public static T Add<T>(GameObject go) where T : Component
		{
			T c = go.AddComponent<T>();
			Fill(c, 3);
			return c;
		}

		// A [Serializable] class's object as such a file gives it.
		public static T Data<T>() where T : new()
		{
			T o = new T();
			Fill(o, 3);
			return o;
		}

		public static GameObject Inactive(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.SetActive(false);
			return go;
		}

		static void Fill(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
						continue;
					Type ft = f.FieldType;
					object v = f.GetValue(o);
					if (v == null && ft.IsArray)
						f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (v == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(o, Activator.CreateInstance(ft));
					else if (v == null && ft == typeof(string))
						f.SetValue(o, string.Empty);
					else if (depth > 0 && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft != typeof(string) && !ft.IsArray && !ft.IsGenericType && !ft.IsAbstract && !typeof(Delegate).IsAssignableFrom(ft))
					{
						if (v == null && ft.GetConstructor(Type.EmptyTypes) != null)
						{
							v = Activator.CreateInstance(ft);
							f.SetValue(o, v);
						}
						if (v != null)
							Fill(v, depth - 1);
					}
				}
			}
		}
	}
}
