// Stand-in for the Unity engine (UnityEngine.CoreModule): MonoBehaviour, its lifecycle messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// Every live script, in creation order: the frame loop goes through them.
		internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
		static readonly List<Invocation> invokes = new List<Invocation>();

		internal bool awoken, onEnabled, started;
		Messages m_Messages;

		public MonoBehaviour() { }

		internal Messages messages { get { return m_Messages ?? (m_Messages = Messages.Of(GetType())); } }

		public static void print(object message) { Debug.Log(message); }

		// Lifecycle

		// Awake once, then OnEnable when enabled: the script came to life in an active hierarchy.
		internal void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				Call(messages.awake);
			}
			if (m_Enabled && !onEnabled && !destroyed && m_GameObject.activeInHierarchy)
			{
				onEnabled = true;
				Call(messages.onEnable);
			}
		}

		internal void WakeIfLive()
		{
			if (!destroyed && m_GameObject.activeInHierarchy) Wake();
		}

		// The hierarchy went inactive: OnDisable, and its coroutines stop.
		internal void Sleep()
		{
			if (onEnabled)
			{
				onEnabled = false;
				Call(messages.onDisable);
			}
			Coroutine.StopAll(this);
		}

		internal override void EnabledChanged()
		{
			if (m_Enabled) { if (awoken && !destroyed && m_GameObject.activeInHierarchy) Wake(); }
			else if (onEnabled)
			{
				onEnabled = false;
				Call(messages.onDisable);
			}
		}

		internal override void Dispose()
		{
			if (onEnabled)
			{
				onEnabled = false;
				Call(messages.onDisable);
			}
			if (awoken) Call(messages.onDestroy);
			Coroutine.StopAll(this);
			CancelInvoke();
			destroyed = true;
			all.Remove(this);
		}

		// Start before the first Update; an IEnumerator Start runs as a coroutine.
		internal void RunStart()
		{
			started = true;
			if (Call(messages.start) is IEnumerator routine) StartCoroutine(routine);
		}

		// Calls a script method as the engine does: an exception is logged, not thrown on.
		internal object Call(MethodInfo method, params object[] args)
		{
			if (method == null) return null;
			try { return method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		// SendMessage: the method of that name taking the value (or nothing); a returned IEnumerator runs as a coroutine.
		internal bool Receive(string methodName, object value, bool hasValue)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Messages.Named(GetType(), methodName))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) none = none ?? m;
				else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = one ?? m;
			}
			MethodInfo chosen = hasValue ? one ?? none : none ?? one;
			if (chosen == null) return false;
			object result = Call(chosen, chosen.GetParameters().Length == 1 ? new[] { value } : new object[0]);
			if (result is IEnumerator routine) StartCoroutine(routine);
			return true;
		}

		MethodInfo Parameterless(string methodName)
		{
			foreach (MethodInfo m in Messages.Named(GetType(), methodName))
				if (m.GetParameters().Length == 0) return m;
			return null;
		}

		// Coroutines

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Parameterless(methodName);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Coroutine.Start(this, (IEnumerator)Call(m), methodName);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			foreach (MethodInfo m in Messages.Named(GetType(), methodName))
				if (m.GetParameters().Length == 1 && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					return Coroutine.Start(this, (IEnumerator)Call(m, value), methodName);
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		// By name: only the coroutines started by name, as in Unity.
		public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.method == methodName); }
		public void StopAllCoroutines() { Coroutine.StopAll(this); }

		// Invoke, in scaled time; it runs while the script exists, active or not.

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double due, rate;
		}

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			if (Parameterless(methodName) == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			invokes.Add(new Invocation { owner = this, method = methodName, due = Time.now + time, rate = repeatRate });
		}

		public void CancelInvoke() { invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
		public bool IsInvoking(string methodName) { return invokes.Exists(i => i.owner == (object)this && i.method == methodName); }

		internal static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (Time.now + 1e-6 < i.due || !invokes.Contains(i)) continue;
				if (i.rate > 0) i.due += i.rate;
				else invokes.Remove(i);
				if (!i.owner.destroyed) i.owner.Call(i.owner.Parameterless(i.method));
			}
		}

		// The lifecycle methods a script type declares, found once per type (private ones too).
		internal sealed class Messages
		{
			static readonly Dictionary<Type, Messages> byType = new Dictionary<Type, Messages>();
			static readonly Dictionary<(Type, string), List<MethodInfo>> byName = new Dictionary<(Type, string), List<MethodInfo>>();

			public MethodInfo awake, onEnable, start, fixedUpdate, update, lateUpdate, onDisable, onDestroy, pause, quit;

			public static Messages Of(Type type)
			{
				if (byType.TryGetValue(type, out Messages m)) return m;
				m = new Messages {
					awake = Find(type, "Awake", null), onEnable = Find(type, "OnEnable", null), start = Find(type, "Start", null),
					fixedUpdate = Find(type, "FixedUpdate", null), update = Find(type, "Update", null), lateUpdate = Find(type, "LateUpdate", null),
					onDisable = Find(type, "OnDisable", null), onDestroy = Find(type, "OnDestroy", null),
					pause = Find(type, "OnApplicationPause", typeof(bool)), quit = Find(type, "OnApplicationQuit", null) };
				byType[type] = m;
				return m;
			}

			static MethodInfo Find(Type type, string name, Type parameter)
			{
				foreach (MethodInfo m in Named(type, name))
				{
					ParameterInfo[] ps = m.GetParameters();
					if (parameter == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == parameter) return m;
				}
				return null;
			}

			// Instance methods of that name, the most derived first, down to MonoBehaviour; an override or a
			// hiding method shadows the base one.
			public static List<MethodInfo> Named(Type type, string name)
			{
				if (byName.TryGetValue((type, name), out List<MethodInfo> list)) return list;
				list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && !list.Exists(x => Same(x, m))) list.Add(m);
				byName[(type, name)] = list;
				return list;
			}

			static bool Same(MethodInfo a, MethodInfo b)
			{
				ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
				if (pa.Length != pb.Length) return false;
				for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
				return true;
			}
		}
	}
}
