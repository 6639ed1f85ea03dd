using UnityEngine;

/// <summary>
///     Dummy class to show up custom fields.
/// </summary>
public class PrintCustomData : MonoBehaviour
{
    public string customField;

    private void Start()
    {
        // Destroys only this component; its GameObject stays in the scene.
        Destroy(this);
    }
}
