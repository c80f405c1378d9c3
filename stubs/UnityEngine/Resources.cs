// Stands in for the engine's Resources, TextAsset, ScriptableObject and AssetBundle: assets read from data files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only constructs the object; Unity's CreateInstance also runs its Awake and OnEnable.
		/// </summary>
		internal static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		// Sets the public and [SerializeField] fields named in a JSON object; references to engine objects are left alone
		// unless the options read them (an asset bundle's).
		internal static ScriptableObject FromJson(Type type, JsonElement json, string name, JsonSerializerOptions options = null)
		{
			ScriptableObject asset = CreateInstance(type);
			asset.name = name;
			SetFields(asset, typeof(ScriptableObject), json, options);
			return asset;
		}

		internal static void SetFields(object target, Type baseType, JsonElement json, JsonSerializerOptions options)
		{
			for (Type t = target.GetType(); t != baseType; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					JsonElement value;
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (options != null || !typeof(Object).IsAssignableFrom(f.FieldType)) && json.TryGetProperty(f.Name, out value))
						f.SetValue(target, value.Deserialize(f.FieldType, options ?? new JsonSerializerOptions { IncludeFields = true }));
				}
			}
		}

		// The ScriptableObject class that a data file names in its "m_Script" member.
		internal static Type ScriptType(JsonElement json)
		{
			JsonElement script;
			if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty("m_Script", out script))
				return null;
			return FindType(script.GetString(), typeof(ScriptableObject));
		}

		internal static Type FindType(string name, Type baseType)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
				.FirstOrDefault(x => (x.Name == name || x.FullName == name) && baseType.IsAssignableFrom(x));
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
	}

	public class AssetBundle : Object
	{
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true, Converters = { new ObjectConverter() } };
		readonly JsonElement m_assets;
		internal AssetBundle(JsonElement assets) { m_assets = assets; }

		// A bundle is a JSON object of asset name to the asset's fields.
		public Object LoadAsset(string name, Type type)
		{
			JsonElement json;
			if (!m_assets.TryGetProperty(name, out json))
				return null;
			if (type == typeof(TextAsset))
				return new TextAsset(name, Encoding.UTF8.GetBytes(json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText()));
			// Other types, prefabs included, give null here, where a Unity bundle can load them.
			return typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.FromJson(type, json, name, s_options) : null;
		}

		// An engine object in a bundle: a TextAsset from its text, a prefab from {component class: fields}, any other
		// (clips, pictures) a blank one named by its string.
		static Object ReadObject(Type type, JsonElement json)
		{
			string name = json.ValueKind == JsonValueKind.String ? json.GetString() : type.Name;
			if (type == typeof(TextAsset))
				return new TextAsset(type.Name, Encoding.UTF8.GetBytes(name));
			if (type != typeof(GameObject))
			{
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = name;
				return blank;
			}
			var prefab = new GameObject(name, false) { m_asset = true };
			foreach (JsonProperty component in json.EnumerateObject())
				ScriptableObject.SetFields(prefab.AddComponent(ScriptableObject.FindType(component.Name, typeof(MonoBehaviour))), typeof(MonoBehaviour), component.Value, s_options);
			return prefab;
		}

		class ObjectConverter : JsonConverterFactory
		{
			public override bool CanConvert(Type type) { return typeof(Object).IsAssignableFrom(type); }
			public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options) { return (JsonConverter)Activator.CreateInstance(typeof(Reader<>).MakeGenericType(type)); }
		}

		class Reader<T> : JsonConverter<T> where T : Object
		{
			public override T Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) { return (T)ReadObject(type, JsonElement.ParseValue(ref reader)); }
			public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) { throw new NotSupportedException(); }
		}
	}

	public static class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".tsv", ".xml", ".json", ".bytes", ".csv" };
		static readonly List<KeyValuePair<string, Object>> s_loaded = new List<KeyValuePair<string, Object>>();

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// A text file gives a TextAsset, a JSON file a ScriptableObject of the asked (or "m_Script") type, anything else a blank prefab.
		public static Object Load(string path, Type type)
		{
			Object asset = s_loaded.FirstOrDefault(a => a.Key == path && a.Value && type.IsInstanceOfType(a.Value)).Value;
			if (asset != null)
				return asset;
			string name = Path.GetFileName(path);
			string file = s_textExtensions.Select(e => Path.Combine(EngineHost.ResourcesPath ?? "", path + e)).FirstOrDefault(File.Exists);
			// Asking for a GameObject, or for any object when no file is found, gives a blank
			// placeholder, where Unity returns null when nothing is at the path.
			if (type == typeof(GameObject) || type == typeof(Object) && file == null)
				asset = new GameObject(name, false) { m_placeholder = true, m_asset = true };
			else if (file != null && (type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object)))
			{
				byte[] bytes = File.ReadAllBytes(file);
				Type script = type;
				JsonElement json = default(JsonElement);
				if (file.EndsWith(".json") && type != typeof(TextAsset))
				{
					json = JsonDocument.Parse(bytes).RootElement;
					script = typeof(ScriptableObject).IsAssignableFrom(type) ? type : ScriptableObject.ScriptType(json);
				}
				asset = script != null && json.ValueKind == JsonValueKind.Object ? ScriptableObject.FromJson(script, json, name) : type == typeof(TextAsset) || type == typeof(Object) ? new TextAsset(name, bytes) : null;
			}
			if (asset != null)
				s_loaded.Add(new KeyValuePair<string, Object>(path, asset));
			return asset;
		}

		internal static void Reset() { s_loaded.Clear(); }
	}
}
