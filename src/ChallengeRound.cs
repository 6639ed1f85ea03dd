/*
 * Holds one round's track, both players' times and ghost strings.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class ChallengeRound {
	public ObscuredString track;

	public ObscuredFloat timePlayer1;
	public ObscuredFloat timePlayer2;

	public ObscuredString ghostPlayer1;
	public ObscuredString ghostPlayer2;
}
