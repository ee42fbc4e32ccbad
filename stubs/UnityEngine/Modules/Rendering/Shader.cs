// Stand-in for Unity's Shader: shaders found by name, property ids, and global values that read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		/// <summary>
		/// Any non-empty name yields a shader here; Unity returns null when none has that name.
		/// </summary>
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

		public static void WarmupAllShaders() { }

		public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
		public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
	}
}
