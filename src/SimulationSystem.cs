/*
 * Runs unattended batches of races to measure finish times. For each track from firstTrack to
 * lastTrack it cycles car IDs from 200 up to lastCarId in steps of 100, running maxAttempts races
 * per car ID. StartSimulation hides the menu and lowers quality, then LoadNewTrack loads the level
 * and starts RaceManager; each finishing car calls Arrived. Once all cars arrive or a 240-second
 * timeout fires, EndCurrentSimulation logs min, average and max times and rewrites a text file.
 * StartNewSimulation then advances the attempt, car ID or track and loops back to LoadNewTrack,
 * ending with a popup whose callback runs BackToMenu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Events;
using CodeStage.AntiCheat.ObscuredTypes;

public class SimulationSystem : MonoBehaviour
{
	[HideInInspector] public static SimulationSystem Instance = null;
	private static bool _instantiated = false;

    [Header("UI elements")]
    public GameObject simulationBubble;
    public GameObject logGroup;
    public Text simulationLog;

    bool currentSimulationFinished = false;

    [Header("Setup")]
    public int cars = 4;
    public int firstTrack = 101;
    public int lastTrack = 510;
    string totalText;
    [HideInInspector] public int performanceAttempt = 0;
    int maxAttempts = 20;
    /// <summary>
    /// Inclusive upper bound: car IDs run 200, 300 … 1900, which is 18 IDs, so 360 races per track
    /// at 20 attempts each.
    /// </summary>
    int lastCarId = 1900;
    int previousTrackID = 0;
	int arrivedCars;

    /// <summary>
    /// Finish times of the current race only; EndCurrentSimulation clears it.
    /// </summary>
    public ArrayList times = new ArrayList();
    [HideInInspector] public int carIdProgressive = 200;
    int selectedTrackID = 101;

    int prevQuality;

    /// <summary>
    /// Destroy on a component takes effect at the end of the frame, so the singleton checks below
    /// still execute.
    /// </summary>
    private void Awake()
    {
		Destroy(simulationBubble);
		Destroy(this);

		// If this instance is duplicated, destroy it
		if (_instantiated)
		{
			Destroy(gameObject);
			return;
		}

		// Mark this instance as active
		_instantiated = true;

		// Assign reference to this instance
		Instance = this;
    }

    public void StartSimulation()
    {
        cars = 4;
        // Begin the simulations!
        GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.inputBlocker.SetActive(true);
        AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);

        // Remembered so BackToMenu can restore it after every race has run at quality level 0.
        prevQuality = QualitySettings.GetQualityLevel();
        QualitySettings.SetQualityLevel(0);

        GameManager.Instance.currentGameMode = GameManager.GameMode.Simulation;
        selectedTrackID = firstTrack;
        carIdProgressive = 200;
        performanceAttempt = 0;
        totalText = "";

        StartCoroutine(LoadNewTrack());
    }

    IEnumerator LoadNewTrack()
    {
        foreach (ITEMTrack track in GameManager.Instance.availableTracks)
        {
            // Matches by string; if no track has this ID, selectedTrack keeps whatever it held
            // before.
            if (track.trackID == selectedTrackID.ToString())
            {
                GameManager.Instance.selectedTrack = track;
                break;
            }
        }

        // Writes the track header once, on the first load of each track, not on every attempt.
        if (previousTrackID != selectedTrackID)
        {
            totalText += "--- TRACK " + selectedTrackID;
            previousTrackID = selectedTrackID;
        }

        yield return StartCoroutine(GameManager.Instance.DoLoadLevel(selectedTrackID.ToString(), false, true, true));

        GameManager.Instance.guiElements.loadingPanel.FadeOutLeft();
		
		arrivedCars = 0;

        if(!logGroup.activeInHierarchy)
            logGroup.SetActive(true);

        UpdateText();

        Time.timeScale = 1f;
        AkSoundEngine.PostEvent("bgm_off", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("sfx_off", GameManager.Instance.gameObject);

        yield return new WaitForSecondsRealtime(1f);

        currentSimulationFinished = false;

        GameObject startGrid = GameObject.Find("StartGrid");
        startGrid.GetComponent<RaceManager>().BeginSimulation();
        // The timeout counts scaled time, which was just set to 1, so a race ends after 240
        // seconds even if some cars never finish.
        Invoke("ForceStopSimulation", 240f);

        if (performanceAttempt == 0)
            totalText += "\nCar ID " + carIdProgressive + ": ";
    }

    void ForceStopSimulation()
    {
        GameManager.Instance.Log("SIMULATION SKIPPED. Track: " + GameManager.Instance.selectedTrack.trackID + " -- Cars arrived: " + arrivedCars + "/" + cars);
        currentSimulationFinished = true;
        EndCurrentSimulation();
    }

    public void Arrived(float time)
    {
        // Finishes reported after a timeout or after the last expected car are ignored.
        if (currentSimulationFinished)
            return;

        arrivedCars++;
        print(time);

        times.Add(time);

        // Once cars arrivals are counted, the pending timeout is cancelled so it cannot end the
        // next race early.
        if (arrivedCars >= cars)
        {
            CancelInvoke("ForceStopSimulation");
            currentSimulationFinished = true;
            EndCurrentSimulation();
        }
    }

    void EndCurrentSimulation()
    {
        // If no car arrived, min stays Infinity, max stays 0 and the average becomes 0/0, which is
        // NaN.
        float max = 0;
        float min = Mathf.Infinity;
        float average = 0;

        foreach (float time in times)
        {
            if (time < min)
                min = time;

            if (time > max)
                max = time;

            average += time;
        }

        average = average / times.Count;

        // Appends "min-avg-max, " to three decimals, each scaled by Time.timeScale; times 24.1,
        // 25.0 and 26.2 give "24.100-25.100-26.200, ".
        totalText += (min * Time.timeScale).ToString("F3") + "-" + (average * Time.timeScale).ToString("F3") + "-" + (max * Time.timeScale).ToString("F3") + ", ";

        GameManager.Instance.Log(totalText);
        arrivedCars = 0;
        times.Clear();

        // The suffix is appended to dataPath with no separator, and the file is overwritten with
        // the whole accumulated log after every race.
        File.WriteAllText(Application.dataPath + "_SIMULATION.txt", totalText);

        StartCoroutine("StartNewSimulation");
    }

    IEnumerator StartNewSimulation()
    {
        performanceAttempt++;

        if (performanceAttempt < maxAttempts)
        {
            // Restart simulation with new CarID
            yield return new WaitForSecondsRealtime(1f);
            StartCoroutine("LoadNewTrack");
            yield break;
        }
        else
        {
            // If max car IDs reached, return to start
            if (carIdProgressive < lastCarId)
            {
                carIdProgressive += 100;
                performanceAttempt = 0;
                // Restart simulation with new CarID
                yield return new WaitForSecondsRealtime(1f);
                StartCoroutine("LoadNewTrack");
                yield break;
            }
            // If all car IDs complete the set, step the track ID
            else
            {
                // Strips the trailing ", " left by the last race of the track.
                totalText = totalText.Remove(totalText.Length - 2);
                totalText += "\n\n";

                performanceAttempt = 0;
                // Jumps from a scenery's tenth track to the next scenery's base ID; the increment
                // below then gives 201, 301 and so on.
                if (selectedTrackID == 110)
                    selectedTrackID = 200;
				else if (selectedTrackID == 210)
                	selectedTrackID = 300;
				else if (selectedTrackID == 310)
                	selectedTrackID = 400;
				else if (selectedTrackID == 410)
                	selectedTrackID = 500;

				// Checked before incrementing, so when this matches, lastTrack itself has already
				// been run.
				if(selectedTrackID == lastTrack)
				{
					logGroup.SetActive(false);

					Time.timeScale = 1f;

					if (ObscuredPrefs.GetInt("settings_music") == (int)GameManager.SettingsState.On)
						AkSoundEngine.PostEvent("bgm_on", GameManager.Instance.gameObject);
					if (ObscuredPrefs.GetInt("settings_sound") == (int)GameManager.SettingsState.On)
						AkSoundEngine.PostEvent("sfx_on", GameManager.Instance.gameObject);

	                // Simulations end

					yield return new WaitForSecondsRealtime(1f);

					GameManager.Instance.guiElements.inputBlocker.SetActive(false);
                    GameManager.Instance.guiElements.customPopup.Init( ()=>{StartCoroutine(BackToMenu()); }, "End", "Simulations complete!", false);
				}
				else
				{
					performanceAttempt = 0;
					carIdProgressive = 200;
					selectedTrackID++;
					// Restart simulation with new CarID and new Track
					yield return new WaitForSecondsRealtime(1f);
					StartCoroutine("LoadNewTrack");
                    yield break;
				}
            }
        }    
    }

    IEnumerator BackToMenu()
    {
		GameManager.Instance.guiElements.customPopup.FadeOut();

		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(), true, true, false));

        QualitySettings.SetQualityLevel(prevQuality);

        GameManager.Instance.guiElements.topBar.FadeIn();
        GameManager.Instance.guiElements.bottomBar.FadeIn();
        GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(0);
        GameManager.Instance.guiElements.loadingPanel.FadeOutRight();
		
		AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
    }

    /// <summary>
    /// The attempt is shown 1-based: performanceAttempt 0 reads "Attempt 1 of 20".
    /// </summary>
    void UpdateText()
    {
        simulationLog.text = "Track " + selectedTrackID +
            "\nCar " + carIdProgressive +
        "\nAttempt " + (performanceAttempt + 1) + " of " + maxAttempts;
    }    
}
