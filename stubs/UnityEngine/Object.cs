// Stand-in for the Unity engine (UnityEngine.CoreModule): the base of every engine object, with Unity's fake null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Inside a frame the object goes at the end of the frame, as in Unity; between frames at once.
		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			if (Player.inFrame) Player.pendingDestroy.Add(obj);
			else obj.DestroyNow();
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj)) obj.DestroyNow();
		}

		internal virtual void DestroyNow() { destroyed = true; }

		// The root leaves the scene's root objects, as it moves to Unity's DontDestroyOnLoad scene.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component c) go = c.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		// Objects on active GameObjects only.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.all)
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				else foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static Object Instantiate(Object original) { return Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, true, position, rotation); }

		// A deep copy of the GameObject (the game copies nothing else) with its children and components.
		// It is built inactive, so that every field is copied before the copy's Awake and OnEnable run.
		static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> sources = new List<Component>();
			GameObject root = source.CloneTree(map, sources);
			foreach (Component c in sources) Placeholder.CopyFields(c, (Component)map[c], map);
			root.name = source.name + "(Clone)";
			bool active = source.activeSelf;
			root.m_Active = false;
			if (parent != null) root.transform.SetParent(parent, false);
			if (setPose)
			{
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			root.SetActive(active);
			return root;
		}
	}
}
