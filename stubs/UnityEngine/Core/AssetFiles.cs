// Stand-in for Unity's asset loading: reads an asset from a plain file (TextAsset from .txt/.json/.bytes, ScriptableObject from .json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine.StandIn
{
	/// Shared by Resources and the AssetBundles stand-in: names are matched without regard to case.
	public static class AssetFiles
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		/// No prefab files exist: a test or the Host builds one as an inactive GameObject and names it here
		/// by its Resources path (or, for an asset bundle, the path under the bundle root: "Res/PauseMenu_Data");
		/// Resources and the asset bundles serve it, it survives scene loads and its copies come out active,
		/// as a prefab's do.
		public static void AddPrefab(string path, GameObject prefab)
		{
			prefabs[path] = prefab;
		}

		/// The prefab registered at path as the type asked for (the GameObject, or its component of that type), or null.
		public static Object Prefab(string path, Type type)
		{
			GameObject prefab;
			if (!prefabs.TryGetValue(path.Replace('\\', '/'), out prefab) || !prefab)
				return null;
			if (type == null || type.IsAssignableFrom(typeof(GameObject)))
				return prefab;
			return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
		}

		/// The paths of the registered prefabs at path or in the folder it names (and its subfolders).
		internal static List<string> PrefabPaths(string path)
		{
			string folder = path.Replace('\\', '/').TrimEnd('/') + "/";
			List<string> found = new List<string>();
			foreach (string key in prefabs.Keys)
				if (string.Equals(key + "/", folder, StringComparison.OrdinalIgnoreCase) || key.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
					found.Add(key);
			return found;
		}

		internal static bool IsPrefab(GameObject go)
		{
			return prefabs.ContainsValue(go);
		}
		static readonly string[] TextExtensions = { ".txt", ".json", ".bytes" };
		const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// The file under root at relPath (without extension) with one of the extensions (or a folder when extensions is null), or null.
		public static string FindPath(string root, string relPath, string[] extensions)
		{
			if (!Directory.Exists(root))
				return null;
			string dir = root;
			string[] parts = relPath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
			{
				bool last = i == parts.Length - 1;
				string found = null;
				if (last && extensions != null)
				{
					foreach (string ext in extensions)
						foreach (string f in Directory.GetFiles(dir))
							if (found == null && string.Equals(Path.GetFileName(f), parts[i] + ext, StringComparison.OrdinalIgnoreCase))
								found = f;
					return found;
				}
				foreach (string d in Directory.GetDirectories(dir))
					if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
						found = d;
				if (found == null)
					return null;
				dir = found;
			}
			return extensions == null ? dir : null;
		}

		/// Loads the asset at root/relPath as the type asked for; null when there is no such file or the type has no file form.
		public static Object Load(string root, string relPath, Type type)
		{
			if (type == null)
				type = typeof(Object);
			bool wantsText = type.IsAssignableFrom(typeof(TextAsset));
			bool wantsData = typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract;
			if (!wantsText && !wantsData)
				return null;
			string file = FindPath(root, relPath, wantsData ? new string[] { ".json" } : TextExtensions);
			if (file == null)
				return null;
			string key = file + "|" + (wantsData ? type.FullName : "text");
			Object asset;
			if (cache.TryGetValue(key, out asset) && asset)
				return asset;
			if (wantsData)
			{
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
					Populate(so, doc.RootElement);
				asset = so;
				asset.name = Path.GetFileNameWithoutExtension(file);
				ScriptableObject.Awaken(so);
			}
			else
			{
				asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = Path.GetFileNameWithoutExtension(file);
			}
			cache[key] = asset;
			return asset;
		}

		static void Populate(object target, JsonElement json)
		{
			if (json.ValueKind != JsonValueKind.Object)
				return;
			bool engineType = target.GetType().Assembly == typeof(Object).Assembly && !(target is Object);
			for (Type t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					JsonElement value;
					if (f.IsLiteral || !(engineType || Serializer.IsSerialized(f)) || !json.TryGetProperty(f.Name, out value))
						continue;
					f.SetValue(target, Convert(value, f.FieldType));
				}
		}

		static object Convert(JsonElement json, Type type)
		{
			if (json.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(type))
				return null;
			if (type.IsEnum)
				return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString(), true) : Enum.ToObject(type, json.GetInt64());
			if (type.IsPrimitive || type == typeof(string))
				return json.Deserialize(type);
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				if (json.ValueKind == JsonValueKind.Array)
					foreach (JsonElement item in json.EnumerateArray())
						list.Add(Convert(item, element));
				if (!type.IsArray)
					return list;
				Array array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			object result = type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
			if (!type.IsValueType)
			{
				ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null)
					result = ctor.Invoke(null);
			}
			Populate(result, json);
			return result;
		}
	}
}
