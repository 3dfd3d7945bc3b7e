// Stands in for Unity's immediate-mode GUI pieces the code names (GUIContent, GUILayout options); no GUI is drawn.
namespace UnityEngine
{
	public class GUIContent
	{
		public GUIContent() { text = string.Empty; }
		public GUIContent(string text) { this.text = text; }

		public string text { get; set; }
	}

	public sealed class GUILayoutOption
	{
		internal enum Type { fixedWidth, fixedHeight }

		internal readonly Type type;
		internal readonly object value;

		internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
	}
}
