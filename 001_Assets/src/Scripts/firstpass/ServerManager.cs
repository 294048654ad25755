/*
 * Boots the app as a singleton that survives scene loads: it derives a device credential by
 * encrypting the device identifier, fetches configuration, then queues a "login" chip request.
 * ChipAPI only queues requests. Update starts one at a time under isChipLock, so requests go out
 * one after another in arrival order. Each valid reply updates the user's chip count and the time
 * token sent with the next request. Failed or malformed replies go to ServerErrorDialog, which
 * throttles and escalates the error dialog. Returning from pause queues a "resume" request after
 * one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class ServerManager: MonoBehaviour
{
    //--通信キュー
    public struct ChipQueue
    {
        /// <summary>
        /// Invoked with false when the request fails or the reply is malformed, and may be null.
        /// </summary>
        public System.Action<bool> m_callback;
        public string m_actionType;
        public int m_deltaChip;
    }
    /// <summary>
    /// Pending chip requests in arrival order, consumed by Update only while isChipLock is clear.
    /// </summary>
    private Queue<ChipQueue> chipQueue = new Queue<ChipQueue>();

    // Singleton.
    public static ServerManager instance;
    public static ServerManager Instance { get { return ServerManager.instance; } }
    public static ServerManager ins { get { return ServerManager.instance; } }

    // SaveDataのを保持しておく, 鍵とチェックID
    public string uid = string.Empty;
    /// <summary>
    /// Base64 of uid encrypted with sKey and sIV in Awake, sent as the pass field of every chip
    /// request.
    /// </summary>
    public string pass = string.Empty;
    public string device = string.Empty;
    /// <summary>
    /// Set from the fourth field of each valid chip reply and echoed in the next request.
    /// GetNowTime and GetNowTimeFormat also overwrite it.
    /// </summary>
    public string time = string.Empty;

    //--初期化済みフラグ
    public bool isServerInited = false;

    //--progress monitor
    public float progress = 0;
    public int splitcnt = 0;
    public int status = 0;

    //--保険に使う秘密鍵
    public static string sKey = "YOUR_32_CHARACTER_KEY_GOES_HERE!";
    /// <summary>
    /// EncryptRJ256 uses the UTF-8 bytes of sKey and sIV directly, so they must encode to lengths
    /// the 256-bit-block cipher accepts.
    /// </summary>
    public static string sIV = "YOUR_32_CHARACTER_IV_GOES_HERE!!";

    /// <summary>
    /// The singleton check runs first, so a duplicate is destroyed before it initialises anything.
    /// uid must be set before pass is derived from it.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        gameObject.name = "ServerManager";

        //--App初期化
        VelriNex.App.Init();
        uid = SystemInfo.deviceUniqueIdentifier;
        pass = EncryptRJ256(sKey, sIV, uid);
        device = SystemInfo.operatingSystem;
        // Directory.CreateDirectory does nothing when the folder already exists, so files kept
        // from earlier launches stay in place.
        Directory.CreateDirectory(Application.persistentDataPath + "/Img");
        Directory.CreateDirectory(Application.persistentDataPath + "/zip");

        // When offline, timerServerError is still 0, so ServerErrorDialog takes its immediate
        // branch and shows the check-network dialog while initialisation carries on.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ServerErrorDialog();
        }

        // Downloads only when persistentDataPath/share_icon.png is absent.
        DownloadImage("Img/share_icon", "share_icon", ".png");

        StartCoroutine(Init());
    }

    //--2014/12/28 近代化
    IEnumerator Init()
    {
        //--クレンジング.
        WWWForm form = new WWWForm();
        form.AddField("filename", VelriNex.App.confFileName);
        form.AddField("platform", "Android");

        //--Server connect.
        using (WWW www = new WWW(VelriNex.Server.AMS_DOWNLOAD, form))
        {
            yield return www;
            // The login request is queued only after SetBind has received the configuration reply.
            VelriNex.Server.SetBind(www.text);
            ChipAPI("login", 0, (res) => { });
        }
    }

    //--2014/12/28 近代化
    public void DownloadImage(string downloadPath, string outputPath, string ext = ".png")
    {
        string localPath = Application.persistentDataPath + "/" + outputPath + ext;
        string[] vals = outputPath.Split("/"[0]);
        string tmpDir = Application.persistentDataPath;
        // Creates each folder of outputPath except the last segment, which is the file name. For
        // example, "a/b/icon" creates a and a/b, and the file becomes a/b/icon.png.
        for (int i = 0; i < vals.Length - 1; i++)
        {
            tmpDir += "/" + vals[i];
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
        }
        // An existing file is never refreshed; only a missing one is fetched.
        if (!File.Exists(localPath))
        {
            StartCoroutine(Download(downloadPath, outputPath, ext));
        }
    }

    //--2014/12/28 近代化
    IEnumerator Download(string downloadPath, string outputPath, string ext = ".png")
    {
        // Allows up to three attempts; each error decrements retryCnt and starts a new request.
        // After the third failure, only a log line is written and no file is created.
        int retryCnt = 3;
        while (retryCnt > 0)
        {
            using (WWW www = new WWW(VelriNex.Server.APP_ROOT + "/" + downloadPath + ext))
            {
                yield return www;
                if (www.error != null)
                {
                    retryCnt--;
                    continue;
                }
                // Writes to the same path that DownloadImage checks, so later calls skip this
                // file.
                File.WriteAllBytes(Application.persistentDataPath + "/" + outputPath + ext, www.bytes);
                yield break;
            }
        }
        Debug.Log("Failed Download:" + VelriNex.Server.APP_ROOT + "/" + downloadPath + ext);
    }

    //--2014/12/28 
    public void ChipAPI(string actionType, int deltaChip, System.Action<bool> callback)
    {
        // Only enqueues; the request is sent on a later Update once every earlier request has
        // finished.
        ChipQueue cq = new ChipQueue();
        cq.m_callback = callback;
        cq.m_actionType = actionType;
        cq.m_deltaChip = deltaChip;
        chipQueue.Enqueue(cq);
    }

    private bool isShowErrorDialog = false;//--問答中のダイアログ

    //--2015/06/25
    private float timerServerError;
    private float timeServerError = 1f;
    private int serverErrorCnt = 0;
    /// <summary>
    /// A dialog's close callback resets timerServerError to timeServerError (1 s). Update counts it
    /// down but stops once it is no longer above the frame time, so it stays slightly positive. The
    /// next call subtracts one frame; if that reaches zero or below, serverErrorCnt increments, and
    /// from a count of three a quit-or-stay dialog appears. A call with the timer already at zero
    /// or below shows the plain check-network dialog. For example, after a close, the first error
    /// counts 1 with no dialog, and the following error shows the plain dialog.
    /// </summary>
    public void ServerErrorDialog()
    {
        //--タイマーしきい値を超えた場合のみ表示する
        if (timerServerError > 0f)
        {
            timerServerError -= Time.deltaTime;
            if (timerServerError <= 0f)
            {
                //--リタイもしくは再接続要求が来た
                serverErrorCnt++;
                if (serverErrorCnt >= 3)
                {
                    string caption = string.Empty;
                    string message = string.Empty;
                    if (VelriNex.User.language == "Japanese")
                    {
                        caption = "接続エラー";
                        message = "\nこのアプリはネットワークに接続する必要があります。\nネットワークが不安定なため、アプリを終了してもよろしいでしょうか?\n";
                    }
                    else
                    {
                        caption = "Interrupte connection.";
                        message = "\nThis app you need to connect to the network.\nBecause the network is unstable, you sure you want to end this app?\n";
                    }

                    //メッセージウィンドウが表示中ならば何もしない
                    if (isShowErrorDialog) return;
                    isShowErrorDialog = true;

                    DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
                    Time.timeScale = 0f;
                    // Time.timeScale 0 pauses scaled time while the dialog is open, and the
                    // callback restores 1. YES quits; any other answer only resets the timer, so
                    // the count stays at three or more.
                    DialogManager.instance.ShowSelectDialog(caption, message, (res) =>
                    {
                        Time.timeScale = 1f;
                        //再接続するのでエラー表示を閉じる
                        isShowErrorDialog = false;
                        //エラー画面後から少ししてエラー表示を行う
                        timerServerError = timeServerError;

                        //--おわる
                        if (res == true)
                        {
                            //--はい
                            Application.Quit();
                        }
                    });
                }
            }
        }

        else
        {
            // すでに表示されていたらためない
            string caption = string.Empty;
            string message = string.Empty;
            if (VelriNex.User.language == "Japanese")
            {
                caption = "接続エラー";
                message = "\nこのアプリはネットワークに接続する必要があります。\n今一度ネットワーク環境をお確かめください。\n";
            }
            else
            {
                caption = "Interrupte connection.";
                message = "\nThis app you need to connect to the network.\nCould you check your network environment again?\n";
            }

            //メッセージウィンドウが表示中ならば何もしない
            if (isShowErrorDialog) return;
            isShowErrorDialog = true;

            // Both branches set the open flag before showing, so repeated errors during one dialog
            // do not stack further dialogs.
            Time.timeScale = 0f;
            DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
            DialogManager.instance.ShowSubmitDialog(caption, message, (res) =>
            {
                Time.timeScale = 1f;
                //再接続するのでエラー表示をひとまず閉じてあた
                isShowErrorDialog = false;
                //エラー画面後から少ししてエラー表示を行う
                timerServerError = timeServerError;
            });
        }
    }
    private bool isChipLock = false;

    //--2014/12/28 近代化
    public void Update()
    {
        //--キューからAPIコール
        if (isChipLock != true && chipQueue.Count >= 1)
        {
            // The lock is set before the coroutine starts, and only the end of _ChipAPI clears it.
            isChipLock = true;
            StartCoroutine(_ChipAPI(chipQueue.Dequeue()));
        }
        //--エラー表示を閉じてからの時間は毎フレーム減らす. しきい値を越えるのはエラーの時だけ(そこで再接続の失敗を数える)
        if (timerServerError > Time.deltaTime) timerServerError -= Time.deltaTime;
    }

    //--2014/12/28 近代化
    IEnumerator _ChipAPI(ChipQueue cq)
    {
        //--クレンジング.
        WWWForm form = new WWWForm();
        // uid, pass and time go out as plain fields and, concatenated with a constant suffix, are
        // encrypted into the key field.
        form.AddField("uid", uid);
        form.AddField("pass", pass);
        form.AddField("time", time);
        form.AddField("key", AES.EncryptRJ256(uid + pass + time + "sylaria"));
        form.AddField("device", device);

        form.AddField("ac", cq.m_actionType);
        form.AddField("dc", cq.m_deltaChip);

        // The car and noah keys are created as 0 on first use, so the form always carries both
        // fields.
        if (PlayerPrefs.HasKey("car") == false) PlayerPrefs.SetInt("car", 0);
        if (PlayerPrefs.HasKey("noah") == false) PlayerPrefs.SetInt("noah", 0);

        form.AddField("car", PlayerPrefs.GetInt("car"));
        form.AddField("noah", PlayerPrefs.GetInt("noah"));
        form.AddField("tracking_id", IDManager.instance.trackingID);

        //--Server connect.
        using (WWW www = new WWW(VelriNex.Server.AMS_CHIP_API, form))
        {
            yield return www;
            Debug.Log(www.text);
            if (www.error != null)
            {
                ServerErrorDialog();
                if (cq.m_callback != null) cq.m_callback(false);
            }
            else
            {
                // A valid reply has exactly four '|'-separated fields. Field 1 is the chip total,
                // field 2 an extra amount, and field 3 the next time token; field 0 is not read.
                // Any other count is handled like a network error.
                string[] split = www.text.Split("|"[0]);
                if (split.Length != 4)
                {
                    ServerErrorDialog();
                    if (cq.m_callback != null) cq.m_callback(false);
                }
                else
                {
                    // TryParse writes 0 on failure, so an unparsable total sets the chip count to
                    // 0.
                    int.TryParse(split[1], out VelriNex.User.chip);
                    int dc = 0;
                    int.TryParse(split[2], out dc);
                    time = split[3];

                    // The message amount is the sum when both are positive (deltaChip 10 and dc 5
                    // show 15), otherwise whichever is positive. With neither positive, no dialog
                    // is shown.
                    if (cq.m_deltaChip > 0 && dc > 0)
                    {
                        DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
                        DialogManager.instance.ShowSubmitDialog(string.Format(VelriNex.Server.GetBind("get_chip_mes_" + VelriNex.User.languageFile, 0), cq.m_deltaChip + dc), (res) =>
                        {
                            if (cq.m_callback != null) cq.m_callback(true);
                        });
                    }
                    else if (cq.m_deltaChip > 0)
                    {
                        DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
                        DialogManager.instance.ShowSubmitDialog(string.Format(VelriNex.Server.GetBind("get_chip_mes_" + VelriNex.User.languageFile, 0), cq.m_deltaChip), (res) =>
                        {
                            if (cq.m_callback != null) cq.m_callback(true);
                        });

                    }
                    else if (dc > 0)
                    {
                        DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
                        DialogManager.instance.ShowSubmitDialog(string.Format(VelriNex.Server.GetBind("get_chip_mes_" + VelriNex.User.languageFile, 0), dc), (res) =>
                        {
                            if (cq.m_callback != null) cq.m_callback(true);
                        });
                    }
                    else if (cq.m_callback != null) cq.m_callback(true);
                }
            }
            // Runs on success and failure alike, so the queue always advances. isServerInited
            // becoming true here is what lets OnApplicationPause send resume requests.
            isServerInited = true;
            isChipLock = false;
            cq.m_callback = null;
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        //--init前に接続再開しないため
        if (isServerInited == false) return;
        // Only resuming (pauseStatus false) queues a request; pausing sends nothing.
        if (pauseStatus == false)
        {
            StartCoroutine(LateConnectChip());
        }
    }

    IEnumerator LateConnectChip()
    {
        yield return new WaitForSeconds(1f);
        ChipAPI("resume", 0, (res) => { });
    }

    //--2014/12/28 
    public IEnumerator GetNowTime(System.Action<bool> callback)
    {
        // Clears time first, so it stays empty on a network error. Success requires a reply that
        // parses as a positive long; the previous resumeTimer is then kept in oldResumeTimer
        // before being replaced. Any other reply leaves its text in time and reports false.
        time = string.Empty;
        using (WWW www = new WWW(VelriNex.Server.AMS_TIME))
        {
            yield return www;

            if (www.error != null)
            {
                if (callback != null) callback(false);
                yield break;
            }
            else
            {
                time = www.text;
                Debug.Log("GetNowTime:" + time);
                long timer = 0;
                if (long.TryParse(time, out timer) && timer > 0)
                {
                    VelriNex.App.oldResumeTimer = VelriNex.App.resumeTimer;
                    VelriNex.App.resumeTimer = timer;
                    if (callback != null) callback(true);
                    yield break;
                }
            }
        }
        if (callback != null) callback(false);
    }

    //--2014/12/29 
    public IEnumerator GetNowTimeFormat()
    {
        // Same pattern without a callback: on error time stays empty, otherwise it holds the raw
        // reply text.
        time = string.Empty;
        using (WWW www = new WWW(VelriNex.Server.AMS_TIMEFORMAT))
        {
            yield return www;

            if (www.error != null)
            {
                yield break;
            }
            else
            {
                time = www.text;
            }
        }
    }

    /// <summary>
    /// サーバキーとIVと平文を受け取り暗号文にして返却する
    /// </summary>
    /// <returns>暗号文</returns>
    /// <param name="prm_key">サーバからの配布キー</param>
    /// <param name="prm_iv">サーバからの配布IV</param>
    /// <param name="prm_text_to_encrypt">暗号化したい文字列（＝平文）</param>
    public static string EncryptRJ256(string prm_key, string prm_iv, string prm_text_to_encrypt)
    {
        // Uses 256-bit blocks rather than AES's 128-bit block, in CBC mode with zero padding.
        // Output is therefore a multiple of 32 bytes; for example, a 40-byte UTF-8 input gives 64
        // bytes, which is 88 Base64 characters.
        RijndaelManaged objRijndael = new RijndaelManaged();
        //パディングはゼロ埋め
        objRijndael.Padding = PaddingMode.Zeros;
        //コレも、デフォルトはCBC
        objRijndael.Mode = CipherMode.CBC;
        //鍵長は256bit
        objRijndael.KeySize = 256;
        //ブロックサイズも256bit
        objRijndael.BlockSize = 256;
        //「prm_key」を「バイト配列」にして
        byte[] key = System.Text.Encoding.UTF8.GetBytes(prm_key);
        //「prm_iv」を「バイト配列」にして
        byte[] iv = System.Text.Encoding.UTF8.GetBytes(prm_iv);
        // CreateEncryptor throws CryptographicException unless iv is 32 bytes (the block size) and
        // key is 16, 24 or 32 bytes.
        ICryptoTransform encryptor = objRijndael.CreateEncryptor(key, iv);
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        //「prm_text_to_encrypt」を「バイト配列」にして、ここで暗号化
        byte[] Src = System.Text.Encoding.UTF8.GetBytes(prm_text_to_encrypt);
        cryptoStream.Write(Src, 0, Src.Length);
        cryptoStream.FlushFinalBlock();
        byte[] dest = memoryStream.ToArray();
        //暗号化した「バイト配列」を「文字列」にして返却
        return System.Convert.ToBase64String(dest);
    }
}
