/*
 * Holds a challenge opponent's profile: social ids, names, level, chosen car and paint ids, friend
 * and fake flags, and a flag texture.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class ChallengeOpponent {
	public ObscuredString id;
	public ObscuredString idFB;
	public ObscuredString firstName;
	public ObscuredString lastName;
	public ObscuredString username;
	public ObscuredString location;
	public ObscuredString carId;
	public ObscuredString paintId;

	public ObscuredBool friend;
	public ObscuredBool fake;
	public ObscuredInt level;

	public Texture2D flag;
}
