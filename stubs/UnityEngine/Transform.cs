// Stand-in of UnityEngine's Transform and RectTransform: hierarchy, paths and plain positions
// (world position is the parent's position plus the local one; no rotation or scale applied).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 eulerAngles;

		public Transform parent { get { return parentTransform; } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			bool was = gameObject.activeInHierarchy;
			if (parentTransform == null) Loop.roots.Remove(gameObject); else parentTransform.children.Remove(this);
			parentTransform = p;
			if (p == null) Loop.roots.Add(gameObject); else p.children.Add(this);
			if (worldPositionStays) position = world;
			if (!was && gameObject.activeInHierarchy) Loop.Activated(gameObject);
			if (was && !gameObject.activeInHierarchy) Loop.Deactivated(gameObject);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }
		public Transform GetChild(int index) { return children[index]; }
		public int GetSiblingIndex() { return parentTransform == null ? Loop.roots.IndexOf(gameObject) : parentTransform.children.IndexOf(this); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void SetSiblingIndex(int index)
		{
			// Root objects keep their order in this stub, while Unity's SetSiblingIndex also
			// reorders root objects within the scene.
			if (parentTransform == null) return;
			var list = parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void Rotate(float x, float y, float z) { eulerAngles += new Vector3(x, y, z); }
		public void Rotate(Vector3 axis, float angle) { eulerAngles += axis * angle; }

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;

		// The anchored position is the local position: anchors are not modelled.
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}
}
