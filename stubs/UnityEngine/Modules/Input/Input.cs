// Stands in for Unity's UnityEngine.Input: there is no touch screen, mouse or keyboard here, so no button or key is ever down, and there are no touches unless a test sets them (SetTouches).
namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
		public int tapCount { get; set; }
	}

	public static class Input
	{
		static Touch[] s_Touches = new Touch[0];

		public static int touchCount { get { return s_Touches.Length; } }

		public static Touch GetTouch(int index) { return s_Touches[index]; }

		/// <summary>The mouse position in screen pixels; a test may set it.</summary>
		public static Vector3 mousePosition { get; set; }

		/// <summary>The device orientation; unknown here (no device sensor) unless a test sets it.</summary>
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Unknown;

		public static bool GetMouseButton(int button) { return false; }

		public static bool GetKeyUp(KeyCode key) { return false; }

		/// <summary>For tests: the touches seen from now on (none when called without any).</summary>
		public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

	public sealed class TouchScreenKeyboard
	{
		/// <summary>No on-screen keyboard here.</summary>
		public static bool visible { get { return false; } }
	}
}
