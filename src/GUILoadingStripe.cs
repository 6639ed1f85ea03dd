/*
 * Slides a loading stripe horizontally using unscaled time, so it also moves while the game is
 * paused. Each public entry point cancels pending coroutines and any running move, records the
 * start x, and after a random delay of up to 0.2 s lets Update ease from prevPositionX to
 * targetPosX. Fade-ins first jump to a random x 3500–5000 units off one side and slide to 0.
 * Fade-outs slide from the current x to such a random off-screen x. ForceOpen stops everything at
 * x = 0.
 */
using UnityEngine;
using System.Collections;

public class GUILoadingStripe : MonoBehaviour {

    float time;
    float posX;
    float targetPosX;
    float prevPositionX;

    RectTransform rTransform;

    bool move = false;

    float maxDelay = 0.2f;

    float minRange = 3500,
          maxRange = 5000;

	void Awake ()
    {
        rTransform = GetComponent <RectTransform>();
    }
	

	public void FadeOutLeft()
    {
        StopAllCoroutines();
        move = false;
        prevPositionX = rTransform.anchoredPosition.x;
        StartCoroutine(DoFadeOutLeft(Random.Range(0f, maxDelay)));
    }

    IEnumerator DoFadeOutLeft(float wait)
    {
      
        yield return new WaitForSecondsRealtime(wait);

        time = 0;
        targetPosX = Random.Range(-maxRange, -minRange);
        move = true;

    }

	public void FadeOutRight()
    {
        StopAllCoroutines();
        move = false;
        prevPositionX = rTransform.anchoredPosition.x;
        StartCoroutine(DoFadeOutRight(Random.Range(0f, maxDelay)));
    }

    IEnumerator DoFadeOutRight(float wait)
    {
        
        yield return new WaitForSecondsRealtime(wait);
  
        time = 0;
        targetPosX = Random.Range(minRange, maxRange);
        move = true;

    }

	public void FadeInFromLeft()
    {
        StopAllCoroutines();
        move = false;
        posX = Random.Range(-maxRange, -minRange);
        rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
        prevPositionX = rTransform.anchoredPosition.x;
        StartCoroutine(DoFadeInFromLeft(Random.Range(0f, maxDelay)));


    }

    IEnumerator DoFadeInFromLeft(float wait)
    {
       
        yield return new WaitForSecondsRealtime(wait);

        time = 0;
        targetPosX = 0;
        move = true;
    }

	public void FadeInFromRight()
    {
        StopAllCoroutines();
        move = false;
        posX = Random.Range(minRange, maxRange);
        rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
        prevPositionX = rTransform.anchoredPosition.x;
        StartCoroutine(DoFadeInFromRight(Random.Range(0f, maxDelay)));

    }

    IEnumerator DoFadeInFromRight(float wait)
    {
       
        yield return new WaitForSecondsRealtime(wait);
       
        time = 0;
        targetPosX = 0;
        move = true;
    }

    float speed = 2.2f;
	void Update ()
    {
        if (!move) return;

        time += speed * Time.unscaledDeltaTime;
        time = Mathf.Clamp01(time);
        posX = rTransform.anchoredPosition.x;
        // At a speed of 2.2 the ease finishes in about 0.45 s, after which Update keeps holding
        // the target.
        posX = Mathf.SmoothStep(prevPositionX, targetPosX, time);
        rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
    }

	public void ForceOpen()
    {
        StopAllCoroutines();
        move = false;
        time = 0;
        posX = 0;
        targetPosX = 0;
        prevPositionX = 0;
        rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
    }
}
