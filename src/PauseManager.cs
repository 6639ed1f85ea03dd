using UnityEngine;

/// <summary>
/// Pauses a race: time stops (Time.timeScale 0) and the player car's clock leaves the pause out.
/// Only a running race can be paused: RaceManager allows it at the green light, the player's car
/// forbids it at the finish. Sits on GameManager's object.
/// </summary>
public class PauseManager : MonoBehaviour
{
	[HideInInspector] public bool canPause = false;
	[HideInInspector] public bool isPaused = false;
	[HideInInspector] public CarBehavior playerCar;

	/// <summary>
	/// showMenu opens the pause screen too, so a pause that did not come from its button (a popup,
	/// the app going to the background) can be left.
	/// </summary>
	public void EnterPause(bool showMenu)
	{
		if (!canPause || isPaused)
			return;

		isPaused = true;
		GameManager.Instance.isRacePaused = true;
		Time.timeScale = 0f;

		// Race times run on unscaled time; ExitPause takes the pause off them
		if (playerCar != null)
			playerCar.pauseStartingTime = Time.unscaledTime;

		if (showMenu)
			GameManager.Instance.guiElements.pauseView.FadeIn();
	}

	public void ExitPause()
	{
		if (!isPaused)
			return;

		isPaused = false;
		GameManager.Instance.isRacePaused = false;
		Time.timeScale = 1f;

		if (playerCar != null)
		{
			playerCar.totalPauseTime += Time.unscaledTime - playerCar.pauseStartingTime;
			playerCar.currentPauseTime = 0f;
		}
	}

	void Update()
	{
		// The pause so far, which the car's clock leaves out while it lasts
		if (isPaused && playerCar != null)
			playerCar.currentPauseTime = Time.unscaledTime - playerCar.pauseStartingTime;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
			EnterPause(true);
	}
}
