// Stands in for Unity's UnityEngine.UI.Text: text, font size and line spacing; preferred sizes are estimated from the text, no glyphs are laid out.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;

		public virtual string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		/// <summary>Width of the longest line, at about half the font size a character.</summary>
		public virtual float preferredWidth {
			get {
				float widest = 0f;
				foreach (string line in StripTags(m_Text).Split('\n'))
					widest = Mathf.Max(widest, line.Length * m_FontSize * 0.5f);
				return widest;
			}
		}

		static string StripTags(string s) {
			return s == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", string.Empty);
		}
	}
}
