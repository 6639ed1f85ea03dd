/*
 * Plays the animal clip at a slightly random speed and start phase, and can pause and resume it at
 * the same point.
 */
using UnityEngine;

public class AnimalAnimation : MonoBehaviour {

	private Animation anim;
    private float normalizedTime;

	// Use this for initialization
	void Start () 
	{
		anim = GetComponent<Animation> ();
		anim ["Take 001"].speed = Random.Range (0.99f, 1.01f);
			anim ["Take 001"].normalizedTime = Random.Range (0.0f, 1.0f);
	}	


    public void StartAnimation() {
		anim.Play ();
		anim ["Take 001"].normalizedTime = normalizedTime;
    }

    public void StopAnimation() {
        // The time is saved first, because Stop rewinds the clip.
        normalizedTime = anim ["Take 001"].normalizedTime;  
        anim.Stop();
    }

}
