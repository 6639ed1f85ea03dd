/*
 * Moves one sprite item across the screen in fixed steps, either along a path from fromPos to
 * toPos or in a short vertical burst into or out of pointPos. The spawner sets the hidden public
 * fields before Start runs, because Start reads them to place, scale and randomise the item.
 * FixedUpdate advances the shared progress t from 0 to 1, eases the position, then applies curve
 * offset, scale and alpha fades. When t reaches 1 it can spawn a GUIFlowValueParticle tagged with
 * itemType, and then destroys itself. It also destroys itself as soon as the linked GUIAnimator
 * leaves IdleTarget.
 */
using UnityEngine;
using System.Collections;

public class GUIFlowItem : MonoBehaviour {
	
	[HideInInspector]
	public float time;
	[HideInInspector]
	public float speed;
	[HideInInspector]
	public Vector2 fromPos;
	[HideInInspector]
	public Vector2 toPos;
	[HideInInspector]
	public Vector2 pointPos;
	[HideInInspector]
	public float itemScale;
	[HideInInspector]
	public GUIFlow.FlowType flowType;
	[HideInInspector]
	public GUIFlow.EmitType emitType;
	[HideInInspector]
	public bool isFlow;
	[HideInInspector]
	public bool emitParticle;
	[HideInInspector]
	public GUIValueContainer.ValueItem itemType;
	/// <summary>
	/// Progress along the path, clamped to 0..1 and advanced by speed on each fixed step.
	/// </summary>
	private float t;
	
	private float posX, posY;
	private Transform myTransform;
	private SpriteRenderer image;
    [HideInInspector] 
    public GUIAnimator animator;
	
	/// <summary>
	/// Offset perpendicular to the path, used only by Curve flows; stays zero for bursts.
	/// </summary>
	private Vector2 direction = Vector2.zero;
	private float randomScale, randomShift;
	private float startScale;
	
    private Animator anim;
		
	void Start () {
		image = this.transform.Find ("Icon").GetComponent <SpriteRenderer>();
		myTransform = this.GetComponent <Transform>();
		myTransform.position = new Vector3 (fromPos.x, fromPos.y, 0);
		// Scales the prefab's own scale by itemScale, and its x component becomes the base that
		// Curve flows pulse around.
		myTransform.localScale *= itemScale;
		startScale = myTransform.localScale.x;
		
		// Step size chosen so t reaches 1 after about time/0.0166666 fixed steps; for example,
		// time = 1 gives speed ≈ 0.0167, which is about 60 steps.
		speed = 0.0166666f/time;
		
		if (isFlow) {
			myTransform.localEulerAngles = new Vector3(0, 0, Random.Range(-20f,20f));
			
			randomScale = Random.Range (-0.05f, 0.05f);
			randomShift = Random.Range (-1f, 1f);
			// Gives a vector along the path whose length is one fifteenth of the path length,
			// which the next line turns 90° to the side. For example, (0,0)→(300,0) gives (20,0),
			// rotated to (0,20).
			direction = (toPos - fromPos).normalized*Vector2.Distance (fromPos, toPos)/15;
			direction = RotateVector (direction, 90);
		} else {
			// Integer Random.Range excludes its upper bound, so each offset falls in -20..19.
			int randomOffsetX = Random.Range (-20,20);
			int randomOffsetY = Random.Range (-20,20);
			
			// The In variants start 200 units above (DownIn) or below (UpIn) the point and end on
			// it. The Out variants start on the point and end 200 units away. These replace
			// fromPos after the transform was already placed, so the first FixedUpdate moves the
			// item onto the new path.
			switch (emitType) {
			case GUIFlow.EmitType.DownIn:
				fromPos = new Vector2(pointPos.x + randomOffsetX, pointPos.y + randomOffsetY + 200);
				toPos = pointPos;
				break;
			case GUIFlow.EmitType.DownOut:
				fromPos = pointPos;
				toPos = new Vector2(pointPos.x + randomOffsetX, pointPos.y + randomOffsetY - 200);
				break;
			case GUIFlow.EmitType.UpIn:
				fromPos = new Vector2(pointPos.x + randomOffsetX, pointPos.y + randomOffsetY - 200);
				toPos = pointPos;
				break;
			case GUIFlow.EmitType.UpOut:
				fromPos = pointPos;
				toPos = new Vector2(pointPos.x + randomOffsetX, pointPos.y + randomOffsetY + 200);
				break;
			}
		}
        if(this.transform.Find("Icon").GetComponent<Animator>())
        { 
            anim = this.transform.Find("Icon").GetComponent<Animator>();
            StartCoroutine("AnimatorRandomFrame");
        }
    }
    /// <summary>
    /// Runs the icon animation very fast for two frames so each item lands on a random frame, then
    /// settles to a fixed speed of 2.
    /// </summary>
    IEnumerator AnimatorRandomFrame()
    {
        anim.speed = Random.Range(0f, 1000f);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        anim.speed = 2;
    }
	
