using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using VelriNex;

/// <summary>
/// IDManager.
/// </summary>
public class IDManager : MonoBehaviour
{
    public enum ID_TYPE
    {
        NONE,
        DEVICE_ID,
        FACEBOOK_ID,
        GOOGLEPLAY_ID,
        GAMECENTER_ID,
        CODE_ID
    }

    public enum RESULT_CODE
    {
        LOGIN_SUCCESS = 100,
        FIRST_SYLARIA_APP,
        FIRST_GAMECODE_APP,
        FIRST_ID_APP,
        DUPLICATE_IDTYPE,
        DUPLICATE_ID,
        ASSOCIATE_SUCCESS,
        MIGRATION_SUCCESS,
        DELETE_SUCCESS
    }

    private Action<string> OnLoginSuccess;
    private Action<string> OnLoginFailed;
    private Action<string> OnAssociateSuccess;
    private Action<string> OnAssociateFailed;
    private Action<string> OnMigrationSuccess;
    private Action<string> OnMigrationFailed;
    private Action<string> OnDataInitSuccess;
    private Action<string> OnDataInitFailed;

    public static IDManager instance;

    // Base
    public bool isAutoFacebookAssociate = true;
    public bool isAutoGooglePlayAssociate;
    public bool isAutoGameCenterAssociate;
    public bool successedDeviceLogin;
    public bool successedGooglePlayLogin;
    public bool successedGameCenterLogin;
    public bool successedFacebookLogin;
    public bool isLoadedFacebookFriends;

    public string deviceID       = string.Empty;       // SystemInfo.deviceUniqueIdentifier
    public string socialID       = string.Empty;       // Google+ Play or GameCenter
    public string facebookID     = string.Empty;       // Facebook
    public string migrateID      = string.Empty;
    public string socialName     = string.Empty; 
    public string facebookName   = string.Empty;        // Facebook

    public ID_TYPE baseIDType;                          // deviceID
    public ID_TYPE updateIDType;
    public string baseMediaID    = string.Empty;        // deviceID
    public string basePass       = string.Empty;
    public string baseKey        = string.Empty;
    public string updateMediaID  = string.Empty;
    public string updatePass     = string.Empty;
    public string updateKey      = string.Empty;

    public string trackingID = string.Empty;
    public bool limitAdvertising = false;

    public string randomID = string.Empty;

    public bool isOtherGetID = false;
    
	// userID
	public string userID         = string.Empty;

    private int httpStatusCode;

    public void OnGetIDFA(string id)
    {
        trackingID = id;
    }

    public static string LOGIN_API_URL = "{0}/API/login.php";
    public static string MIGRATION_API_URL = "{0}/API/migration.php";
    public static string ASSOCIATE_API_URL = "{0}/API/associate.php";
    public static string DATAINIT_API_URL = "{0}/API/data_init.php";

    int platform = 1;
    int gamecode = 380;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        gameObject.name = GetType().ToString();
        
        // Login Parameter Setting
        baseIDType = ID_TYPE.DEVICE_ID;
        baseMediaID = SystemInfo.deviceUniqueIdentifier;
        basePass = AES.EncryptRJ256(baseMediaID);

        LOGIN_API_URL = string.Format(LOGIN_API_URL, Server.APP_ROOT);
        MIGRATION_API_URL = string.Format(MIGRATION_API_URL, Server.APP_ROOT);
        ASSOCIATE_API_URL = string.Format(ASSOCIATE_API_URL, Server.APP_ROOT);
        DATAINIT_API_URL = string.Format(DATAINIT_API_URL, Server.APP_ROOT);


        // Login Callback Setting
        OnLoginSuccess = (res) =>
        {
            Debug.Log(res);
        };
        OnLoginFailed = (res) =>
        {
            Debug.Log(res);
        };

        randomID = Guid.NewGuid().ToString("N").Substring(0, 12);
        deviceID = SystemInfo.deviceUniqueIdentifier;

#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass advertisingIdClientClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
        AndroidJavaObject advertisingIdInfo = advertisingIdClientClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", playerActivityContext);

        trackingID = advertisingIdInfo.Call<string>("getId");
        limitAdvertising = advertisingIdInfo.Call<bool>("isLimitAdTrackingEnabled");
#endif

        StartCoroutine(StartTracking());

       StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        while(DownloadManager.instance == null)
        {
            yield return null;
        }
    }

    void Update()
    {
        if(userID == string.Empty)
        {
            if (Server.bind != null)
            {
                switch (Server.GetBind("use_user_id", 0))
                {
                    case "device":
                        userID = deviceID;
                        break;
                    case "tracking":
                        if(isOtherGetID)
                            userID = trackingID;
                        break;
                    case "random":
                        userID = randomID;
                        break;
                    default:
                        Debug.Log(Server.GetBind("use_user_id", 0));
                        userID = deviceID;
                        break;
                }
            }
        }

        if (trackingID != string.Empty && !isOtherGetID)
        {
            if (ServerManager.instance != null)
            {
                if (ServerManager.instance.time != null)
                {
                    isOtherGetID = true;
                    Debug.Log("TrackingID:" + trackingID);
                    ServerManager.instance.ChipAPI("tracking", 0, (bool res) =>
                    {
                    });
                }
            }
        }
    }

    public void EndTracking(int pid, int pvalue)
    {
        StartCoroutine(_EndTracking(pid, pvalue));
    }

    IEnumerator _EndTracking(int pid, int pvalue)
    {
        Uri uri = new Uri("https://tracking-server.example/analytics/tracking_analytics_end.php?pid=" + pid + "&game=" + gamecode + "&platform=" + platform + "&uid=" + SystemInfo.deviceUniqueIdentifier+"&pvalue="+pvalue);
        WWW www = new WWW(uri.AbsoluteUri);
        yield return www;
        Debug.Log("Send Success PID: " + pid);
    }

    IEnumerator StartTracking()
    {
        while (trackingID == string.Empty) yield return null;

        Uri uri = new Uri("https://tracking-server.example/analytics/tracking_analytics_start.php?pids=1|2&game=" + gamecode + "&platform=" + platform + "&uid=" + SystemInfo.deviceUniqueIdentifier + "&tid=" + trackingID);
        WWW www = new WWW(uri.AbsoluteUri);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("Send Failed : " + www.error);
        }
        Debug.Log("Send : " + www.text);

        if (www.text != null)
        {
            if (www.text.IndexOf("black") >= 0)
            {
                string title = string.Empty;
                string msg = string.Empty;
                if (User.language == "Japanese")
                {
                    title = "接続エラー";
                    msg = "\nこのアプリはネットワークに接続する必要があります。\nネットワークが不安定なため、アプリを終了します。\n\t\t\t";
                }
                else
                {
                    title = "Interrupte connection.";
                    msg = "\nThis app you need to connect to the network.\nBecause the network is unstable, this app end.\n\t\t\t";
                }
                DialogManager.instance.ShowSubmitDialog(title, msg, (bool b) => 
                {
                    Application.Quit();
                });
            }
        }
    }
        
    private WWWForm GetFormBaseOnly()
    {
        WWWForm form = new WWWForm();
        form.AddField("id_type", (int)baseIDType);
        form.AddField("mid", baseMediaID);
        form.AddField("pass", basePass);
        form.AddField("param1", string.Empty + SystemInfo.operatingSystem);
        form.AddField("param2", string.Empty);
        form.AddField("param3", string.Empty);

        return form;
    }

    private WWWForm GetFormUpdateAndBase()
    {
        WWWForm form = new WWWForm();
        form.AddField("id_type", (int)updateIDType);
        form.AddField("mid", updateMediaID);
        form.AddField("pass", updatePass);
        form.AddField("param1", string.Empty + SystemInfo.operatingSystem);
        form.AddField("param2", string.Empty);
        form.AddField("param3", string.Empty);
        form.AddField("base_id_type", (int)baseIDType);
        form.AddField("base_mid", baseMediaID);
        form.AddField("base_pass", basePass);
        return form;
    }

    private void ShowResultDialog(string code)
    {
        switch (code)
        {
            case "100":
                DialogManager.instance.ShowSubmitDialog("ログイン完了", (bool res) =>
                {

                });
                break;
            case "101":
                DialogManager.instance.ShowSubmitDialog("SylaRiaID発行してログイン", (bool res) =>
                {

                });
                break;
            case "102":
                DialogManager.instance.ShowSubmitDialog("このアプリに初ログイン", (bool res) =>
                {

                });
                break;
            case "103":
                DialogManager.instance.ShowSubmitDialog("初ログインではないが、MIDがないため登録", (bool res) =>
                {

                });
                break;
            case "104":
                DialogManager.instance.ShowSubmitDialog("同じIDTypeでMIDがすでに登録されている", (bool res) =>
                {

                });
                break;
            case "105":
                DialogManager.instance.ShowSubmitDialog("MIDがすでにSylaRiaIDに紐付かれている", (bool res) =>
                {

                });
                break;
            case "106":
                DialogManager.instance.ShowSubmitDialog("SylaRiaIDとMIDを紐付けた", (bool res) =>
                {

                });
                break;
            case "107":
                DialogManager.instance.ShowSubmitDialog("SylaRiaIDがデータ移行済み。", (bool res) =>
                {

                });
                break;
            case "108":
                DialogManager.instance.ShowSubmitDialog("このアプリに残っているデータを初期化しました", (bool res) =>
                {

                });
                break;
            default:
                break;
        }
        int.TryParse(code, out httpStatusCode);
    }

    string GetKeyBase()
    {
        return baseMediaID + basePass;
    }

    string GetKeyUpdate()
    {
        return updateMediaID + updatePass;
    }
}
