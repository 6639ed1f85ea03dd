/*
 * Keeps a list of title and quantity pairs and draws one at random, skipping any pair titled
 * freeplay.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class Prize {
    public ObscuredInt id;

	public ArrayList prizes = new ArrayList ();
    private ObscuredString currentPrize = string.Empty;
    ObscuredInt prizeIndex;

	#region Methods

    /// <summary>
    /// Aggiunge prize e relativi dati a "prizes".
    /// </summary>
    public void AddPrize (string title, int quantity) {
		var prize = new KeyValuePair<string, int> (title, quantity);
		this.prizes.Add (prize);
	}

	/// <summary>
	/// Restituisce un premio a caso, escludendo freeplay.
	/// </summary>
	public KeyValuePair<string, int> ExtractRandomPrize () {
		DoExtract();

		// Redraws until the title is not freeplay; the index from the last draw picks the pair
		// returned. An empty list gives index 0, and the lookup throws.
		while (this.currentPrize == "freeplay") {
			DoExtract();
		}

		return (KeyValuePair<string, int>)this.prizes[this.prizeIndex];
	}

	void DoExtract() {
		// Random.Range with ints excludes the upper bound, so every index can be drawn.
		this.prizeIndex = UnityEngine.Random.Range (0, prizes.Count);

		var prize = (KeyValuePair<string, int>)this.prizes[this.prizeIndex];
		this.currentPrize = prize.Key;
	}
	#endregion
}
