/*
 * Loads and shows Google Mobile Ads banners, interstitials and rewarded videos, plus ADX banners
 * and interstitials loaded by key. Start keeps a single persistent instance and runs Init. Init
 * waits for server settings, maps interstitial types to ad unit IDs from "admob_" bind keys and
 * requests the banner. Unless admode_inter is "0", it also hooks the rewarded video events and
 * starts IUpdate. ShowInterstitial only requests an ad and sets isInterstitialShow. IUpdate then
 * checks about once a second, showing the ad when loaded or calling Interruption when the ad is
 * missing, the countdown ends or the network is down. Interruption and the failure handlers hide
 * the indicator and call AdManager.
 */
using UnityEngine;
using System.Collections;
using GoogleMobileAds.Api;
using VelriNex;
using System;
using System.Collections.Generic;

public class AD_AdMob : MonoBehaviour {
    public bool isInited;

    public static AD_AdMob ins = null;
    private BannerView bannerView;
    /// <summary>
    /// Latest InterstitialAd per interstitial type; RequestInterstitial overwrites the entry on
    /// each request.
    /// </summary>
    private Dictionary<string, InterstitialAd> interstitial;
    private RewardBasedVideoAd rewardBasedVideo;
    /// <summary>
    /// Interstitial type to ad unit ID, filled once in Init.
    /// </summary>
    private Dictionary<string, string> interstitialID;
    /// <summary>
    /// Seconds to wait for a load, from bind "interstitial_timeout" with 3 as the default; used by
    /// IUpdate and the ADX interstitial.
    /// </summary>
    private float timeout;

    public string bannerID = string.Empty;
    public string rewardVideoID = string.Empty;
    /// <summary>
    /// RequestBanner hides each newly requested banner unless this is true.
    /// </summary>
    public bool isBannerShow;
    /// <summary>
    /// Set by ShowInterstitial; IUpdate does nothing while this is false.
    /// </summary>
    public bool isInterstitialShow;

    private BannerView bannerADX;
    private InterstitialAd interADX;

    /// <summary>
    /// Set by the ADX OnAdLoaded handler; TimeoutInterADX gives up only while it is still false.
    /// </summary>
    private bool isLoadedInterADX;
    /// <summary>
    /// Set by the rewarded video failure handler so ShowRewardVideo stops waiting and skips Show.
    /// </summary>
    private bool isFailedRewardVideo;
    /// <summary>
    /// Negative means no countdown is running; IUpdate arms it with timeout and lowers it by 1 on
    /// each pass.
    /// </summary>
    private float timeoutTimer = -1f;

    public IEnumerator ShowBanner()
    {
        while (!isInited) yield return null;
        if (bannerView == null) yield break;
        isBannerShow = true;
        bannerView.Show();
    }

    public IEnumerator ShowInterstitial()
    {
        if (Server.GetBind("admode_inter") == "0") yield break;

        while (!isInited) yield return null;
        RequestInterstitial(AdManager.instance.interstitial_type);
        isInterstitialShow = true;
    }

    public IEnumerator ShowRewardVideo()
    {
        if (Server.GetBind("admode_inter") == "0") yield break;

        while (!isInited) yield return null;
        isFailedRewardVideo = false;
        // The load is started first, and the loop below waits until it either finishes or fails.
        rewardBasedVideo.LoadAd(createAdRequest(), rewardVideoID);

        IndicatorManager.instance.Show(gameObject);

        while (!rewardBasedVideo.IsLoaded() && !isFailedRewardVideo) yield return null;
        // On failure the handler has already run Interruption and hidden the indicator, so nothing
        // is shown.
        if (!isFailedRewardVideo) rewardBasedVideo.Show();
    }

    public void HideBanner()
    {
        if (bannerView == null) return;
        isBannerShow = false;
        bannerView.Hide();
    }

    public void HideInterstitial()
    {
        if (Server.GetBind("admode_inter") == "0") return;
        // Only clears the flag, so IUpdate ignores the pending ad from its next pass; the
        // requested ad itself is kept.
        isInterstitialShow = false;
    }

