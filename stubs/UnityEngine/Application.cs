// Stand-in of UnityEngine's Application, Resources, TextAsset and JsonUtility: levels load at the end
// of the frame, resources are read from the Resources folder beside the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Application
	{
		static string dataPath;

		public static string loadedLevelName { get; internal set; }
		/// <summary>
		/// Gives this program assembly's version here, while Unity gives the version set in the
		/// Player settings.
		/// </summary>
		public static string version { get { return typeof(Application).Assembly.GetName().Version.ToString(3); } }

		// A folder under the user's local data; a test may point it elsewhere.
		public static string persistentDataPath
		{
			get { return dataPath ?? (dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game")); }
			internal set { dataPath = value; }
		}

		public static void LoadLevel(string name) { Loop.Load(name, false); }
		public static void LoadLevelAdditive(string name) { Loop.Load(name, true); }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			string key = typeof(T).Name + ":" + path;
			if (!loaded.ContainsKey(key)) loaded[key] = Read(typeof(T), Path.Combine(AppContext.BaseDirectory, "Resources", path));
			return (T)loaded[key];
		}

		static Object Read(Type type, string path)
		{
			if (type == typeof(TextAsset)) {
				// Only .tsv and .txt files are tried here, while Unity also reads .json, .xml,
				// .csv and other text files as a TextAsset.
				string file = new[] { ".tsv", ".txt" }.Select(e => path + e).FirstOrDefault(File.Exists);
				return file == null ? null : new TextAsset { text = File.ReadAllText(file), name = Path.GetFileName(path) };
			}
			// Other types give null here, while Unity also loads sprites, audio clips, prefabs and
			// more.
			if (!typeof(ScriptableObject).IsAssignableFrom(type) || !File.Exists(path + ".json")) return null;
			var o = ScriptableObject.CreateInstance(type);
			o.name = Path.GetFileName(path);
			JsonUtility.FromJsonOverwrite(File.ReadAllText(path + ".json"), o);
			return o;
		}
	}

	public static class JsonUtility
	{
		// Unity's rules: public fields and [SerializeField] private ones, no statics, no dictionaries.
		static IEnumerable<FieldInfo> Serialized(Type type)
		{
			// Nested classes are filled here whether or not they are marked [Serializable], which
			// Unity's JsonUtility requires of them.
			for (; type != null && type != typeof(object) && type.Namespace != "UnityEngine"; type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						&& !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
						yield return f;
		}

		public static void FromJsonOverwrite(string json, object target)
		{
			using (var doc = JsonDocument.Parse(json)) Fill(target, doc.RootElement);
		}

		// Serialized strings, arrays and lists are never null in Unity.
		internal static void FillDefaults(object target)
		{
			foreach (var f in Serialized(target.GetType()))
				if (f.GetValue(target) == null && (f.FieldType == typeof(string) || f.FieldType.IsArray || typeof(IList).IsAssignableFrom(f.FieldType)))
					f.SetValue(target, f.FieldType == typeof(string) ? "" : f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType, true));
		}

		static void Fill(object target, JsonElement json)
		{
			foreach (var f in Serialized(target.GetType()))
				if (json.TryGetProperty(f.Name, out JsonElement value)) f.SetValue(target, Read(f.FieldType, value));
			FillDefaults(target);
		}

		static object Read(Type type, JsonElement json)
		{
			if (json.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(string)) return json.GetString();
			if (type == typeof(bool)) return json.GetBoolean();
			if (type.IsPrimitive) return Convert.ChangeType(json.GetDouble(), type);
			if (type.IsArray) return json.EnumerateArray().Select(e => Read(type.GetElementType(), e)).ToArray().AsArrayOf(type);
			object o = Activator.CreateInstance(type, true);
			if (o is IList list) {
				foreach (var e in json.EnumerateArray()) list.Add(Read(type.GetGenericArguments()[0], e));
				return list;
			}
			Fill(o, json);
			return o;
		}
	}
}
