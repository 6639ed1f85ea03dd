/*
 * Snaps each direct child down onto the surface below it when the execute box is ticked, then logs
 * how many children were moved.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AlignChildToTrack : MonoBehaviour
{
    public bool execute;

    void Awake() {
        Destroy(this);
    }

    void Update()
	{
        if (execute) {
            // The flag is cleared at once, so one tick runs a single pass; children whose vertical
            // line from y 1000 to y -1000 hits nothing on layers 10 or 19 keep their position.
            execute = false;
            var i = 0;
            RaycastHit hit;
            var mask = (1 << 10) | (1 << 19);

	        foreach (Transform child in transform) {
                if (Physics.Linecast(
                    new Vector3(child.position.x, 1000f, child.position.z),
                    new Vector3(child.position.x, -1000f, child.position.z),
                    out hit,
                    mask)) {
                        child.transform.position = hit.point;
                        i += 1;
                    }
            }

            Debug.Log("Processed " + i + " objects");
        }
	}
}
