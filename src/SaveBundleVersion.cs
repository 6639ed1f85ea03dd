/*
 * Removes itself in Awake and calls Save from Awake, Start, Update and OnDrawGizmos, including in
 * edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SaveBundleVersion : MonoBehaviour {

	void Awake()
	{
        Destroy(this);

        Save();
    }

    void Start()
    {
        Save();
    }

    void Update ()
    {
        Save();
    }

    void OnDrawGizmos()
    {
        Save();
    }

    void Save()
    {
    }
}
