/*
 * Component with fields only: a text asset, a prefab, command flags and an element reference.
 */
using UnityEngine;


[ExecuteInEditMode]
public class PlaceElementsDoublePoints : MonoBehaviour
{
	public TextAsset text;
	public GameObject prefab;

	public bool execute = false;
	public bool clean = false;

	GameObject element;
}
