/*
 * Plays a short tinted burst where a flow item lands: Start picks a spin rate, jitters the
 * position by up to 5 units and tints the Image by itemType at 0.6 alpha. Each fixed step then
 * fades alpha by 0.06, grows the scale and spins, so the burst destroys itself after about ten
 * steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFlowValueParticle : MonoBehaviour {
	
	[HideInInspector]
	public GUIValueContainer.ValueItem itemType;
	
	private Image image;
	
	private float angleSpeed;
	
	void Start () {
		image = this.GetComponent <Image>();
		angleSpeed = Random.Range (-4f, 4f);
		
		this.transform.position += new Vector3(Random.Range (-5f, 5f), Random.Range (-5f, 5f), 0);
		
		// An itemType not listed keeps the Image's existing colour and alpha.
		switch (itemType){
		case GUIValueContainer.ValueItem.Coin:
			image.color = new Color(1, 1, 0, 0.6f);
			break;
		case GUIValueContainer.ValueItem.Cash:
			image.color = new Color(0, 1, 0, 0.6f);
			break;
		case GUIValueContainer.ValueItem.Energy:
			image.color = new Color(0, 1, 0, 0.6f);
			break;
		case GUIValueContainer.ValueItem.Fuel:
			image.color = new Color(1, 0, 0, 0.6f);
			break;
		}
	}
	
	void FixedUpdate () {
		
		image.color -= new Color (0, 0, 0, 0.06f);
		this.transform.localScale += new Vector3 (0.15f, 0.15f, 0);
		
		this.transform.localEulerAngles += new Vector3(0, 0, angleSpeed);
		
		if (image.color.a <= 0){
			Destroy (this.gameObject);
		}
	}
}
