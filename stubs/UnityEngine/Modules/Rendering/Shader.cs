// Stand-in for Unity's Shader: shaders found by name, property ids, and global values that read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly List<string> propertyNames = new List<string>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public bool isSupported => true;

		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (!shaders.TryGetValue(name, out Shader s) || s == null)
			{
				s = new Shader { name = name };
				shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id = propertyNames.IndexOf(name);
			if (id < 0)
			{
				id = propertyNames.Count;
				propertyNames.Add(name);
			}
			return id;
		}

		internal static string IDToName(int id) => id >= 0 && id < propertyNames.Count ? propertyNames[id] : "#" + id;

		public static void WarmupAllShaders() { }

		static T Get<T>(string name, T fallback) => globals.TryGetValue(name, out object v) && v is T t ? t : fallback;

		public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
		public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToName(nameID), value); }
		public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
		public static void SetGlobalColor(int nameID, Color value) { SetGlobalColor(IDToName(nameID), value); }
		public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobalVector(IDToName(nameID), value); }
		public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
		public static void SetGlobalTexture(int nameID, Texture value) { SetGlobalTexture(IDToName(nameID), value); }
	}
}
