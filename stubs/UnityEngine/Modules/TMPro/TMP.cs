// Stands in for TextMesh Pro (namespace TMPro): TMP_Text/TextMeshProUGUI hold their text, and the link table is read from the <link="id">text</link> tags in it; no glyphs are laid out, so no screen point is over a link.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public struct TMP_LinkInfo
	{
		public TMP_Text textComponent;
		public int hashCode;
		public int linkIdLength;
		public int linkTextLength;
		internal string linkID;
		internal string linkText;

		public string GetLinkID() { return linkID ?? string.Empty; }
		public string GetLinkText() { return linkText ?? string.Empty; }
	}

	public class TMP_TextInfo
	{
		public TMP_Text textComponent;
		public int characterCount;
		public int linkCount;
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

		public TMP_TextInfo() { }
		public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		static readonly Regex s_Link = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);
		static readonly Regex s_Tag = new Regex("<[^>]*>");

		[SerializeField] protected string m_text = string.Empty;

		public virtual string text {
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		/// <summary>The links of the current text, in order, with their ids and visible text.</summary>
		public TMP_TextInfo textInfo {
			get {
				TMP_TextInfo info = new TMP_TextInfo(this);
				List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
				foreach (Match m in s_Link.Matches(m_text)) {
					TMP_LinkInfo link = new TMP_LinkInfo();
					link.textComponent = this;
					link.linkID = m.Groups[1].Value;
					link.linkText = s_Tag.Replace(m.Groups[2].Value, string.Empty);
					link.hashCode = link.linkID.GetHashCode();
					link.linkIdLength = link.linkID.Length;
					link.linkTextLength = link.linkText.Length;
					links.Add(link);
				}
				info.linkInfo = links.ToArray();
				info.linkCount = links.Count;
				info.characterCount = s_Tag.Replace(m_text, string.Empty).Length;
				return info;
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public static class TMP_TextUtilities
	{
		/// <summary>The index of the link under the point; no text is laid out here, so none (-1).</summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
	}
}
