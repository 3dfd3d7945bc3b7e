// Stands in for Unity's UnityEngine.Camera: projection settings kept, and plain perspective/orthographic projection math from the camera's transform; Render draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		float? m_Aspect;

		public int pixelWidth { get { return (int)(targetTexture != null ? targetTexture.width * rect.width : Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(targetTexture != null ? targetTexture.height * rect.height : Screen.height * rect.height); } }
		public Rect pixelRect { get { return new Rect(rect.x * pixelWidth, rect.y * pixelHeight, pixelWidth, pixelHeight); } }

		/// <summary>Width over height of the target, unless set.</summary>
		public float aspect {
			get { return m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		/// <summary>Enabled cameras on active objects.</summary>
		public static Camera[] allCameras {
			get {
				List<Camera> list = new List<Camera>();
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) list.Add(c);
				return list.ToArray();
			}
		}

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main {
			get {
				Camera[] cams = allCameras;
				foreach (Camera c in cams) if (c.gameObject.tag == "MainCamera") return c;
				// Unlike Unity, whose Camera.main is null when no enabled camera is tagged
				// MainCamera, this falls back to the first enabled camera.
				return cams.Length > 0 ? cams[0] : null;
			}
		}

		/// <summary>Nothing is drawn here.</summary>
		public void Render() { }

		#region Projection

		float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		/// <summary>A world point in the camera's local space (x right, y up, z forward), ignoring scale.</summary>
		Vector3 ToCameraSpace(Vector3 world) {
			return Quaternion.Inverse(transform.rotation) * (world - transform.position);
		}

		Vector3 FromCameraSpace(Vector3 local) {
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = ToCameraSpace(position);
			if (orthographic) {
				return new Vector3(0.5f + p.x / (orthographicSize * aspect * 2f), 0.5f + p.y / (orthographicSize * 2f), p.z);
			}
			float z = Mathf.Approximately(p.z, 0f) ? 1e-5f : p.z;
			float halfH = TanHalfFov;
			return new Vector3(0.5f + p.x / (z * halfH * aspect) * 0.5f, 0.5f + p.y / (z * halfH) * 0.5f, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float x = (position.x - 0.5f) * 2f;
			float y = (position.y - 0.5f) * 2f;
			if (orthographic) {
				return FromCameraSpace(new Vector3(x * orthographicSize * aspect, y * orthographicSize, position.z));
			}
			float halfH = TanHalfFov;
			return FromCameraSpace(new Vector3(x * halfH * aspect * position.z, y * halfH * position.z, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position) {
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position) {
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		/// <summary>A ray from the near plane through the viewport point.</summary>
		public Ray ViewportPointToRay(Vector3 position) {
			float x = (position.x - 0.5f) * 2f;
			float y = (position.y - 0.5f) * 2f;
			if (orthographic) {
				Vector3 origin = FromCameraSpace(new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane));
				return new Ray(origin, transform.rotation * Vector3.forward);
			}
			float halfH = TanHalfFov;
			Vector3 dirLocal = new Vector3(x * halfH * aspect, y * halfH, 1f);
			Vector3 near = FromCameraSpace(dirLocal * nearClipPlane);
			return new Ray(near, transform.rotation * dirLocal);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		#endregion
	}
}
