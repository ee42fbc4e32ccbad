// Stand-in for Unity's Resources, TextAsset, ScriptableObject, Font and AssetBundle: assets are plain files under Assets/Resources
// and the prefabs registered with AssetFiles.AddPrefab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_Bytes = Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

		public override string ToString()
		{
			return text;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Awaken(so);
			return so;
		}

		internal static void Awaken(ScriptableObject so)
		{
			Runtime.CallMethod(so, "Awake", null, false);
			Runtime.CallMethod(so, "OnEnable", null, false);
		}
	}

	public class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}

		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
		{
		}
	}

	public class AssetBundle : Object
	{
	}

	public static class Resources
	{
		static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object prefab = AssetFiles.Prefab(path, systemTypeInstance);
			return (object)prefab != null ? prefab : AssetFiles.Load(Root, path, systemTypeInstance);
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		/// The asset is read at once; the request is done after a frame.
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Asset = Load(path, type);
			PlayerLoop.AddPending(request);
			return request;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (string prefabPath in AssetFiles.PrefabPaths(path))
			{
				T asset = AssetFiles.Prefab(prefabPath, typeof(T)) as T;
				if ((object)asset != null)
					list.Add(asset);
			}
			string dir = AssetFiles.FindPath(Root, path, null);
			if (dir != null && Directory.Exists(dir))
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					string rel = Path.GetRelativePath(Root, file);
					rel = Path.Combine(Path.GetDirectoryName(rel), Path.GetFileNameWithoutExtension(rel));
					T asset = Load(rel, typeof(T)) as T;
					if ((object)asset != null && !list.Contains(asset))
						list.Add(asset);
				}
			return list.ToArray();
		}

		/// <summary>
		/// Does nothing in this stub; Unity releases the asset and reloads it on its next use.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>
		/// Frees nothing; the operation only completes a frame later, whereas Unity unloads assets
		/// that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			PlayerLoop.AddPending(op);
			return op;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			// Searches only the live game objects and their components, so assets such as
			// TextAssets or ScriptableObjects never appear, though Unity's version includes loaded
			// assets.
			return Runtime.FindAll(type, true, false);
		}

		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			// Each call builds a new Font named after the file, and any other type gives null;
			// Unity returns its shared built-in asset.
			return typeof(T) == typeof(Font) ? (T)(object)new Font(Path.GetFileNameWithoutExtension(path)) : null;
		}

		internal static void ResetState()
		{
			AssetFiles.cache.Clear();
			AssetFiles.prefabs.Clear();
		}
	}
}
