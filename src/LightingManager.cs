/*
 * Applies one of four time-of-day lighting presets and one of four seasons to the scene.
 * CalculateLighting sets the sun light, ambient light, fog and skybox from a nested preset class,
 * then lets a game event or Classic mode override parts of that. It then tints particle and
 * headlight materials, switches car service lights and sizes the shadow bias from the track. Last
 * it calls CalculateSeason, which shifts the seasonal textures and sets the fog mode. Because the
 * class runs in edit mode, ticking apply in the inspector recomputes everything; on quit the
 * shared materials are put back to their defaults.
 */
using UnityEngine;

[ExecuteInEditMode]

public class LightingManager : MonoBehaviour
{
	private float skyRotation;
	
	[HideInInspector]
	public enum DayTime
	{
		Sunrise,
		Day,
		Sunset,
		Night
	}

	[HideInInspector]
	public enum Season
	{
		Summer,
		Autumn,
		Winter,
		Spring
	}

	[HideInInspector]
	public enum Weather
	{
		Clear,
		Cloudy,
		Foggy,
		Rainy,
		Snowy
	}

	/// <summary>
	/// Each preset class holds fixed values; its static initializer loads the skybox from Resources
	/// the first time the class is used.
	/// </summary>
	private static class Sunrise
	{
		public static Vector3 lightAngle = new Vector3(40F, 100F, 0F);
		public static float lightPower = 1.0f;
		public static float shadowPower = 0.15f;
		public static Color lightColor = new Color(0.82f, 0.65f, 0.9f, 1f);
		public static Color ambientColor = Color.black;
		public static Color fogColor = new Color(0.4f, 0.5f, 0.55f, 1f);
		public static float fogStart = 80F;
		public static float fogEnd = 240F;
		public static float fogDensity = 0.003F;
		public static Material skybox = (Material)Resources.Load("Skyboxes/Skybox_Sunrise");
		public static bool headLightsOn = false;
		public static Color particleColor = new Color(0.45f, 0.45f, 0.45f, 0.5f);
	}

	private static class Day
	{
		public static Vector3 lightAngle = new Vector3 (40F, 250F, 0F);
		public static float lightPower = 1.0f;
		public static float shadowPower = 0.3f;
		public static Color lightColor = Color.white;
		public static Color ambientColor = Color.black;
		public static Color fogColor = new Color(0.7f, 0.8f, 0.9f, 1f);
		public static float fogStart = 80F;
		public static float fogEnd = 240F;
		public static float fogDensity = 0.003F;
		public static Material skybox = (Material)Resources.Load("Skyboxes/Skybox_Day");
		public static bool headLightsOn = false;
		public static Color particleColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}

	private static class Sunset

	{

		public static Vector3 lightAngle = new Vector3 (14F, 230F, 0F);

		public static float lightPower = 1.0f;

		public static float shadowPower = 0.25f;

		public static Color lightColor = new Color(1.0f, 0.7f, 0.7f, 1f);

		public static Color ambientColor = Color.black;

		public static Color fogColor = new Color(0.75f, 0.5f, 0.4f, 1f);
		
		public static float fogStart = 80F;
		
		public static float fogEnd = 240F;

		public static float fogDensity = 0.003F;

		public static Material skybox = (Material)Resources.Load("Skyboxes/Skybox_Sunset");

		public static bool headLightsOn = false;

