/*
 * Posts a named Wwise event on this object at startup. Before that it turns the object into a
 * static, kinematic, gravity-free body with a disabled box collider. In the editor it draws fading
 * blue spheres that mark the object's position.
 */
using UnityEngine;

public class AmbientSound : MonoBehaviour {

    public string eventName;

    float newDistance;
    float dopplerDistance;
    float prevDopplerDistance;
    GameObject wwiseListener;

	void Start () {
        // With no event name, nothing is added and no sound is posted.
        if (string.IsNullOrEmpty (eventName)) {
            return;
        }

        Rigidbody r = gameObject.AddComponent<Rigidbody> ();
        r.useGravity = false;
        r.isKinematic = true;
        BoxCollider c = gameObject.AddComponent<BoxCollider> ();
        c.enabled = false;
        gameObject.isStatic = true;

        wwiseListener = GameObject.Find ("Wwise_Listener");
        AkSoundEngine.PostEvent (eventName, this.gameObject);
    }

    void EvaluateDopplerEffect() {
        prevDopplerDistance = newDistance;
        // The distance is measured to a point 50 units below the listener. The change since the
        // previous call is positive while the two move apart, and it drives the doppler RTPC.
        newDistance = Vector3.Distance (transform.position, wwiseListener.transform.position - Vector3.up * 50);

        dopplerDistance = newDistance - prevDopplerDistance;
        AkSoundEngine.SetRTPCValue ("doppler", dopplerDistance, this.gameObject);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, 2.0f);
        Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.2f);
        Gizmos.DrawSphere(transform.position, 6.0f);
        Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.15f);
        Gizmos.DrawSphere(transform.position, 12.0f);
        Gizmos.color = new Color (0.0f, 0.0f, 1.0f, 0.1f);
		Gizmos.DrawSphere(transform.position, 18.0f);
    }
}
