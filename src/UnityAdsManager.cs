/*
 * Shows rewarded video ads and grants the chosen prize once a video finishes. ShowAd checks that
 * an ad is ready, stores the requested prize in adPrize, mutes audio and raises an input blocker,
 * then shows the ad. OnVideoCallback later reads adPrize to pick a reward method. Rewards run
 * through Invoke half a second later, and the blocker and shop ad check are scheduled after every
 * callback, whatever the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using CodeStage.AntiCheat.ObscuredTypes;

public class UnityAdsManager : MonoBehaviour {
	public enum Prize 
	{
		Coin,
		Cash,
		Fuel,
		Energy,
		EnergyRace,
		Repair,
		DoublePrize
	}
	/// <summary>
	/// Holds the prize between ShowAd and the asynchronous callback, so a second ShowAd before the
	/// callback arrives would replace it.
	/// </summary>
	Prize adPrize;

    [HideInInspector] public static UnityAdsManager Instance = null;
    /// <summary>
    /// Static, so a later copy sees it set, destroys itself in Awake, and leaves the first object
    /// as Instance.
    /// </summary>
    private static bool _instantiated;

    private static UnityAction ga;

    private string gameID = string.Empty;
	
	void Awake () 
	{
		if (_instantiated) 
		{
			Destroy(gameObject);
			return;
		}
		
		_instantiated = true;
		Instance = this;

        gameID = "YOUR_UNITY_ADS_GAME_ID";

        // The second argument of Initialize is test mode, passed here as false.
        if(Advertisement.isSupported)
            Advertisement.Initialize(gameID, false);
	}
	
	public void ShowAd(Prize prize)
	{
		// With no ad ready, a localized one-button popup is shown, and its button fades it out;
		// adPrize, audio and the blocker stay untouched.
		if(!CheckAdReady())
        {
            GameManager.Instance.guiElements.customPopup.Init(() => GameManager.Instance.guiElements.customPopup.FadeOut(), 
                                                                LanguageManager.Instance.GetLocalizedString("ok"), 
                                                                LanguageManager.Instance.GetLocalizedString("pr_shop_noads"), false);
			return;
		}
        GameManager.Instance.guiElements.customPopup.ForceClosePopup();

        adPrize = prize;
        // Paired with "master_on" in OnVideoCallback, so the two must stay matched or audio stays
        // muted.
        AkSoundEngine.PostEvent("master_off", GameManager.Instance.gameObject);
        // Blocks taps while the ad plays; DisableBlocker lowers it 0.5 seconds after the callback.
        GameManager.Instance.guiElements.inputBlocker.SetActive(true);
        ShowOptions options = new ShowOptions{ resultCallback = OnVideoCallback};
        Advertisement.Show("rewardedVideoZone", options);
	}
    
    public void OnVideoCallback(ShowResult result)
    {
        // Only a finished video pays out and bumps the lifetime ad counter; skipped or failed
        // results still restore audio and the blocker.
        if(result == ShowResult.Finished) 
        {
            ObscuredPrefs.SetInt("log_adsAbsolute", ObscuredPrefs.GetInt("log_adsAbsolute") + 1);
            FacebookManager.Instance.LogVideoAd();
            // Invoke finds methods by string name, so renaming a Get method without updating its
            // string stops that reward from being granted.
            switch (adPrize)
            {
                case Prize.Cash:
                    Invoke("GetCash", 0.5f);
                    break;
                case Prize.Coin:
                    Invoke("GetCoin", 0.5f);
                    break;
                case Prize.Fuel:
                    Invoke("GetFuel", 0.5f);
                    break;
                case Prize.Energy:
                    Invoke("GetEnergy", 0.5f);
                    break;
                case Prize.EnergyRace:
                    Invoke("GetEnergyRace", 0.5f);
                    break;
                case Prize.DoublePrize:
                    Invoke("GetDoublePrize", 0.5f);
                    break;
            }
        }
        AkSoundEngine.PostEvent("master_on", GameManager.Instance.gameObject);
        
        // The shop rechecks ad readiness after 1 second, later than the 0.5-second reward and
        // blocker timers.
        Invoke("InvokeCheckAd", 1);            
        Invoke("DisableBlocker", 0.5f);          
    }
    private void InvokeCheckAd()
    {
        GameManager.Instance.guiElements.shopView.CheckAd();
    }

    public bool CheckAdReady()
    {
        return Advertisement.IsReady("rewardedVideoZone");
    }

    void DisableBlocker()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
    }

    void GetCoin()
    {
        // Grants 50 coins, so a balance of 120 becomes 170, and the lifetime coin log rises by the
        // same 50.
        ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + 50);
        ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + 50);
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.coinBar);
        GameManager.Instance.RefreshCoins();
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Coin", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }
    void GetCash()
    {
        ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + 1);
        ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + 1);
        // The single cash point is also recorded as a local transaction of the same amount.
        BackendManager.Instance.GenerateLocalTransaction(1);
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.cashBar);
        GameManager.Instance.RefreshCash();
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Cash", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }
    void GetFuel()
    {
        AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject);
        // Called twice, so one ad gives two fuel refills.
        FuelManager.Instance.DoRefillOne();
        FuelManager.Instance.DoRefillOne();
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.fuelBar);
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Fuel", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }
    void GetEnergy()
    {

        // Adds 2 energy; e.g. 3 becomes 5, and the energy log rises by 2 as well.
        ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 2);
        ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + 2);
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.energyBar);
        GameManager.Instance.RefreshEnergy();
        AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject);
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Energy", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }
    /// <summary>
    /// Same energy grant as GetEnergy, but it skips the shop bar and signals the race view instead;
    /// analytics still logs it as "Energy".
    /// </summary>
    void GetEnergyRace()
    {
        ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 2);
        ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + 2);
        GameManager.Instance.RefreshEnergy();
        StartCoroutine("EnergyRaceSequence");
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Energy", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }
    void GetDoublePrize()
    {
        AkSoundEngine.PostEvent("slot_reward_play", GameManager.Instance.gameObject);
        GameManager.Instance.guiElements.shopView.UseDoublePrize();
    }

    /// <summary>
    /// Sets the flag false, then true after 1.4 seconds. WaitForSecondsRealtime ignores
    /// Time.timeScale, so the flag still flips while the game is paused.
    /// </summary>
    IEnumerator EnergyRaceSequence()
    {
        GameManager.Instance.guiElements.singleRaceView.energyAdFilled = false;
        yield return new WaitForSecondsRealtime(1.4f);
        GameManager.Instance.guiElements.singleRaceView.energyAdFilled = true;
    }
}
