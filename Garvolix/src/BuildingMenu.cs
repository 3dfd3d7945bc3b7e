/*
 * Holds the building a menu works on and can switch the fade system on around that building's mesh
 * position. On exit, when a target is set and a nonzero zoom is registered with the cinematic
 * controller, the camera tweens back to that zoom and its tilt over 0.8 seconds, and the
 * registered value is then reset to zero.
 */
using DG.Tweening;
using MsgPack;
using MsgPack.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class BuildingMenu : BaseMenu
{
	protected BuildingController target;

	public virtual BuildingController Target
	{
		get
		{
			return target;
		}
		set
		{
			target = value;
		}
	}

	protected void EnableFadingMode()
	{
		FadeModeSystem.Instance.EnableFadeSystem(target.MeshInfo.transform.position);
	}

	protected void DisableFadingMode()
	{
		FadeModeSystem.Instance.DisableFadeSystem();
	}

	public override void ExitMenu()
	{
		base.ExitMenu();
		if (Target != null)
		{
			float registeredZoom = CamCinematicController.Instance.RegisteredZoom;
			// Zero means no zoom was registered, so the camera is left where it is.
			if (registeredZoom != 0f)
			{
				CameraController cameraController = LevelTouchController.Instance.CameraController;
				float tilt = cameraController.TiltForZoom(registeredZoom);
				cameraController.RotateTiltZoomTo(cameraController.Rotation, tilt, registeredZoom, 0.8f, Ease.InOutQuad, null, true);
			}
			CamCinematicController.Instance.RegisteredZoom = 0f;
		}
	}
}
