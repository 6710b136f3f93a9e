// Stand-in for Unity's Transform (UnityEngine): the hierarchy with local and world position, rotation and scale,
// sibling order and the usual rotations. Scale is combined per axis (no skew), as the game uses it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform p;
		internal bool moved;
		internal readonly List<Transform> kids = new List<Transform>();

		internal Transform() { }

		public Transform parent { get => p; set => SetParent(value); }
		public Transform root { get { var t = this; while (!(t.p is null)) t = t.p; return t; } }
		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		public Transform Find(string n)
		{
			var t = this;
			foreach (var s in n.Split('/')) if (s.Length > 0 && (t = t.kids.Find(k => k.name == s)) is null) return null;
			return t;
		}

		public Vector3 localPosition { get => lp; set { lp = value; Physics.Moved(this); } }
		public Quaternion localRotation { get => lr; set { lr = value; Physics.Moved(this); } }
		public Vector3 localScale { get => ls; set { ls = value; Physics.Moved(this); } }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 position { get => p is null ? lp : p.TransformPoint(lp); set => localPosition = p is null ? value : p.InverseTransformPoint(value); }
		public Quaternion rotation { get => p is null ? lr : p.rotation * lr; set => localRotation = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => p is null ? ls : Vector3.Scale(p.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 v)
		{
			for (var t = this; !(t is null); t = t.p) v = t.lr * Vector3.Scale(t.ls, v) + t.lp;
			return v;
		}
		public Vector3 InverseTransformPoint(Vector3 v)
		{
			if (!(p is null)) v = p.InverseTransformPoint(v);
			return Div(Quaternion.Inverse(lr) * (v - lp), ls);
		}
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, p)) return;
			for (var t = parent; !(t is null); t = t.p) if (ReferenceEquals(t, this)) return;
			Vector3 wp = position, ws = lossyScale;
			var wr = rotation;
			bool was = gameObject.activeInHierarchy;
			Link(parent);
			if (worldPositionStays) { position = wp; rotation = wr; localScale = parent is null ? ws : Div(ws, parent.lossyScale); }
			if (!(parent is null) && parent.gameObject.asset != gameObject.asset)
			{
				if (parent.gameObject.asset) EngineLoop.Leave(gameObject); else EngineLoop.Enter(gameObject);
			}
			else if (was != gameObject.activeInHierarchy) EngineLoop.Refresh(gameObject);
		}
		internal void Link(Transform np) { p?.kids.Remove(this); p = np; np?.kids.Add(this); Physics.Moved(this); }

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place in this stub, whereas Unity also reorders root
			// objects within the scene.
			if (p is null) return;
			p.kids.Remove(this);
			p.kids.Insert(Math.Clamp(index, 0, p.kids.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void LookAt(Vector3 worldPosition)
		{
			var d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d);
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}
