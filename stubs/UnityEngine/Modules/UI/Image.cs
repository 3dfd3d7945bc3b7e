// Stands in for Unity's UnityEngine.UI.Image: sprite and fill state, no drawing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		/// <summary>Kept between 0 and 1, as Unity does.</summary>
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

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

		public override void SetNativeSize() {
			if (m_Texture == null || rectTransform == null) return;
			rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
		}
	}
}