    /*
    ADX Banner表示
    */
    public void ShowBannerADX(string key)
    {
        // The previous ADX banner is destroyed before a new one replaces the reference.
        if (bannerADX != null) bannerADX.Destroy();
        bannerADX = new BannerView(key, AdSize.SmartBanner, AdPosition.Bottom);
        bannerADX.OnAdLoaded += (object sender, EventArgs args) =>
        {
            // The ADX banner is shown as soon as it loads, with no separate show call needed.
            bannerADX.Show();
        };
        bannerADX.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) =>
        {
        };
        bannerADX.OnAdClosed += (object sender, EventArgs args) =>
        {
        };
        bannerADX.OnAdLeavingApplication += (object sender, EventArgs args) =>
        {
        };
        bannerADX.LoadAd(createAdRequest());
    }

    /*
    ADX Banner非表示
    */
    public void HideBannerADX()
    {
        if (bannerADX != null)
        {
            bannerADX.Hide();
        }
    }

    /*
    ADX インタースティシャル表示
    */
    public void ShowInterstitialADX(string key)
    {
        if (interADX != null) interADX.Destroy();
        interADX = new InterstitialAd(key);
        // Reset before loading so a flag left over from the previous ad cannot stop the timeout.
        isLoadedInterADX = false;
        interADX.OnAdLoaded += (object sender, EventArgs args) =>
        {
            // Marking it loaded stops TimeoutInterADX from destroying an ad that is being shown.
            isLoadedInterADX = true;
            IndicatorManager.instance.Hide(gameObject);
            interADX.Show();
        };
        interADX.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) =>
        {
        };
        interADX.OnAdOpening += (object sender, EventArgs args) =>
        {
        };
        interADX.OnAdClosed += (object sender, EventArgs args) =>
        {
            AdManager.instance.DelayInterCallback();
        };
        interADX.OnAdLeavingApplication += (object sender, EventArgs args) =>
        {
        };
        interADX.LoadAd(createAdRequest());
        IndicatorManager.instance.Show(gameObject);
        // Runs TimeoutInterADX by name after timeout seconds; with the default of 3 it fires 3
        // seconds after the request.
        Invoke("TimeoutInterADX", timeout);
    }

    /*
    ADX インタースティシャル表示タイムアウト
    */
    public void TimeoutInterADX()
    {
        // Only an ad that has not loaded in time is dropped; AdManager is then notified as on
        // close.
        if (interADX != null && !isLoadedInterADX)
        {
            interADX.Destroy();
            IndicatorManager.instance.Hide(gameObject);
            AdManager.instance.DelayInterCallback();
        }
    }

    /*
    ADX インタースティシャル非表示
    */
    public void HideInterstitialADX()
    {
        if (interADX != null)
        {
            interADX.Destroy();
            IndicatorManager.instance.Hide(gameObject);
        }
    }

    public void RequestBanner()
    {
        // The old banner is destroyed first, so only one banner view exists at a time.
        if (bannerView != null) bannerView.Destroy();
        bannerView = new BannerView(bannerID, AdSize.SmartBanner, AdPosition.Bottom);
        bannerView.OnAdLoaded += HandleAdLoaded;
        bannerView.OnAdFailedToLoad += HandleAdFailedToLoad;
        bannerView.OnAdOpening += HandleAdOpened;
        bannerView.OnAdClosed += HandleAdClosed;
        bannerView.OnAdLeavingApplication += HandleAdLeftApplication;
        bannerView.LoadAd(createAdRequest());
        // Hidden right after LoadAd unless ShowBanner already ran; this also applies to banners
        // re-requested after a failure.
        if (!isBannerShow) bannerView.Hide();
    }

    public void RequestInterstitial(string key)
    {
        // An unknown type requests nothing; IUpdate then finds no entry and calls Interruption.
        if (!interstitialID.ContainsKey(key)) return;
        InterstitialAd interstitialAd = new InterstitialAd(interstitialID[key]);
        interstitialAd.OnAdLoaded += HandleInterstitialLoaded;
        interstitialAd.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        interstitialAd.OnAdOpening += HandleInterstitialOpened;
        interstitialAd.OnAdClosed += HandleInterstitialClosed;
        interstitialAd.OnAdLeavingApplication += HandleInterstitialLeftApplication;
        interstitialAd.LoadAd(createAdRequest());
        // Replaces the stored ad for this type, so IUpdate always checks the newest request.
        if (interstitial.ContainsKey(key)) interstitial[key] = interstitialAd;
        else interstitial.Add(key, interstitialAd);
    }

    void Start()
    {
        if (ins == null)
        {
            ins = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        gameObject.name = "AD_AdMob";
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        while (!ServerManager.instance.isServerInited) yield return null;
        while (Server.GetBind("admob_banner") == string.Empty) yield return null;

        bannerID = Server.GetBind("admob_banner");
        rewardVideoID = Server.GetBind("admob_rewardview");

        interstitialID = new Dictionary<string, string>();

        foreach (var pair in Server.bind)
        {
            // A key such as "admob_stage_inter" becomes "stage_inter"; "admob_banner" and
            // "admob_rewardview" contain no "_inter" and are skipped.
            if (pair.Key.IndexOf("admob_") >= 0 && pair.Key.IndexOf("_inter") >= 0)
            {
                var interType = pair.Key.Replace("admob_", string.Empty).Replace("_inter", string.Empty) + "_inter";
                interstitialID.Add(interType, pair.Value);
            }
        }

        if (!float.TryParse(Server.GetBind("interstitial_timeout"), out timeout)) timeout = 3.0f;
        //Request用の広告情報・バナー等が入る
        RequestBanner();
        // With interstitials off, interstitial and rewardBasedVideo stay null and IUpdate is never
        // started.
        if (Server.GetBind("admode_inter") == "0")
        {
            isInited = true;
            yield break;
        }

        interstitial = new Dictionary<string, InterstitialAd>();
        // RewardBasedVideoAd.Instance is one shared object, so these handlers are attached once
        // here.
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
        isInited = true;

        // IUpdate never ends, so Init stays running for the life of this object.
        yield return StartCoroutine(IUpdate());
    }

    IEnumerator IUpdate()
    {
        while (true)
        {
            yield return null;
            if (AdManager.instance == null) continue;
            if (!isInterstitialShow) continue;
            // A missing or null ad for the current type ends the attempt through Interruption.
            if (!interstitial.ContainsKey(AdManager.instance.interstitial_type)) { Interruption(); continue; }
            if (interstitial[AdManager.instance.interstitial_type] == null) { Interruption(); continue; }

            // The first pass shows the indicator and arms the timer; later passes take about a
            // second each. Example: with timeout 3, passes count 2, 1, 0, and at 0 the error
            // dialog shows.
            if (timeoutTimer <= 0.0f)
            {
                IndicatorManager.instance.Show(gameObject);
                timeoutTimer = timeout;
            }
            else
            {
                timeoutTimer -= 1f;
                if (timeoutTimer <= 0f || Application.internetReachability == NetworkReachability.NotReachable)
                {
                    ServerManager.instance.ServerErrorDialog();
                    Interruption();
                    interstitial[AdManager.instance.interstitial_type].Destroy();
                }
            }
            yield return new WaitForSeconds(1f);
            // After the one-second wait, a loaded ad is shown and the countdown and request flag
            // are reset.
            if (interstitial[AdManager.instance.interstitial_type].IsLoaded())
            {
                timeoutTimer = -1f;
                isInterstitialShow = false;
                interstitial[AdManager.instance.interstitial_type].Show();
            }
        }
    }

    private void Interruption()
    {
        // Destroys the current type's ad if it exists, then resets the countdown and flag so
        // IUpdate goes idle.
        if (interstitial.ContainsKey(AdManager.instance.interstitial_type) && interstitial[AdManager.instance.interstitial_type] != null) interstitial[AdManager.instance.interstitial_type].Destroy();
        IndicatorManager.instance.Hide(gameObject);
        timeoutTimer = -1f;
        isInterstitialShow = false;
        AdManager.instance.DelayInterCallback();
    }

    /// <summary>
    /// Every load in this class is built here, so all banners, interstitials and videos share the
    /// same test devices, keyword and extras.
    /// </summary>
    private AdRequest createAdRequest()
    {
        return new AdRequest.Builder()
            .AddTestDevice("SIMULATOR")
            .AddTestDevice("0123456789ABCDEF0123456789ABCDEF")
            .AddKeyword("game")
            .SetGender(Gender.Male)
            .SetBirthday(new DateTime(1985, 1, 1))
            .TagForChildDirectedTreatment(false)
            .AddExtra("color_bg", "9B30FF")
            .Build();
    }

    public void HandleAdLoaded(object sender, EventArgs args)
    {
        print("HandleAdLoaded event received.");
    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // A failed banner load retries after 3 seconds, and keeps retrying each time it fails.
        StartCoroutine(RetryRequestBanner());
        print("HandleFailedToReceiveAd event received with message: " + args.Message);
    }

    private IEnumerator RetryRequestBanner()
    {
        yield return new WaitForSeconds(3.0f);
        RequestBanner();
    }

    public void HandleAdOpened(object sender, EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    void HandleAdClosing(object sender, EventArgs args)
    {
        print("HandleAdClosing event received");
    }

    public void HandleAdClosed(object sender, EventArgs args)
    {
        print("HandleAdClosed event received");
    }

    public void HandleAdLeftApplication(object sender, EventArgs args)
    {
        print("HandleAdLeftApplication event received");
    }

    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        print("HandleInterstitialLoaded event received.");
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // A failed interstitial load shows the error dialog and ends the attempt through
        // Interruption.
        ServerManager.instance.ServerErrorDialog();
        Interruption();
        print("HandleInterstitialFailedToLoad event received with message: " + args.Message);
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
        print("HandleInterstitialOpened event received");
    }

    void HandleInterstitialClosing(object sender, EventArgs args)
    {
        print("HandleInterstitialClosing event received");
    }

    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        // Closing the ad notifies AdManager and releases the indicator held by IUpdate.
        AdManager.instance.DeactiveInterstitial(1f);
        IndicatorManager.instance.Hide(gameObject);
        print("HandleInterstitialClosed event received");
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
        print("HandleInterstitialLeftApplication event received");
    }

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLoaded event received.");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // Set before Interruption so the wait loop in ShowRewardVideo exits without calling Show.
        isFailedRewardVideo = true;
        Interruption();
        ServerManager.instance.ServerErrorDialog();
        print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        AdManager.instance.DeactiveInterstitial(1f);
        IndicatorManager.instance.Hide(gameObject);
        print("HandleRewardBasedVideoClosed event received");
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
        // The reward amount is cast to int before it is sent, so 10.7 is sent as 10.
        ServerManager.instance.ChipAPI("admob", (int)amount, (res) =>
        {
        });
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLeftApplication event received");
    }
}
