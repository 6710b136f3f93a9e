// Stand-in for Unity's physics (UnityEngine): sphere and mesh colliders, Rigidbody, Physics.OverlapSphere and
// Physics.Raycast with layer masks, and the trigger messages. There are no dynamics: bodies move by their transforms.
// The enabled colliders of active objects sit in a uniform grid over the x–z plane, kept up to date from the
// transforms that moved; queries and trigger checks test the candidates at their current place.
// Triggers: each physics step, every collider on or under a Rigidbody is tested against the other colliders (not
// those of the same body); a touching pair where one is a trigger gets OnTriggerEnter, then OnTriggerStay each step,
// then OnTriggerExit when it parts (not when a side is disabled or destroyed), sent to the scripts of both colliders'
// objects and of their bodies' objects, disabled scripts included.
// The storm ring's mesh is absent here: a MeshCollider stands for everything outside the circle in the x–z plane
// around its transform's position with radius lossyScale.x / 2, as StormManager sets the ring's x and z scale to the
// diameter (2 × CurrentRadius). A ray from inside the circle hits its edge (normal toward the centre).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[field: SerializeField] public bool isTrigger { get; set; }
		public bool enabled { get => m_Enabled; set { m_Enabled = value; if (!(go is null)) Physics.Update(this); } }
		internal int query, x0, z0, x1, z1;
		internal bool placed, big;
		internal Rigidbody Body() { for (var t = tr; !(t is null); t = t.p) if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody r) return r; return null; }
		internal bool Usable(int mask) => !destroyed && m_Enabled && ((1 << go.layer) & mask) != 0 && go.activeInHierarchy;
		internal abstract bool Flat(out float x0, out float z0, out float x1, out float z1);
		internal abstract bool Sphere(Vector3 c, float r);
		internal abstract bool Ray(Vector3 o, Vector3 d, float max, ref RaycastHit hit);
		internal static float Max3(Vector3 v) => Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
	}

	public class SphereCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;
		public Vector3 center { get => m_Center; set { m_Center = value; Physics.Moved(tr); } }
		public float radius { get => m_Radius; set { m_Radius = value; Physics.Moved(tr); } }
		internal Vector3 C => tr.TransformPoint(center);
		internal float R => radius * Max3(tr.lossyScale);
		internal override bool Flat(out float x0, out float z0, out float x1, out float z1)
		{
			Vector3 c = C; float r = R;
			x0 = c.x - r; x1 = c.x + r; z0 = c.z - r; z1 = c.z + r;
			return true;
		}
		internal override bool Sphere(Vector3 c, float r) { float s = R + r; return (c - C).sqrMagnitude <= s * s; }
		internal override bool Ray(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
		{
			Vector3 c = C, oc = o - c; float r = R, b = Vector3.Dot(oc, d), q = oc.sqrMagnitude - r * r, disc = b * b - q;
			if (q <= 0 || disc < 0) return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0 || t > max) return false;
			var p = o + d * t;
			hit = new RaycastHit { point = p, normal = (p - c) / r, distance = t, collider = this };
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		Vector3 C => tr.position;
		float R => tr.lossyScale.x / 2;
		internal bool Out(Vector3 p, float r) { float dx = p.x - C.x, dz = p.z - C.z; return Mathf.Sqrt(dx * dx + dz * dz) + r > R; }
		internal override bool Flat(out float x0, out float z0, out float x1, out float z1) { x0 = z0 = x1 = z1 = 0; return false; }
		internal override bool Sphere(Vector3 c, float r) => Out(c, r);
		internal override bool Ray(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
		{
			Vector3 c = C; float R2 = R * R, ox = o.x - c.x, oz = o.z - c.z, a = d.x * d.x + d.z * d.z, b = ox * d.x + oz * d.z, q = ox * ox + oz * oz - R2;
			if (q >= 0 || a < 1e-12f) return false;
			float t = (-b + Mathf.Sqrt(b * b - a * q)) / a;
			if (t > max) return false;
			var p = o + d * t;
			hit = new RaycastHit { point = p, normal = new Vector3(c.x - p.x, 0, c.z - p.z).normalized, distance = t, collider = this };
			return true;
		}
	}

	public class Rigidbody : Component { internal bool listed; }

	// Only named by the scripts' OnCollisionExit(Collision); there are no collisions without dynamics.
	public class Collision { }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider?.transform;
	}

	public static class Physics
	{
		const float Cell = 4, Margin = 1;
		static readonly Dictionary<long, List<Collider>> grid = new Dictionary<long, List<Collider>>();
		static readonly List<Collider> big = new List<Collider>();
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly List<Transform> moved = new List<Transform>();
		static Dictionary<long, (Collider a, Collider b)> pairs = new Dictionary<long, (Collider, Collider)>();
		static int query, minX, minZ, maxX = -1, maxZ = -1;

		static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;
		static int C(float v) => (int)MathF.Floor(v / Cell);

		internal static void Clear() { grid.Clear(); big.Clear(); bodies.Clear(); moved.Clear(); pairs.Clear(); minX = minZ = 0; maxX = maxZ = -1; }

		internal static void Moved(Transform t) { if (!(t is null) && !t.moved) { t.moved = true; moved.Add(t); } }
		internal static void Body(Rigidbody rb) { if (!rb.listed) { rb.listed = true; bodies.Add(rb); } }
		internal static void Update(Collider c) { if (c.Usable(-1)) Place(c); else Remove(c); }

		static void Place(Collider c)
		{
			bool bounded = c.Flat(out var a, out var b, out var d, out var e);
			int x0 = C(a), z0 = C(b), x1 = C(d), z1 = C(e);
			if (!bounded || (long)(x1 - x0 + 1) * (z1 - z0 + 1) > 256)
			{
				if (c.placed && c.big) return;
				Remove(c);
				c.placed = c.big = true;
				big.Add(c);
				return;
			}
			if (c.placed && !c.big && x0 == c.x0 && x1 == c.x1 && z0 == c.z0 && z1 == c.z1) return;
			Remove(c);
			for (int x = x0; x <= x1; x++)
				for (int z = z0; z <= z1; z++)
				{
					if (!grid.TryGetValue(Key(x, z), out var l)) grid[Key(x, z)] = l = new List<Collider>();
					l.Add(c);
				}
			c.placed = true; c.x0 = x0; c.x1 = x1; c.z0 = z0; c.z1 = z1;
			if (maxX < minX) { minX = x0; maxX = x1; minZ = z0; maxZ = z1; }
			else { minX = Math.Min(minX, x0); maxX = Math.Max(maxX, x1); minZ = Math.Min(minZ, z0); maxZ = Math.Max(maxZ, z1); }
		}

		internal static void Remove(Collider c)
		{
			if (!c.placed) return;
			c.placed = false;
			if (c.big) { c.big = false; big.Remove(c); return; }
			for (int x = c.x0; x <= c.x1; x++)
				for (int z = c.z0; z <= c.z1; z++)
				{
					var l = grid[Key(x, z)];
					int i = l.IndexOf(c);
					l[i] = l[l.Count - 1];
					l.RemoveAt(l.Count - 1);
				}
		}

		// Re-places the colliders under the transforms that moved since the last query or step.
		static void Sync()
		{
			for (int i = 0; i < moved.Count; i++)
			{
				var t = moved[i];
				t.moved = false;
				if (!t.destroyed && t.gameObject.activeInHierarchy) Walk(t);
			}
			moved.Clear();
		}
		static void Walk(Transform t)
		{
			foreach (var c in t.gameObject.comps) if (c is Collider col && col.Usable(-1)) Place(col);
			foreach (var k in t.kids) if (k.gameObject.self) Walk(k);
		}

		static List<Collider> Near(float x0, float z0, float x1, float z1)
		{
			query++;
			var r = new List<Collider>();
			foreach (var c in big) if (c.query != query) { c.query = query; r.Add(c); }
			int cx0 = Math.Max(C(x0 - Margin), minX), cx1 = Math.Min(C(x1 + Margin), maxX), cz0 = Math.Max(C(z0 - Margin), minZ), cz1 = Math.Min(C(z1 + Margin), maxZ);
			for (int x = cx0; x <= cx1; x++)
				for (int z = cz0; z <= cz1; z++)
					if (grid.TryGetValue(Key(x, z), out var l))
						foreach (var c in l) if (c.query != query) { c.query = query; r.Add(c); }
			return r;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
		{
			Sync();
			var r = new List<Collider>();
			foreach (var c in Near(position.x - radius, position.z - radius, position.x + radius, position.z + radius))
				if (c.Usable(layerMask) && c.Sphere(position, radius)) r.Add(c);
			return r.ToArray();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			Sync();
			hitInfo = default;
			var d = direction.normalized;
			if (d.sqrMagnitude == 0) return false;
			var e = origin + d * Mathf.Min(maxDistance, 1e6f);
			bool any = false;
			foreach (var c in Near(Mathf.Min(origin.x, e.x), Mathf.Min(origin.z, e.z), Mathf.Max(origin.x, e.x), Mathf.Max(origin.z, e.z)))
			{
				var h = default(RaycastHit);
				if (c.Usable(layerMask) && c.Ray(origin, d, maxDistance, ref h) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
			}
			return any;
		}

		static bool Touch(Collider a, Collider b)
		{
			if (b is SphereCollider s) return a.Sphere(s.C, s.R);
			if (a is SphereCollider t) return b.Sphere(t.C, t.R);
			return false;
		}

		// One physics step: finds the trigger pairs and sends their messages.
		internal static void Simulate()
		{
			Sync();
			var now = new Dictionary<long, (Collider a, Collider b)>();
			for (int i = bodies.Count - 1; i >= 0; i--)
				if (bodies[i].destroyed || !bodies[i].gameObject.activeInHierarchy) { bodies[i].listed = false; bodies.RemoveAt(i); }
			foreach (var rb in bodies)
				foreach (var a in rb.GetComponentsInChildren<Collider>())
				{
					if (!a.Usable(-1) || a.Body() != rb) continue;
					bool bounded = a.Flat(out var x0, out var z0, out var x1, out var z1);
					foreach (var b in bounded ? Near(x0, z0, x1, z1) : Near(minX * Cell, minZ * Cell, (maxX + 1) * Cell, (maxZ + 1) * Cell))
						if (b != a && (a.isTrigger || b.isTrigger) && b.Usable(-1) && b.Body() != rb && Touch(a, b))
							now[a.id < b.id ? Key(a.id, b.id) : Key(b.id, a.id)] = a.id < b.id ? (a, b) : (b, a);
				}
			var old = pairs;
			pairs = now;
			foreach (var kv in now) Fire(old.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter", kv.Value.a, kv.Value.b);
			foreach (var kv in old)
				if (!now.ContainsKey(kv.Key) && kv.Value.a.Usable(-1) && kv.Value.b.Usable(-1)) Fire("OnTriggerExit", kv.Value.a, kv.Value.b);
		}

		static void Fire(string message, Collider a, Collider b) { Tell(a, message, b); Tell(b, message, a); }
		static void Tell(Collider self, string message, Collider other)
		{
			EngineLoop.Message(self.gameObject, message, other);
			var rb = self.Body();
			if (!(rb is null) && rb.gameObject != self.gameObject) EngineLoop.Message(rb.gameObject, message, other);
		}
	}
}
