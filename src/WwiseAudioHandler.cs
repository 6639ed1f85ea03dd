using UnityEngine;

[ExecuteInEditMode]
public class WwiseAudioHandler : MonoBehaviour {

    private void Awake()
    {
        // Destroy is deferred to the end of the frame, so Execute below still runs.
        Destroy(this);
        Execute();
    }

    private void Start()
    {
        Execute();
    }

    private void Update()
    {
        Execute();
    }

    void OnDrawGizmos()
    {
        Execute();
    }

    void Execute()
    {
        bool up;
    }
}
