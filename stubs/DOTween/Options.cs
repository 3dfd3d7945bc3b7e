// Stand-in for DOTween's plugin option structs (DG.Tweening.Plugins.Options), the third type
// argument of TweenerCore.
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
	public struct NoOptions
	{
	}

	/// <summary>
	/// DOTween's FloatOptions also has a snapping flag; this stub has no fields.
	/// </summary>
	public struct FloatOptions
	{
	}

	public struct VectorOptions
	{
		public AxisConstraint axisConstraint;
	}

	public struct ColorOptions
	{
		public bool alphaOnly;
	}

	public struct QuaternionOptions
	{
		public RotateMode rotateMode;
	}

	public struct PathOptions
	{
		public PathMode mode;
		public bool isClosedPath;
		public AxisConstraint lockPositionAxis;
		public AxisConstraint lockRotationAxis;
		public float lookAhead;
		public bool hasLookAt;
		public Vector3 forward;
		public Vector3 up;
		public bool isLocal;
	}
}