		public static Color particleColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);

	}

	private static class Night
	{
		public static Vector3 lightAngle = new Vector3(90.0f, 180f, 0F);
		public static float lightPower = 1.0f;
		public static float shadowPower = 0.2f;
		public static Color lightColor = new Color(0.15f, 0.15f, 0.3f, 1f);
		public static Color ambientColor = Color.black;
		public static Color fogColor = new Color(0.1f, 0.2f, 0.3f, 1f);
		public static float fogStart = 80F;
		public static float fogEnd = 240F;
		public static float fogDensity = 0.003F;
		public static Material skybox = (Material)Resources.Load("Skyboxes/Skybox_Night");
		public static bool headLightsOn = true;
		public static Color particleColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);
	}

	/// <summary>
	/// Skybox and fog colour that replace the time-of-day preset's values during the Christmas and
	/// Halloween events.
	/// </summary>
	private static class Events
	{
		public static Material skyboxHalloween = (Material)Resources.Load("Skyboxes/Skybox_Halloween");
		public static Color fogHalloween = new Color (0.46f, 0.21f, 0.27f, 1f);
		public static Material skyboxChristmas = (Material)Resources.Load ("Skyboxes/Skybox_Christmas");
		public static Color fogChristmas = new Color (1f, 1f, 1f, 1f);
	}


	/// <summary>
	/// Acts as an inspector button: Update clears it and recalculates once.
	/// </summary>
	public bool apply;
	public DayTime dayTime = DayTime.Day;
	public Season season;
	public Weather weather;

	public Color particleColor = Color.white;

	public Light sunLight;
	public Material[] seasonalMaterials;
	public Material[] particleMaterials;
	public Material[] headlightsMaterials;

	// called when the game starts
	void Awake()
	{
		// Seasonal textures are swapped for the current event only in play mode and only when a
		// GameManager exists.
		skyRotation = Random.Range(0F, 360F);

		if (Application.isPlaying) {
			if(GameManager.Instance){
				ConvertSeasonalMaterialsForEvent(GameManager.Instance.gameEvent);
			}
		}
	}

	void Update()
	{
		if (apply)
		{
			apply = false;
			CalculateLighting();
		}
	}

	/// <summary>
	/// Order matters here: the event and Classic-mode overrides must follow the preset, and the
	/// shadowBias set near the end is replaced by ChangeBias whenever a Racetrack exists.
	/// </summary>
	public void CalculateLighting()
	{
		bool headlightsEn = false;

		if(GameManager.Instance){
			// Any event other than None forces the Day preset, and dayTime stays Day afterwards.
			if(GameManager.Instance.gameEvent != GameManager.GameEvent.None){
				dayTime = DayTime.Day;
			}
		}

		switch (dayTime)
		{ 
		case DayTime.Sunrise:
			sunLight.transform.localEulerAngles = Sunrise.lightAngle;
			sunLight.intensity = Sunrise.lightPower;
			sunLight.shadowStrength = Sunrise.shadowPower;
			sunLight.color = Sunrise.lightColor;
			RenderSettings.ambientLight = Sunrise.ambientColor;
			RenderSettings.fogColor = Sunrise.fogColor;
			RenderSettings.fogDensity = Sunrise.fogDensity;
			RenderSettings.skybox = Sunrise.skybox;
			headlightsEn = Sunrise.headLightsOn;
			particleColor = Sunrise.particleColor;


			if(GameManager.Instance){
				// Each branch also posts a matching sound engine event on the GameManager object;
				// this is skipped when there is none, as in the editor.
				AkSoundEngine.PostEvent ("set_sunrise", GameManager.Instance.gameObject);	
			}

			break;

		case DayTime.Day:
			sunLight.transform.localEulerAngles = Day.lightAngle;
			sunLight.intensity = Day.lightPower;
			sunLight.shadowStrength = Day.shadowPower;
			sunLight.color = Day.lightColor;
			RenderSettings.ambientLight = Day.ambientColor;
			RenderSettings.fogColor = Day.fogColor;
			RenderSettings.fogDensity = Day.fogDensity;
			RenderSettings.skybox = Day.skybox;
			headlightsEn = Day.headLightsOn;
			particleColor = Day.particleColor;

			if(GameManager.Instance){
				AkSoundEngine.PostEvent ("set_day", GameManager.Instance.gameObject);	
			}

			break;

		case DayTime.Sunset:
			sunLight.transform.localEulerAngles = Sunset.lightAngle;
			sunLight.intensity = Sunset.lightPower;
			sunLight.shadowStrength = Sunset.shadowPower;
			sunLight.color = Sunset.lightColor;
			RenderSettings.ambientLight = Sunset.ambientColor;
			RenderSettings.fogColor = Sunset.fogColor;
			RenderSettings.fogDensity = Sunset.fogDensity;
			RenderSettings.skybox = Sunset.skybox;
			headlightsEn = Sunset.headLightsOn;
			particleColor = Sunset.particleColor;


			if(GameManager.Instance){
				AkSoundEngine.PostEvent ("set_sunset", GameManager.Instance.gameObject);	
			}

			break;

		case DayTime.Night:
			sunLight.transform.localEulerAngles = Night.lightAngle;
			sunLight.intensity = Night.lightPower;
			sunLight.shadowStrength = Night.shadowPower;
			sunLight.color = Night.lightColor;
			RenderSettings.ambientLight = Night.ambientColor;
			RenderSettings.fogColor = Night.fogColor;
			RenderSettings.fogDensity = Night.fogDensity;
			RenderSettings.skybox = Night.skybox;
			headlightsEn = Night.headLightsOn;
			particleColor = Night.particleColor;

			if(GameManager.Instance){
				AkSoundEngine.PostEvent ("set_night", GameManager.Instance.gameObject);	
			}

			break;
		}

		// Events replace only the skybox and fog colour; the light, shadows and particle tint keep
		// the Day preset's values.
		if(GameManager.Instance){
			if(GameManager.Instance.gameEvent == GameManager.GameEvent.Christmas){
				RenderSettings.skybox = Events.skyboxChristmas;
				RenderSettings.fogColor = Events.fogChristmas;
			}

			if(GameManager.Instance.gameEvent == GameManager.GameEvent.Halloween){
				RenderSettings.skybox = Events.skyboxHalloween;
				RenderSettings.fogColor = Events.fogHalloween;
			}
		}

		if(GameManager.Instance){
			if(GameManager.Instance.currentGameMode == GameManager.GameMode.Classic){
				// Classic mode sets fog density to 0.003 whichever preset ran.
				RenderSettings.fogDensity = 0.003F;
			}
		}

		// Shadows are turned off only when the chosen preset's strength is zero or less.
		if(sunLight.shadowStrength > 0){
			sunLight.shadows = LightShadows.Soft;
		}else{
			sunLight.shadows = LightShadows.None;
		}

		foreach(Material mat in particleMaterials){
			mat.SetColor("_TintColor", particleColor);
		}

		foreach(Material mat in headlightsMaterials){

			// Classic mode gets the demo headlight shader, every other mode (or no game manager, in
			// the editor) the regular one.
			if(GameManager.Instance && GameManager.Instance.currentGameMode == GameManager.GameMode.Classic){
				mat.shader = Shader.Find("FX/Headlights Demo");

			}else{
				mat.shader = Shader.Find("FX/Headlights");
			}

			
		}

		// Only objects tagged Car that carry a CarBehavior or a CarObstacle have their service
		// lights switched; an object with both is set twice to the same state.
		GameObject[] trafficCars = GameObject.FindGameObjectsWithTag ("Car");
		
		foreach(GameObject car in trafficCars){
			
			if(car.GetComponent<CarBehavior>()){
				CarBehavior carForLights = car.GetComponent<CarBehavior>();
				if(headlightsEn){
					carForLights.carServiceLights.SetActive(true);
				}else{
					carForLights.carServiceLights.SetActive(false);
				}
				
			}

			if(car.GetComponent<CarObstacle>()){
				CarObstacle carForLights = car.GetComponent<CarObstacle>();
				if(headlightsEn){
					carForLights.carServiceLights.SetActive(true);
				}else{
					carForLights.carServiceLights.SetActive(false);
				}
			}
		}



		// This default bias stays only when ChangeBias returns early because no Racetrack object
		// exists.
		sunLight.shadowBias = 0.3F;

		ChangeBias();

		CalculateSeason();

	}

	public void CalculateSeason()
	{
		// Each season picks a horizontal texture offset (0.001, 0.235, 0.469 or 0.704) and keeps
		// the vertical offset; Summer is the enum's first value and so the field's default.
		foreach (Material mat in seasonalMaterials)
		{
			switch (season)
			{
			case Season.Summer:
				mat.mainTextureOffset = new Vector2(0.0010F, mat.mainTextureOffset.y);
				break;
				
			case Season.Autumn:
				mat.mainTextureOffset = new Vector2(0.235F, mat.mainTextureOffset.y);
				break;
				
			case Season.Winter:
				mat.mainTextureOffset = new Vector2(0.469F, mat.mainTextureOffset.y);
				break;
				
			case Season.Spring:
				mat.mainTextureOffset = new Vector2(0.704F, mat.mainTextureOffset.y);
				break;
			}
		}

		SetFog();
	}

	private void SetFog()
	{
		// Quality level 0 turns fog off; any higher level uses exponential-squared fog, which is
		// driven by fogDensity.
		if (QualitySettings.GetQualityLevel() > 0)
		{
			RenderSettings.fogMode = FogMode.ExponentialSquared;
			RenderSettings.fog = true;
		}else{
			RenderSettings.fog = false;
		}
	}




	/// <summary>
	/// Steps dayTime through Day, Sunset, Night, Sunrise and back to Day, then rebuilds all
	/// lighting.
	/// </summary>
	public void SwitchTime()
	{
		switch (dayTime)
		{
		case DayTime.Day:
			dayTime = DayTime.Sunset;
			break;

		case DayTime.Sunset:
			dayTime = DayTime.Night;
			break;

		case DayTime.Night:
			dayTime = DayTime.Sunrise;
			break;

		case DayTime.Sunrise:
			dayTime = DayTime.Day;
			break;
			
		}

		CalculateLighting();
	}

	/// <summary>
	/// Steps season through Spring, Summer, Autumn, Winter and back; only the seasonal textures and
	/// fog are refreshed, not the light.
	/// </summary>
	public void SwitchSeason()
	{
		switch (season)
		{
		case Season.Spring:
			season = Season.Summer;
			break;

		case Season.Summer:
			season = Season.Autumn;
			break;

		case Season.Autumn:
			season = Season.Winter;
			break;

		case Season.Winter:
			season = Season.Spring;
			break;
		}

		CalculateSeason();
	}

	/// <summary>
	/// Scales the sun's shadow bias with the size of the track's background mesh.
	/// </summary>
	private void ChangeBias()
	{
		
		if (!GameObject.Find ("Racetrack"))
			return;

		GameObject env_bg = null;

		// A child whose name contains "_env_bg" is taken at once; otherwise the last child whose
		// name contains "_env_def" is used.
		foreach (Transform child in GameObject.Find("Racetrack").transform) {

			if(child.name.Contains("_env_bg")){
				env_bg = child.gameObject;
				break;
			}else if(child.name.Contains("_env_def")){
				env_bg = child.gameObject;
			}
		}

		// MaxSize ends as the largest bounds dimension; e.g. bounds of 1500 × 200 × 3000 give 3000
		// and a bias of 2.
		float MaxSize = 0F;
		if(env_bg.GetComponent<Renderer>().bounds.size.x > MaxSize){
			MaxSize = env_bg.GetComponent<Renderer>().bounds.size.x;
		}
		if(env_bg.GetComponent<Renderer>().bounds.size.y > MaxSize){
			MaxSize = env_bg.GetComponent<Renderer>().bounds.size.y;
		}
		if(env_bg.GetComponent<Renderer>().bounds.size.z > MaxSize){
			MaxSize = env_bg.GetComponent<Renderer>().bounds.size.z;
		}

		sunLight.shadowBias = MaxSize / 1500F;
	}


	/// <summary>
	/// Points each seasonal material's main texture at the texture for the given event.
	/// </summary>
	void ConvertSeasonalMaterialsForEvent(GameManager.GameEvent gameEvent)
	{

		string eventStr = string.Empty;

		if (gameEvent == GameManager.GameEvent.None)
		{
			eventStr = "EventNone";
		}
		else if (gameEvent == GameManager.GameEvent.Christmas)
		{
			eventStr = "EventChristmas";
		}
		else if (gameEvent == GameManager.GameEvent.Halloween)
		{
			eventStr = "EventHalloween";
		}

		foreach (Material mat in seasonalMaterials)
		{
			// Takes the last five characters of the material name, and their first two for the
			// folder; e.g. "Scenery_AB_01" gives
			// "Textures/EventNone/Tex_Scenery_AB/diffuse_AB_01". Names shorter than five
			// characters make Substring throw.
			string textureName = mat.name.Substring(mat.name.Length - 5, 5);
			string path = "Textures/" + eventStr + "/Tex_Scenery_" + textureName.Substring(0, 2) + "/diffuse_" + textureName;
			// When nothing exists at that path, Resources.Load returns null and the material's
			// main texture is set to null.
			Texture2D textureDiff = (Texture2D)Resources.Load(path);

			mat.SetTexture("_MainTex", textureDiff);


		}
	}



	/// <summary>
	/// Puts the shared materials back to summer offsets, grey particle tint, the regular headlight
	/// shader and the no-event textures, so each quit leaves them in the same state.
	/// </summary>
	void OnApplicationQuit()
	{
		//Reset back to default variants
		foreach (Material mat in seasonalMaterials)
		{
			mat.mainTextureOffset = new Vector2(0.0010F, mat.mainTextureOffset.y);
		}

		foreach(Material mat in particleMaterials){
			mat.SetColor("_TintColor", Color.grey);
		}

		foreach(Material mat in headlightsMaterials){
			mat.shader = Shader.Find("FX/Headlights");
		}

		ConvertSeasonalMaterialsForEvent(GameManager.GameEvent.None);
	}
}
