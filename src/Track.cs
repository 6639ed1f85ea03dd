/*
 * Holds one track's setup: times, price, lock state, lap and car counts, time of day and weather.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class Track
{
	public enum DAYTIME
	{
		SUNRISE,
		DAY,
		SUNSET,
		NIGHT
	}

	public enum WEATHER
	{
		CLEAR,
		FOGGY,
		CLOUDY,
		RAINY,
		SNOWY
	}

	public string ID;
	public string name;
	/// <summary>
	/// The best time is kept as text, while the silver and gold times stay floats.
	/// </summary>
	public string time;
	public float timeSilver;
	public float timeGold;
	public float price;
	public bool isLocked;
	public int laps;
	public int cars;
	public DAYTIME daytime;
	public WEATHER weather;
	public List<float> ghostSplinePoints;
	public ObscuredInt unlockedStars;

	/// <summary>
	/// ghostSplinePoints and unlockedStars are not set here; the list stays null until assigned.
	/// </summary>
	public Track (string id, string name, float time, float timeSilver,
		float timeGold, float price, bool isLocked, int laps, int cars,
		DAYTIME daytime, WEATHER weather)
	{
		this.ID = id;
		this.name = name;
		this.time = time.ToString ();
		this.timeSilver = timeSilver;
		this.timeGold = timeGold;
		this.price = price;
		this.isLocked = isLocked;
		this.daytime = daytime;
		this.weather = weather;
		this.laps = laps;
		this.cars = cars;
	}
}
