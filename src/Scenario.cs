/*
 * Holds a scenario's prices, prize amounts, lock state and tracks, finds a track by id and builds
 * a text summary.
 */
using System.Linq;
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class Scenario
{
	public string ID;
	public string name;
	public string time;
	public int cashPrice;
	public string realPrice;
	public int prizeBronze;
	public int prizeSilver;
	public int prizeGold;
	public bool isLocked;
	public List<Track> trackList;
	public ObscuredInt starsToUnlock;

	public Scenario (string id, string name, float time, int cashPrice,
		string realPrice, int prizeBronze, int prizeSilver, int prizeGold,
		bool isLocked, ObscuredInt starsToUnlock, params Track[] tracks) {
		this.ID = id;
		this.name = name;
		// Stored as text in the current culture's number format.
		this.time = time.ToString ();
		this.cashPrice = cashPrice;
		this.realPrice = realPrice;
		this.prizeBronze = prizeBronze;
		this.prizeSilver = prizeSilver;
		this.prizeGold = prizeGold;
		this.isLocked = isLocked;
		this.starsToUnlock = starsToUnlock;

		// OfType drops null entries, and ToList copies the rest into a new list.
		this.trackList = tracks.OfType<Track>().ToList();
	}

    /// <summary>
    /// Returns the first track with a matching ID; otherwise it logs a warning and returns null, so
    /// callers must check the result.
    /// </summary>
    public Track GetTrackById (string id) {
        foreach (var track in trackList) {
            if (track.ID == id) return track;
        }

        Debug.LogWarning ("GameManager:: Pista " + id + " non trovata");
        return null;
    }

	public override string ToString () {
		StringBuilder scenarioString = new StringBuilder ();
		scenarioString.AppendFormat (
			"Scenario {0} {1}: Best Time={2}, Cash price={3}, "
			+ "Real price={4}, Bronze prize={5}, Silver prize{6}, "
			+ "Gold prize={7}",
			ID, name, time,
			cashPrice.ToString (),
			realPrice,
			prizeBronze.ToString (),
			prizeSilver.ToString (),
			prizeGold.ToString ());

		foreach (var track in trackList) {
			// The header has no line break, so the first track's text follows it on the same line;
			// Track defines no ToString override, so each line is its type name.
			scenarioString.AppendLine (track.ToString ());
		}

		return scenarioString.ToString ();
	}
}
