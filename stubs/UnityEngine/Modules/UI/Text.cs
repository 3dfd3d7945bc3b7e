// Stands in for Unity's UnityEngine.UI.Text: text, font size and line spacing; preferred sizes are estimated from the text, no glyphs are laid out.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] float m_LineSpacing = 1f;

		public virtual string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }

		/// <summary>Width of the longest line, at about half the font size a character.</summary>
		public virtual float preferredWidth {
			get {
				float widest = 0f;
				foreach (string line in StripTags(m_Text).Split('\n'))
					widest = Mathf.Max(widest, line.Length * m_FontSize * 0.5f);
				return widest;
			}
		}

		/// <summary>Height of the lines at the font size and line spacing.</summary>
		public virtual float preferredHeight {
			get {
				if (string.IsNullOrEmpty(m_Text)) return 0f;
				return StripTags(m_Text).Split('\n').Length * m_FontSize * m_LineSpacing;
			}
		}

		static string StripTags(string s) {
			return s == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", string.Empty);
		}
	}
}
