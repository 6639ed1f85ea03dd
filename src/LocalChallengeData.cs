/*
 * Holds one challenge's ids, type, round counts and obstacle, plus the player's and opponent's
 * times and the opponent's ghost.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class LocalChallengeData {
	public ObscuredString idChallenge;
	public ObscuredString idOpponent;
	public ObscuredInt type;
	public ObscuredInt currentRound;
	public ObscuredInt totalRounds;
	public ObscuredInt obstacle;


	public ObscuredFloat timeOpponent;
	public ObscuredFloat timePlayer;

	public ObscuredString ghostOpponent;
}
