/*
 * Registers its GameObject in GameManager's sceneryElements at Start, when a GameManager exists.
 */
using UnityEngine;


public class SpecialElement : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		if (GameManager.Instance != null)
		{
			AddElementToList();
		}
	}
	
	public void AddElementToList()
	{
		GameManager.Instance.sceneryElements.Add(gameObject);
	}
}
