// Stand-in for Unity's Material: a shader and the property values set on it, which read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		// Kept in lists so that Instantiate copies them.
		List<string> names = new List<string>();
		List<object> values = new List<object>();
		List<string> keywords = new List<string>();
		internal Renderer owner;   // the renderer that made this copy through Renderer.material

		public Shader shader;
		/// <summary>
		/// Reads back as -1 until set; Unity reads the shader's queue instead.
		/// </summary>
		public int renderQueue = -1;

		Material() { }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			CopyPropertiesFromMaterial(source);
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			names = new List<string>(mat.names);
			values = new List<object>(mat.values);
			keywords = new List<string>(mat.keywords);
		}

		void Set(string name, object value)
		{
			int i = names.IndexOf(name);
			if (i < 0)
			{
				names.Add(name);
				values.Add(value);
			}
			else
			{
				values[i] = value;
			}
		}

		T Get<T>(string name, T fallback)
		{
			int i = names.IndexOf(name);
			return i >= 0 && values[i] is T t ? t : fallback;
		}

		public void SetFloat(string name, float value) { Set(name, value); }
		public float GetFloat(string name) => Get(name, 0f);

		public void SetColor(string name, Color value) { Set(name, value); }

		public void SetVector(string name, Vector4 value) { Set(name, value); }

		public void SetTexture(string name, Texture value) { Set(name, value); }
		public Texture GetTexture(string name) => Get<Texture>(name, null);

		public void SetTextureOffset(string name, Vector2 value) { Set(name + "_ST.offset", value); }
		public void SetTextureScale(string name, Vector2 value) { Set(name + "_ST.scale", value); }

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public string[] shaderKeywords
		{
			get { return keywords.ToArray(); }
			set { keywords = new List<string>(value ?? new string[0]); }
		}

		/// <summary>
		/// Always true and sets nothing up; Unity prepares the pass for immediate drawing and
		/// returns false when it should not render.
		/// </summary>
		public bool SetPass(int pass) => true;
	}
}
