// Stand-in for the Unity engine (UnityEngine.CoreModule): GameObject, its components and its activation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		// Every live GameObject, in creation order (scene objects and loaded assets).
		internal static readonly List<GameObject> all = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		readonly Transform m_Transform;
		internal bool m_Active = true;
		// A loaded prefab: not in the scene, so it never comes to life; its copies do.
		internal bool isAsset;
		internal bool dontDestroy;

		// The stand-in's own: a blank object standing for what a scene or prefab would have held.
		// Find/GetChild on it make the missing child, GetComponent on it adds the missing component.
		public bool isPlaceholder;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			// Every GameObject's transform is a RectTransform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			components.Add(m_Transform);
			all.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return m_Active; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = m_Transform.m_Parent;
				return m_Active && (parent != null ? parent.m_GameObject.activeInHierarchy : !isAsset);
			}
		}

		public void SetActive(bool value)
		{
			if (m_Active == value || destroyed) return;
			bool was = activeInHierarchy;
			m_Active = value;
			if (was != activeInHierarchy) Propagate(!was);
		}

		// Awake/OnEnable (or OnDisable) for the hierarchy whose active state just changed, parents first.
		internal void Propagate(bool active)
		{
			foreach (Component c in components.ToArray())
			{
				if (destroyed || activeInHierarchy != active) return;
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					if (active) mb.Wake();
					else mb.Sleep();
				}
			}
			foreach (Transform child in m_Transform.children.ToArray())
				if (child.m_GameObject.m_Active && !child.destroyed) child.m_GameObject.Propagate(active);
		}

		public Component AddComponent(Type componentType) { return Add(componentType, true); }
		public T AddComponent<T>() where T : Component { return (T)Add(typeof(T), true); }

		// Creates the component; with fill, its unwired fields get placeholders and it wakes if active.
		internal Component Add(Type type, bool fill)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent: '" + type.Name + "' cannot be added to '" + name + "'.");
				return null;
			}
			if (fill)
				foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) Add(r.m_Type0, true);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) MonoBehaviour.all.Add(mb);
			if (!fill) return c;
			// Components made while filling another wake after the outermost one, owner first.
			bool nested = Placeholder.depth > 0;
			if (nested && mb != null) Placeholder.pendingWake.Add(mb);
			Placeholder.Fill(c);
			if (nested) return c;
			if (mb != null) mb.WakeIfLive();
			Placeholder.WakePending();
			return c;
		}

		internal static bool CanAdd(Type type) { return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract; }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return isPlaceholder && CanAdd(type) ? Add(type, true) : null;
		}

		public T GetComponent<T>() { return GetComponent(typeof(T)) is T t ? t : default(T); }

		public T GetComponentInChildren<T>()
		{
			Component c = FindInChildren(typeof(T), false);
			if (c == null && isPlaceholder)
			{
				c = FindInChildren(typeof(T), true);
				if (c == null && CanAdd(typeof(T))) c = Add(typeof(T), true);
			}
			return c is T t ? t : default(T);
		}

		Component FindInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			foreach (Transform child in m_Transform.children)
			{
				Component c = child.m_GameObject.FindInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (c is T t) found.Add(t);
			foreach (Transform child in m_Transform.children) child.m_GameObject.CollectInChildren(found, includeInactive);
		}

		// By name (the game passes no paths); active objects only; null when none has it.
		public static GameObject Find(string name)
		{
			foreach (GameObject go in all)
				if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}

		// No object of the scene carries a tag.
		public static GameObject[] FindGameObjectsWithTag(string tag) { return new GameObject[0]; }

		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options); }

		// Messages are not sent to inactive objects; disabled scripts get them.
		void Send(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed && mb.Receive(methodName, value, hasValue)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			Sleep();
			Dispose();
			if (m_Transform.m_Parent != null) m_Transform.m_Parent.children.Remove(m_Transform);
		}

		// OnDisable for every script of the hierarchy first, then OnDestroy, then it leaves the scene.
		void Sleep()
		{
			foreach (Component c in components.ToArray()) if (c is MonoBehaviour mb) mb.Sleep();
			foreach (Transform child in m_Transform.children.ToArray()) child.m_GameObject.Sleep();
		}

		void Dispose()
		{
			foreach (Component c in components.ToArray()) c.Dispose();
			foreach (Transform child in m_Transform.children.ToArray()) child.m_GameObject.Dispose();
			destroyed = true;
			all.Remove(this);
		}

		// A copy of this hierarchy, not yet alive: components are made without fill; fields are copied after.
		internal GameObject CloneTree(Dictionary<Object, Object> map, List<Component> sources)
		{
			GameObject copy = new GameObject(name);
			copy.m_Active = m_Active;
			copy.layer = layer;
			copy.isStatic = isStatic;
			copy.isPlaceholder = isPlaceholder;
			copy.m_Transform.CopyPose(m_Transform);
			map[this] = copy;
			map[m_Transform] = copy.m_Transform;
			foreach (Component c in components)
			{
				if (c == m_Transform) continue;
				Component n = copy.Add(c.GetType(), false);
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				map[c] = n;
				sources.Add(c);
			}
			foreach (Transform child in m_Transform.children)
			{
				GameObject cc = child.m_GameObject.CloneTree(map, sources);
				cc.m_Transform.m_Parent = copy.m_Transform;
				copy.m_Transform.children.Add(cc.m_Transform);
			}
			return copy;
		}
	}
}
