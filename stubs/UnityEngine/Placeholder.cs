// Stand-in for the Unity engine (UnityEngine.CoreModule): what scenes and prefabs would have wired.
// Scenes and prefabs are not written. When a component is made, each field the Inspector could
// have wired (public or [SerializeField]; not static, readonly, [NonSerialized] or [HideInInspector])
// that is still null gets a blank placeholder, as if the scene held a blank object there. The same
// serialized fields are what Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Placeholder
	{
		internal static int depth;
		internal static readonly List<MonoBehaviour> pendingWake = new List<MonoBehaviour>();
		// The types being filled: a chain of fills that comes back to one of them leaves the field null.
		static readonly List<Type> filling = new List<Type>();
		static readonly Dictionary<(Type, bool), List<FieldInfo>> fieldCache = new Dictionary<(Type, bool), List<FieldInfo>>();
		static readonly Dictionary<Type, List<FieldInfo>> allFieldCache = new Dictionary<Type, List<FieldInfo>>();

		// A blank child of the owner, named after what it stands for, so it activates with the owner.
		internal static GameObject Child(GameObject owner, string name)
		{
			GameObject go = new GameObject(name) { isPlaceholder = true };
			go.transform.SetParent(owner.transform, false);
			return go;
		}

		internal static void Fill(Component c)
		{
			depth++;
			try { FillFields(c, c.gameObject); }
			finally { depth--; }
		}

		internal static void WakePending()
		{
			while (pendingWake.Count > 0)
			{
				MonoBehaviour mb = pendingWake[0];
				pendingWake.RemoveAt(0);
				mb.WakeIfLive();
			}
		}

		static void FillFields(object target, GameObject owner)
		{
			Type type = target.GetType();
			filling.Add(type);
			try
			{
				foreach (FieldInfo f in Fields(type, false))
				{
					object value = f.GetValue(target);
					if (value == null)
					{
						value = Make(f.FieldType, f.Name, owner);
						if (value != null) f.SetValue(target, value);
					}
					// An instance the code made itself is filled too, as the scene's values would land in it.
					else if (IsSerializableClass(f.FieldType) && !filling.Contains(value.GetType())) FillFields(value, owner);
				}
			}
			finally { filling.RemoveAt(filling.Count - 1); }
		}

		static object Make(Type t, string name, GameObject owner)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t == typeof(GameObject)) return Child(owner, name);
			if (typeof(Component).IsAssignableFrom(t))
			{
				if (t.IsAbstract || filling.Contains(t)) return null;
				GameObject go = Child(owner, name);
				return typeof(Transform).IsAssignableFrom(t) ? go.transform : go.Add(t, true);
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				Object asset = (Object)Create(t);
				if (asset != null) asset.name = name;
				return asset;
			}
			if (IsSerializableClass(t) && !filling.Contains(t))
			{
				object o = Create(t);
				if (o != null) FillFields(o, owner);
				return o;
			}
			return null;
		}

		static object Create(Type t)
		{
			if (t.IsAbstract) return null;
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return null; }
		}

		// A [Serializable] class of the game or of a plug-in, which Unity serializes by value.
		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(IEnumerable).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// The serialized fields, from the most derived type down; forCopy adds [HideInInspector] ones.
		static List<FieldInfo> Fields(Type type, bool forCopy)
		{
			if (fieldCache.TryGetValue((type, forCopy), out List<FieldInfo> list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						&& (forCopy || !f.IsDefined(typeof(HideInInspector), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						list.Add(f);
			fieldCache[(type, forCopy)] = list;
			return list;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		// Every instance field of a stand-in component: the engine's own state is copied whole.
		static List<FieldInfo> AllFields(Type type)
		{
			if (allFieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			allFieldCache[type] = list;
			return list;
		}

		// Instantiate: the serialized fields of a game component (the whole state of an engine one),
		// with references into the copied hierarchy sent to the copies.
		internal static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			Type type = source.GetType();
			bool engine = type.Assembly == typeof(Object).Assembly;
			foreach (FieldInfo f in engine ? AllFields(type) : Fields(type, true))
				f.SetValue(copy, Copy(f.GetValue(source), map, 0));
		}

		static object Copy(object value, Dictionary<Object, Object> map, int level)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = value.GetType();
			if (value is Array a && a.Rank == 1)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, level), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)value) r.Add(Copy(e, map, level));
				return r;
			}
			// Unity serializes nested classes by value, ten levels deep at most.
			if (level < 10 && IsSerializableClass(t))
			{
				object r = Create(t);
				if (r == null) return value;
				foreach (FieldInfo f in Fields(t, true)) f.SetValue(r, Copy(f.GetValue(value), map, level + 1));
				return r;
			}
			return value;
		}
	}
}
