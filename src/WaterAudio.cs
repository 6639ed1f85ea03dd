/*
 * On wake, marks the object non-static and enables its AkGameObj; the editor draws a 30-unit wire
 * sphere.
 */
using UnityEngine;

public class WaterAudio : MonoBehaviour
{
#region Mono
    void Awake()
    {
        gameObject.isStatic = false;
        GetComponent<AkGameObj>().enabled = true;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0f, 0f, 1f, 0.2f);
        Gizmos.DrawWireSphere(transform.position, 30f);
    }
#endregion
}