	void FixedUpdate () {
        // The item only lives while the animator stays in IdleTarget, and animator must be
        // assigned before the first fixed step.
        if (animator.animStatus != GUIAnimator.AnimStatus.IdleTarget)
        {
            Destroy(this.gameObject);
        }
		
		t += speed;
		t = Mathf.Clamp01(t);
		
		posX = Mathf.SmoothStep(fromPos.x, toPos.x, t);
		posY = Mathf.SmoothStep(fromPos.y, toPos.y, t);
		myTransform.position = new Vector3(posX, posY, 0);
		// Pushes the item 100 units forward in local z after its world position is set.
		myTransform.localPosition += new Vector3(0, 0, -100);
		
		
		if (isFlow && flowType == GUIFlow.FlowType.Curve){
			// The sideways bulge follows sin(t·π): it is zero at both ends and peaks at t = 0.5,
			// where the example vector above gives up to ±20 units, scaled by randomShift.
			myTransform.position += new Vector3(direction.x, direction.y, 0)*Mathf.Sin (t*180*Mathf.Deg2Rad)*randomShift;
			// Scale runs from about half of startScale at the ends to about full size mid-path,
			// each varied by ±0.05 through randomScale.
			myTransform.localScale = Vector3.one*startScale*(0.5f + Mathf.Sin (t*180*Mathf.Deg2Rad)/2 + randomScale);
		}
		
		if (image != null){
			
			if (isFlow){
				if (t < 0.5f){
					// Alpha t·15 makes a flow fully opaque by t ≈ 0.067, and the mirrored formula
					// fades it out over the last ≈ 0.067.
					image.color = new Color(1, 1, 1, Mathf.Clamp01(t*15));
				} else {
					image.color = new Color(1, 1, 1, Mathf.Clamp01((1 - t)*15));
				}
			} else {
				if (emitType == GUIFlow.EmitType.DownOut || emitType == GUIFlow.EmitType.UpOut){
					// Out bursts stay opaque until t ≈ 0.09 and then fade to zero at t = 1, while
					// In bursts fade in and are opaque from t ≈ 0.91.
					image.color = new Color(1, 1, 1, Mathf.Clamp01(1.1f - t*1.1f));
				} else if (emitType == GUIFlow.EmitType.DownIn || emitType == GUIFlow.EmitType.UpIn){
					image.color = new Color(1, 1, 1, Mathf.Clamp01(t*1.1f));
				}
			}
			
		} else {
			try {
				// Falls back to the first child's SpriteRenderer; the empty catch absorbs GetChild
				// failing when there are no children.
				image = this.transform.GetChild (0).GetComponent <SpriteRenderer> ();
			} catch {}
		}
		
		if (t >= 1){
			if (emitParticle){
				GameObject instance = Instantiate (GameManager.Instance.guiElements.flow.valueParticle, 
				                                   this.transform.position, this.transform.rotation, GameManager.Instance.guiElements.flow.flowParent);
                // Moves the particle to the end of its siblings so it draws on top of them in the
                // UI.
                instance.transform.SetAsLastSibling();
                instance.GetComponent <GUIFlowValueParticle>().itemType = itemType;
			}
			
			Destroy (this.gameObject);
		}
		
	}
	
	/// <summary>
	/// Rotates v counter-clockwise by the given degrees using the standard 2D rotation matrix.
	/// </summary>
	Vector2 RotateVector(Vector2 v, float degrees) {
		float sin = Mathf.Sin (degrees*Mathf.Deg2Rad);
		float cos = Mathf.Cos (degrees*Mathf.Deg2Rad);
		
		float tx = v.x;
		float ty = v.y;
		v.x = (cos * tx) - (sin * ty);
		v.y = (sin * tx) + (cos * ty);
		return v;
	}
}
