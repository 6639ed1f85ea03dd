/*
 * Shows a background by fading in the GUIAnimator on its AnimationHandle child. While fade-in is
 * requested, it switches a camera named DemoCamera off once the background's CanvasGroup is fully
 * opaque, and back on otherwise.
 */
using UnityEngine;

public class GUIBackgroundElement : MonoBehaviour {

    public bool disableCameraWhenOpaque;

    private GameObject animationHandle;
    private GUIAnimator animator;
    private CanvasGroup canvas;
    private Camera cam;
    private bool checkOpaque;

    private void Awake(){
         
        // Find searches direct children by name; Awake throws if the child is missing.
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
        canvas = animator.GetComponent<CanvasGroup>();

    }

    public void ForceOpen(){
        animationHandle.gameObject.SetActive(true);
        animator.SetTarget();
    }

    public void FadeIn(){
        
        checkOpaque = true;

        // The camera is looked up on each fade-in; if none is found, cam keeps its earlier value.
        if (GameObject.Find("DemoCamera")){
            cam = GameObject.Find("DemoCamera").GetComponent<Camera>();
        }

        animationHandle.SetActive(true);
        animator.DoFadeIn();

    }

    public void FadeOut(){

        checkOpaque = false;

        animator.DoFadeOut();
    }

    private void FixedUpdate(){

        if (disableCameraWhenOpaque && cam){

            // After FadeOut the camera is turned on at the next physics step, before the fade-out
            // has lowered alpha.
            if (!checkOpaque) {
                
                cam.enabled = true;

            } else if (canvas.alpha >= 1.0f) {

                cam.enabled = false;

            } else {
                cam.enabled = true;
            }
        }

    }
}
