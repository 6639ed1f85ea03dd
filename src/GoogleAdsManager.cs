/*
 * Shows interstitial ads more often as the session count grows. Start raises a persisted session
 * counter, picks the list of request steps for that session and loads the first ad.
 * ShowInterstitial counts calls and shows an ad only when the current step's count is reached,
 * then moves to the next step and stays on the last. After an ad closes, OnInterstitialClosed and
 * DestroyInterstitial replace it with a newly loaded one.
 */
using System;
using System.Collections;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GoogleAdsManager : MonoBehaviour
{
    [HideInInspector]
    public static GoogleAdsManager Instance = null;

    /// <summary>
    /// Static guard: a later instance finds it set and destroys its own GameObject.
    /// </summary>
    private static bool _instantiated;

    [HideInInspector]
    public bool isInterstitialOpen;

    private GoogleMobileAds.Api.InterstitialAd interstitial;

    [Header("Setup")]
    public string interstitialId_IOS = string.Empty;
    public string interstitialId_AND = string.Empty;
    /// <summary>
    /// Set in Start from interstitialId_AND and used for every ad created.
    /// </summary>
    private string interstitialUnitId = string.Empty;

    [HideInInspector]
    public ArrayList requestStepsList = new ArrayList();

    [HideInInspector]
    public ObscuredInt requestStepsIndex = new ObscuredInt(0);

    [HideInInspector]
    public ObscuredInt currentRequests = new ObscuredInt(0);

    void Awake()
    {
        if (_instantiated)
        {
            Destroy(gameObject);
            return;
        }
        _instantiated = true;
        Instance = this;
    }

    void Start()
    {
        // The counter is raised before the switch, so the switch on count minus one sees 0 on the
        // first launch.
        ObscuredPrefs.SetInt("settings_sessionCount", ObscuredPrefs.GetInt("settings_sessionCount") + 1);

        GameManager.Instance.Log("Interstitial session number " + (ObscuredPrefs.GetInt("settings_sessionCount")) + ".");

        switch (ObscuredPrefs.GetInt("settings_sessionCount") - 1)
        {
            // First session: an ad on the 10th call, then on the 5th, 3rd and 2nd calls after each
            // one, then on every call.
            case 0:

                requestStepsList.Add(10);
                requestStepsList.Add(5);
                requestStepsList.Add(3);
                requestStepsList.Add(2);
                requestStepsList.Add(1);

                break;
            case 1:

                requestStepsList.Add(5);
                requestStepsList.Add(4);
                requestStepsList.Add(2);
                requestStepsList.Add(1);

                break;
            case 2:

                requestStepsList.Add(3);
                requestStepsList.Add(2);
                requestStepsList.Add(1);

                break;

            case 3:

                requestStepsList.Add(2);
                requestStepsList.Add(2);
                requestStepsList.Add(1);

                break;

            default:

                // From the fifth session on, every call can show an ad.
                requestStepsList.Add(1);

                break;
        }

        interstitialUnitId = interstitialId_AND;

        RequestNewInterstitial();
    }

    private void RequestNewInterstitial()
    {
        interstitial = new GoogleMobileAds.Api.InterstitialAd(interstitialUnitId);
        GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
        interstitial.LoadAd(request);
    }

    public void ShowInterstitial()
    {
        // Returns at once for players with ad removal or any of the fuel purchases, without
        // counting the call.
        if(ObscuredPrefs.GetInt("user_removeAds")==1 || ObscuredPrefs.GetInt("user_fuelHalfTime") == 1 || ObscuredPrefs.GetInt("user_fuelFreePlay") == 1 || ObscuredPrefs.GetInt("user_fuelPacks")>0)
            return;

        if(requestStepsList.Count == 0)
        {
            GameManager.Instance.Log("An interstitial has been requested, but it will be skipped due to uninitialized request steps list");

            return;
        }

        if ((int)requestStepsList[requestStepsIndex] == 0)
            return;

        // Calls are skipped until currentRequests reaches the step minus one. With step 10, calls
        // 1 to 9 raise it from 0 to 9 and return; on the 10th call 9 < 9 is false, so the ad is
        // shown.
        if ((int)currentRequests < (int)requestStepsList[requestStepsIndex] - 1)
        {
            currentRequests++;
            GameManager.Instance.Log("An interstitial has been requested, but requests are " + currentRequests + " out of " + (int)requestStepsList[requestStepsIndex] + " and will be skipped.");

            return;
        }

        GameManager.Instance.Log("An interstitial has been requested and it will be shown due to having reached the number of requests for this step. Requests: "+currentRequests+", step number: "+requestStepsIndex+".");

        currentRequests = 0;

        requestStepsIndex++;
        // Clamping keeps the index on the last step once the list runs out; with that step at 1, 0
        // < 0 is false, so every later call shows. Count is above zero here, so the upper bound is
        // never negative.
        requestStepsIndex = Mathf.Clamp(requestStepsIndex, 0, requestStepsList.Count - 1);

        GameManager.Instance.Log("New request step length: "+(int)(requestStepsList[requestStepsIndex])+".");

        // The step has already advanced even when no ad is loaded, so such a call uses up its turn
        // without showing anything.
        if (IsInterstitialLoaded())
        {
            // The close handler is added on each show and removed in OnInterstitialClosed, so only
            // one copy is attached at a time.
            interstitial.OnAdClosed += OnInterstitialClosed;
            isInterstitialOpen = true;

            interstitial.Show();
        }
    }

    public void OnInterstitialClosed(object sender, EventArgs args)
    {
        interstitial.OnAdClosed -= OnInterstitialClosed;
        isInterstitialOpen = false;

        // DestroyInterstitial runs by name after 0.5 s; it destroys the shown ad and loads a new
        // one, so each InterstitialAd object is shown only once.
        Invoke("DestroyInterstitial", 0.5f);
    }

    private void DestroyInterstitial()
    {
        interstitial.Destroy();

        RequestNewInterstitial();
    }

    public bool IsInterstitialLoaded()
    {
        return interstitial.IsLoaded();
    }
}
