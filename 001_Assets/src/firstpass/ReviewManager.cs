/*
 * Decides when to invite the player to review the app or to send mail, using settings read from
 * the server. One persistent instance loads those settings once the server manager is ready. Game
 * code then reports launches, pauses, shares, stage progress and character purchases through the
 * CheckPoint methods, while Update watches the chip balance. Each event maps to a use_* key whose
 * configured tokens decide what unlocking does: "review" opens the prompt dialog at once, while
 * "wall" and "or_wall" store unlock weights that InvisibleWallButton later totals. Launch, share
 * and prompt counts and the reviewed flag persist in PlayerPrefs across sessions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VelriNex;

/// <summary>
/// レビュー関連管理スクリプト
/// </summary>
public class ReviewManager : MonoBehaviour
{

    /// <summary>
    /// Set in Start, not Awake, so it stays null until the first instance's Start has run.
    /// </summary>
    public static ReviewManager instance = null;
    // AMSから取得するデータ
    //// キー
    [SerializeField] int is_review_or_mailto;
    /// <summary>
    /// Server time in seconds from the last GetStartUpCnt call; CheckPoint_Start adds dt to it to
    /// compute a new launch-count deadline.
    /// </summary>
    [SerializeField] long nowTime;
    [SerializeField] long dt; // レビュー誘導間隔（dt = T[次回誘導時間] - nowTime[起動時]）
    /// <summary>
    /// Event keys whose configured token lists drive Unlock, Lock and InvisibleWallButton; Unlock's
    /// "or_wall" weight equals this array's length (6).
    /// </summary>
    string[] useKeyList = { "use_interval", "use_stage", "use_chara_buy", "use_share", "use_virtual_coin_greater_or_equal", "use_virtual_coin_less_or_equal" };
    /// <summary>
    /// Holds the raw "|"-separated token string for each key in useKeyList, filled once by Init;
    /// Unlock and Lock index it directly, so a key missing here throws.
    /// </summary>
    Dictionary<string, string> useDics = new Dictionary<string, string>();

    //// 値
    [SerializeField] int limitStartUpCnt;             // 起動回数制限値
    [SerializeField] string review_or_mailto_stage;   // 誘導するタイミング（ステージ）
    [SerializeField] string review_or_mailto_chara;   // 誘導するタイミング（キャラ）
    [SerializeField] int limit_lead_review_or_mail_cnt;   // レビュー誘導数・上限回数
    [SerializeField] int is_lead_review_or_mail_start;    // 起動時に誘導する
    [SerializeField] int is_cnt_app_start;                // 起動チェック (起動の回数カウント)を行う
    [SerializeField] int is_cnt_app_pause;                // 中断チェック (中断の回数カウント)を行う
    [SerializeField] int review_or_mailto_share_cnt;  // 誘導するタイミング（シェア）
    [SerializeField] int virtual_coin_greater_or_equal;   // 誘導するタイミング（指定枚数以上）
    [SerializeField] int virtual_coin_less_or_equal;      // 誘導するタイミング（指定枚数以下）
    /// <summary>
    /// ServerManagerのコンポーネント
    /// </summary>
    ServerManager SM;

    // その他
    [SerializeField] bool isInit = false;             // true: 初期化完了
    [SerializeField] bool isHeavyUser = false;        // 使用時間が長いユーザー
    /// <summary>
    /// These two flags make Update fire Unlock or Lock only when the chip balance crosses a
    /// threshold, not on every frame.
    /// </summary>
    bool lock_virtual_coin_less_or_equal = false;     // 誘導する枚数・下限ロック
    bool lock_virtual_coin_greater_or_equal = false;  // 誘導する枚数・上限ロック

    /// <summary> /// 
    /// 初期化
    /// //// </summary>
    void Start()
    {
        // A second copy, for example from reloading a scene that contains this object, destroys
        // itself so only the first instance survives.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        gameObject.name = "ReviewManager";

        // Settings arrive asynchronously, so isInit stays false until this coroutine finishes.
        StartCoroutine(Init());
    }


    /// <summary> /// 
    ///  マネージャーを初期化し、サーバーから値を取得する
    /// //// </summary>
    IEnumerator Init()
    {
        SM = ServerManager.Instance;

        // Polls once per frame until the server manager reports it is ready; no settings are read
        // before then.
        while (!SM.isServerInited)
            yield return null;

        // 値データ
        int.TryParse(Server.GetBind("is_review_or_mailto", 0), out is_review_or_mailto);
        int.TryParse(Server.GetBind("limitStartUpCnt", 0), out limitStartUpCnt);
        review_or_mailto_stage = Server.GetBind("review_or_mailto_stage", 0);
        review_or_mailto_chara = Server.GetBind("review_or_mailto_chara", 0);
        int.TryParse(Server.GetBind("limit_lead_review_or_mail_cnt", 0), out limit_lead_review_or_mail_cnt);
        int.TryParse(Server.GetBind("is_lead_review_or_mail_start", 0), out is_lead_review_or_mail_start);
        int.TryParse(Server.GetBind("is_cnt_app_start", 0), out is_cnt_app_start);
        int.TryParse(Server.GetBind("is_cnt_app_pause", 0), out is_cnt_app_pause);
        int.TryParse(Server.GetBind("review_or_mailto_share_cnt", 0), out review_or_mailto_share_cnt);
        int.TryParse(Server.GetBind("virtual_coin_greater_or_equal", 0), out virtual_coin_greater_or_equal);
        int.TryParse(Server.GetBind("virtual_coin_less_or_equal", 0), out virtual_coin_less_or_equal);

        // dt is the length of the launch-count window; GetStartUpCnt treats 0 as no time limit.
        long.TryParse(Server.GetBind("limitLeadTime", 0), out dt);

        // Stores each key's token string as given, including an empty or missing one, so later
        // splits always find an entry.
        for (int i = 0; i < useKeyList.Length; i++)
        {
            useDics.Add(useKeyList[i], Server.GetBind(useKeyList[i], 0));
        }

        // Set last, so Update and callers see isInit only after every field above has been read.
        isInit = true;
    }

    static Dictionary<string, int> fb;

    /// <summary> /// 
    /// アプリ起動時
    /// //// </summary>
    public void CheckPoint_Start()
    {
        // Only logs; the method still runs with whatever values are loaded, which are 0 or null
        // before Init ends.
        if (!isInit)
        {
            Debug.LogError("初期化する前に呼ばれています.");
        }

        // Launch counting is skipped entirely unless the server enables it with 1.
        if (is_cnt_app_start == 1)
        {
            StartCoroutine(GetStartUpCnt(res =>
            {
                // The callback runs after GetStartUpCnt has refreshed nowTime, so the deadline
                // written below uses the current server time.
                isHeavyUser = res;

                // After prompting a heavy user, the launch count and deadline restart, so another
                // full window of launches is needed before the next prompt.
                if (is_lead_review_or_mail_start == 1 && isHeavyUser)
                {
                    Unlock("use_interval");

                    Debug.Log("Reset nowStartUpCnt");
                    PlayerPrefs.SetInt("nowStartUpCnt", 0);
                    PlayerPrefs.SetString("limitLeadTime", "" + (nowTime + dt));
                }

            }));
        }

    }

    /// <summary> /// 
    /// アプリ中断時,再開時
    /// //// </summary>
    public void CheckPoint_Pause()
    {
        if (!isInit)
        {
            Debug.LogError("初期化する前に呼ばれています.");
        }

        if (is_cnt_app_pause == 1)
        {
            StartCoroutine(GetStartUpCnt(res =>
            {
                isHeavyUser = res;
            }));
        }
    }

    /// <summary> /// 
    /// シェアー時
    /// //// </summary>
    public void CheckPoint_Share()
    {
        if (!isInit)
        {
            Debug.LogError("初期化する前に呼ばれています.");
        }

        // The total lives in PlayerPrefs, so it accumulates across sessions.
        int shareCnt = 0;
        if (PlayerPrefs.HasKey("shareCnt"))
        {
            shareCnt = PlayerPrefs.GetInt("shareCnt");
        }

        shareCnt++;
        PlayerPrefs.SetInt("shareCnt", shareCnt);

        // Unlocks on every multiple of the setting; with 3 that is shares 3, 6 and 9. A setting of
        // 0 disables this and also avoids a division by zero.
        if (review_or_mailto_share_cnt != 0 && shareCnt % review_or_mailto_share_cnt == 0)
        {
            Unlock("use_share");
        }
    }

    /// <summary> /// 
    /// ステージ進行時
    /// //// </summary>
    public void CheckPoint_Stage(long stage)
    {
        if (!isInit)
        {
            Debug.LogError("初期化する前に呼ばれています.");
        }

        // The setting is a "|"-separated list of stage ids, for example "5|10|20", where reaching
        // stage 10 unlocks.
        string[] stages = review_or_mailto_stage.Split('|');
        Debug.Log(string.Format("stage/review_or_mailto_stage: {0}/{1}", stage, review_or_mailto_stage));

        foreach (var msg in stages)
        {
            long stageId = 0;
            // An entry that is not a number parses to 0, so it matches stage 0.
            long.TryParse(msg, out stageId);

            if (stageId == stage)
            {
                Unlock("use_stage");
            }
        }
    }

    /// <summary> /// 
    /// キャラ購入時
    /// //// </summary>
    public void CheckPoint_CharaBuy(int id, int num)
    {
        if (!isInit)
        {
            Debug.LogError("初期化する前に呼ばれています.");
        }

        // Each entry is "id/count"; with "3/1|7/5", buying character 7 with count 5 unlocks.
        // Entries without a "/" are skipped.
        string[] charas = review_or_mailto_chara.Split('|');
        foreach (var msg in charas)
        {
            string[] parts = msg.Split('/');
            if (parts.Length < 2)
            {
                continue;
            }

            var charaId = 0;
            int.TryParse(parts[0], out charaId);

            var charaCnt = 0;
            int.TryParse(parts[1], out charaCnt);

            // Both values must match exactly; a count above the configured one does not unlock.
            if (charaId == id && charaCnt == num)
            {
                Unlock("use_chara_buy");
            }
        }
    }

    /// <summary> /// 
    /// レビュー誘導用不可視ボタンの押下チェック
    /// //// </summary>
    /// <returns><c>true</c>, レビュー誘導, <c>false</c>, シェア.</returns>
    public bool InvisibleWallButton()
    {
        if (!isInit)
        {
            Debug.LogError("初期化する前に呼ばれています.");
        }

        // cntFalse counts keys that need unlocking; cntTrue sums the weights stored by Unlock.
        var cntTrue = 0;
        var cntFalse = 0;

        // Each key adds at most 1 to cntFalse, because the inner loop stops at its first "wall" or
        // "or_wall" token.
        for (int i = 0; i < useKeyList.Length; i++)
        {
            string[] tmpWord = useDics[useKeyList[i]].Split('|');
            for (int j = 0; j < tmpWord.Length; j++)
            {
                if (tmpWord[j] == "wall")
                {
                    cntFalse++;
                    break;
                }
                else if (tmpWord[j] == "or_wall")
                {
                    cntFalse++;
                    break;
                }
            }

            // Stored weights persist from earlier sessions until Lock resets them to 0.
            if (PlayerPrefs.HasKey("unlock_" + useKeyList[i]))
            {
                cntTrue += PlayerPrefs.GetInt("unlock_" + useKeyList[i]);
            }
        }

        // For example, if use_stage and use_share both use "wall", unlocking only use_stage gives
        // 1 < 2 and returns false. A single "or_wall" unlock adds 6, which meets any possible
        // cntFalse. With no wall keys at all, 0 >= 0 returns true.
        if (cntTrue >= cntFalse)
        {
            return true;
        }

        return false;
    }

    /// <summary> /// 
    /// ユーザーチップが指定値より下の場合にレビュー誘導を止める＋チェック
    /// ユーザーチップが指定値以上の場合にレビュー誘導を始める＋チェック
    /// //// </summary>
    void Update()
    {
        if (!isInit)
        {
            return;
        }

        // The lock flags start false in each session, so a balance already at or below the
        // threshold unlocks on the first frame after Init. For example, with 100, chip 80 unlocks
        // and a later 150 locks again.
        if (User.chip <= virtual_coin_less_or_equal && !lock_virtual_coin_less_or_equal)
        {
            lock_virtual_coin_less_or_equal = true;
            Unlock("use_virtual_coin_less_or_equal");
        }
        else if (User.chip > virtual_coin_less_or_equal && lock_virtual_coin_less_or_equal)
        {
            lock_virtual_coin_less_or_equal = false;
            Lock("use_virtual_coin_less_or_equal");
        }

        // This mirrors the lower bound; a threshold of 0 unlocks whenever chip is 0 or more.
        if (User.chip >= virtual_coin_greater_or_equal && !lock_virtual_coin_greater_or_equal)
        {
            lock_virtual_coin_greater_or_equal = true;
            Unlock("use_virtual_coin_greater_or_equal");
        }
        else if (User.chip < virtual_coin_greater_or_equal && lock_virtual_coin_greater_or_equal)
        {
            lock_virtual_coin_greater_or_equal = false;
            Lock("use_virtual_coin_greater_or_equal");
        }
    }

    /// <summary> /// 
    /// レビュー誘導をロックする
    /// //// </summary>
    /// <param name="useKeyName">Use key name.</param>
    void Lock(string useKeyName)
    {
        // Resets the stored weight to 0 when the key's tokens include a wall kind; "review" tokens
        // are ignored here.
        string[] data = useDics[useKeyName].Split('|');
        for (int j = 0; j < data.Length; j++)
        {
            if (data[j] == "wall")
            {
                PlayerPrefs.SetInt("unlock_" + useKeyName, 0);
            }
            if (data[j] == "or_wall")
            {
                PlayerPrefs.SetInt("unlock_" + useKeyName, 0);
            }
        }
    }


    /// <summary>
    /// Unlock the specified useKeyName.
    /// </summary>
    /// <param name="useKeyName">Use key name.</param>
    void Unlock(string useKeyName)
    {
        // Tokens act in their configured order, and one key can both open the prompt and store a
        // weight.
        string[] data = useDics[useKeyName].Split('|');
        for (int j = 0; j < data.Length; j++)
        {
            // The prompt can still return early inside LeadReviewOrMailto, because of the reviewed
            // flag, the enable flag or the prompt cap.
            if (data[j] == "review")
            {
                LeadReviewOrMailto();
            }
            if (data[j] == "wall")
            {
                PlayerPrefs.SetInt("unlock_" + useKeyName, 1);
            }
            if (data[j] == "or_wall")
            {
                // This weight equals the number of keys, which by itself makes
                // InvisibleWallButton's total reach the count of wall keys.
                PlayerPrefs.SetInt("unlock_" + useKeyName, useKeyList.Length);
            }
        }
    }

    IEnumerator GetStartUpCnt(System.Action<bool> callback)
    {
        // Fetches the current server time as text; on a network error the user is reported as not
        // heavy and no counters change.
        using (WWW www = new WWW(Server.AMS_TIME))
        {
            yield return www;

            if (www.error != null)
            {
                Debug.Log("時間取得に失敗.");
                callback(false);
                yield break;
            }

            // Text that is not a number sets nowTime to 0.
            long.TryParse(www.text, out nowTime);
        }

        // 2、起動回数チェック
        // now.起動回数チェック
        int nowStartUpCnt = 0;
        if (PlayerPrefs.HasKey("nowStartUpCnt"))
        {
            nowStartUpCnt = PlayerPrefs.GetInt("nowStartUpCnt");
        }
        // Every launch or pause check that reaches this point adds one to the persistent count.
        nowStartUpCnt++;

        // now.起動回数保存 , 上限指定時刻保存
        PlayerPrefs.SetInt("nowStartUpCnt", nowStartUpCnt);
        // Reads the window length again into a local that hides the field of the same name.
        long dt = 0;
        long.TryParse(Server.GetBind("limitLeadTime", 0), out dt);
        // The deadline is only set when a new window begins; for example, with dt = 86400 and a
        // first launch at t = 1000, it becomes 87400.
        if (nowStartUpCnt == 1)
        {
            PlayerPrefs.SetString("limitLeadTime", "" + (nowTime + dt));
        }

        // 起動回数上限指定時刻を取得
        long limitLeadTime = 0;
        if (PlayerPrefs.HasKey("limitLeadTime"))
        {
            long.TryParse(PlayerPrefs.GetString("limitLeadTime"), out limitLeadTime);
        }
        Debug.Log("limitLeadTime:" + limitLeadTime);
        Debug.Log("limitLeadTime-nowTime:" + (limitLeadTime - nowTime));

        // 取得した回数の上限指定回数
        int limitStartUpCnt = 1;
        // This local hides the field and defaults to 0 if the value does not parse.
        int.TryParse(Server.GetBind("limitStartUpCnt", 0), out limitStartUpCnt);
        Debug.Log(string.Format("nowStartUpCnt/limitStartUpCnt: {0}/{1}", nowStartUpCnt, limitStartUpCnt));

        // Inside the window, or with no window (dt 0), the user is heavy once the count reaches
        // the limit. With a limit of 5, the 5th launch before 87400 gives true, while a launch at
        // 90000 resets the window.
        if (nowTime <= limitLeadTime || dt == 0)
        {
            if (nowStartUpCnt >= limitStartUpCnt)
            {
                callback(true);
            }
            else
            {
                callback(false);
            }
        }
        else
        {
            // After the deadline the count restarts at 0 and the next window begins from now, so
            // this check itself never counts as heavy.
            Debug.Log("Reset nowStartUpCnt");
            PlayerPrefs.SetInt("nowStartUpCnt", 0);
            PlayerPrefs.SetString("limitLeadTime", "" + (nowTime + dt));
            callback(false);
        }
    }

    void LeadReviewOrMailto(bool islimit = false)
    {
        // After a completed review the prompt never reappears, whatever triggers it.
        if (PlayerPrefs.HasKey("is_review") && PlayerPrefs.GetInt("is_review") == 1)
        {
            // すでに送信済み
            return;
        }

        if (is_review_or_mailto != 1)
        {
            return;
        }

        // Only Japanese and English map to a suffix; any other language leaves it empty, so the
        // message keys below end in "_".
        string language = string.Empty;
        switch (User.language)
        {
            case "Japanese":
                language = "jp";
                break;
            case "English":
                language = "en";
                break;
        }

        DialogManager.instance.SetLabel("YES", "NO", "Cancel");

        string msg = string.Empty;
        msg = Server.GetBind("leadReviewMsg1_" + language, 0);

        int lead_review_or_mail_cnt = 0;
        if (PlayerPrefs.HasKey("lead_review_or_mail_cnt"))
        {
            lead_review_or_mail_cnt = PlayerPrefs.GetInt("lead_review_or_mail_cnt");
        }
        Debug.Log(string.Format("lead_review_or_mail_cnt/limit_lead_review_or_mail_cnt: {0}/{1}",
                lead_review_or_mail_cnt, limit_lead_review_or_mail_cnt));

        // Stops once the persistent prompt count reaches the cap; passing true for islimit skips
        // this check.
        if (lead_review_or_mail_cnt >= limit_lead_review_or_mail_cnt && !islimit)
        {
            // 制限上限で且つ、制限無視フラグが指定されていない場合
            return;
        }

        DialogManager.instance.ShowSelectDialog(msg, res1 =>
        {
            // The count rises on any answer to the first dialog, before the branches, so both yes
            // and no use up one prompt.
            lead_review_or_mail_cnt++;
            PlayerPrefs.SetInt("lead_review_or_mail_cnt", lead_review_or_mail_cnt);

            // Yes leads to a second confirmation and then the store page; no leads to a dialog
            // offering to open the mail client.
            if (res1 == true)
            {
                msg = Server.GetBind("leadReviewMsg2_" + language, 0);
                DialogManager.instance.ShowSelectDialog(msg, res2 =>
                {
                    if (res2 == true)
                    {
                        StartCoroutine(LateReview());
                    }
                });
            }
            else
            {
                msg = Server.GetBind("leadReviewMsg3_" + language, 0);
                DialogManager.instance.ShowSelectDialog(msg, res3 =>
                {
                    if (res3 == true)
                    {
                        Application.OpenURL("mailto:support@mail.example");
                    }
                });
            }
        });
    }

    public IEnumerator LateReview()
    {
        // Interstitial ads are held back briefly so that leaving for the review page does not
        // trigger one.
        AdManager.ins.DeactiveInterstitial(1f);
        Application.OpenURL(Server.GetBind("review_url", 0));

        yield return new WaitForSeconds(1f);

        // 二度目のレビューは無し
        if (PlayerPrefs.HasKey("is_review"))
        {
        }
        else
        {
            // The reward is granted once, together with the flag that also stops future prompts.
            PlayerPrefs.SetInt("is_review", 1);

            // レビュー報酬
            int chip = 0;
            int.TryParse(Server.GetBind("reviewPoint", 0), out chip);
            ServerManager.instance.ChipAPI("review", chip, res => { });
        }
    }
}
