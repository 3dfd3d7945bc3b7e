// Stands in for Unity's UnityEngine.Screen: a fixed landscape screen size (1920x1080 unless SetResolution changes it).
namespace UnityEngine
{
	public sealed class Screen
	{
		static int s_Width = 1920;
		static int s_Height = 1080;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
	}
}
