// Stands in for Unity's UnityEngine.Gizmos: editor drawing, which does nothing here.
namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
