// Stand-in for the Unity engine: Resources, TextAsset, AssetBundle, and prefabs built from JSON descriptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

		internal TextAsset(byte[] bytes)
		{
			this.bytes = bytes;
			text = Encoding.UTF8.GetString(bytes);
		}

		public string text { get; }
		public byte[] bytes { get; }
	}

	public static class Resources
	{
		// GameObject: Resources/<path>.json (a prefab description); TextAsset: <path>.json or <path>.txt.
		public static T Load<T>(string path) where T : Object
		{
			// Unity's Resources.Load reads assets built into the player; this stub reads files at
			// run time from a Resources folder beside the running assembly. It also finds a
			// TextAsset only as .json or .txt, where Unity takes other text files such as .bytes,
			// .xml or .csv too.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(T).IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".json"))
				return (T)(Object)Prefab.Load(File.ReadAllText(file + ".json"));
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (var ext in new[] { ".json", ".txt" })
					if (File.Exists(file + ext)) return (T)(Object)new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
			}
			return null;
		}
	}

	public class AssetBundle : Object
	{
		Dictionary<string, JsonElement> entries;

		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
		}

		/// <summary>
		/// Unity expects the bytes of a built AssetBundle here; this stub takes a JSON object whose
		/// properties are the assets, and bytes that don't parse give null.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] bytes)
		{
			try
			{
				using var doc = JsonDocument.Parse(bytes);
				return new AssetBundle { entries = doc.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone()) };
			}
			catch (Exception)
			{
				return null;
			}
		}


		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

		// By full path, or by file name without extension, ignoring case.
		public Object LoadAsset(string name, Type type)
		{
			string key = entries.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
				?? entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
			if (key == null) return null;
			var e = entries[key];
			Object asset;
			if (e.TryGetProperty("audio", out var a))
			{
				int ch = a.GetProperty("channels").GetInt32(), n = a.GetProperty("samples").GetInt32();
				var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(key), n, ch, a.GetProperty("frequency").GetInt32(), false);
				if (a.TryGetProperty("data", out var d)) clip.SetData(d.EnumerateArray().Select(x => x.GetSingle()).ToArray(), 0);
				asset = clip;
			}
			else asset = Prefab.Build(e, null, true);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		/// <summary>
		/// The argument is ignored and only the bundle is marked destroyed; Unity, given true, also
		/// destroys the objects already loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}

	// Builds GameObject trees from descriptions:
	// {"name":..,"active":..,"components":["Type", {"type":..,"fields":{..}}],"children":[..]}
	internal static class Prefab
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

		internal static GameObject Load(string json)
		{
			using var doc = JsonDocument.Parse(json);
			return Build(doc.RootElement.Clone(), null, true);
		}

		// The whole tree and its components, then the fields, then Awake (a live tree only).
		internal static GameObject Build(JsonElement d, Transform parent, bool asset)
		{
			var binds = new List<(Component, JsonProperty)>();
			var root = Create(d, parent, asset, binds);
			foreach (var (c, p) in binds) Bind(root, c, p.Name, p.Value);
			if (asset) root.desc = d;
			else root.AwakeTree();
			return root;
		}

		static GameObject Create(JsonElement d, Transform parent, bool asset, List<(Component, JsonProperty)> binds)
		{
			var go = new GameObject(d.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", asset);
			if (parent is not null) go.transform.Attach(parent);
			if (d.TryGetProperty("active", out var a)) go.active = a.GetBoolean();
			if (d.TryGetProperty("components", out var cs))
			{
				foreach (var c in cs.EnumerateArray())
				{
					bool full = c.ValueKind == JsonValueKind.Object;
					var type = FindType(full ? c.GetProperty("type").GetString() : c.GetString());
					var comp = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.Attach(type);
					if (full && c.TryGetProperty("fields", out var f))
						foreach (var p in f.EnumerateObject()) binds.Add((comp, p));
				}
			}
			if (d.TryGetProperty("children", out var ch))
				foreach (var c in ch.EnumerateArray()) Create(c, go.transform, asset, binds);
			return go;
		}

		static Type FindType(string name)
		{
			if (!types.TryGetValue(name, out var t))
			{
				// Like the engine, which knows the game's scripts: the assemblies beside this one are
				// looked in too.
				foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				{
					var assemblyName = System.Reflection.AssemblyName.GetAssemblyName(dll);
					if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == assemblyName.Name))
						try { System.Reflection.Assembly.Load(assemblyName); } catch (Exception) { }
				}
				t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null)
					?? throw new ArgumentException("prefab: unknown component type " + name);
				types[name] = t;
			}
			return t;
		}

		// A field (public or private, up the hierarchy) or else a property with a setter.
		static void Bind(GameObject root, Component c, string name, JsonElement v)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = c.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, flags);
				var p = f == null ? t.GetProperty(name, flags) : null;
				if (f == null && p == null) continue;
				var type = f != null ? f.FieldType : p.PropertyType;
				if (typeof(UnityEventBase).IsAssignableFrom(type))
				{
					var e = (UnityEventBase)(f != null ? f.GetValue(c) : p.GetValue(c));
					if (e == null)
					{
						e = (UnityEventBase)Activator.CreateInstance(type);
						if (f != null) f.SetValue(c, e);
						else p.SetValue(c, e);
					}
					foreach (var s in v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => x.GetString()) : new[] { v.GetString() })
					{
						var parts = s.Split('#');
						e.AddPersistent(At(root, parts[0]), parts[1], parts.Length > 2 ? parts[2] : null);
					}
					return;
				}
				var value = Convert(root, type, v);
				if (f != null) f.SetValue(c, value);
				else p.SetValue(c, value);
				return;
			}
			throw new ArgumentException("prefab: " + c.GetType().FullName + " has no member " + name);
		}

		static GameObject At(GameObject root, string path)
		{
			if (path == "") return root;
			var t = root.transform.Find(path) ?? throw new ArgumentException("prefab " + root.name + ": no object at " + path);
			return t.gameObject;
		}

		static object Convert(GameObject root, Type type, JsonElement v)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(GameObject)) return At(root, v.GetString());
			if (typeof(Component).IsAssignableFrom(type)) return At(root, v.GetString()).GetComponent(type);
			if (typeof(Object).IsAssignableFrom(type)) // art and other assets: a blank placeholder
			{
				var o = (Object)Activator.CreateInstance(type, true);
				o.name = v.GetString();
				return o;
			}
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var items = v.EnumerateArray().Select(x => Convert(root, et, x)).ToArray();
				if (!type.IsArray)
				{
					var list = (IList)Activator.CreateInstance(type);
					foreach (var x in items) list.Add(x);
					return list;
				}
				var arr = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			return JsonSerializer.Deserialize(v.GetRawText(), type, jsonOptions);
		}
	}
}
