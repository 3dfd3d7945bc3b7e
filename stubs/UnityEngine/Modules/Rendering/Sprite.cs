// Stands in for Unity's UnityEngine.Sprite: the texture, rect, pivot and bounds of a sprite (no atlas data).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit = 100f;

		/// <summary>A blank sprite (what Resources gives for a sprite path).</summary>
		public Sprite() { m_Rect = new Rect(0f, 0f, 0f, 0f); m_Pivot = Vector2.zero; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

		/// <summary>The pivot is given relative to the rect (0..1) and kept in pixels, as Unity does.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			return s;
		}

		public Rect rect { get { return m_Rect; } }
	}
}
