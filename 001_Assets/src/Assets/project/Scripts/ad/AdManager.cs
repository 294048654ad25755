/*
 * Decides whether an interstitial may be shown and hands it to the AdMob or AMoAd coroutine,
 * depending on which server binding for the ad type is non-empty. ShowInterstitial does nothing
 * while deactiveTimer counts down or while the admode_inter binding is "0", and Update lowers that
 * timer. Start keeps the first instance across scene loads and destroys later copies, then Init
 * waits for ServerManager before setting isInited.
 */
using UnityEngine;
using System.Collections;
using VelriNex;

public class AdManager : MonoBehaviour {
    public static AdManager instance = null;
    public static AdManager ins { get { return AdManager.instance; } }

    public bool isInited;
    public string interstitial_type = string.Empty;

    private float deactiveTimer;        // この時間が残っている間はインタースティシャルを出さない

    /*
    インタースティシャル表示 (type: tap_inter など)
    */
    public void ShowInterstitial(string type)
    {
        if (deactiveTimer > 0f) return;
        if (Server.GetBind("admode_inter") == "0") return;

        // AdMob wins when both bindings exist. The AMoAd key drops "_inter" from the type, so
        // tap_inter looks up amoad_tap_interstitial_sid.
        if (Server.GetBind("admob_" + type) != string.Empty)
        {
            interstitial_type = type;
            AD_AdMob.ins.StartCoroutine(AD_AdMob.ins.ShowInterstitial());
        }
        else if (Server.GetBind("amoad_" + type.Replace("_inter", string.Empty) + "_interstitial_sid") != string.Empty)
        {
            interstitial_type = type;
            AD_AMoAdManager.ins.StartCoroutine(AD_AMoAdManager.ins.ShowInterstitial());
        }
    }

    public void ShowRewardVideo()
    {
        AD_AdMob.ins.StartCoroutine(AD_AdMob.ins.ShowRewardVideo());
    }

    /*
    s秒の間インタースティシャルを出さない
    */
    public void DeactiveInterstitial(float s)
    {
        deactiveTimer = s;
    }

    /*
    正常に閉じなかったインタースティシャルを終わらせて、次を少し待たせる
    */
    public void DelayInterCallback()
    {
        // Restores normal speed, since timeScale stays 0 while an ad is up, then blocks further
        // interstitials for one second.
        Time.timeScale = 1f;
        DeactiveInterstitial(1f);
    }

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A copy that arrives with a reloaded scene removes itself before DontDestroyOnLoad is
            // reached, so only the first instance survives.
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        gameObject.name = "AdManager";
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        while (!ServerManager.instance.isServerInited) yield return null;
        isInited = true;
    }

    void Update()
    {
        // 広告表示中はtimeScaleが0なのでunscaledDeltaTimeで数える
        if (deactiveTimer > 0f) deactiveTimer -= Time.unscaledDeltaTime;
    }
}
