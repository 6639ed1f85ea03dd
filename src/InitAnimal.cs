/*
 * Chooses for each instance between a static mesh and an animated child named "anim". At quality
 * level 3 or higher, half the instances show the animated model with a randomised clip speed and
 * start time; the rest show only the static renderer.
 */
using UnityEngine;

public class InitAnimal : MonoBehaviour {

	SwitchUVs switchUV;
	
	GameObject animatedModel;
	
	MeshRenderer rend;
	Animation anim;


	void Awake()
	{
		rend = GetComponent<MeshRenderer>();

		animatedModel = transform.Find("anim").gameObject;
		anim = animatedModel.GetComponent<Animation>();
		anim.playAutomatically = false;
		gameObject.isStatic = true;

		Init();
	}
	
	void Start () {
		GameManager.Instance.sceneryElements.Add(gameObject);	
	}
	
	public void Init() {

		if (QualitySettings.GetQualityLevel() >= 3 && Random.Range(0F, 1F) >= 0.5F)
		{
			rend.enabled = false;
			animatedModel.SetActive(true);
			anim.enabled = true;
			StartAnimation();
		}
		else
		{
			StopAnimation();
			anim.enabled = false;
			rend.enabled = true;
			animatedModel.SetActive(false);
		}
	}
		

	/// <summary>
	/// Unity calls OnEnable right after Awake, so on first activation this rolls new clip speed and
	/// start values over those Init just set; it also restarts the clip on each reactivation.
	/// </summary>
	void OnEnable()
	{
		if (anim.enabled)
			StartAnimation();
	}


	public void StartAnimation()
	{
		anim["Take 001"].speed = Random.Range(0.99F, 1.01F);
		anim["Take 001"].normalizedTime = Random.Range(0F, 4F);
		anim.Play();
	}

	public void StopAnimation()
	{
		anim.Stop();
	}
}
