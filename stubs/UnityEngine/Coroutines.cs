// Stand-in for the Unity engine (UnityEngine.CoreModule): coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class WaitForEndOfFrame { }

	// Waits while keepWaiting is true; checked once a frame, after Update.
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly double until;
		public WaitForSecondsRealtime(float time) { until = Time.unscaledNow + time; }
		public override bool keepWaiting { get { return Time.unscaledNow < until; } }
	}

	public class AsyncOperation
	{
		internal AsyncOperation(bool done) { isDone = done; }
		public bool isDone { get; internal set; }
	}

	// A running coroutine. It runs at once up to its first yield, then in the frame loop: null after
	// Update of the next frame, WaitForEndOfFrame after LateUpdate, a CustomYieldInstruction (WWW,
	// WaitForSecondsRealtime) or AsyncOperation once done; a nested IEnumerator runs inside it at once,
	// a Coroutine is waited for. It stops when its object is deactivated or destroyed.
	public sealed class Coroutine
	{
		internal enum Phase { Update, EndOfFrame }
		enum Wait { Frame, EndOfFrame, Until, Routine }

		static readonly List<Coroutine> running = new List<Coroutine>();

		internal readonly MonoBehaviour owner;
		internal readonly string method;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		bool done;
		Wait wait;
		int frame;
		object target;
		List<Coroutine> waiters;

		Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			this.owner = owner;
			this.method = method;
			stack.Push(routine);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started because the routine is null.");
				return null;
			}
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, method);
			running.Add(c);
			c.Step();
			return c;
		}

		// Runs until the next yield that waits.
		void Step()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				target = null;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Finish(); return; }
					continue;
				}
				object y = top.Current;
				frame = Player.frameCount;
				if (y is CustomYieldInstruction || y is AsyncOperation) { wait = Wait.Until; target = y; return; }
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				if (y is Coroutine other)
				{
					if (other.done) continue;
					wait = Wait.Routine;
					target = other;
					(other.waiters ?? (other.waiters = new List<Coroutine>())).Add(this);
					return;
				}
				wait = y is WaitForEndOfFrame ? Wait.EndOfFrame : Wait.Frame;
				return;
			}
		}

		// Done: whoever waits for it goes on at once.
		void Finish()
		{
			done = true;
			running.Remove(this);
			if (waiters == null) return;
			foreach (Coroutine w in waiters)
				if (!w.done && w.target == this) w.Step();
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && match(c))
				{
					c.done = true;
					running.Remove(c);
				}
		}

		internal static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

		bool Ready()
		{
			if (target is AsyncOperation op) return op.isDone;
			try { return !((CustomYieldInstruction)target).keepWaiting; }
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish();
				return false;
			}
		}

		// Goes on with the coroutines that are due in this phase of the frame.
		internal static void Resume(Phase phase)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				bool later = c.frame < Player.frameCount, due;
				switch (c.wait)
				{
					case Wait.Frame: due = phase == Phase.Update && later; break;
					case Wait.EndOfFrame: due = phase == Phase.EndOfFrame; break;
					case Wait.Until: due = phase == Phase.Update && later && c.Ready(); break;
					default: due = false; break;
				}
				if (due) c.Step();
			}
		}
	}
}
