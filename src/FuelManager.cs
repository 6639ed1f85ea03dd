using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Fuel tanks. A player race uses one tank; each missing tank comes back fuel_refillTime seconds
/// after the one before it, so refills run one by one. Free play makes races free, either timed
/// (user_freePlayTimestamp) or bought for good (user_fuelFreePlay); half time halves the refill
/// time, timed (user_halfTimeTimestamp) or bought for good (user_fuelHalfTime).
/// </summary>
public class FuelManager : MonoBehaviour
{
	// SingletonGameObjectPattern implementation

	#region

	[HideInInspector] public static FuelManager Instance = null;

	static bool _instantiated = false;

	void Awake(){
		if(_instantiated){
			Destroy(gameObject);
			return;
		}
		_instantiated = true;
		Instance = this;

		// A first start begins with full tanks.
		if(ObscuredPrefs.GetInt("user_fuel", -1) < 0)
			ObscuredPrefs.SetInt("user_fuel", ObscuredPrefs.GetInt("fuel_maxQuantity", 10));

		foreach(string t in ObscuredPrefs.GetString("user_fuelRefills").Split('|'))
		{
			int stamp;
			if(int.TryParse(t, out stamp))
				refillTimestamps.Add(stamp);
		}
	}

	#endregion

	// Off is None's other name (no free play): RaceManager reads it as Off, the fuel counter as None.
	public enum FreePlayStatus { None, Off = None, Timed, Unlimited }

	[HideInInspector] public ObscuredInt maxFuelTanks = 10;
	// Timestamps at which the missing tanks come back, earliest first; one per missing tank.
	[HideInInspector] public ArrayList refillTimestamps = new ArrayList();

	void Start()
	{
		RecalculateMaxFuel();
		InvokeRepeating("CheckRefills", 1f, 1f);
	}

	#region Status

	public FreePlayStatus GetFreePlayStatus()
	{
		if(ObscuredPrefs.GetInt("user_fuelFreePlay") == 1)
			return FreePlayStatus.Unlimited;
		if(GetFreePlayingRemainingTime() > 0)
			return FreePlayStatus.Timed;
		return FreePlayStatus.None;
	}

	public float GetFreePlayingRemainingTime()
	{
		return Mathf.Max(0, ObscuredPrefs.GetInt("user_freePlayTimestamp") - TimeManager.Instance.GetTimestamp());
	}

	/// <summary>
	/// A half time bought for good never runs out, so its remaining time is infinite.
	/// </summary>
	public float GetHalfTimeRemainingTime()
	{
		if(ObscuredPrefs.GetInt("user_fuelHalfTime") == 1)
			return float.PositiveInfinity;
		return Mathf.Max(0, ObscuredPrefs.GetInt("user_halfTimeTimestamp") - TimeManager.Instance.GetTimestamp());
	}

	/// <summary>
	/// Seconds until the next tank comes back; 0 with full tanks.
	/// </summary>
	public float GetRemainingTimeToRefill()
	{
		CheckRefills();
		if(refillTimestamps.Count == 0)
			return 0;
		return Mathf.Max(0, (int)refillTimestamps[0] - TimeManager.Instance.GetTimestamp());
	}

	#endregion

	#region Actions

	/// <summary>
	/// Tanks come from the game data: the base quantity plus one pack per XL bought.
	/// </summary>
	public void RecalculateMaxFuel()
	{
		maxFuelTanks = ObscuredPrefs.GetInt("fuel_maxQuantity", 10) + ObscuredPrefs.GetInt("user_fuelPacks") * ObscuredPrefs.GetInt("fuel_maxTanksForPack", 10);
		CheckRefills();
	}

	public void ConsumeFuel()
	{
		if(GetFreePlayStatus() != FreePlayStatus.None)
		{
			GameManager.Instance.Log("Free play: no fuel used.");
			return;
		}
		CheckRefills();
		ObscuredPrefs.SetInt("user_fuel", Mathf.Max(0, ObscuredPrefs.GetInt("user_fuel") - 1));
		CheckRefills();
		GameManager.Instance.Log("Fuel used, " + ObscuredPrefs.GetInt("user_fuel") + " tanks left.");
	}

