/*
 * Wires up Google Mobile Ads for the UMController singleton. RegisterActionGoogleAds, called from
 * Start, initialises the plugin, subscribes the interstitial and rewarded-video handlers, then
 * requests a banner, an interstitial and a rewarded video. Each banner that loads or fails is
 * refreshed by a coroutine after timeToRefreshBanner seconds, and failed interstitial and rewarded
 * loads are retried after the same delay. IsRewardVideoLoaded tracks whether a rewarded video can
 * be shown, and actionCallBackRewardVideo holds what runs when the reward is granted. The utility
 * region keeps play counters in PlayerPrefs to decide when an interstitial or rewarded video
 * appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SA.Common.Pattern;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System;

public partial class UMController : SingletonBehaviour<UMController>
{
    #region GOOGLE MOBILE ADS
    [Header("GOOGLE MOBILE ADS")]
    [SerializeField]
    private TextAnchor anchorBanner = TextAnchor.LowerCenter;
    [SerializeField]
    private GADBannerSize sizeBanner = GADBannerSize.BANNER;
    [SerializeField]
    private float timeToRefreshBanner = 60;
    [SerializeField]
    private bool isShowAdAwake = true;

    /// <summary>
    /// Threshold shared by ShowAdsAwake and ShowAdsLostGame: once a stored counter reaches this
    /// value, an ad is shown and the counter resets to 0.
    /// </summary>
    [SerializeField]
    private int numberOfPlayToShowInterstitial = 4;

    ///Banner ads
    GoogleMobileAdBanner banner1;
    GoogleMobileAdBanner banner2;

    private int idBannerShow;

    /// <summary>
    /// Lets only the first interstitial load after startup trigger ShowAdsAwake; reloads after that
    /// do not.
    /// </summary>
    bool awake = true;

    /// <summary>
    /// Starts as a no-op so HandleOnReward has something to invoke even if no caller has supplied a
    /// callback.
    /// </summary>
    private Action actionCallBackRewardVideo = () => { };

    void RegisterActionGoogleAds()
    {
        GoogleMobileAd.Init();

        GoogleMobileAd.OnInterstitialLoaded += OnInterstitialsLoaded;
        GoogleMobileAd.OnInterstitialOpened += OnInterstitialsOpen;
        GoogleMobileAd.OnInterstitialClosed += OnInterstitialsClosed;
        GoogleMobileAd.OnInterstitialFailedLoading += OnInterstitialsFailedLoading;
        GoogleMobileAd.OnRewardedVideoAdOpened += HandleOnRewardVideoOpened;
        GoogleMobileAd.OnRewardedVideoLoaded += HandleOnRewardedVideoLoaded;
        GoogleMobileAd.OnRewardedVideoAdClosed += HandleOnRewardedVideoAdClosed;
        GoogleMobileAd.OnRewardedVideoAdFailedToLoad += HandleOnRewardedVideoAdFailedToLoad;
        GoogleMobileAd.OnRewarded += HandleOnReward;

        // The requests come after every subscription so the handlers are already attached when
        // load results arrive.
        RequestBanner();
        RequestInterstitial();
        RequestVideoReward();
    }

    void OnLoadedAction(GoogleMobileAdBanner banner)
    {
        if (isShowAdAwake)
        {
            ShowAdsBanner();
        }
        // Started by string name so that RemoveAds can stop it by name. Each refresh leads to
        // another load or failure event, which starts the coroutine again and keeps the refresh
        // cycle going.
        StartCoroutine("RefreshBanner", banner);
    }

    void RequestBanner()
    {
        banner1 = GoogleMobileAd.CreateAdBanner(anchorBanner, sizeBanner);
        banner1.ShowOnLoad = isShowAdAwake;
        banner1.OnFailedLoadingAction += OnFailedLoadingAction;
        banner1.OnLoadedAction += OnLoadedAction;

        // The second banner is created half an interval later, 30 s with the default of 60, so its
        // load and refresh cycle is offset from banner1.
        DOVirtual.DelayedCall(timeToRefreshBanner / 2, () =>
        {
            banner2 = GoogleMobileAd.CreateAdBanner(anchorBanner, sizeBanner);
            banner2.ShowOnLoad = isShowAdAwake;
            banner2.OnFailedLoadingAction += OnFailedLoadingAction;
            banner2.OnLoadedAction += OnLoadedAction;
        });
    }

    public void ShowAdsBanner()
    {
        Debug.Log("Google Ads: Show Banner");
        // Shows whichever banner is not on screen: if banner1 is already visible, banner2 is shown
        // instead.
        if (banner1.IsOnScreen)
        {
            banner2.Show();
        }
        else
        {
            banner1.Show();
        }
    }

    public void HideAdsBanner()
    {
        Debug.Log("Google Ads: Hide Banner");
        // Null checks are needed because banner2 exists only after the delayed call in
        // RequestBanner.
        if (banner1 != null &&  banner1.IsOnScreen)
        {
            banner1.Hide();
        }
        if (banner2 != null && banner2.IsOnScreen)
        {
            banner2.Hide();
        }
    }

    void OnFailedLoadingAction(GoogleMobileAdBanner obj)
    {
        // A failed banner goes through the same delayed refresh as a loaded one, so a failure is
        // retried after timeToRefreshBanner seconds.
        StartCoroutine("RefreshBanner", obj);
    }

    IEnumerator RefreshBanner(GoogleMobileAdBanner banner)
    {
        yield return new WaitForSeconds(timeToRefreshBanner);
        banner.Refresh();
    }

    ///Interstitial ads
    void RequestInterstitial()
    {
        GoogleMobileAd.LoadInterstitialAd();
    }

    public void ShowInterstitialAd()
    {
        GoogleMobileAd.ShowInterstitialAd();
        // Starts loading the next interstitial right after showing one, so another is ready for
        // the next call.
        GoogleMobileAd.LoadInterstitialAd();
    }

    private void OnInterstitialsLoaded()
    {
        if (awake)
        {
            awake = false;
            ShowAdsAwake();
        }
    }

    private void OnInterstitialsOpen()
    {
    }

    private void OnInterstitialsClosed()
    {
    }

    private void OnInterstitialsFailedLoading(int arg)
    {
        // Retries after timeToRefreshBanner seconds; the banner interval doubles as the retry
        // delay for every ad type.
        StartCoroutine(RefreshInterstitials());
    }

    IEnumerator RefreshInterstitials()
    {
        yield return new WaitForSeconds(timeToRefreshBanner);
        RequestInterstitial();
    }

    ///Reward Video ads
    void RequestVideoReward()
    {
        GoogleMobileAd.LoadRewardedVideo();
    }

    private void HandleOnReward(string arg1, int arg2)
    {
        // The reward name and amount arguments are ignored; only the stored callback is run.
        if (actionCallBackRewardVideo != null)
        {
            actionCallBackRewardVideo();
        }
    }

    void HandleOnRewardVideoOpened()
    {
    }
    private void HandleOnRewardedVideoAdClosed()
    {
        // Clears the flag when the video closes, then loads the next one. The flag becomes true
        // again only through HandleOnRewardedVideoLoaded.
        IsRewardVideoLoaded = false;
        GoogleMobileAd.LoadRewardedVideo();
    }

    void HandleOnRewardedVideoLoaded()
    {
        IsRewardVideoLoaded = true;
    }

    public void ShowRewardedVideoAd()
    {
        // Resets the callback to a no-op so a callback from an earlier request does not run for
        // this video. If no video is loaded, nothing is shown.
        actionCallBackRewardVideo = () => { };
        if (IsRewardVideoLoaded)
        {
            GoogleMobileAd.ShowRewardedVideo();
        }
    }

    public void ShowRewardedVideoAd(Action callBack)
    {
        // The parameterless overload resets the callback first, and the callBack stored afterwards
        // is the one HandleOnReward runs when the reward event fires.
        ShowRewardedVideoAd();
        actionCallBackRewardVideo = callBack;
    }

    void HandleOnRewardedVideoAdFailedToLoad(int obj)
    {
        StartCoroutine(RefreshRewardedVideoAd());
    }

    IEnumerator RefreshRewardedVideoAd()
    {
        yield return new WaitForSeconds(timeToRefreshBanner);
        RequestVideoReward();
    }

    void RemoveAds()
    {
        banner1.Hide();
        // Stops every coroutine started with the name "RefreshBanner", which covers both banners'
        // refresh loops.
        StopCoroutine("RefreshBanner");
    }

    #endregion

    #region Utility

    public void ShowAdsAwake()
    {
        // Counts one per call. With a threshold of 4, calls 1 to 3 store 1, 2 and 3, and call 4
        // reaches 4, shows an ad and stores 0.
        int countGameAwake = PlayerPrefs.GetInt("GAMEAWAKE_COUNT", 0);
        countGameAwake++;
        if (countGameAwake >= numberOfPlayToShowInterstitial)
        {
            // Integer Random.Range excludes the upper bound, so rand is 0, 1 or 2. That gives an
            // interstitial one time in three and a rewarded video two times in three.
            int rand = UnityEngine.Random.Range(0, 3);
            if (rand == 0)
            {
                ShowInterstitialAd();
            }
            else
            {
                // Uses the parameterless overload, so no reward callback runs, and nothing appears
                // if no rewarded video is loaded.
                ShowRewardedVideoAd();
            }
            PlayerPrefs.SetInt("GAMEAWAKE_COUNT", 0);
        }
        else
        {
            PlayerPrefs.SetInt("GAMEAWAKE_COUNT", countGameAwake);
        }
        PlayerPrefs.Save();
    }

    public void ShowAdsLostGame()
    {
        // Does not increment the counter itself; GAMEOVER_COUNT only grows through
        // AddTurnForShowAds, and below the threshold nothing is written.
        int countGameOver = PlayerPrefs.GetInt("GAMEOVER_COUNT", 0);
        if (countGameOver >= numberOfPlayToShowInterstitial)
        {
            int rand = UnityEngine.Random.Range(0, 3);
            if (rand == 0)
            {
                ShowInterstitialAd();
            }
            else
            {
                ShowRewardedVideoAd();
            }
            PlayerPrefs.SetInt("GAMEOVER_COUNT", 0);
            PlayerPrefs.Save();
        }
    }

    public void AddTurnForShowAds()
    {
        var countGameOver = PlayerPrefs.GetInt("GAMEOVER_COUNT", 0);
        countGameOver++;
        PlayerPrefs.SetInt("GAMEOVER_COUNT", countGameOver);
        PlayerPrefs.Save();
    }
    #endregion
}
