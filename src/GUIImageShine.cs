/*
 * Sweeps a shine across a material by scrolling its texture offset from 1 toward 0 in 0.008 steps,
 * which is 125 timed calls. It also eases the shader's _Alpha up while visible and quickly down
 * otherwise.
 */
using UnityEngine;

public class GUIImageShine : MonoBehaviour {
	
	public Material mat;
	public bool visible;
	private float offset = 1;
	private float alpha = -1;
	
	void Start () {
		offset = 1;
		mat.mainTextureOffset = new Vector2 (0,0);
		
		alpha = mat.GetFloat ("_Alpha");
		
		InvokeRepeating ("DoUpdate", 0, 0.0166666f);
	}
	
	private void DoUpdate(){
		if (!this.gameObject.activeInHierarchy){
			return;
		}
		
		if (visible){
			alpha += 0.03f;
		} else {
			alpha -= 0.1f;
		}
		
		// Alpha can sit at -1 while only its 0..1 part reaches the shader, so becoming visible
		// from -1 takes about 34 steps before anything shows.
		alpha = Mathf.Clamp (alpha, -1, 1);
		
		offset -= 0.008f;
		mat.mainTextureOffset = new Vector2 (offset,0);
		
		mat.SetFloat ("_Alpha", Mathf.Clamp01(alpha));
		
		if (offset <= 0){
			Stop ();
		}
	}
	
	private void Stop(){
		CancelInvoke ("DoUpdate");
		
		// Restarting through Start resets the offset and rereads _Alpha after a random 0.1–1 s
		// pause.
		Invoke ("Start", Random.Range (0.1f, 1));
	}
	
	void OnApplicationQuit(){
		ResetOffset();
	}
	
	void OnDisable(){
		ResetOffset();
	}
	
	private void ResetOffset(){
		mat.mainTextureOffset = new Vector2 (0,0);
	}
}
