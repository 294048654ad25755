using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using VelriNex;

public class SNSManager : MonoBehaviour
{
    public static SNSManager instance;

    /// <summary>
    /// Base for turning second counts into dates; it sits 9 hours after the Unix epoch, so every
    /// formatted time is shifted by that amount.
    /// </summary>
    private static DateTime UNIX_EPOCH = new System.DateTime(1970, 1, 1, 9, 0, 0, System.DateTimeKind.Utc);
    private static AndroidJavaObject clazz = null;
    private static AndroidJavaObject activity = null;

    /// <summary>
    /// Decides whether this share earns a reward: callback true while the count in the current
    /// period is under limitShare_limit, false otherwise.
    /// </summary>
    public IEnumerator limitCallShare(System.Action<bool> callback)
    {
        yield return StartCoroutine(ServerManager.instance.GetNowTime(res =>
            {

            }));

        // The fetch's own result is ignored; success is judged only by whether the shared time
        // string is empty.
        if (ServerManager.instance.time == string.Empty)
        {
            Debug.Log("時間取得に失敗.");
            callback(false);
            yield break;
        }

        int nowCallCnt = 0;
        if (PlayerPrefs.HasKey("nowCallCnt"))
        {
            nowCallCnt = PlayerPrefs.GetInt("nowCallCnt");
        }

        long nowTime = 0;
        long.TryParse(ServerManager.instance.time, out nowTime);

        long oldTime = 0;
        if (PlayerPrefs.HasKey("oldTime"))
        {
            long.TryParse(PlayerPrefs.GetString("oldTime"), out oldTime);
        }

        // 判定に使用する時刻の文字列を替える
        long a = 0;
        long b = 0;
        // Both times are reduced to a number through the server's format string. For example, with
        // a date-only format such as yyyyMMdd, a and b compare calendar days.
        long.TryParse((UNIX_EPOCH.AddSeconds(nowTime).ToString(Server.GetBind("limitShare_diff", 0))),out a);
        long.TryParse((UNIX_EPOCH.AddSeconds(oldTime).ToString(Server.GetBind("limitShare_diff", 0))), out b);
        // If either time fails to format into a number, the coroutine ends without calling the
        // callback and without saving the count.
        if (a == 0 || b == 0)
        {
            Debug.Log("データの取得に失敗");
            yield break;
        }

        Debug.Log("a:" + a + "/b:" + b);

        // The current time has reached the stored reset point, so a new period starts and the
        // count restarts.
        if (a >= b)
        {
            nowCallCnt = 0;
        }

        long dt = 0;
        int callLimit = 0;
        int.TryParse(Server.GetBind("limitShare_limit", 0), out callLimit);

        // The callback runs before the new reset time is saved. Each rewarded share moves the
        // reset point to nowTime plus limitShare_diff_time.
        if (nowCallCnt < callLimit)
        {
            nowCallCnt++;
            callback(true);
            long.TryParse(Server.GetBind("limitShare_diff_time", 0), out dt);
            PlayerPrefs.SetString("oldTime", "" + (nowTime + dt));
        }
        else
        {
            // Once over the limit, the player is shown the reset time, with %next_time% and
            // %newline% in the message replaced.
            callback(false);
            DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
            DialogManager.instance.ShowSubmitDialog(Server.GetBind("limitShare_limit_mes_" + User.languageFile, 0).Replace("%next_time%", UNIX_EPOCH.AddSeconds(oldTime).ToString(Server.GetBind("limitShare_next_time_range", 0))).Replace("%newline%", System.Environment.NewLine), res =>
                {

                });

        }

        // The count is saved on both branches, after any reset above.
        PlayerPrefs.SetInt("nowCallCnt", nowCallCnt);
    }

    /// <summary>
    /// The generic share goes through share, which reports "OK" as a Facebook result, so it uses
    /// the same rate-limited reward.
    /// </summary>
    public void Share(string text, string url, string imagePath = "")
    {
        AdManager.ins.DeactiveInterstitial(1f);
        share(text, url, imagePath);
    }

    /// <summary> /// 
    /// シェア : Facebook
    /// iOS側が対応しで無い時がある。
    /// //// </summary>
    /// <param name="text">Text.</param>
    public void PostToFacebook(string text, string url, string imagePath = "")
    {
        AdManager.ins.DeactiveInterstitial(1f);
        onPostToFacebook(App.Rep(text), url, imagePath);
    }

    /// <summary> /// 
    /// シェア : Twitter
    /// iOS側が対応しで無い時がある。
    /// //// </summary>
    public void PostToTwitter(string text, string url, string imagePath = "")
    {
        AdManager.ins.DeactiveInterstitial(1f);
        onPostToTwitter(App.Rep(text), url, imagePath);
    }

    /// <summary> /// 
    /// シェア : LINE
    /// //// </summary>
    public void PostToLINE(string text, string url, string imagePath = "")
    {
        AdManager.ins.DeactiveInterstitial(1f);

        // Only the setting "1" passes the image along; otherwise LINE receives text only.
        if (Server.GetBind("is_line_using_image", 0) == "1")
        {
            onPostToLINE(App.Rep(text), url, imagePath);
        }
        else
        {
            onPostToLINE(App.Rep(text), url, string.Empty);
        }
    }

    /// <summary> /// 
    /// シェア時の共通処理
    /// 上限無し
    /// //// </summary>
    public void OnNonLimitShare()
    {
        ShareProcess();
    }

    /// <summary> /// 
    /// シェア時の共通処理
    /// //// </summary>
    public void OnPostFacebook(string status)
    {
        Debug.Log("OnPostFacebook " + status);

        if (status == "OK")
        {
            // Only an "OK" status leads to a reward, and only after limitCallShare allows it.
            StartCoroutine(limitCallShare(resLimitCallShare =>
                {
                    if (resLimitCallShare)
                    {
                        ShareProcess();
                    }

                }));
        }
        else if (status == "Cancel")
        {
            Debug.Log("OnPostFacebook Cancel");
        }
        else
        {
            Debug.Log("OnPostFacebook NotFound");
        }
    }

