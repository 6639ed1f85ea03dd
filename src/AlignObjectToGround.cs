/*
 * When execute is ticked, even in edit mode, the object moves once onto the first surface found
 * straight above or below it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AlignObjectToGround : MonoBehaviour 
{
	public bool execute;

	// Update is called once per frame
	void Update () 
	{
		if (execute == true) 
		{	
			execute = false;

			RaycastHit objectHit;
			if (Physics.Linecast (transform.position + Vector3.up * 100.0f, transform.position - Vector3.up * 100.0f, out objectHit)) 
			{
				transform.position = objectHit.point;
			}			
		}
	}
}
