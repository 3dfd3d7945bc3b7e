// Stands in for Unity's UnityEngine.SortingLayer: the renderer sorting layers (only "Default" here).
namespace UnityEngine
{
	public struct SortingLayer
	{
		int m_Id;

		public int id { get { return m_Id; } }
		public string name { get { return IDToName(m_Id); } }
		public int value { get { return GetLayerValueFromID(m_Id); } }

		public static SortingLayer[] layers { get { return new[] { new SortingLayer() }; } }

		public static int NameToID(string name) { return name == "Default" ? 0 : -1; }
		public static string IDToName(int id) { return id == 0 ? "Default" : string.Empty; }
		public static int GetLayerValueFromID(int id) { return 0; }
		public static int GetLayerValueFromName(string name) { return 0; }
		public static bool IsValid(int id) { return id == 0; }
	}
}