    /// <summary> /// 
    /// シェア時の共通処理
    /// //// </summary>
    public void OnPostTwitter(string status)
    {
        Debug.Log("OnPostTwitter " + status);

        if (status == "OK")
        {
            StartCoroutine(limitCallShare(resLimitCallShare =>
                {
                    if (resLimitCallShare)
                    {
                        ShareProcess();
                    }

                }));
        }
        else if (status == "Cancel")
        {
            Debug.Log("OnPostTwitter Cancel");
        }
        else
        {
            Debug.Log("OnPostTwitter NotFound");
        }
    }

    /// <summary> /// 
    /// シェア時の共通処理
    /// //// </summary>
    public void OnPostLINE(string status)
    {
        Debug.Log("OnPostLINE " + status);

        if (status == "OK")
        {
            StartCoroutine(limitCallShare(resLimitCallShare =>
                {
                    if (resLimitCallShare)
                    {
                        ShareProcess();
                    }

                }));
        }
        else if (status == "Cancel")
        {
            Debug.Log("OnPostLINE Cancel");
        }
        else
        {
            Debug.Log("OnPostLINE NotFound");
        }
    }

    void ShareProcess()
    {
        // Runs as a coroutine so the reward is granted after a delay.
        StartCoroutine(LateShare());
    }

    IEnumerator LateShare()
    {

        yield return new WaitForSeconds(1f);

        // シェアチップを付与する。
        int shareChip = 0;
        int.TryParse(Server.GetBind("shareChip", 0), out shareChip);

        // A missing, non-numeric or zero setting grants nothing.
        if (shareChip > 0)
        {
            ServerManager.instance.ChipAPI("addchip", shareChip, res => { });
        }
    }

    void Awake()
    {
        // Keeps a single persistent instance; later copies destroy themselves in Awake.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        gameObject.name = "SNSManager";
    }

    private void share(string text, string url, string imagePath)
    {
		// ActionSend reports nothing for a null package, so OK is reported here instead.
		ActionSend(text, url, imagePath, null);
		OnPostFacebook("OK");
    }

    private void onPostToFacebook(string text, string url, string imagePath)
    {
        // The image path is dropped, so Facebook always gets a text/plain intent.
        ActionSend(text, url, string.Empty, "com.facebook.katana");
    }

    private void onPostToTwitter(string text, string url, string imagePath)
    {
        ActionSend(text, url, imagePath, "com.twitter.android");
    }

    private void onPostToLINE(string text, string url, string imagePath)
    {
        // Text and URL are escaped separately, and the " - " joining them below is added after
        // escaping.
        text = WWW.EscapeURL(text, Encoding.UTF8);
        url = WWW.EscapeURL(url, Encoding.UTF8);

        if (string.IsNullOrEmpty(imagePath))
        {
            string shareType = "text";
            string content = text;
            if (!string.IsNullOrEmpty(url))
            {
                content += " - " + url;
            }

            string encode = string.Format("line://msg/{0}/{1}", shareType, content);
            Debug.Log("Open LINE A");
            Application.OpenURL(encode);
        }
        else
        {
            string shareType = "image";
            string content = imagePath;
            // The image path follows "image" directly, with no "/" between them.
            string encode = string.Format("line://msg/{0}{1}", shareType, content);
            Debug.Log("Open LINE B");
            Application.OpenURL(encode);
        }

        // Reported as OK right after opening the URL, whether or not the post is completed.
        OnPostLINE("OK");
    }

    private void ActionSend(string text, string url, string imagePath, string packageName)
    {
        using (var intent = new AndroidJavaObject("android.content.Intent"))
        {
            intent.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
            // The MIME type follows the image path, so an image share is sent as PNG.
            intent.Call<AndroidJavaObject>("setType", string.IsNullOrEmpty(imagePath) ? "text/plain" : "image/png");

            if (!string.IsNullOrEmpty(packageName))
            {
                intent.Call<AndroidJavaObject>("setPackage", packageName);
            }

            if (!string.IsNullOrEmpty(url))
            {
                // The link is appended to the text after a tab, so a link with empty text still
                // produces an extra text.
                text += "\t" + url;
            }
            if (!string.IsNullOrEmpty(text))
            {
                intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", text);
            }

            if (!string.IsNullOrEmpty(imagePath))
            {
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject imageObject = new AndroidJavaObject("java.io.File", imagePath);
                // The image is attached as a file URI built from the local path.
                intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", uriClass.CallStatic<AndroidJavaObject>("fromFile", imageObject));
            }

            // The chooser has an empty title; the original intent is also added as an initial
            // choice.
            var chooser = intent.CallStatic<AndroidJavaObject>("createChooser", intent, "");
            chooser.Call<AndroidJavaObject>("putExtra", "android.intent.extra.EXTRA_INITIAL_INTENTS", intent);

            // The UnityPlayer class and current activity are looked up once and reused for later
            // shares.
            if (activity == null)
            {
                if (clazz == null)
                {
                    clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                }
                activity = clazz.GetStatic<AndroidJavaObject>("currentActivity");
            }

            activity.Call("startActivity", chooser);

            Debug.Log("Open Package:" + packageName);
            // Only these two package names trigger a callback; the chooser is started without
            // waiting for the user's choice.
            if (packageName == "com.facebook.katana")
            {
                instance.OnPostFacebook("OK");
            }
            if (packageName == "com.twitter.android")
            {
                instance.OnPostTwitter("OK");
            }
        }
    }
}
