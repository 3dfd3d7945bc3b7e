// Stands in for Unity's Collider, BoxCollider, Rigidbody and RaycastHit: shapes kept, with ray tests against the collider's own shape (no physics simulation).
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get; set; }

		/// <summary>The world-space box around the shape (a point at the transform for a plain collider).</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>Casts the ray against this collider only; a disabled collider or inactive object is never hit.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			if (!m_Enabled || !gameObject.activeInHierarchy) return false;
			if (!RaycastShape(ray, out hitInfo, maxDistance)) return false;
			hitInfo.m_Collider = this;
			return true;
		}

		internal virtual bool RaycastShape(Ray ray, out RaycastHit hit, float maxDistance) {
			hit = new RaycastHit();
			float d;
			Bounds b = bounds;
			if (b.size == Vector3.zero || !b.IntersectRay(ray, out d) || d > maxDistance) return false;
			hit.distance = d;
			hit.point = ray.GetPoint(d);
			return true;
		}

		/// <summary>The world-space box around a local box.</summary>
		internal Bounds WorldBounds(Vector3 localCenter, Vector3 localSize) {
			Vector3 e = localSize * 0.5f;
			Bounds b = new Bounds(transform.TransformPoint(localCenter), Vector3.zero);
			for (int i = 0; i < 8; i++) {
				Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				b.Encapsulate(transform.TransformPoint(localCenter + corner));
			}
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds { get { return WorldBounds(center, size); } }

		/// <summary>Slab test in the box's local space, so rotated and scaled boxes are exact.</summary>
		internal override bool RaycastShape(Ray ray, out RaycastHit hit, float maxDistance) {
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
			Vector3 far = transform.InverseTransformPoint(ray.GetPoint(1f)) - center;
			Vector3 dir = far - o;
			Vector3 e = size * 0.5f;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int hitAxis = 0;
			for (int a = 0; a < 3; a++) {
				float oa = o[a], da = dir[a], ea = Mathf.Abs(e[a]);
				if (Mathf.Abs(da) < 1e-9f) {
					if (oa < -ea || oa > ea) return false;
					continue;
				}
				float t1 = (-ea - oa) / da, t2 = (ea - oa) / da;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tMin) { tMin = t1; hitAxis = a; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return false;
			}
			if (tMax < 0f) return false;
			// Ray parameter t here is in world distance units, since dir is one world unit of the ray.
			float t = tMin >= 0f ? tMin : tMax;
			if (t > maxDistance) return false;
			hit.distance = t;
			hit.point = ray.GetPoint(t);
			Vector3 n = Vector3.zero;
			n[hitAxis] = dir[hitAxis] > 0f ? -1f : 1f;
			hit.normal = transform.TransformDirection(n);
			return true;
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
	}
}
