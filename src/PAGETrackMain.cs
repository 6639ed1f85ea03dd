/*
 * Shows a track's star rating on three star objects and, when they are present, the previous
 * rating on a second set of three. Init activates the stars at once. InitAnimated shows the
 * previous stars at once, then reveals the current ones one by one with a scale-and-fade animation
 * and one sound event per star. Both methods only activate objects and never hide them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class PAGETrackMain : MonoBehaviour {

    public int trackStars;
	public int trackStarsPrevious;

    public Text trackNumber;

    public GameObject starOne;
    public GameObject starTwo;
	public GameObject starThree;

	public GameObject starOne_prev;
	public GameObject starTwo_prev;
	public GameObject starThree_prev;

    public void Init () {
		// Values 1 to 3 light that many stars; 0, negative values and anything above 3 light none.
		switch (trackStars)
		{
			case 1 :
				starOne.SetActive (true);
				break;
			case 2 :
				starOne.SetActive (true);
				starTwo.SetActive (true);
				break;
			case 3 :
				starOne.SetActive (true);
				starTwo.SetActive (true);
				starThree.SetActive (true);
				break;
			default:
				break;
		}

		InitPreviousStars ();
    }

    public void InitAnimated(float time)
    {
		InitPreviousStars ();
        StartCoroutine(DoInitAnimated(time));
    }

	private void InitPreviousStars()
	{
		// The prev objects are optional, and unless all three are assigned the previous rating is
		// not shown at all.
		if (starOne_prev && starTwo_prev && starThree_prev)
		{
			switch (trackStarsPrevious)
			{
				case 1 :
					starOne_prev.SetActive (true);
					break;
				case 2 :
					starOne_prev.SetActive (true);
					starTwo_prev.SetActive (true);
					break;
				case 3 :
					starOne_prev.SetActive (true);
					starTwo_prev.SetActive (true);
					starThree_prev.SetActive (true);
					break;
				default:
					break;
			}
		}
	}

    IEnumerator DoInitAnimated (float time)
    {
        // Example with time 2: interval is 0.5, and the stars appear at 1.0, 1.5 and 2.0 seconds.
        // Realtime waits keep this running while Time.timeScale is 0.
        float interval = time / 4;

        yield return new WaitForSecondsRealtime(interval * 2);

        if (trackStars > 0) {StartCoroutine(AnimateStar(starOne)); AkSoundEngine.PostEvent("medal_lv1_play", GameManager.Instance.gameObject);}
        yield return new WaitForSecondsRealtime(interval);

        if (trackStars > 1) {StartCoroutine(AnimateStar(starTwo)); AkSoundEngine.PostEvent("medal_lv2_play", GameManager.Instance.gameObject);}
        yield return new WaitForSecondsRealtime(interval);

        if (trackStars > 2) {StartCoroutine(AnimateStar(starThree)); AkSoundEngine.PostEvent("medal_lv3_play", GameManager.Instance.gameObject);}
    }

    IEnumerator AnimateStar(GameObject star)
    {
        star.SetActive(true);

        Image starSprite = star.GetComponent<Image>();

        // The star starts at three times its size and fully transparent. Each frame, scale drops
        // by 0.2 and alpha rises by 0.15, so alpha is full after seven frames and the loop ends
        // after about ten; the exact final values are then set after the loop.
        float scale = 3;
        float alpha = 0;

        while (scale > 1)
        {
            starSprite.color = new Color(1, 1, 1, alpha);

            star.transform.localScale = Vector3.one * scale;
            scale -= 0.2f;
            alpha += 0.15f;
            alpha = Mathf.Clamp01(alpha);

			yield return new WaitForEndOfFrame();
        }

		starSprite.color = Color.white;
		star.transform.localScale = Vector3.one;
    }

    void OnDestroy()
    {
		StopAllCoroutines();
    }
}
