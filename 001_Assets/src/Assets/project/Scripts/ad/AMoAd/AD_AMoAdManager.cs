/*
 * Shows and hides AMoAdUnityPlugin banner and interstitial ads, plus WebView pages used as a
 * banner and as an interstitial. Start keeps the first instance alive across scenes and runs Init.
 * Init waits for the server settings, reads slot IDs and WebView file paths from Server bind keys,
 * creates both WebViewObjects and registers the ads. Every Show coroutine waits for isInited, and
 * ShowInterstitial only starts a load and records targetSID. Update then shows that ad once it has
 * loaded, or gives up on timeout or lost network, and while isPause is set it keeps time frozen.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Tapjoy;
using VelriNex;

public class AD_AMoAdManager : MonoBehaviour
{
	/// <summary>
	/// The one live instance; Start destroys any later copy before it can replace this.
	/// </summary>
	public static AD_AMoAdManager ins;
    public string bannerSID = string.Empty;
    public string webview_banner_file = string.Empty;
	public GameObject indicator;
    public Dictionary<string, string> interstitialSID;
    public Dictionary<string, string> webview_interstitial_file;
	/// <summary>
	/// SID of the interstitial being loaded; Update shows it once the plugin reports it loaded, and
	/// an empty string means nothing is pending.
	/// </summary>
	public string targetSID = string.Empty;

	private TimePauser timePauser;
	private WebViewObject webview_banner;
	private WebViewObject webview_interstitial;
    private ServerManager SM;
    /// <summary>
    /// Set only by ShowWebviewInterstitial and cleared only by HideWebviewInterstitial; while true,
    /// Update pauses time every frame.
    /// </summary>
    private bool isPause;

    public bool isRegistBanner;
    /// <summary>
    /// Keyed by interstitial type such as "stage_inter"; an entry becomes true only after Init
    /// registered a non-empty SID for it.
    /// </summary>
    public Dictionary<string, bool> isRegistInterstitial;
    public bool isInited;
    /// <summary>
    /// Seconds left to wait for the interstitial load; Update runs its load check only while this
    /// is above zero.
    /// </summary>
    private float timerTimeOut;
    private float intervalTimeOut = 5.0f;

    /// <summary>
    /// Start at 0 so the first Update always sees a size change and applies both WebView margins.
    /// </summary>
    private int screenW = 0;
    private int screenH = 0;

	/// <summary>
	/// Looked up lazily under indicator by Update, which then re-enables its button and collider
	/// each frame.
	/// </summary>
	private GameObject Img_Filter;
	private GameObject Bt_Close;

	/*
	Banner表示
    */
	public IEnumerator ShowBanner()
	{
        // Returns at once when Init registered no banner SID, so the plugin is never asked for an
        // unknown slot.
        if (!isRegistBanner) yield break;
        while (!isInited) yield return null;
        AMoAdUnityPlugin.Show(bannerSID);
	}
	/*
	WebView Banner表示
    */
	public IEnumerator ShowWebviewBanner()
	{
        while (!isInited) yield return null;
        webview_banner.SetVisibility(true);
        // The file path has its ##...## placeholders filled by ReplaceWebViewURL before being
        // joined to the app root.
        webview_banner.LoadURL(Server.APP_ROOT + "/" + ReplaceWebViewURL(webview_banner_file), "all");
	}

	/*
	インタースティシャル表示
    */
	public IEnumerator ShowInterstitial()
	{
        // A bind value of "0" turns interstitials off; Init then never creates
        // webview_interstitial or registers any SID.
        if (Server.GetBind("admode_inter") == "0") yield break;

        while (!isInited) yield return null;
        if (isRegistInterstitial[AdManager.instance.interstitial_type] == false) yield break;
		// The indicator already held for this object means a load is in progress, so a second
		// request is ignored.
		if (IndicatorManager.instance.ContainsObj(gameObject)) yield break;

		AdManager.instance.DeactiveInterstitial(999999f);
        // Arms Update's countdown before the load starts, so a slow load is abandoned after
        // intervalTimeOut seconds.
        timerTimeOut = intervalTimeOut;
		var sid = interstitialSID[AdManager.ins.interstitial_type];
        AMoAdUnityPlugin.LoadInterstitialAd(sid);
		IndicatorManager.instance.Show(gameObject);
        targetSID = sid;
	}
	/*
	WebView インタースティシャル表示
    */
	public IEnumerator ShowWebviewInterstitial()
	{
        if (Server.GetBind("admode_inter") == "0") yield break;
        while (!isInited) yield return null;
        indicator.SetActive(true);
        // Update reads this flag every frame to keep time frozen while the page is up.
        isPause = true;
        webview_interstitial.SetVisibility(true);
        webview_interstitial.LoadURL(Server.APP_ROOT + "/" + ReplaceWebViewURL(webview_interstitial_file[AdManager.ins.interstitial_type]), "all");
        yield break;
	}

	/*
	Banner非表示
    */
    public void HideBanner()
    {
        if (isRegistBanner == false) return;
        AMoAdUnityPlugin.Hide(bannerSID);
    }
	/*
	WebView Banner非表示
    */
	public void HideWebviewBanner()
	{
		webview_banner.SetVisibility(false);
	}
	/*
	インタースティシャル非表示
    */
	public void HideInterstitial()
	{
        if (Server.GetBind("admode_inter") == "0") return;

		// Update set the time scale to 0 before showing the ad, so it is restored here.
		Time.timeScale = 1f;
		AdManager.instance.DeactiveInterstitial(1f);
        Debug.Log("Close Indicator From AMoAd Interstitial (HideInterstitial)");
		IndicatorManager.instance.Hide(gameObject);
        AMoAdUnityPlugin.CloseInterstitialAd(targetSID);
        targetSID = string.Empty;
        // Clearing targetSID and the timer stops Update from polling for this ad.
        timerTimeOut = 0;
	}

	/*
	WebView インタースティシャル非表示
    */
    public void HideWebviewInterstitial()
	{
        if (Server.GetBind("admode_inter") == "0") return;
		Time.timeScale = 1f;
        webview_interstitial.SetVisibility(false);
        if(indicator.activeSelf)indicator.SetActive(false);
        isPause = false;
        timePauser.Resume();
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
        gameObject.name = GetType().ToString ();

		indicator.SetActive (false);
        isRegistBanner = false;
        // A failed parse leaves 0, and a negative value is kept too, so the next line restores the
        // 5 second default in both cases.
        float.TryParse(Server.GetBind("interstitial_timeout_amoad"), out intervalTimeOut);
        if (intervalTimeOut <= 0) intervalTimeOut = 5f;

        StartCoroutine(Init());
    }
    /// <summary>
    /// Receives the interstitial close; gameObject.name, set in Start to the class name, is what
    /// Update hands to ShowInterstitialAd.
    /// </summary>
    public void OnCloseInterstitial()
	{
		Debug.Log("OnCloseInterstitial");
		Time.timeScale = 1f;
		AdManager.instance.DeactiveInterstitial(1f);
        Debug.Log("Close Indicator From AMoAd Interstitial (OnCloseInterstitial)");
		IndicatorManager.instance.Hide(gameObject);
        targetSID = string.Empty;
        timerTimeOut = 0;
    }
	void Update()
	{
		if (isPause)
		{
			// Called every frame rather than once, so the pause holds for as long as isPause stays
			// true.
			timePauser.Pause();

			if (indicator != null)
			{
				if (Img_Filter != null)
				{
					var Btn = Img_Filter.GetComponent<UnityEngine.UI.Button>();
					if(Btn != null) Btn.enabled = true;
					var collider = Img_Filter.GetComponent<BoxCollider2D>();
					if(collider != null) collider.enabled = true;
				}
				else
				{
					Img_Filter = indicator.FindDeep("Img_Filter", true);
				}

				if (Bt_Close != null) {
					var Btn = Bt_Close.GetComponent<UnityEngine.UI.Button>();
					if(Btn != null) Btn.enabled = true;
					var collider = Bt_Close.GetComponent<BoxCollider2D>();
					if(collider != null) collider.enabled = true;
				}
				else
				{
					Bt_Close = indicator.FindDeep("Bt_Close", true);
				}
			}

			Time.timeScale = 0f;
		}

        if (timerTimeOut > 0)
        {
            timerTimeOut -= Time.deltaTime;

            // The load only counts while the indicator is still held; showing the ad freezes time
            // until a close handler resets it.
            if (targetSID != string.Empty && AMoAdUnityPlugin.IsLoadedInterstitialAd(targetSID) == true)
            {
                if (IndicatorManager.instance.ContainsObj(gameObject))
                {
                    Time.timeScale = 0f;
                    AMoAdUnityPlugin.ShowInterstitialAd(targetSID , gameObject.name);
                    targetSID = string.Empty;
                    timerTimeOut = 0;
                }
            }
            else if(timerTimeOut <= 0 || Application.internetReachability == NetworkReachability.NotReachable)
            {
                AdManager.instance.DeactiveInterstitial(1f);
                Debug.Log("Close Indicator From AMoAd Interstitial (Update)");
                IndicatorManager.instance.Hide(gameObject);
                AMoAdUnityPlugin.CloseInterstitialAd(targetSID);
                targetSID = string.Empty;
                timerTimeOut = 0;
            }
        }

        // Margins are computed from the screen size, so they are redone whenever it changes, such
        // as on rotation.
        if (screenW != Screen.width || screenH != Screen.height)
        {
            screenW = Screen.width;
            screenH = Screen.height;

            ResetWebViewBannerMargin();
            ResetWebViewInterMargin();
        }
	}

	private string ReplaceWebViewURL(string s)
	{
		// Each placeholder is replaced with a URL-escaped value; ##TID## is left as it is when no
		// tracking ID is set.
		s = s.Replace("##UID##", WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier));
		s = s.Replace("##TOOL##", WWW.EscapeURL(App.confFileName));
		s = s.Replace("##ROOT##", WWW.EscapeURL(Server.APP_ROOT_DIRECTORY));
		s = s.Replace("##LANGUAGE##", WWW.EscapeURL(User.languageDir));

		if (IDManager.instance != null)
		{
			if (IDManager.instance.trackingID != string.Empty) s = s.Replace("##TID##", WWW.EscapeURL(IDManager.instance.trackingID));
		}
		return s;
	}

    private void ResetWebViewBannerMargin()
    {
        if (webview_banner != null)
        {
            // Top margin of 90% puts the banner in the bottom tenth; for a 1920 pixel high screen
            // it starts at 1728.
            webview_banner.SetMargins(0, 90 * Screen.height / 100, 0, 0);
        }
    }
    private void ResetWebViewInterMargin()
    {
        if (webview_interstitial != null)
        {
            // 30% margins top and bottom leave the middle 40%; on a 1920 pixel screen that is 576
            // pixels each side.
            webview_interstitial.SetMargins(0, 30 * Screen.height / 100, 0, 30 * Screen.height / 100);
        }
    }

    IEnumerator Init()
    {
        SM = ServerManager.instance;
        while (!SM.isServerInited) yield return null;

        timePauser = new TimePauser();

        while (Server.bind == null) yield return null;

        bannerSID = Server.GetBind("amoad_banner_sid");


        interstitialSID = new Dictionary<string, string>();
        isRegistInterstitial = new Dictionary<string, bool>();
        webview_interstitial_file = new Dictionary<string, string>();
        foreach (var pair in Server.bind)
        {
            // Turns a key such as "amoad_stage_interstitial_sid" into the type "stage_inter",
            // starting it as unregistered.
            if (pair.Key.IndexOf("amoad_") >= 0 && pair.Key.IndexOf("_interstitial_sid") >= 0)
            {
                var interType = pair.Key.Replace("amoad_", string.Empty).Replace("_interstitial_sid", string.Empty) + "_inter";
                interstitialSID.Add(interType, pair.Value);
                isRegistInterstitial.Add(interType, false);
            }
            else if (pair.Key.IndexOf("amoad_") >= 0 && pair.Key.IndexOf("_webview_interstitial_file") >= 0)
            {
                // "amoad_stage_webview_interstitial_file" becomes "stage_inter", matching the SID
                // entry for the same type.
                var interType = pair.Key.Replace("amoad_", string.Empty).Replace("_webview_interstitial_file", string.Empty) + "_inter";
                webview_interstitial_file.Add(interType, pair.Value);
            }
        }
        webview_banner_file = Server.GetBind("amoad_webview_banner_file");


        webview_banner = new GameObject("WebViewObject").AddComponent<WebViewObject>();
        DontDestroyOnLoad(webview_banner);
        webview_banner.Init((msg) =>
        {
            Debug.Log(string.Format("CallFromJS[{0}]", msg));
        }, false);
        ResetWebViewBannerMargin();
        webview_banner.SetVisibility(false);
        // The banner is registered only with a non-empty SID; isRegistBanner then gates ShowBanner
        // and HideBanner.
        if (bannerSID != string.Empty)
        {
            AMoAdUnityPlugin.Register(
                bannerSID,
                AMoAdUnityPlugin.BannerSize.B320x50,
                AMoAdUnityPlugin.HorizontalAlign.Center,
                AMoAdUnityPlugin.VerticalAlign.Bottom,
                AMoAdUnityPlugin.AdjustMode.Responsive,
                AMoAdUnityPlugin.RotateTransition.FlipFromLeft,
                AMoAdUnityPlugin.ClickTransition.Jump,
                "amoad_panel.png",
                0, 0,
                AMoAdUnityPlugin.AndroidRotateTransition.None,
                AMoAdUnityPlugin.AndroidClickTransition.None, 30000
            );
            isRegistBanner = true;
        }

        // With interstitials off, Init ends here, so webview_interstitial stays null and no SID is
        // registered.
        if (Server.GetBind("admode_inter") == "0")
        {
            isInited = true;
            yield break;
        }
        webview_interstitial = new GameObject("WebViewObject").AddComponent<WebViewObject>();
        DontDestroyOnLoad(webview_interstitial);
        webview_interstitial.Init((msg) =>
        {
            Debug.Log(string.Format("CallFromJS[{0}]", msg));
        }, false);
        ResetWebViewInterMargin();
        webview_interstitial.SetVisibility(false);
        foreach (var pair in interstitialSID)
        {
            // Types with an empty SID stay false in isRegistInterstitial, so ShowInterstitial
            // skips them.
            if (pair.Value != string.Empty)
            {
                AMoAdUnityPlugin.RegisterInterstitialAd(pair.Value , 30000);
                isRegistInterstitial[pair.Key] = true;
            }
        }

        // Set last, which releases every Show coroutine waiting on it.
        isInited = true;
    }
}
