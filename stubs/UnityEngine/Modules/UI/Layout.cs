// Stands in for Unity's UnityEngine.UI layout pieces the game uses (LayoutElement, and UnityEngine.RectOffset): sizes kept, no layout pass runs.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_PreferredWidth = -1f;

		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
	}
}

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left;
		[SerializeField] int m_Right;
		[SerializeField] int m_Top;
		[SerializeField] int m_Bottom;

		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}
}
