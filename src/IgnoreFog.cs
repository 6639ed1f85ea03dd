using UnityEngine;

public class IgnoreFog : MonoBehaviour {



	// Use this for initialization
	void Start () {

		// Reading material gives this renderer its own copy, so only this object loses fog.
		GetComponent<Renderer>().material.shader = Shader.Find("VD Vertex Color Mobile/Ramp No Fog");
	}
}
