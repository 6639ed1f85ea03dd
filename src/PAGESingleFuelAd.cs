/*
 * Holds two inspector-assigned groups, standard and video, and has no behaviour of its own.
 */
using UnityEngine;

public class PAGESingleFuelAd : MonoBehaviour {
	public GameObject standardGroup;
	public GameObject videoGroup;
}
