// Stands in for the engine's Transform and RectTransform (hierarchy, stored positions, rectangle layout values).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		internal Transform() { }

		public Vector3 position
		{
			// Only adds the parents' local positions and ignores their scale and rotation, unlike
			// Unity, which applies the parents' rotation and scale. GetWorldCorners inherits this.
			get { Vector3 p = m_parent == null ? default(Vector3) : m_parent.position; return new Vector3(p.x + localPosition.x, p.y + localPosition.y, p.z + localPosition.z); }
			set { Vector3 p = m_parent == null ? default(Vector3) : m_parent.position; localPosition = new Vector3(value.x - p.x, value.y - p.y, value.z - p.z); }
		}

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }
		public bool IsChildOf(Transform parent) { return this == parent || m_parent != null && m_parent.IsChildOf(parent); }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>
		/// Keeping the world position resets only localPosition here, unlike Unity, which also
		/// adjusts rotation and scale to keep them.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 world = position;
			bool wasRoot = m_parent == null;
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = parent;
			if (parent != null)
				parent.m_children.Add(this);
			if (worldPositionStays)
				position = world;
			gameObject.Register();
			gameObject.RefreshActivation();
		}

		public void SetSiblingIndex(int index)
		{
			if (m_parent == null)
				return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(System.Math.Max(0, System.Math.Min(index, m_parent.m_children.Count)), this);
		}

		// Looks a slash path up below this object, inactive children included; a missing part becomes a blank placeholder.
		public Transform FindChild(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = current.m_children.FirstOrDefault(c => c.name == part);
				if (next == null)
				{
					var go = new GameObject(part, false) { m_placeholder = true };
					go.transform.SetParent(current, false);
					next = go.transform;
				}
				current = next;
			}
			return current;
		}

		internal virtual void CopyTo(Transform t)
		{
			t.localPosition = localPosition;
			t.localScale = localScale;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100f, 100f);
		internal Vector2 anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set { SetOffsets(value, offsetMax); }
		}

		public Vector2 offsetMax
		{
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
			set { SetOffsets(offsetMin, value); }
		}

		void SetOffsets(Vector2 min, Vector2 max)
		{
			sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
			anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
		}

		// The size follows the parent's rectangle between the anchors plus sizeDelta.
		public Rect rect
		{
			get
			{
				Rect p = m_parent is RectTransform ? ((RectTransform)m_parent).rect : new Rect(0, 0, 0, 0);
				float w = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x), h = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			Vector3 p = position;
			corners[0] = new Vector3(p.x + r.x, p.y + r.y, p.z);
			corners[1] = new Vector3(p.x + r.x, p.y + r.y + r.height, p.z);
			corners[2] = new Vector3(p.x + r.x + r.width, p.y + r.y + r.height, p.z);
			corners[3] = new Vector3(p.x + r.x + r.width, p.y + r.y, p.z);
		}

		internal override void CopyTo(Transform t)
		{
			base.CopyTo(t);
			var r = (RectTransform)t;
			r.anchorMin = anchorMin;
			r.anchorMax = anchorMax;
			r.pivot = pivot;
			r.sizeDelta = sizeDelta;
		}
	}
}
