using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bet chip of the challenge screen; it shows how many rivals wait at that bet.
/// </summary>
public class ENTRYChallengeBet : MonoBehaviour {
	public Text textUsers;
}
