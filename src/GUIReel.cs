/*
 * Animates a slot-machine reel by moving its RectTransform vertically each fixed step, steered by
 * a public state that callers set. SPIN eases speed up to reelSpeed. TARGET keeps the current
 * speed until the row under the reel equals targetNumber. STOPPED snaps to that row and hands over
 * to BOUNCE, a fading sine wobble. Position wraps every warpNumber rows so the strip scrolls
 * endlessly.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIReel : MonoBehaviour {
    RectTransform myTransform;
    int currentNumber;

    public enum SlotState { SPIN, TARGET, STOPPED, BOUNCE }

    public SlotState state = SlotState.STOPPED;
    public int targetNumber = -1;
    public float reelSpeed = 15f;
    private int totalEntries;
    int warpNumber = 4; // how many items to recycle at time

    [HideInInspector]
    public float tempSpeed = 0f;
    float targetSpeed = 0f;
    float absoluteVerticalPos = 0f;

    float angle = 0f;
    float bounceMultiplier = 0f;
    float verticalShift = 0f;

    private void Awake () {
        myTransform = GetComponent<RectTransform> ();
        totalEntries = transform.childCount;
    }

    private void FixedUpdate () {
        // Row index from position, with rows rect height divided by child count tall: 8 children
        // in 800 units at position 250 gives ceil(2.5) = 3.
        currentNumber = Mathf.CeilToInt ((float) totalEntries / myTransform.rect.height * absoluteVerticalPos);

        if (currentNumber > warpNumber) {
            currentNumber = 1;
        }

        switch (state) {
            case SlotState.SPIN:
                targetSpeed = reelSpeed;
                break;
            case SlotState.TARGET:
                if (currentNumber == targetNumber) {
                    state = SlotState.STOPPED;
                }
                break;
            case SlotState.STOPPED:
                targetSpeed = 0f;
                tempSpeed = 0f;
                bounceMultiplier = 1f;
                angle = 270f;
                // Snaps to the start of targetNumber's row, dropping any overshoot; with 100-unit
                // rows, target 3 lands at 300.
                absoluteVerticalPos = myTransform.rect.height / totalEntries * targetNumber;
                state = SlotState.BOUNCE;
                break;
            case SlotState.BOUNCE:
                // Angle starts at 270 so the wobble opens at sin = -1; each step adds 50 degrees
                // and amplitude falls 0.03 from 1, so after about 34 steps the 50-unit wobble
                // clamps to zero.
                angle += 50f;
                bounceMultiplier -= 0.03f;
                bounceMultiplier = Mathf.Clamp01 (bounceMultiplier);
                verticalShift = Mathf.Sin (angle * Mathf.Deg2Rad) * bounceMultiplier * 50f;
                break;
            default:
                break;
        }

        // SmoothStep with t = 0.1 covers about 2.8% of the remaining gap per step, giving a
        // gradual spin-up and spin-down.
        tempSpeed = Mathf.SmoothStep (tempSpeed, targetSpeed, 0.1f);

        absoluteVerticalPos -= tempSpeed;
        myTransform.anchoredPosition = new Vector2 (0f, absoluteVerticalPos + verticalShift);

        float rowSize = myTransform.rect.height / totalEntries;

        // Wrapping by warpNumber rows either way keeps position between 0 and warpNumber rows;
        // anchoredPosition shifts by the same amount so it stays in step.
        if (absoluteVerticalPos < 0f) {
            myTransform.anchoredPosition += new Vector2 (0f, rowSize * warpNumber);
            absoluteVerticalPos += rowSize * warpNumber;
        } else if (absoluteVerticalPos > rowSize * warpNumber) {
            myTransform.anchoredPosition -= new Vector2 (0f, rowSize * warpNumber);
            absoluteVerticalPos -= rowSize * warpNumber;
        }
    }
}
