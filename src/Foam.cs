using UnityEngine;

/// <summary>
/// Scatters and animates a group of foam pieces. Awake registers the group with GameManager,
/// jitters each child's position and yaw, mirrors about half of them, and enables the group above
/// quality level 1. FixedUpdate scrolls two texture layers of the foam material at different rates,
/// and the offsets are set back to zero on destroy or quit.
/// </summary>
public class Foam : MonoBehaviour {

	public Material foamMaterial;

	float increment_A;
	float increment_B;

	public float speed = 0.002F;

	private void Awake () {

		if(GameManager.Instance){
			GameManager.Instance.foamGroup = this;
		}

		foreach(Transform child in transform){
			child.localPosition += new Vector3(Random.Range(-2F,2F),0F,Random.Range(-2F,2F));
			child.localEulerAngles += new Vector3(0F, Random.Range(-5F,5F),0F);

			if(Random.Range(0F,1F) > 0.5F){
				child.localScale = new Vector3(-child.localScale.x, child.localScale.y, child.localScale.z);
			}

		}

		// At quality levels 0 and 1 the group keeps its current active state; EnableFoam and
		// DisableFoam stay public for switching it later.
		if(QualitySettings.GetQualityLevel() > 1)
			EnableFoam();

	}

	public void EnableFoam(){
		gameObject.SetActive (true);
		foreach (Transform child in transform) {
			if(GameManager.Instance){
				GameManager.Instance.sceneryElements.Add(child.gameObject);
			}
		}

	}

	public void DisableFoam(){
		gameObject.SetActive (false);
	}
	
	private void FixedUpdate () {

		// The first layer moves 1.3 times as fast as the second; Repeat keeps both offsets in [0,
		// 1), e.g. -0.002 becomes 0.998.
		increment_A -= speed * 1.3f;
		increment_B -= speed;

		increment_A = Mathf.Repeat(increment_A, 1f);
		increment_B = Mathf.Repeat(increment_B, 1f);
		
			foamMaterial.SetTextureOffset("_MainTex", new Vector2(increment_A, increment_A));
			foamMaterial.SetTextureOffset("_SecondTex", new Vector2(-increment_B, increment_B));
		

	}

	void OnApplicationQuit() {
		ResetMaterial();
	}

	void OnDestroy() {
		ResetMaterial();
	}

	void ResetMaterial(){
		foamMaterial.SetTextureOffset("_MainTex", new Vector2(0, 0));
		foamMaterial.SetTextureOffset("_SecondTex", new Vector2(0, 0));
	}
}
