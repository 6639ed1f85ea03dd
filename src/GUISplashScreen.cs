/*
 * Fades out the first child's animator, then destroys this whole splash object two seconds later.
 */
using UnityEngine;

public class GUISplashScreen : MonoBehaviour
{	
	public void FadeOut ()
	{
		GUIAnimator anim = transform.GetChild(0).GetComponent<GUIAnimator> ();
		anim.SetTarget ();
		anim.DoFadeOut ();
		Invoke ("Delete", 2.0f);
	}

	void Delete ()
	{
		Destroy (gameObject);
	}

}
