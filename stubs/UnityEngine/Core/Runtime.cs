// Stand-in for the Unity player's object runtime: live objects, the engine's messages, coroutines, Invoke, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Runtime
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float rate;
		}

		internal static void Reset()
		{
			foreach (GameObject go in gameObjects)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
		}

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
		}

		internal static List<GameObject> LiveGameObjects()
		{
			return new List<GameObject>(gameObjects);
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.m_GameObject = go;
			go.components.Add(c);
		}

		// Messages

		internal static MethodInfo FindMethod(Type type, string name, bool allowOneParam)
		{
			string key = type.FullName + ":" + name + (allowOneParam ? "+" : "");
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int n = m.GetParameters().Length;
					if (n == 0 || (allowOneParam && n == 1))
					{
						found = m;
						if (n == 0)
							break;
					}
				}
				if (found != null)
					break;
			}
			methodCache[key] = found;
			return found;
		}

		internal static object CallMethod(Object target, string name, object arg, bool allowOneParam)
		{
			MethodInfo m = FindMethod(target.GetType(), name, allowOneParam);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}

		internal static void Message(MonoBehaviour b, string name)
		{
			if (FindMethod(b.GetType(), name, false) != null)
				CallMethod(b, name, null, false);
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed)
					continue;
				MethodInfo m = FindMethod(c.GetType(), name, true);
				if (m == null)
					continue;
				any = true;
				try
				{
					m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
			return any;
		}

		// Lifecycle

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && (object)go.GetComponent(t) == null && !t.IsAbstract)
						AddComponent(go, t);
			Component c;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(go.m_Transform))
					return go.m_Transform;
				c = ReplaceTransform(go, type);
				return c;
			}
			c = (Component)Activator.CreateInstance(type, true);
			Attach(go, c);
			MonoBehaviour b = c as MonoBehaviour;
			if ((object)b != null)
			{
				behaviours.Add(b);
				if (go.activeInHierarchy)
					Activate(b);
			}
			return c;
		}

		static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.m_Transform;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.m_GameObject = go;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.parentInternal = old.parentInternal;
			if ((object)old.parentInternal != null)
				old.parentInternal.childList[old.parentInternal.childList.IndexOf(old)] = t;
			foreach (Transform child in old.childList)
			{
				child.parentInternal = t;
				t.childList.Add(child);
			}
			go.components[go.components.IndexOf(old)] = t;
			go.m_Transform = t;
			old.destroyed = true;
			return t;
		}

		internal static void Activate(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Message(b, "Awake");
			}
			if (!b.destroyed && b.m_Enabled && !b.enableCalled && b.m_GameObject.activeInHierarchy)
			{
				b.enableCalled = true;
				Message(b, "OnEnable");
			}
		}

		internal static void Deactivate(MonoBehaviour b)
		{
			if (b.enableCalled)
			{
				b.enableCalled = false;
				Message(b, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour be)
		{
			MonoBehaviour b = be as MonoBehaviour;
			if ((object)b == null || !b.awoken || b.destroyed || !b.m_GameObject.activeInHierarchy)
				return;
			if (b.m_Enabled)
				Activate(b);
			else
				Deactivate(b);
		}

		internal static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform t in go.m_Transform.childList.ToArray())
				foreach (GameObject g in Subtree(t.gameObject))
					yield return g;
		}

		internal static List<Component> InChildren(GameObject go, Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			foreach (GameObject g in Subtree(go))
				if (includeInactive || g.activeInHierarchy)
					foreach (Component c in g.components)
						if (type.IsInstanceOfType(c) && !c.destroyed)
							list.Add(c);
			return list;
		}

		internal static void ActivationChanged(GameObject root, bool before)
		{
			bool now = root.activeInHierarchy;
			if (now == before)
				return;
			foreach (GameObject go in Subtree(root))
			{
				if (!go.m_ActiveSelf && !ReferenceEquals(go, root))
					continue;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if ((object)b == null || b.destroyed)
						continue;
					if (now && go.activeInHierarchy)
						Activate(b);
					else if (!now)
					{
						Deactivate(b);
						StopCoroutines(b, x => true);
					}
				}
			}
		}

		// Destroy

		internal static void QueueDestroy(Object obj, float t)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void ProcessDestroyQueue()
		{
			List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(p => p.Value <= Time.time);
			destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due)
				DestroyNow(p.Key, true);
		}

		internal static void DestroyNow(Object obj, bool messages)
		{
			if (!Object.IsAlive(obj))
				return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				if ((object)go.m_Transform.parentInternal != null)
					go.m_Transform.parentInternal.childList.Remove(go.m_Transform);
				DestroyTree(go, messages);
				return;
			}
			Component c = obj as Component;
			if ((object)c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(c, messages);
				c.m_GameObject.components.RemoveAll(x => ReferenceEquals(x, c));
				return;
			}
			// Other Objects, such as ScriptableObjects, are only flagged destroyed here, with no
			// OnDisable or OnDestroy, whereas Unity sends both to a destroyed ScriptableObject.
			obj.destroyed = true;
		}

		static void DestroyTree(GameObject go, bool messages)
		{
			foreach (Transform child in go.m_Transform.childList.ToArray())
				DestroyTree(child.gameObject, messages);
			foreach (Component c in go.components.ToArray())
				DestroyComponent(c, messages);
			gameObjects.RemoveAll(g => ReferenceEquals(g, go));
			go.destroyed = true;
		}

		static void DestroyComponent(Component c, bool messages)
		{
			if (c.destroyed)
				return;
			MonoBehaviour b = c as MonoBehaviour;
			if ((object)b != null)
			{
				if (messages)
				{
					Deactivate(b);
					if (b.awoken)
						Message(b, "OnDestroy");
				}
				StopCoroutines(b, x => true);
				CancelInvokes(b, null);
				behaviours.RemoveAll(x => ReferenceEquals(x, b));
			}
			c.destroyed = true;
		}

		// Find

		internal static Object[] FindAll(Type type, bool includeInactive, bool firstOnly)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in gameObjects)
			{
				if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
					continue;
				if (type.IsInstanceOfType(go))
					list.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed)
						list.Add(c);
				if (firstOnly && list.Count > 0)
					break;
			}
			if (!typeof(Object).IsAssignableFrom(type))
				return list.ToArray();
			Object[] typed = (Object[])Array.CreateInstance(type, list.Count);
			list.CopyTo(typed);
			return typed;
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			coroutines.Add(c);
			c.Advance();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (ReferenceEquals(c.owner, owner) && match(c))
					c.Finish();
		}

		internal static void RunCoroutines(Coroutine.Wait phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
					continue;
				if (!Object.IsAlive(c.owner) || !c.owner.m_GameObject.activeInHierarchy)
				{
					c.Finish();
					continue;
				}
				if (c.Ready(phase))
					c.Advance();
			}
			coroutines.RemoveAll(c => c.done);
		}

		// Invoke

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		internal static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e) || e.time > Time.time)
					continue;
				if (!Object.IsAlive(e.owner))
				{
					invokes.Remove(e);
					continue;
				}
				if (e.rate > 0f)
					e.time += e.rate;
				else
					invokes.Remove(e);
				if (e.owner.m_GameObject.activeInHierarchy || e.rate <= 0f)
					CallMethod(e.owner, e.method, null, false);
			}
		}

		// Frame phases

		internal static List<MonoBehaviour> Running()
		{
			return behaviours.FindAll(b => !b.destroyed && b.m_Enabled && b.m_GameObject.activeInHierarchy);
		}

		internal static void RunStarts()
		{
			foreach (MonoBehaviour b in Running())
			{
				if (b.started || !b.awoken || b.destroyed || !b.isActiveAndEnabled)
					continue;
				b.started = true;
				if (FindMethod(b.GetType(), "Start", false) == null)
					continue;
				IEnumerator routine = CallMethod(b, "Start", null, false) as IEnumerator;
				if (routine != null && !b.destroyed && b.m_GameObject.activeInHierarchy)
					StartCoroutine(b, routine, "Start");
			}
		}

		internal static void RunMessage(string name)
		{
			foreach (MonoBehaviour b in Running())
				if (b.started && !b.destroyed && b.isActiveAndEnabled)
					Message(b, name);
		}

		internal static void SendToAll(string name)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.destroyed)
					Message(b, name);
		}

		// Instantiate

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if ((object)srcGo == null && original is Component)
				srcGo = ((Component)original).gameObject;
			if ((object)srcGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Serializer.CopyFields(original, copy, null, true);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					CallMethod(copy, "Awake", null, false);
					CallMethod(copy, "OnEnable", null, false);
				}
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(srcGo, map);
			clone.name = srcGo.name + "(Clone)";
			if (StandIn.AssetFiles.IsPrefab(srcGo))
				clone.m_ActiveSelf = true;
			foreach (KeyValuePair<Object, Object> p in map)
				if (p.Key is Component && !(p.Key is Transform))
					Serializer.CopyFields(p.Key, p.Value, map, !(p.Key is MonoBehaviour));
				else if (p.Key is Transform)
					Serializer.CopyFields(p.Key, p.Value, map, true, typeof(Transform));
			Transform ct = clone.m_Transform;
			if (worldStays)
			{
				ct.m_LocalPosition = srcGo.transform.position;
				ct.m_LocalRotation = srcGo.transform.rotation;
				ct.m_LocalScale = srcGo.transform.lossyScale;
			}
			if ((object)parent != null)
				ct.SetParent(parent, worldStays);
			if (position.HasValue)
				ct.position = position.Value;
			if (rotation.HasValue)
				ct.rotation = rotation.Value;
			if (clone.activeInHierarchy)
				ActivationChanged(clone, false);
			if (original is Component)
				return map[original];
			return clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			map[src] = go;
			go.m_ActiveSelf = false;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			if (src.m_Transform.GetType() != typeof(Transform))
				ReplaceTransform(go, src.m_Transform.GetType());
			Transform t = go.m_Transform;
			map[src.m_Transform] = t;
			t.m_LocalPosition = src.m_Transform.m_LocalPosition;
			t.m_LocalRotation = src.m_Transform.m_LocalRotation;
			t.m_LocalScale = src.m_Transform.m_LocalScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(go, copy);
				map[c] = copy;
				Behaviour b = copy as Behaviour;
				if ((object)b != null)
					b.m_Enabled = ((Behaviour)c).m_Enabled;
				if (copy is MonoBehaviour)
					behaviours.Add((MonoBehaviour)copy);
			}
			foreach (Transform child in src.m_Transform.childList)
			{
				GameObject cg = CloneTree(child.gameObject, map);
				cg.m_Transform.parentInternal = t;
				t.childList.Add(cg.m_Transform);
			}
			go.m_ActiveSelf = src.m_ActiveSelf;
			return go;
		}
	}
}
