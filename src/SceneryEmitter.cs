/*
 * Decides in Awake whether an emitter survives: it is destroyed outside Demo mode when demoOnly is
 * set, or below quality level 2.
 */
using UnityEngine;

public class SceneryEmitter : MonoBehaviour
{
    public bool isChimney = false;
    public bool demoOnly = true;

    void Awake()
    {
        if ((demoOnly && GameManager.Instance.currentGameMode != GameManager.GameMode.Demo) || QualitySettings.GetQualityLevel() < 2)
        {
            Destroy(gameObject);
            
            return;
        }

        if (isChimney)
        {
            // About 30% of chimneys are kept; detaching first makes the -90 X rotation a world
            // orientation before the original parent is restored.
            if (Random.Range(0f, 1f) >= 0.7f)
            {
                Transform originalParent = transform.parent;
                transform.SetParent(null);
                transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
                transform.SetParent(originalParent);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
