// Stands in for Unity's UnityEngine.Resources and TextAsset: data files are read from Resources.RootPath; art and
// prefabs are never shipped, so they load as blank placeholders (see PrefabPlaceholders.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		string m_Text;
		byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text)
		{
			m_Text = text ?? "";
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text {
			get {
				if (m_Text == null) m_Text = DecodeText(m_Bytes);
				return m_Text;
			}
		}

		static string DecodeText(byte[] b)
		{
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			return Encoding.UTF8.GetString(b);
		}

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		/// <summary>The folder the data files are read from; the host sets it.</summary>
		public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}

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
			if (path == null) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + "|" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
			Object result = LoadUncached(path, type);
			if (result != null) s_Cache[key] = result;
			else s_Cache.Remove(key);
			return result;
		}

		static string LastSegment(string path)
		{
			string p = path.TrimEnd('/');
			int i = p.LastIndexOf('/');
			return i >= 0 ? p.Substring(i + 1) : p;
		}

		/// <summary>The data file for a resource path: the first file of that folder whose name without extension is the last
		/// segment (names compared as Unity compares them, without regard to case when no exact match exists).</summary>
		internal static string FindFile(string path, string preferredExtension)
		{
			string p = path.Trim('/');
			int i = p.LastIndexOf('/');
			string folder = ResolveFolder(i >= 0 ? p.Substring(0, i) : "");
			string name = i >= 0 ? p.Substring(i + 1) : p;
			if (folder == null) return null;
			List<string> files = new List<string>(Directory.GetFiles(folder));
			files.Sort(StringComparer.Ordinal);
			foreach (StringComparison cmp in new StringComparison[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase }) {
				string found = null;
				foreach (string f in files) {
					if (f.EndsWith(".meta", StringComparison.Ordinal)) continue;
					if (!string.Equals(Path.GetFileNameWithoutExtension(f), name, cmp)) continue;
					if (preferredExtension != null && string.Equals(Path.GetExtension(f), preferredExtension, StringComparison.OrdinalIgnoreCase)) return f;
					if (found == null) found = f;
				}
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>The folder under RootPath for a relative resource folder, or null.</summary>
		static string ResolveFolder(string relative)
		{
			string current = RootPath;
			if (!Directory.Exists(current)) return null;
			if (relative.Length == 0) return current;
			foreach (string part in relative.Split('/')) {
				string exact = Path.Combine(current, part);
				if (Directory.Exists(exact)) {
					current = exact;
					continue;
				}
				string match = null;
				foreach (string d in Directory.GetDirectories(current)) {
					if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) { match = d; break; }
				}
				if (match == null) return null;
				current = match;
			}
			return current;
		}

		/// <summary>A prefab file (path + ".prefab", JSON {"components": ["TypeName", ...]}) names the components its
		/// placeholder carries, where the asked type alone can't tell (an abstract base, or a GameObject). An optional
		/// "children": {"childName": ["TypeName", ...]} names those of the blank children its fields were filled with.</summary>
		static GameObject LoadPrefabFile(string path, string name)
		{
			string file = FindFile(path, ".prefab");
			if (file == null || !string.Equals(Path.GetExtension(file), ".prefab", StringComparison.OrdinalIgnoreCase)) return null;
			GameObject prefab = PrefabPlaceholders.CreatePrefab(name, null);
			JObject root = JObject.Parse(File.ReadAllText(file));
			AddNamedComponents(prefab, root["components"]);
			JObject children = root["children"] as JObject;
			if (children != null) {
				foreach (JProperty child in children.Properties()) {
					Transform t = prefab.transform.Find(child.Name);
					if (t != null) AddNamedComponents(t.gameObject, child.Value);
				}
			}
			// "arrays": {"field": ["TypeName", ...]} fills a root (or "child/field": a child's) component's array field with one blank child a type,
			// as a prefab lists its tabs or cells; an element {"TypeName": {"field": value, ...}} also gives that cell the values it holds.
			JObject arrays = root["arrays"] as JObject;
			if (arrays != null) {
				foreach (JProperty field in arrays.Properties()) {
					List<Type> types = new List<Type>();
					List<string> values = new List<string>();
					foreach (JToken element in field.Value) {
						JProperty valued = element is JObject ? ((JObject)element).First as JProperty : null;
						Type t = FindType(valued != null ? valued.Name : (string)element);
						if (t == null) continue;
						types.Add(t);
						values.Add(valued != null ? valued.Value.ToString() : null);
					}
					// "child/field" names the array field of a child's component.
					int slash = field.Name.LastIndexOf('/');
					Transform holder = slash < 0 ? prefab.transform : prefab.transform.Find(field.Name.Substring(0, slash));
					if (holder != null) PrefabPlaceholders.FillArray(holder.gameObject, field.Name.Substring(slash + 1), types, values);
				}
			}
			// "parts": {"childName": {"key": ["TypeName", ...]}} gives the keyed part map of that child ("" for the root) one
			// blank part object a key, carrying those components, as a prefab's map lists its parts.
			JObject parts = root["parts"] as JObject;
			if (parts != null) {
				foreach (JProperty holder in parts.Properties()) {
					Transform t = holder.Name.Length == 0 ? prefab.transform : prefab.transform.Find(holder.Name);
					if (t == null) continue;
					foreach (JProperty part in ((JObject)holder.Value).Properties()) {
						AddNamedComponents(PrefabPlaceholders.AddPart(t.gameObject, part.Name), part.Value);
					}
				}
			}
			// "fields": {"TypeName": {"field": value, ...}} gives a root component the serialized values the prefab
			// holds (a building mesh's parking spaces...), read as a scriptable object's file is.
			JObject fields = root["fields"] as JObject;
			if (fields != null) {
				foreach (JProperty component in fields.Properties()) {
					foreach (Component c in prefab.GetComponents<Component>()) {
						if (c.GetType().Name == component.Name) PopulateFromJson(c, component.Value.ToString());
					}
				}
			}
			// "nest": {"childName": "holderName"} puts a filled child under a blank holder, where the code shows or hides
			// the child's parent.
			JObject nest = root["nest"] as JObject;
			if (nest != null) {
				foreach (JProperty child in nest.Properties()) PrefabPlaceholders.Nest(prefab, child.Name, (string)child.Value);
			}
			// "animators": {"childName": {...}} gives a child's Animator the states that "animator" gives the root's (see
			// ApplyFolderDefault), as the cells a layout holds have theirs.
			JObject animators = root["animators"] as JObject;
			if (animators != null) {
				foreach (JProperty child in animators.Properties()) {
					Transform t = prefab.transform.Find(child.Name);
					if (t != null) AddStates(t.gameObject, (JObject)child.Value);
				}
			}
			// "clips": {"childName": {"ClipName": seconds}} gives the Animator of that child ("" for the root) the clips of its
			// controller, with their lengths.
			JObject clips = root["clips"] as JObject;
			if (clips != null) {
				foreach (JProperty holder in clips.Properties()) {
					Transform t = holder.Name.Length == 0 ? prefab.transform : prefab.transform.Find(holder.Name);
					Animator an = t == null ? null : t.GetComponent<Animator>();
					if (an == null) continue;
					List<AnimationClip> list = new List<AnimationClip>();
					foreach (JProperty clip in ((JObject)holder.Value).Properties()) list.Add(new AnimationClip { name = clip.Name, length = (float)clip.Value });
					an.runtimeAnimatorController.m_Clips = list.ToArray();
				}
			}
			return ApplyFolderDefault(path, prefab, root["animator"] as JObject);
		}

		/// <summary>A "_default.prefab" file in the prefab's folder or a folder above it, {"for": "BaseTypeName", "animator": {...}},
		/// applies to every prefab there carrying a component of that type, as all the menus' prefabs share one animator setup.
		/// "animator": {"Bool": "BehaviourType", "!Bool": "BehaviourType"} puts those state machine behaviours on the prefab's
		/// Animator, the state of each entered when the bool becomes true ("Bool") or false ("!Bool"); the first is the entry
		/// state (see Animator). A prefab's own "animator" replaces the default's.</summary>
		static GameObject ApplyFolderDefault(string path, GameObject prefab, JObject animator)
		{
			for (string folder = path.Trim('/'); animator == null && folder.LastIndexOf('/') > 0; ) {
				folder = folder.Substring(0, folder.LastIndexOf('/'));
				JObject defaults = FolderDefault(folder, ".prefab");
				if (defaults == null) continue;
				foreach (Component c in prefab.GetComponents<Component>()) {
					for (Type t = c.GetType(); t != null; t = t.BaseType) if (t.Name == (string)defaults["for"]) animator = defaults["animator"] as JObject;
				}
				break;
			}
			if (animator != null) AddStates(prefab, animator);
			return prefab;
		}

		/// <summary>The folder's "_default" file of that extension, read, or null.</summary>
		static JObject FolderDefault(string folder, string extension)
		{
			string file = FindFile(folder + "/_default", extension);
			return file != null && file.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? JObject.Parse(File.ReadAllText(file)) : null;
		}

		/// <summary>Puts the states on the object's Animator. A state's value names its behaviour type, or "Method()" the
		/// animation event that ends its clip (the method of the animator's object that it calls), or is "" for a state with
		/// neither.</summary>
		static void AddStates(GameObject go, JObject animator)
		{
			Animator an = go.GetComponent<Animator>() ?? (Animator)PrefabPlaceholders.AddFilled(go, typeof(Animator));
			foreach (JProperty state in animator.Properties()) {
				string value = (string)state.Value;
				StateMachineBehaviour b = value.Length == 0 || value.EndsWith("()")
					? new AnimationEventAtEnd(value.TrimEnd('(', ')')) : ScriptableObject.CreateInstance(value) as StateMachineBehaviour;
				if (b != null) an.AddBehaviour(b, state.Name.TrimStart('!'), !state.Name.StartsWith("!"));
			}
		}

		static void AddNamedComponents(GameObject go, JToken names)
		{
			if (names == null) return;
			foreach (JToken component in names) {
				Type t = FindType((string)component);
				if (t != null) PrefabPlaceholders.AddFilled(go, t);
			}
		}

		/// <summary>The type of that full name in any loaded assembly, or null.</summary>
		static Type FindType(string fullName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = assembly.GetType(fullName);
				if (t != null) return t;
			}
			return null;
		}

		static Object LoadUncached(string path, Type type)
		{
			string name = LastSegment(path);
			if (type == typeof(TextAsset)) return LoadText(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				if (type.IsAbstract || type == typeof(ScriptableObject)) return null;
				return LoadScriptableObject(path, type);
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject prefab = LoadPrefabFile(path, name);
				if (prefab != null) return type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
			}
			if (type == typeof(GameObject)) return ApplyFolderDefault(path, PrefabPlaceholders.CreatePrefab(name, null), null);
			if (typeof(Component).IsAssignableFrom(type)) {
				if (!PrefabPlaceholders.CanAdd(type)) return null;
				return ApplyFolderDefault(path, PrefabPlaceholders.CreatePrefab(name, type), null).GetComponent(type);
			}
			if (type == typeof(Object)) {
				if (FindFile(path, null) != null) return LoadText(path);
				// A "_default.asset" file in the folder, {"type": "TypeName"}, names the type of the art kept there (atlases...):
				// such an asset, never shipped, loads as a blank asset of that type.
				string folder = path.Trim('/');
				JObject assetDefault = FolderDefault(folder.Substring(0, Math.Max(0, folder.LastIndexOf('/'))), ".asset");
				Type art = assetDefault != null ? FindType((string)assetDefault["type"]) : null;
				if (art != null) return PrefabPlaceholders.BlankAsset(art, name, 0, new HashSet<Type>());
				return PrefabPlaceholders.CreatePrefab(name, null);
			}
			if (!typeof(Object).IsAssignableFrom(type)) return null;
			return PrefabPlaceholders.BlankAsset(type, name, 0, new HashSet<Type>());
		}

		static TextAsset LoadText(string path)
		{
			string file = FindFile(path, null);
			if (file == null) return null;
			TextAsset t = new TextAsset(File.ReadAllBytes(file));
			t.name = LastSegment(path);
			return t;
		}

		static Object LoadScriptableObject(string path, Type type)
		{
			string file = FindFile(path, ".json");
			if (file == null) return null;
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = LastSegment(path);
			PopulateFromJson(so, File.ReadAllText(file));
			PrefabPlaceholders.Fill(so, type, null, 0, new HashSet<Type>(), false);
			ISerializationCallbackReceiver rcv = so as ISerializationCallbackReceiver;
			if (rcv != null) rcv.OnAfterDeserialize();
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
			return so;
		}

		/// <summary>Fills the serialized fields of target from JSON by field name (nested plain classes, lists, arrays, enums by name or number).
		/// A string given for an engine object field is loaded as a resource path.</summary>
		internal static void PopulateFromJson(object target, string json)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.ContractResolver = new UnityFieldResolver();
			settings.Converters.Add(new ObjectReferenceConverter());
			settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
			JsonConvert.PopulateObject(json, target, settings);
		}

		sealed class UnityFieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (typeof(Object).IsAssignableFrom(objectType) || Serialization.IsPlainSerializableClass(objectType)
					|| (objectType.IsValueType && Serialization.IsMarkedSerializable(objectType) && !objectType.IsPrimitive)) {
					return new List<MemberInfo>(Serialization.SerializedFields(objectType).ConvertAll(f => (MemberInfo)f));
				}
				return base.GetSerializableMembers(objectType);
			}

			// A nested serializable class hears OnAfterDeserialize too, as in the engine (engine objects are told by their loader).
			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType) && !typeof(Object).IsAssignableFrom(objectType)) {
					contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return contract;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				if (member is FieldInfo) {
					p.Readable = true;
					p.Writable = true;
				}
				return p;
			}
		}

		/// <summary>Engine object fields in JSON: a string is a resource path; a scriptable object may also be written inline.</summary>
		sealed class ObjectReferenceConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override bool CanWrite { get { return false; } }

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.String) return Load((string)reader.Value, objectType);
				if (reader.TokenType == JsonToken.StartObject && typeof(ScriptableObject).IsAssignableFrom(objectType) && !objectType.IsAbstract) {
					ScriptableObject so = (ScriptableObject)Activator.CreateInstance(objectType, true);
					serializer.Populate(reader, so);
					PrefabPlaceholders.Fill(so, objectType, null, 0, new HashSet<Type>(), false);
					ISerializationCallbackReceiver rcv = so as ISerializationCallbackReceiver;
					if (rcv != null) rcv.OnAfterDeserialize();
					return so;
				}
				reader.Skip();
				return null;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) result.Add((T)o);
			return result.ToArray();
		}

		/// <summary>Every data file under the folder (and its subfolders) loaded as the asked type; art and prefabs are never shipped.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> result = new List<Object>();
			string folder = ResolveFolder(path.Trim('/'));
			if (folder == null) {
				if (FindFile(path, null) != null) {
					Object single = Load(path, systemTypeInstance);
					if (single != null && systemTypeInstance.IsInstanceOfType(single)) result.Add(single);
				}
				return result.ToArray();
			}
			bool data = systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance);
			if (!data) return result.ToArray();
			List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			HashSet<string> seen = new HashSet<string>();
			foreach (string f in files) {
				if (f.EndsWith(".meta", StringComparison.Ordinal)) continue;
				string rel = Path.GetRelativePath(RootPath, f).Replace(Path.DirectorySeparatorChar, '/');
				string dir = Path.GetDirectoryName(rel);
				string resPath = (string.IsNullOrEmpty(dir) ? "" : dir.Replace(Path.DirectorySeparatorChar, '/') + "/") + Path.GetFileNameWithoutExtension(f);
				if (!seen.Add(resPath)) continue;
				Object o = Load(resPath, systemTypeInstance == typeof(Object) ? typeof(TextAsset) : systemTypeInstance);
				if (o != null) result.Add(o);
			}
			return result.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation(true);
		}
	}
}
