using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NanoUtils
{
	/// <summary>
	/// The studio's grab-bag of helpers: parsing, vectors and colours, collections, files and JSON,
	/// scene lookups, UI tweens and input. Most are extension methods, so either form works:
	/// Utility.SetZ(v, 0) or v.SetZ(0).
	/// </summary>
	public static class Utility
	{
		#region Constants

		/// <summary>
		/// ISO 3166 codes of the member states of the European Union, upper case.
		/// </summary>
		public static readonly List<string> EU_COUNTRY_CODES = new List<string> {
			"AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE",
			"IT", "LV", "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE"
		};

		/// <summary>
		/// Profile ids start here; smaller numbers are enum values (object types) that some
		/// conditions accept in the same parameter.
		/// </summary>
		private const int FIRST_PROFILE_ID = 10000;

		private const string GREYSCALE_UI_MATERIAL_PATH = "Prefabs/Materials/UIGreyscale";
		private const string UI_SHINE_MASK_MATERIAL_PATH = "Prefabs/Materials/UIShineMask";

		#endregion

		#region Parsing

		/// <summary>
		/// The whole number in the text (invariant culture), or the fallback when the text is null
		/// or not a whole number.
		/// </summary>
		public static int ParseInt(this string text, int fallback = 0)
		{
			int value;
			if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
				return value;
			}
			return fallback;
		}

		/// <summary>
		/// The number in the text with a dot as decimal point, or the fallback.
		/// </summary>
		public static float ParseFloat(this string text, float fallback = 0f)
		{
			float value;
			if (text != null && float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
				return value;
			}
			return fallback;
		}

		/// <summary>
		/// The enum value named by the text (case ignored) or given as its number, or the fallback
		/// when the text names none, or T is not an enum.
		/// </summary>
		public static T EnumFromString<T>(this string text, T fallback)
		{
			if (string.IsNullOrEmpty(text) || !typeof(T).IsEnum) {
				return fallback;
			}

			object value;
			if (Enum.TryParse(typeof(T), text.Trim(), true, out value)) {
				return (T)value;
			}
			return fallback;
		}

		/// <summary>
		/// Same as EnumFromString.
		/// </summary>
		public static T ToEnum<T>(this string text, T fallback)
		{
			return EnumFromString(text, fallback);
		}

		/// <summary>
		/// The colour of an HTML colour text, "#RRGGBB" or "#RRGGBBAA" (the # may be left out), or
		/// white when the text is not one.
		/// </summary>
		public static Color ColorFromHTML(this string html)
		{
			Color color;
			return TryParseHTMLColor(html, out color) ? color : Color.white;
		}

		internal static bool TryParseHTMLColor(string html, out Color color)
		{
			color = Color.white;
			if (string.IsNullOrEmpty(html)) {
				return false;
			}

			string hex = html.StartsWith("#", StringComparison.Ordinal) ? html.Substring(1) : html;
			uint value;
			if ((hex.Length != 6 && hex.Length != 8)
				|| !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) {
				return false;
			}

			if (hex.Length == 6) {
				value = (value << 8) | 0xFF;
			}
			color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
			return true;
		}

		/// <summary>
		/// "BuildingAmount" becomes "Building Amount"; a run of capitals stays together
		/// ("LTVMin" becomes "LTV Min").
		/// </summary>
		public static string SplitPascalCase(string text)
		{
			if (string.IsNullOrEmpty(text)) {
				return text;
			}
			return Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
		}

		public static bool IsValidProfileId(int id)
		{
			return id >= FIRST_PROFILE_ID;
		}

		#endregion

		#region Vectors, rects and colours

		public static Color SetA(this Color color, float a)
		{
			return new Color(color.r, color.g, color.b, a);
		}

		public static Vector3 SetX(this Vector3 vector, float x)
		{
			return new Vector3(x, vector.y, vector.z);
		}

		public static Vector3 SetY(this Vector3 vector, float y)
		{
			return new Vector3(vector.x, y, vector.z);
		}

		public static Vector3 SetZ(this Vector3 vector, float z)
		{
			return new Vector3(vector.x, vector.y, z);
		}

		public static Vector2 SetX(this Vector2 vector, float x)
		{
			return new Vector2(x, vector.y);
		}

		public static Vector2 SetY(this Vector2 vector, float y)
		{
			return new Vector2(vector.x, y);
		}

		/// <summary>
		/// Destroys every child of the transform (at the end of the frame, as Destroy does).
		/// </summary>
		public static void Clear(this Transform transform)
		{
			foreach (Transform child in transform) {
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		public static Vector2 Add(this Vector2 vector, float x, float y)
		{
			return new Vector2(vector.x + x, vector.y + y);
		}

		/// <summary>
		/// The position on the ground plane: (x, z).
		/// </summary>
		public static Vector2 GetXZ(this Vector3 vector)
		{
			return new Vector2(vector.x, vector.z);
		}

		/// <summary>
		/// (y, x), e.g. a size turned by 90 degrees.
		/// </summary>
		public static Vector2 GetSwapped(this Vector2 vector)
		{
			return new Vector2(vector.y, vector.x);
		}

		/// <summary>
		/// Component by component: (a.x * b.x, a.y * b.y).
		/// </summary>
		public static Vector2 GetMultiplied(this Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// Component by component: (a.x / b.x, a.y / b.y).
		/// </summary>
		public static Vector2 GetDivided(this Vector2 a, Vector2 b)
		{
			return new Vector2(a.x / b.x, a.y / b.y);
		}

		/// <summary>
		/// Both components rounded to the nearest whole number.
		/// </summary>
		public static Vector2 RoundToInt(this Vector2 vector)
		{
			return new Vector2(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
		}

		public static float GetDistanceSquared(Vector2 a, Vector2 b)
		{
			return (a - b).sqrMagnitude;
		}

		/// <summary>
		/// The point of the area closest to the given point, keeping the border away from the
		/// edges on each side (e.g. half a building's size, so the whole building fits). When the
		/// area is narrower than two borders the point is its centre on that axis.
		/// </summary>
		public static Vector2 ClosestPointWithBorder(this Rect area, Vector2 point, Vector2 border)
		{
			return new Vector2(ClampWithBorder(point.x, area.xMin, area.xMax, border.x), ClampWithBorder(point.y, area.yMin, area.yMax, border.y));
		}

		private static float ClampWithBorder(float value, float min, float max, float border)
		{
			float low = min + border;
			float high = max - border;
			if (low > high) {
				return (min + max) * 0.5f;
			}
			return Mathf.Clamp(value, low, high);
		}

		/// <summary>
		/// A vector stored as {"x", "y"}; missing components are 0.
		/// </summary>
		public static Vector2 ToVector2(this JSONObject json)
		{
			return new Vector2(JSONComponent(json, "x"), JSONComponent(json, "y"));
		}

		/// <summary>
		/// A rect stored as {"x", "y", "width", "height"}; missing components are 0.
		/// </summary>
		public static Rect ToRect(this JSONObject json)
		{
			return new Rect(JSONComponent(json, "x"), JSONComponent(json, "y"), JSONComponent(json, "width"), JSONComponent(json, "height"));
		}

		private static float JSONComponent(JSONObject json, string name)
		{
			JSONObject field = json.GetField(name);
			if (field == null || !field.IsNumber) {
				return 0f;
			}
			return field.useInt ? field.i : field.n;
		}

		#endregion

		#region Collections

		/// <summary>
		/// The profiles that are of type T, as a list of T.
		/// </summary>
		public static List<T> Cast<T>(this List<Profile> profiles) where T : Profile
		{
			List<T> result = new List<T>();
			foreach (Profile profile in profiles) {
				T typed = profile as T;
				if (typed != null) {
					result.Add(typed);
				}
			}
			return result;
		}

		/// <summary>
		/// A random item (UnityEngine.Random, so a seed set there repeats it); the default value when
		/// the list is empty.
		/// </summary>
		public static T Random<T>(this IList<T> list)
		{
			if (list == null || list.Count == 0) {
				return default(T);
			}
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		/// <summary>
		/// Up to count different items in random order.
		/// </summary>
		public static List<T> Random<T>(this IList<T> list, int count)
		{
			List<T> copy = new List<T>(list);
			Shuffle(copy);
			if (count < copy.Count) {
				copy.RemoveRange(Mathf.Max(count, 0), copy.Count - Mathf.Max(count, 0));
			}
			return copy;
		}

		/// <summary>
		/// Shuffles the list in place (Fisher-Yates).
		/// </summary>
		public static void Shuffle<T>(IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				T temp = list[i];
				list[i] = list[j];
				list[j] = temp;
			}
		}

		/// <summary>
		/// The value under the key, or the fallback when there is none.
		/// </summary>
		public static V SafeGet<K, V>(this Dictionary<K, V> dictionary, K key, V fallback = default(V))
		{
			V value;
			return dictionary.TryGetValue(key, out value) ? value : fallback;
		}

		/// <summary>
		/// Adds the amount to the value under the key, starting from 0 when the key is new.
		/// </summary>
		public static void AddOrIncreaseValue<K>(this Dictionary<K, int> dictionary, K key, int amount)
		{
			int current;
			dictionary.TryGetValue(key, out current);
			dictionary[key] = current + amount;
		}

		#endregion

		#region Files and JSON

		/// <summary>
		/// The text of the file on disk, or an empty string when there is no such file (callers
		/// test the length).
		/// </summary>
		public static string LoadFile(string path)
		{
			if (!File.Exists(path)) {
				return string.Empty;
			}
			return File.ReadAllText(path);
		}

		/// <summary>
		/// The text of a TextAsset in Resources (path without extension), or an empty string when
		/// there is none.
		/// </summary>
		public static string LoadAssetTextFile(string path)
		{
			TextAsset asset = Resources.Load<TextAsset>(path);
			return asset != null ? asset.text : string.Empty;
		}

		/// <summary>
		/// The MD5 of the JSON, printed compactly, followed by the key, as lower-case hex.
		/// </summary>
		public static string GetHash(JSONObject json, string key)
		{
			return GetHash(json.Print(), key);
		}

		/// <summary>
		/// The MD5 of the text followed by the key (UTF-8), as lower-case hex.
		/// </summary>
		public static string GetHash(string text, string key)
		{
			using (MD5 md5 = MD5.Create()) {
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text + key));
				StringBuilder builder = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash) {
					builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
				}
				return builder.ToString();
			}
		}

		/// <summary>
		/// Orders the fields of every object in the tree by key (ordinal), so two trees with the
		/// same content print and compare alike. Array items keep their order.
		/// </summary>
		public static void SortJSON(JSONObject json)
		{
			if (json == null || json.list == null) {
				return;
			}

			if (json.IsObject && json.keys != null) {
				List<int> order = new List<int>();
				for (int i = 0; i < json.keys.Count; i++) {
					order.Add(i);
				}
				List<string> keys = json.keys;
				order.Sort((a, b) => {
					int byKey = string.CompareOrdinal(keys[a], keys[b]);
					return byKey != 0 ? byKey : a.CompareTo(b);
				});

				List<string> sortedKeys = new List<string>();
				List<JSONObject> sortedValues = new List<JSONObject>();
				foreach (int index in order) {
					sortedKeys.Add(json.keys[index]);
					sortedValues.Add(json.list[index]);
				}
				json.keys.Clear();
				json.keys.AddRange(sortedKeys);
				json.list.Clear();
				json.list.AddRange(sortedValues);
			}

			foreach (JSONObject child in json.list) {
				SortJSON(child);
			}
		}

		#endregion

		#region Scene

		public static GameObject FindGameObject(string name)
		{
			return GameObject.Find(name);
		}

		/// <summary>
		/// The first transform with the name under the root (the root included), searched depth
		/// first; null when there is none.
		/// </summary>
		public static Transform FindInSubtree(Transform root, string name)
		{
			if (root.name == name) {
				return root;
			}
			for (int i = 0; i < root.childCount; i++) {
				Transform found = FindInSubtree(root.GetChild(i), name);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Moves every object under the root (the root included) that is on the first layer to the
		/// second one. Objects on other layers stay where they are.
		/// </summary>
		public static void ChangeLayerRecursively(Transform root, string fromLayer, string toLayer)
		{
			int from = LayerMask.NameToLayer(fromLayer);
			int to = LayerMask.NameToLayer(toLayer);
			ChangeLayerRecursively(root, from, to);
		}

		private static void ChangeLayerRecursively(Transform root, int from, int to)
		{
			if (root.gameObject.layer == from) {
				root.gameObject.layer = to;
			}
			for (int i = 0; i < root.childCount; i++) {
				ChangeLayerRecursively(root.GetChild(i), from, to);
			}
		}

		/// <summary>
		/// Every renderer under the object (inactive ones too) that uses the old material uses the
		/// new one instead.
		/// </summary>
		public static void SwapMaterials(GameObject target, Material oldMaterial, Material newMaterial)
		{
			foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true)) {
				Material[] materials = renderer.sharedMaterials;
				bool changed = false;
				for (int i = 0; i < materials.Length; i++) {
					if (materials[i] == oldMaterial) {
						materials[i] = newMaterial;
						changed = true;
					}
				}
				if (changed) {
					renderer.sharedMaterials = materials;
				}
			}
		}

		/// <summary>
		/// True when the animator's controller has a parameter of that name.
		/// </summary>
		public static bool ContainsParam(Animator animator, string paramName)
		{
			foreach (AnimatorControllerParameter parameter in animator.parameters) {
				if (parameter.name == paramName) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs the action on the next frame, as a coroutine of the behaviour (so it does not run if
		/// the behaviour is disabled or destroyed first).
		/// </summary>
		public static Coroutine ExecuteNextFrame(MonoBehaviour behaviour, Action action)
		{
			return behaviour.StartCoroutine(NextFrame(action));
		}

		private static IEnumerator NextFrame(Action action)
		{
			yield return null;
			action();
		}

		#endregion

		#region UI

		private static Material greyscaleUIMaterial;
		private static Material uiShineMaskMaterial;

		/// <summary>
		/// The shared material that draws a UI image in grey (e.g. a button that cannot be used).
		/// </summary>
		public static Material GreyscaleUIMaterial {
			get {
				if (greyscaleUIMaterial == null) {
					greyscaleUIMaterial = Resources.Load<Material>(GREYSCALE_UI_MATERIAL_PATH);
				}
				return greyscaleUIMaterial;
			}
		}

		/// <summary>
		/// The shared material that runs a shine over a UI image (e.g. a button ready to be used).
		/// </summary>
		public static Material UIShineMaskMaterial {
			get {
				if (uiShineMaskMaterial == null) {
					uiShineMaskMaterial = Resources.Load<Material>(UI_SHINE_MASK_MATERIAL_PATH);
				}
				return uiShineMaskMaterial;
			}
		}

		/// <summary>
		/// Scrolls at once so the target sits at the scroll view's origin plus the offset. Only the
		/// axes the view scrolls along move.
		/// </summary>
		public static void SnapTo(ScrollRect scrollRect, RectTransform target, Vector2 offset)
		{
			scrollRect.velocity = Vector2.zero;
			scrollRect.content.anchoredPosition = SnapPosition(scrollRect, target, offset);
		}

		/// <summary>
		/// SnapTo over the duration.
		/// </summary>
		public static Tweener AnimatedSnapTo(ScrollRect scrollRect, RectTransform target, float duration, Vector2 offset)
		{
			scrollRect.velocity = Vector2.zero;
			RectTransform content = scrollRect.content;
			Vector2 start = content.anchoredPosition;
			Vector2 end = SnapPosition(scrollRect, target, offset);
			float progress = 0f;
			return DOTween.To(() => progress, x => {
				progress = x;
				content.anchoredPosition = Vector2.Lerp(start, end, x);
			}, 1f, duration);
		}

		private static Vector2 SnapPosition(ScrollRect scrollRect, RectTransform target, Vector2 offset)
		{
			RectTransform content = scrollRect.content;
			Vector2 contentPosition = scrollRect.transform.InverseTransformPoint(content.position);
			Vector2 targetPosition = scrollRect.transform.InverseTransformPoint(target.position);
			Vector2 position = contentPosition - targetPosition + offset;
			if (!scrollRect.horizontal) {
				position.x = content.anchoredPosition.x;
			}
			if (!scrollRect.vertical) {
				position.y = content.anchoredPosition.y;
			}
			return position;
		}

		/// <summary>
		/// Counts the label from one number to another over the duration, writing each step with the
		/// format (e.g. "{0:n0}").
		/// </summary>
		public static Tweener DOCountInt(Text label, int from, int to, float duration, string format)
		{
			return DOCount(label, from, to, duration, x => string.Format(format, x));
		}

		/// <summary>
		/// Counts the label from one number to another over the duration in the short number form
		/// (NanoText.ToShortNumberString, e.g. "1.5K").
		/// </summary>
		public static Tweener DOCountIntShort(Text label, int from, int to, float duration)
		{
			return DOCount(label, from, to, duration, x => NanoText.ToShortNumberString(x));
		}

		private static Tweener DOCount(Text label, int from, int to, float duration, Func<int, string> text)
		{
			int value = from;
			label.text = text(value);
			return DOTween.To(() => value, x => {
				value = x;
				label.text = text(x);
			}, to, duration);
		}

		#endregion

		#region Input

		/// <summary>
		/// The first touch's position, or the mouse position when nothing touches the screen.
		/// </summary>
		public static Vector2 GetTapOrMousePosition()
		{
			if (Input.touchCount > 0) {
				return Input.GetTouch(0).position;
			}
			return Input.mousePosition;
		}

		/// <summary>
		/// True while the screen is touched or the left mouse button is held.
		/// </summary>
		public static bool IsMouseOrTapDown()
		{
			return Input.touchCount > 0 || Input.GetMouseButton(0);
		}

		#endregion
	}
}
