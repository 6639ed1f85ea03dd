/*
 * Holds one challenge between two players: the player and system ids, round progress, status
 * codes, int timestamps and the opponent.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
 using UnityEngine;

public class Challenge {
	public ObscuredString id;

	public ObscuredString idPlayer1;
	public ObscuredString idPlayer2;
	public ObscuredString idSystem;

	public ObscuredInt type;
	public ObscuredInt currentRound;
	public ObscuredInt totalRounds;
	public ObscuredInt challengeStatusCode;
	public ObscuredInt clientStatusCode;
	public ObscuredInt expireDate;
	public ObscuredInt updateDate;
	public ObscuredInt obstacle;

    /// <summary>
    /// Untyped list, so entries must be cast when read.
    /// </summary>
    public ArrayList rounds;

	public ChallengeOpponent opponent;

	public ObscuredBool userIsPlayerOne;
}
