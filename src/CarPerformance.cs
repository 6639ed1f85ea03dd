/*
 * Turns a car's usage counts, setup levels and base stats into the driving limits on its
 * CarBehavior. For the player car, AssignValues reads these values from GameManager's selected-car
 * table. For AI cars, ConsumeAIValues and SetAISetup push them in first. ConsumeValues, reached
 * through DoDamage or the F4 key, raises every usage count, drains setup energy, recomputes the
 * limits and saves the table. Awake must fetch CarBehavior before Start sets the ranges and calls
 * AssignValues.
 */
using UnityEngine;
using System.Collections;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class CarPerformance : MonoBehaviour {

	CarBehavior carData;

	[HideInInspector] public ObscuredInt speedUsage;
	[HideInInspector] public ObscuredInt accelUsage;
	[HideInInspector] public ObscuredInt gripUsage;
	[HideInInspector] public ObscuredInt brakeUsage;
	[HideInInspector] public ObscuredInt suspUsage;
	[HideInInspector] public ObscuredFloat speedSetup;
	[HideInInspector] public ObscuredFloat accelSetup;
	[HideInInspector] public ObscuredFloat gripSetup;
	[HideInInspector] public ObscuredFloat brakeSetup;
	[HideInInspector] public ObscuredFloat suspSetup;

	/// <summary>
	/// Performance fractions: 0.2 is the floor, base stats add up to 0.35 on top of 0.4, and setups
	/// add the last 0.25 up to 1.
	/// </summary>
	ObscuredFloat perfMinimum = 0.2f;
	ObscuredFloat perfStandard = 0.4f;
	ObscuredFloat perfOptimal = 0.75f;	
	/// <summary>
	/// Each range maps a performance fraction to a real value; they are set in Start, and
	/// AssignValues relies on them.
	/// </summary>
	ObscuredVector2 speedRange;
	ObscuredVector2 accelRange;
	ObscuredVector2 gripRange;
	ObscuredVector2 brakeRange;
	ObscuredVector2 suspRange;

	void Awake(){
		carData = GetComponent<CarBehavior> ();
	}

	void Start () {
		gripRange = new Vector2 (29, 42); // degress turn
		suspRange = new Vector2 (14, 20); // degress bounce
		accelRange = new Vector2 (0.5f, 0.9f); // force
		brakeRange = new Vector2 (0.2f, 0.7f); // resistance
		speedRange = new Vector2 (63, 78); // max speed

		AssignValues ();
	}

	public void ConsumeValues(){		
		Hashtable currentCar = GameManager.Instance.GetSelectedCar ();
		// Table numbers are unboxed as double before the int cast, so they must be stored as
		// double.
		currentCar ["usage_grip"] = (int)(double)currentCar ["usage_grip"] + 1;
		currentCar ["usage_susp"] = (int)(double)currentCar ["usage_susp"] + 1;
		currentCar ["usage_brake"] = (int)(double)currentCar ["usage_brake"] + 1;
		currentCar ["usage_accel"] = (int)(double)currentCar ["usage_accel"] + 1;
		currentCar ["usage_speed"]  = (int)(double)currentCar ["usage_speed"] + 1;

		// Check Energy
		ConsumeEnergy(ref currentCar);
		AssignValues ();
		GameManager.Instance.SaveCar (currentCar);
	}

	// Reduce la energia de cada una de las caracteristicas. Cuando llega a 0 resta 1 a la caracteristica que la usa.
	void ConsumeEnergy(ref Hashtable currentCar){
		string part = "grip";
		// Walks the five parts in the fixed order grip, susp, brake, accel, speed.
		for (int i = 0; i < 5; i++) {
			switch (i) {
			case 0:
				part = "grip";
				break;
			case 1:
				part = "susp";
				break;
			case 2:
				part = "brake";
				break;
			case 3:
				part = "accel";
				break;
			case 4:
				part = "speed";
				break;
			}

			// check if setup it's equiped
			if ((int)(double)currentCar ["setup_" + part] > 0) {
				float energy = 1f;

				// Check Floats or Integers for bats and mels
				try{
					energy = (float)(double)currentCar ["leftEnergy_" + part];
				}catch{
					energy = (float)currentCar ["leftEnergy_" + part];
				}

				// Each race removes 1/energyResistance. With a resistance of 4, a full bar goes 1,
				// 0.75, 0.5, 0.25, 0; then one setup level is lost and the bar refills to 1.
				energy -= 1f / ObscuredPrefs.GetInt ("user_energyResistance");

				if (energy <= 0.001f) {
					currentCar ["setup_" + part] = (int)(double)currentCar ["setup_" + part] - 1;
					energy = 1; // make sure the value it's fine					
					GameManager.Instance.Log ("An Energy bar has been depleted from part '" + part + "'.");
					GoogleAnalyticsV4.instance.LogEvent ("Energy", part, GameManager.Instance.GetPlayerLevel().ToString(), 0);
				}

				// Energy is stored rounded to three decimals, which, with the 0.001 threshold,
				// keeps repeated subtraction from stalling just above zero.
				currentCar ["leftEnergy_" + part] = (float)(Math.Round ((decimal)energy, 3, MidpointRounding.AwayFromZero));
			}		
		}
	}

	public void ConsumeAIValues(int grip, int susp, int accel, int brake, int speed){		
		// Only AI cars take values this way; the player's values come from the table.
		if (!carData.AI)
			return;

		gripUsage = grip;
		suspUsage = susp;
		accelUsage = accel;
		brakeUsage = brake;
		speedUsage = speed;
		AssignValues ();
	}

	public void AssignValues(){		

		if (!carData.AI) {
			Hashtable currentCar = GameManager.Instance.GetSelectedCar ();
			speedUsage = (int)(double)currentCar["usage_speed"];
			accelUsage = (int)(double)currentCar["usage_accel"];
			gripUsage = (int)(double)currentCar["usage_grip"];
			brakeUsage = (int)(double)currentCar["usage_brake"];
			suspUsage = (int)(double)currentCar["usage_susp"];
			speedSetup = (float)(int)(double)currentCar["setup_speed"];
			accelSetup = (float)(int)(double)currentCar["setup_accel"];
			gripSetup = (float)(int)(double)currentCar["setup_grip"];
			brakeSetup = (float)(int)(double)currentCar["setup_brake"];
			suspSetup = (float)(int)(double)currentCar["setup_susp"];
		} 

		// The stat part spreads a stat out of 9 over 0.35, so a stat of 9 gives 0.35 and a stat of
		// 3 about 0.117.
		ObscuredFloat statPerfGrip = (int)carData.statGrip / 9f * (perfOptimal - perfStandard);
		ObscuredFloat statPerfSusp = (int)carData.statSusp / 9f * (perfOptimal - perfStandard);
		ObscuredFloat statPerfBrake = (int)carData.statBrake / 9f * (perfOptimal - perfStandard);
		ObscuredFloat statPerfAccel = (int)carData.statAccel / 9f * (perfOptimal - perfStandard);
		ObscuredFloat statPerfSpeed = (int)carData.statSpeed / 9f * (perfOptimal - perfStandard);

		// The setup part spreads a level out of 15 over 0.25, so level 6 gives 0.1.
		ObscuredFloat setupPerfGrip = (float)gripSetup / 15f * (1f - perfOptimal);
		ObscuredFloat setupPerfSusp = (float)suspSetup / 15f * (1f - perfOptimal);
		ObscuredFloat setupPerfBrake = (float)brakeSetup / 15f * (1f - perfOptimal);
		ObscuredFloat setupPerfAccel = (float)accelSetup / 15f * (1f - perfOptimal);
		ObscuredFloat setupPerfSpeed = (float)speedSetup / 15f * (1f - perfOptimal);

		ObscuredFloat basePerf = perfMinimum;

		// Performance is 0.2 plus (0.2 + stat + setup) times the usage factor from
		// ConvertUsageValue, times the car's multiplier, so usage and multiplier scale only the
		// part above the 0.2 floor.
		ObscuredFloat finalPerfGrip = basePerf + ((perfStandard - perfMinimum + (float)statPerfGrip + setupPerfGrip) * GameManager.Instance.ConvertUsageValue((int)gripUsage, (int)GameManager.Instance.resistance_grip)) * (float)carData.gripMultiplier;
		ObscuredFloat finalPerfSusp = basePerf + ((perfStandard - perfMinimum + (float)statPerfSusp + setupPerfSusp) * GameManager.Instance.ConvertUsageValue((int)suspUsage, (int)GameManager.Instance.resistance_susp)) * (float)carData.suspMultiplier;
		ObscuredFloat finalPerfBrake = basePerf + ((perfStandard - perfMinimum + (float)statPerfBrake + setupPerfBrake) * GameManager.Instance.ConvertUsageValue((int)brakeUsage, (int)GameManager.Instance.resistance_brake)) * (float)carData.brakeMultiplier;
		ObscuredFloat finalPerfAccel = basePerf + ((perfStandard - perfMinimum + (float)statPerfAccel + setupPerfAccel) * GameManager.Instance.ConvertUsageValue((int)accelUsage, (int)GameManager.Instance.resistance_accel)) * (float)carData.accelMultiplier;
		ObscuredFloat finalPerfSpeed = basePerf + ((perfStandard - perfMinimum + (float)statPerfSpeed + setupPerfSpeed) * GameManager.Instance.ConvertUsageValue((int)speedUsage, (int)GameManager.Instance.resistance_speed))* (float)carData.speedMultiplier;

		// Fractions map into each range; a grip fraction of 0.5 gives 29 + 13 × 0.5 = 35.5.
		// Suspension runs the other way, so a higher fraction lowers it from 20 toward 14.
		ObscuredFloat finalGrip = gripRange.x + ((gripRange.y - gripRange.x) * finalPerfGrip);
		ObscuredFloat finalSusp = suspRange.y - ((suspRange.y - suspRange.x) * finalPerfSusp);
		ObscuredFloat finalBrake = brakeRange.x + ((brakeRange.y - brakeRange.x) * finalPerfBrake);
		ObscuredFloat finalAccel = accelRange.x + ((accelRange.y - accelRange.x) * finalPerfAccel);
		ObscuredFloat finalSpeed = speedRange.x + ((speedRange.y - speedRange.x) * finalPerfSpeed);

		carData.topGrip = finalGrip;
		carData.topSuspensions = finalSusp;
		carData.topBrake = finalBrake;
		carData.topAccel = finalAccel;
		carData.topSpeed = finalSpeed;

		// One plus 0.7 times the average of the grip and suspension fractions; if both are 0.6,
		// the result is 1.42.
		carData.deltaMultiplier = (1 + (((float)finalPerfGrip + (float)finalPerfSusp) / 2) * 0.7f); 

		carData.maxSpeedAllowed = speedRange.y;

		carData.speedSetup = (float)speedSetup / 15f;

		// Speed usage expressed as a fraction of resistance_speed.
		carData.speedUsage = (float)(int)speedUsage / (float)(int)GameManager.Instance.resistance_speed;
	}

	public void SetAISetup(float percent){
		if (!carData.AI)
			return;

		// Sets each setup to percent/100, so 50 gives 0.5, which AssignValues then divides by 15
		// like a level.
		speedSetup = percent / 100f;
		accelSetup = percent / 100f;
		gripSetup = percent / 100f;
		brakeSetup = percent / 100f;
		suspSetup = percent / 100f;
		AssignValues ();
	}

	void Update(){
		// F4 applies one round of wear to the player car on demand.
		if (Input.GetKeyDown (KeyCode.F4))
			DoDamage ();
	}

	public void DoDamage(){
		// AI cars have no saved table, so they skip damage.
		if (carData.AI)
			return;
		
		ConsumeValues ();
		GameManager.Instance.guiElements.bottomBar.Refresh();
		GameManager.Instance.LogUtils ("Car damaged, now at " + ((float)GameManager.Instance.guiElements.garageView.totalStatusPercent * 100f).ToString("F0") + "%.");
	}
}
