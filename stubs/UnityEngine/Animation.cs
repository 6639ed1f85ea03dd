// Stand-in for the Unity engine (AnimationModule, ParticleSystemModule): animations and particles hold their values and play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	[Serializable]
	public class AnimationCurve { }

	public class AnimationState
	{
		public float normalizedTime { get; set; }
		public float speed { get; set; } = 1f;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public bool playAutomatically { get; set; } = true;

		// A clip named here is there: its state is made on first use.
		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState();
				return s;
			}
		}

		public bool Play() { return true; }
		public void Stop() { }
	}

	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
	}

	public enum ParticleSystemSimulationSpace { Local }

	public class ParticleSystem : Component
	{
		// Nothing reads a start colour back: it is not kept.
		public struct MinMaxGradient
		{
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(); }
		}

		public struct MainModule
		{
			public MinMaxGradient startColor { set { } }
		}

		bool playing;

		public bool isPlaying { get { return playing; } }
		public MainModule main { get { return new MainModule(); } }
		public ParticleSystemSimulationSpace simulationSpace { get; set; }

		public void Emit(int count) { }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
