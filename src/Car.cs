/*
 * Holds the inspector-set data for one car: its identity, unlock level, paint options, five spec
 * ratings with their multipliers, and how it is sold. The car's own fields use obscured types,
 * while the nested Paint entries keep plain strings and bools.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Car : MonoBehaviour {
	[Header ("General")]
	public ObscuredString ID;
	public int sortValue;
	public ObscuredString title;
	public ObscuredInt unlockLevel;

	[Header ("Paint")]
	[SerializeField]
	public Car.Paint[] availablePaints;

	[Header ("Specs")]
	public ObscuredInt steer;
	public ObscuredInt suspensions;
	public ObscuredInt acceleration;
	public ObscuredInt brake;
	public ObscuredInt speed;

	[Header ("Performance multipliers")]
	public ObscuredFloat steerMultiplier;
	public ObscuredFloat suspMultiplier;
	public ObscuredFloat accelMultiplier;
	public ObscuredFloat brakeMultiplier;
	public ObscuredFloat speedMultiplier;
	public ObscuredFloat repairMultiplier;

	[Header ("Value")]
	public Car.BuyMode buyMode;
	public ObscuredString price;
	public ObscuredString purchaseId;
	public ObscuredBool exclusive;
	public ObscuredBool hidden;

	#region Extended classes

	[Serializable]
	public class Paint {
		[Header ("General")]
		public string ID;
		public string paintName;

		public Material paintMaterial;

		[Header ("Colors")]
		public Color mainColor;
		public Color secondaryColor;

		[Header ("Value")]
		public Car.BuyMode buyMode;
		public string price;
		public bool exclusive;
		public bool hidden;
	}

	/// <summary>
	/// Shared by cars and paints; Gift is the first member, so an unset buy mode reads as Gift.
	/// </summary>
	public enum BuyMode {
		Gift,
		Coins,
		Cash,
		iAP
	}

	#endregion
}
