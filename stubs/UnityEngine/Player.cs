// Stand-in for the Unity engine (UnityEngine.CoreModule): simulated time, and Player, the stand-in's own frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Game time is simulated: every frame advances it by Player.FrameTime, scaled by timeScale.
	public static class Time
	{
		internal static double now, unscaledNow, fixedNow;
		internal static float delta = Player.FrameTime, unscaledDelta = Player.FrameTime;
		internal static bool inFixed;
		static float m_TimeScale = 1f;

		public static float time { get { return (float)(inFixed ? fixedNow : now); } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
		public static float fixedDeltaTime { get { return Player.FrameTime; } }
		public static float unscaledTime { get { return (float)unscaledNow; } }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float timeScale { get { return m_TimeScale; } set { m_TimeScale = Math.Max(0f, value); } }
	}

	// Plays the Unity player's part: the host and the tests step frames with it.
	public static class Player
	{
		// Game seconds per frame (unscaled); also the fixed time step.
		public const float FrameTime = 0.02f;
		const double Step_ = 0.02;

		internal static int frameCount;
		internal static bool inFrame;
		internal static readonly List<Object> pendingDestroy = new List<Object>();

		// One frame: Start of new scripts, FixedUpdate (once per fixed step due), Start of scripts made
		// there, Update, Invokes and coroutines due, LateUpdate, end-of-frame coroutines, then the
		// objects destroyed during the frame go.
		public static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("Player.Frame called inside a frame.");
			inFrame = true;
			try
			{
				frameCount++;
				Time.unscaledDelta = FrameTime;
				Time.unscaledNow += Step_;
				Time.delta = FrameTime * Time.timeScale;
				Time.now += Step_ * Time.timeScale;
				RunStarts();
				while (Time.fixedNow + Step_ <= Time.now + 1e-9)
				{
					Time.fixedNow += Step_;
					Time.inFixed = true;
					Broadcast(m => m.fixedUpdate);
					Time.inFixed = false;
				}
				RunStarts();
				Broadcast(m => m.update);
				MonoBehaviour.RunInvokes();
				Coroutine.Resume(Coroutine.Phase.Update);
				Broadcast(m => m.lateUpdate);
				Coroutine.Resume(Coroutine.Phase.EndOfFrame);
				while (pendingDestroy.Count > 0)
				{
					Object o = pendingDestroy[0];
					pendingDestroy.RemoveAt(0);
					if (!o.destroyed) o.DestroyNow();
				}
			}
			finally
			{
				Time.inFixed = false;
				inFrame = false;
			}
		}

		// Runs frames for that many game seconds (unscaled).
		public static void Step(float seconds)
		{
			int frames = (int)Math.Ceiling(Math.Round(seconds / Step_, 4));
			for (int i = 0; i < frames; i++) Frame();
		}

		// OnApplicationPause(paused) to every script on an active object.
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
				if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Call(mb.messages.pause, paused);
		}

		// OnApplicationQuit to every script on an active object, then the saved values are written.
		public static void Quit()
		{
			foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
				if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Call(mb.messages.quit);
			PlayerPrefs.Save();
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
				if (!mb.started && mb.onEnabled && !mb.destroyed) mb.RunStart();
		}

		static void Broadcast(Func<MonoBehaviour.Messages, System.Reflection.MethodInfo> message)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
			{
				System.Reflection.MethodInfo m = message(mb.messages);
				if (m != null && mb.started && mb.onEnabled && !mb.destroyed) mb.Call(m);
			}
		}
	}
}
