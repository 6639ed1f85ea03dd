// Stand-in for the Anti-Cheat Toolkit's obscured types: the values are held plainly, nothing is encrypted.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// This struct, like ObscuredFloat and ObscuredBool below, lacks [Serializable], unlike the
	/// toolkit's types, so Unity keeps no inspector value for such fields and their initializers
	/// stand.
	/// </summary>
	public struct ObscuredInt
	{
		int value;

		public ObscuredInt(int value) { this.value = value; }

		public static implicit operator ObscuredInt(int x) { return new ObscuredInt(x); }
		public static implicit operator int(ObscuredInt x) { return x.value; }
		public static ObscuredInt operator ++(ObscuredInt a) { return new ObscuredInt(a.value + 1); }
		public static ObscuredInt operator --(ObscuredInt a) { return new ObscuredInt(a.value - 1); }

		public override string ToString() { return value.ToString(); }
		public string ToString(string format) { return value.ToString(format); }
	}

	public struct ObscuredFloat
	{
		float value;

		public static implicit operator ObscuredFloat(float x) { return new ObscuredFloat { value = x }; }
		public static implicit operator float(ObscuredFloat x) { return x.value; }

		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredBool
	{
		bool value;

		public ObscuredBool(bool value) { this.value = value; }

		public static implicit operator ObscuredBool(bool x) { return new ObscuredBool(x); }
		public static implicit operator bool(ObscuredBool x) { return x.value; }

		public override string ToString() { return value.ToString(); }
	}

	// Serialized by value, as the toolkit's type is, so an unset scene field reads "".
	[Serializable]
	public class ObscuredString
	{
		[SerializeField] string value;

		ObscuredString() : this("") { }
		ObscuredString(string value) { this.value = value; }

		public static implicit operator ObscuredString(string x) { return x is null ? null : new ObscuredString(x); }
		public static implicit operator string(ObscuredString x) { return x is null ? null : x.value; }

		// Compared by value, as the toolkit does.
		public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }
		public override bool Equals(object obj) { return obj is ObscuredString s && s.value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }

		public override string ToString() { return value; }
	}

	/// <summary>
	/// Unlike the toolkit's type, there is no conversion back to Vector2; only x and y read out.
	/// </summary>
	public struct ObscuredVector2
	{
		Vector2 value;

		public float x { get { return value.x; } set { this.value.x = value; } }
		public float y { get { return value.y; } set { this.value.y = value; } }

		public static implicit operator ObscuredVector2(Vector2 v) { return new ObscuredVector2 { value = v }; }
	}
}

namespace CodeStage.AntiCheat.Detectors
{
	// src imports this namespace and uses none of its detectors.
	static class Unused { }
}
