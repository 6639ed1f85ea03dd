/*
 * Fields-only edit-mode component holding an execute flag, a material and a prefab array.
 */
using UnityEngine;


[ExecuteInEditMode]
public class PlaceElementsSpecial : MonoBehaviour
{
	[Header("Options")]
	public bool execute = false;

	[Header("References")]
	public Material mat;
	public GameObject[] prefabCollection;
}
