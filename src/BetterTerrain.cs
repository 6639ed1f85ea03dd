/*
 * Scales the vertex colours of every other triangle by a random factor between 0.9 and 1.1 when
 * the object loads.
 */
using UnityEngine;

public class BetterTerrain : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Color[] colors = (Color[]) mesh.colors.Clone();
		
		int k = 0;
		float variant = Random.Range(0.9F, 1.1F);
		
		for (int i = 0; i < mesh.triangles.Length; ++i) {
			
			colors[mesh.triangles[i]] *= variant;
			
			k += 1;
			
			// After each three indices, one triangle, variant alternates between 1 and a new
			// random factor; shared vertices can be scaled more than once.
			if (k >= 3){
				if(variant == 1F){
					variant = Random.Range(0.9F, 1.1F);
				}
				else{
					variant = 1F;
				}
				k = 0;
			}
		}
		
		mesh.colors = colors;
	}
}
