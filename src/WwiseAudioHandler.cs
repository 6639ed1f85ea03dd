using UnityEngine;

[ExecuteInEditMode]
public class WwiseAudioHandler : MonoBehaviour {

    private void Awake()
    {
        // In play mode the component removes itself; Destroy is deferred to the end of the frame,
        // so Execute below still runs.
        if (Application.isPlaying)
        {
            Destroy(this);
        }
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
