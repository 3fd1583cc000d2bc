// Stands in for Unity's Transform and RectTransform: the object tree and plain position/size values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> kids = new List<Transform>();
		[NonSerialized] internal bool lazyHolder;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent
		{
			get
			{
				if (lazyHolder)
				{
					// A placeholder asked for its parent gets a holder of its own (a placeholder too), so the script's object is not taken for it.
					lazyHolder = false;
					GameObject h = new GameObject(name, go.asset) { open = true };
					h.transform.lazyHolder = true;
					Move(parentT, h.transform, GetSiblingIndex());
					Move(h.transform, this, 0);
				}
				return parentT;
			}
			set { SetParent(value); }
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			bool was = go.activeInHierarchy;
			List<Behaviour> live = go.Tree().SelectMany(g => g.comps.OfType<Behaviour>()).Where(b => b.Live).ToList();
			if (parentT == null && p != null) go.sceneData = null;
			if (parentT != null && p == null) go.sceneData = go.Root().sceneData;
			lazyHolder = false;
			Move(p, this, p == null ? 0 : p.kids.Count);
			if (was && !go.activeInHierarchy) foreach (Behaviour b in live) b.Deactivated();
			if (!was && go.activeInHierarchy) Engine.Activate(go);
		}
		internal static void Move(Transform p, Transform t, int index)
		{
			if (t.parentT != null) t.parentT.kids.Remove(t);
			t.parentT = p;
			if (p != null) p.kids.Insert(Math.Min(index, p.kids.Count), t);
		}

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.position + localPosition; }
			set { localPosition = parentT == null ? value : value - parentT.position; }
		}
		public int childCount { get { return kids.Count; } }
		public Transform GetChild(int index)
		{
			while (go.open && index >= kids.Count) new GameObject("Child" + kids.Count) { open = true }.transform.SetParent(this, false);
			return kids[index];
		}
		public Transform Find(string path)
		{
			string[] parts = path.Split('/');
			Transform t = Find(parts, 0);
			if (t != null || !go.open) return t;
			t = this;
			foreach (string n in parts)
			{
				Transform k = t.kids.FirstOrDefault(c => c.name == n);
				if (k == null)
				{
					if (!t.go.open) return null;
					k = new GameObject(n) { open = true }.transform;
					k.SetParent(t, false);
				}
				t = k;
			}
			return t;
		}
		Transform Find(string[] parts, int i)
		{
			if (i == parts.Length) return this;
			foreach (Transform k in kids.ToList())
				if (k.name == parts[i])
				{
					Transform t = k.Find(parts, i + 1);
					if (t != null) return t;
				}
			return null;
		}
		public IEnumerator GetEnumerator() { return kids.ToList().GetEnumerator(); }

		public int GetSiblingIndex() { return parentT == null ? 0 : parentT.kids.IndexOf(this); }
		public void SetSiblingIndex(int index) { if (parentT != null) Move(parentT, this, Math.Max(0, index)); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
		public Vector2 sizeDelta = new Vector2(100, 100);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		Vector2 Stretch { get { RectTransform p = parentT as RectTransform; return p == null ? Vector2.zero : Vector2.Scale(p.rect.size, anchorMax - anchorMin); } }
		public Rect rect
		{
			get
			{
				Vector2 s = sizeDelta + Stretch;
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 s = sizeDelta, st = Stretch;
			if (axis == Axis.Horizontal) s.x = size - st.x; else s.y = size - st.y;
			sizeDelta = s;
		}
	}
}
