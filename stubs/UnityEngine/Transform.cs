// Stand-in for the Unity engine (UnityEngine.CoreModule): Transform (hierarchy, positions, rotations, scales) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		// Hierarchy

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }

		public Transform root
		{
			get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent)) return;
			for (Transform t = parent; t != null; t = t.m_Parent)
				if (t == this) { Debug.LogError("SetParent: '" + name + "' cannot be a child of its own child."); return; }
			GameObject go = m_GameObject;
			bool was = go.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (m_Parent != null) m_Parent.children.Remove(this);
			m_Parent = parent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (go.activeInHierarchy != was) go.Propagate(!was);
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// Path of child names ("a/b"), inactive children included; a placeholder makes what it lacks.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null)
				{
					if (!t.m_GameObject.isPlaceholder) return null;
					next = Placeholder.Child(t.m_GameObject, part).transform;
				}
				t = next;
			}
			return t;
		}

		public Transform GetChild(int index)
		{
			if (index >= 0 && m_GameObject.isPlaceholder)
				while (children.Count <= index) Placeholder.Child(m_GameObject, "GameObject");
			if (index < 0 || index >= children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
			return children[index];
		}

		// Over a copy of the children, so the loop may reparent or destroy them.
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null); }

		public void SetAsFirstSibling() { Move(0); }
		public void SetAsLastSibling() { Move(-1); }

		void Move(int index)
		{
			// A root transform keeps its place here; Unity reorders it among the scene's root
			// objects.
			if (m_Parent == null) return;
			m_Parent.children.Remove(this);
			if (index < 0) m_Parent.children.Add(this);
			else m_Parent.children.Insert(index, this);
		}

		// Positions, rotations, scales

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		/// <summary>
		/// Write-only here, though Unity's localRotation can also be read; the value is normalized
		/// on the way in.
		/// </summary>
		public Quaternion localRotation { set { m_LocalRotation = Quaternion.Normalize(value); } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
			set { m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}

		// Scale in the world, ignoring skew (as Unity's lossyScale).
		internal Vector3 lossyScale { get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; } }

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent != null ? m_Parent.TransformPoint(w) : w;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
			l = Quaternion.Inverse(m_LocalRotation) * (l - m_LocalPosition);
			return new Vector3(Div(l.x, m_LocalScale.x), Div(l.y, m_LocalScale.y), Div(l.z, m_LocalScale.z));
		}

		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void LookAt(Transform target) { LookAt(target.position); }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		internal virtual void CopyPose(Transform source)
		{
			m_LocalPosition = source.m_LocalPosition;
			m_LocalRotation = source.m_LocalRotation;
			m_LocalScale = source.m_LocalScale;
		}

		internal override void DestroyNow()
		{
			if (!m_GameObject.destroyed) Debug.LogError("Destroying the transform component is not allowed.");
		}
	}

	// Anchors and pivot sit at the centre, so the anchored position is the local position.
	public sealed class RectTransform : Transform
	{
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		internal RectTransform() { }

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Rect rect { get { return new Rect(-m_SizeDelta.x / 2f, -m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y); } }

		// Bottom left, top left, top right, bottom right, in world space.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		internal override void CopyPose(Transform source)
		{
			base.CopyPose(source);
			if (source is RectTransform rt) m_SizeDelta = rt.m_SizeDelta;
		}
	}
}
