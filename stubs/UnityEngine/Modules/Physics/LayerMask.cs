// Stands in for Unity's UnityEngine.LayerMask: a fixed layer table (Unity's built-in layers and the game's named layers).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Layers = new string[32];

		static LayerMask() {
			s_Layers[0] = "Default";
			s_Layers[1] = "TransparentFX";
			s_Layers[2] = "Ignore Raycast";
			s_Layers[4] = "Water";
			s_Layers[5] = "UI";
			s_Layers[8] = "Traffic";
			s_Layers[9] = "Fade Mode";
		}

		/// <summary>The layer's index, or -1 for a name not in the table.</summary>
		public static int NameToLayer(string layerName) {
			for (int i = 0; i < s_Layers.Length; i++) if (s_Layers[i] == layerName) return i;
			return -1;
		}
	}
}