	/// <summary>
	/// Gives one tank at once; the furthest pending refill is dropped, the nearer ones keep their
	/// times. Full tanks get nothing.
	/// </summary>
	public void DoRefillOne()
	{
		CheckRefills();
		if(ObscuredPrefs.GetInt("user_fuel") >= maxFuelTanks)
			return;
		ObscuredPrefs.SetInt("user_fuel", ObscuredPrefs.GetInt("user_fuel") + 1);
		refillTimestamps.RemoveAt(refillTimestamps.Count - 1);
		SaveRefills();
	}

	/// <summary>
	/// Free play time adds up: seconds are added to what is left of a running one.
	/// </summary>
	public void ActivateFreePlay(int seconds)
	{
		int now = TimeManager.Instance.GetTimestamp();
		ObscuredPrefs.SetInt("user_freePlayTimestamp", Mathf.Max(now, ObscuredPrefs.GetInt("user_freePlayTimestamp")) + seconds);
		GameManager.Instance.Log("Free play active for " + GetFreePlayingRemainingTime() + " seconds.");
	}

	public void ActivateHalfTime(int seconds)
	{
		int now = TimeManager.Instance.GetTimestamp();
		ObscuredPrefs.SetInt("user_halfTimeTimestamp", Mathf.Max(now, ObscuredPrefs.GetInt("user_halfTimeTimestamp")) + seconds);
		Reschedule();
	}

	/// <summary>
	/// The XL pack adds a pack of tanks to the maximum, and they come full.
	/// </summary>
	public void BuyXL()
	{
		ObscuredPrefs.SetInt("user_fuelPacks", ObscuredPrefs.GetInt("user_fuelPacks") + 1);
		ObscuredPrefs.SetInt("user_fuel", ObscuredPrefs.GetInt("user_fuel") + ObscuredPrefs.GetInt("fuel_maxTanksForPack", 10));
		RecalculateMaxFuel();
	}

	public void BuyHalfTime()
	{
		ObscuredPrefs.SetInt("user_fuelHalfTime", 1);
		Reschedule();
	}

	public void BuyFreePlay()
	{
		ObscuredPrefs.SetInt("user_fuelFreePlay", 1);
	}

	#endregion

	#region Refills

	/// <summary>
	/// Gives back the tanks whose time has come, then keeps one pending refill per missing tank,
	/// each refillTime after the one before it.
	/// </summary>
	void CheckRefills()
	{
		int now = TimeManager.Instance.GetTimestamp();
		int fuel = ObscuredPrefs.GetInt("user_fuel");

		while(refillTimestamps.Count > 0 && (int)refillTimestamps[0] <= now && fuel < maxFuelTanks)
		{
			refillTimestamps.RemoveAt(0);
			fuel++;
		}
		ObscuredPrefs.SetInt("user_fuel", fuel);

		int missing = Mathf.Max(0, maxFuelTanks - fuel);
		while(refillTimestamps.Count > missing)
			refillTimestamps.RemoveAt(refillTimestamps.Count - 1);
		while(refillTimestamps.Count < missing)
		{
			int last = refillTimestamps.Count > 0 ? (int)refillTimestamps[refillTimestamps.Count - 1] : now;
			refillTimestamps.Add(Mathf.Max(now, last) + GetRefillTime());
		}
		SaveRefills();
	}

	/// <summary>
	/// Pending refills are set again with the current refill time; the next one never comes later
	/// than it was.
	/// </summary>
	void Reschedule()
	{
		if(refillTimestamps.Count > 0)
		{
			int first = Mathf.Min((int)refillTimestamps[0], TimeManager.Instance.GetTimestamp() + GetRefillTime());
			refillTimestamps.Clear();
			refillTimestamps.Add(first);
		}
		CheckRefills();
	}

	int GetRefillTime()
	{
		int refillTime = ObscuredPrefs.GetInt("fuel_refillTime", 840);
		if(GetHalfTimeRemainingTime() > 0)
			refillTime /= 2;
		return Mathf.Max(1, refillTime);
	}

	void SaveRefills()
	{
		string list = string.Empty;
		foreach(int t in refillTimestamps)
			list += (list.Length > 0 ? "|" : string.Empty) + t;
		ObscuredPrefs.SetString("user_fuelRefills", list);
	}

	#endregion
}
