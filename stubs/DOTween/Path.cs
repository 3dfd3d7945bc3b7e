// Stand-in for DOTween's DG.Tweening.Plugins.Core.PathCore.Path: the waypoints of a path tween.
// Whatever the PathType, the stand-in moves along the waypoints in straight lines at an even speed.
using System;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
	public class Path
	{
		public PathType type;
		public Vector3[] wps;
		public float length;

		internal Path(PathType type, Vector3[] waypoints)
		{
			this.type = type;
			wps = waypoints;
			length = 0;
			for (int i = 1; i < wps.Length; i++) length += Distance(wps[i - 1], wps[i]);
		}

		static float Distance(Vector3 a, Vector3 b)
		{
			float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
			return (float)Math.Sqrt(x * x + y * y + z * z);
		}

		/// <summary>The point at <paramref name="perc"/> (0..1) of the length of the path.</summary>
		public Vector3 GetPoint(float perc)
		{
			if (wps.Length == 0) return new Vector3(0, 0, 0);
			if (perc >= 1f || length <= 0) return wps[wps.Length - 1];
			if (perc <= 0f) return wps[0];
			float along = perc * length;
			for (int i = 1; i < wps.Length; i++) {
				float seg = Distance(wps[i - 1], wps[i]);
				if (along <= seg && seg > 0) {
					float f = along / seg;
					Vector3 a = wps[i - 1], b = wps[i];
					return new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
				}
				along -= seg;
			}
			return wps[wps.Length - 1];
		}
	}
}
