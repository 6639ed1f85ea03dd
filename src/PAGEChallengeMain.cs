/*
 * Holds one inspector-assigned Text, trackNumber, and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGEChallengeMain : MonoBehaviour {
	public Text trackNumber;
}
