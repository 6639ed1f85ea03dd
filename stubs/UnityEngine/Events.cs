// Stand-in for the Unity engine (UnityEngine.Events): listener lists that Invoke calls in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<UnityAction> listeners = new List<UnityAction>();

		public void RemoveAllListeners() { listeners.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }

		// A listener may change the list while it runs: call a copy.
		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}
}
