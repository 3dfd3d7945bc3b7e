// Stands in for Unity's UnityEngine.UI.Image: sprite and fill state, no drawing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] bool m_FillClockwise = true;
		[SerializeField] int m_FillOrigin;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
		/// <summary>Kept between 0 and 1, as Unity does.</summary>
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; } }
		public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }

		/// <summary>Sizes the rect to the sprite's rect.</summary>
		public override void SetNativeSize() {
			if (m_Sprite == null || rectTransform == null) return;
			rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }

		public override void SetNativeSize() {
			if (m_Texture == null || rectTransform == null) return;
			rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
		}
	}
}
