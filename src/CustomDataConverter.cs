/*
 * Holds two source strings and two command flags set in the Inspector, and ExecuteInEditMode lets
 * its callbacks run in the editor as well. Awake destroys the component itself, and Update clears
 * a command flag only once its matching source string is non-empty.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[ExecuteInEditMode]
public class CustomDataConverter : MonoBehaviour
{
    [Header("Source files")]
    public string inputCompressedData;
    public string inputJsonData;

	[Header("Commands")]
    public bool convertCompressedData;
    public bool convertInputData;


    void Awake()
    {
        Destroy(this);
    }

    void Update()
    {
        if (convertCompressedData)
        {
            if (String.IsNullOrEmpty(inputCompressedData))
                return;

            convertCompressedData = false;  
        }

        if (convertInputData)
        {
            if (String.IsNullOrEmpty(inputJsonData))
                return;

            convertInputData = false;
        }
    }
}
