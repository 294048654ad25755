/*
 * Runs the one-time startup load for the game as a persistent singleton. Init first waits for
 * LoadCSV. LoadCSV waits for the server, then fetches the language table, the ZIP asset bundles,
 * the in-game constants and the item, production and floor tables, in that order. The parsed
 * tables go into static App fields, and progress goes up once for each text table. InitAppData
 * then builds the starting game state from those tables before user data is loaded over it.
 * Finally App.isFinish is set.
 */
using UnityEngine;
using System.Collections;
using VelriNex;
using System.Collections.Generic;
using System;
using System.IO;

public class StartController : MonoBehaviour
{
    ServerManager SM;

    public int progress = 0;
    public int progressMax = 0;

    private bool isLoaded = false;

    public static StartController instance = null;

    // Use this for initialization
    private void Start()
    {
        // A second StartController, for example from a scene that is loaded again, destroys
        // itself, so the load runs only once.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            StartCoroutine(Init());
        }
    }

    private IEnumerator LoadCSV()
    {
        SM = ServerManager.Instance;
        // Server.APP_ROOT and the bind values used later depend on the server being ready, so
        // nothing is fetched before isServerInited is true.
        while (!SM.isServerInited)
        {
            yield return new WaitForSeconds(0.1f);
        }

        ReviewManager.instance.CheckPoint_Start();

        if (!System.IO.Directory.Exists(Application.persistentDataPath + "/" + User.languageDir))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/" + User.languageDir);
        }

        string csvText = string.Empty;
        // The language file is saved under persistentDataPath and applied only when the download
        // succeeds. On failure the current App language entries stay as they are.
        using (WWW www = new WWW(Server.APP_ROOT + "/" + User.languageDir + "/" + User.languageDir + ".txt"))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError(User.languageDir + "読み込み失敗");
            }
            else
            {
                File.WriteAllText(Application.persistentDataPath + "/" + User.languageDir + "/" + User.languageDir + ".txt", www.text);
                csvText = www.text;
                LoadLanguageCSV(csvText);
            }
        }
        progress++;

        // The asset ZIPs finish downloading before the remaining tables are requested.
        yield return StartCoroutine(ZipDownloader.instance.DownloadZIP(new string[] { "bgm", "chara_popup", "se", "stage" },
           () => { isLoaded = true; }));

        // On failure csvText becomes empty, so LoadInGameConstCSV still runs and leaves App.num as
        // an empty dictionary.
        using (WWW www = new WWW(Server.APP_ROOT + "/in_game_const.txt"))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("in_game_const読み込み失敗");
                csvText = string.Empty;
            }
            else
            {
                csvText = www.text;
            }
            LoadInGameConstCSV(csvText);
        }
        progress++;

        using (WWW www = new WWW(Server.APP_ROOT + "/" + User.languageDir + "/tableItem.txt"))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("tableItem読み込み失敗");
                csvText = string.Empty;
            }
            else
            {
                csvText = www.text;
            }
            LoadItemCSV(csvText);
        }
        progress++;

        using (WWW www = new WWW(Server.APP_ROOT + "/" + User.languageDir + "/tableProd.txt"))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("tableProd読み込み失敗");
                csvText = string.Empty;
            }
            else
            {
                csvText = www.text;
            }
			LoadProdCSV(csvText);
		}
		progress++;

        using (WWW www = new WWW(Server.APP_ROOT + "/" + User.languageDir + "/tableFloor.txt"))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("tableFloor読み込み失敗");
                csvText = string.Empty;
            }
            else
            {
                csvText = www.text;
            }
            LoadFloorCSV(csvText);
        }
        progress++;
    }

    /// <summary>
    /// App.num is always replaced, even when the text has fewer than two lines. The first
    /// occurrence of a key wins, rows with no comma are skipped, and a value that does not parse is
    /// stored as 0, so "gravity,abc" gives num["gravity"] = 0.
    /// </summary>
    private void LoadInGameConstCSV(string csv)
    {
        App.num = new Dictionary<string, float>();
        string[] lines = csv.Replace("\r", String.Empty).Split('\n');
        if (lines.Length < 2)
            return;
        for (int i = 0; i < lines.Length; i++)
        {
            string[] cols = lines[i].Split(',');

            if (cols.Length < 2)
            {
                continue;
            }

            if (App.num.ContainsKey(cols[0]))
            {
                continue;
            }

            float fVal = 0;
            float.TryParse(cols[1], out fVal);
            App.num.Add(cols[0], fVal);
        }
    }

    /// <summary>
    /// Unlike the table loaders, every line is read, including the first. A backslash becomes a
    /// line break, so "a\b" in the file shows as two lines. Each line with a non-empty key must
    /// also contain a comma for cols[1] to exist.
    /// </summary>
    private void LoadLanguageCSV(string csv)
    {
        string[] lines = csv.Replace("\r", String.Empty).Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string[] cols = lines[i].Replace("\\", Environment.NewLine).Split(',');
            string key = cols[0];
            if (key == string.Empty)
                continue;
			
            App.UpdateLang(key, cols[1]);
        }
    }

    // GameDataのCSV文字列をAppのアイテムデータ部に格納
    private void LoadItemCSV(string csv)
    {
        // The first line is treated as a header and the last line is dropped. For example,
        // "h\nA,B\nC,D\n" splits into 4 lines and gives 2 rows. With fewer than 2 lines, App.item
        // keeps its previous value.
        string[] lines = csv.Replace("\r", String.Empty).Split('\n');
        if (lines.Length < 2)
            return;
        App.item = new string[lines.Length - 2][];
        for (int i = 1; i < lines.Length - 1; i++)
        {
            App.item[i - 1] = lines[i].Replace("\\", Environment.NewLine).Split(',');
        }
    }

    //GameDataのCSV文字列をAppのキャラデータ部に格納
	private void LoadProdCSV(string csv)
    {
        // The rows and edge cases are the same as in LoadItemCSV, but the result goes into
        // App.chara.
        string[] lines = csv.Replace("\r", String.Empty).Split('\n');
        if (lines.Length < 2)
            return;
        App.chara = new string[lines.Length - 2][];
        for (int i = 1; i < lines.Length - 1; i++)
        {
            App.chara[i - 1] = lines[i].Replace("\\", Environment.NewLine).Split(',');
        }
    }

    //GameDataのCSV文字列をAppの階層データ部に格納
    private void LoadFloorCSV(string csv)
    {
        string[] lines = csv.Replace("\r", String.Empty).Split('\n');
        if (lines.Length < 2)
            return;
        // Floor rows are split as they are; a backslash here is not turned into a line break.
        App.stagedata = new string[lines.Length - 2][];

		for (int i = 1; i < lines.Length - 1; i++) {
			App.stagedata [i - 1] = lines [i].Split(',') ;
        }
    }

    /// <summary>
    /// Needs App.chara and App.item to be loaded already. A row with fewer columns than its CSV
    /// enum defines keeps level 0. Negative character levels are raised to 0, but item levels are
    /// not.
    /// </summary>
    private void InitAppData()
    {
        //スタート時もしくは初回起動時のみ初期設定を行う部分_ゲームデータ

        App.charaNum = new int[App.chara.Length];
        App.charaSpeed = new double[App.chara.Length];
        for (int n = 0; n < App.charaSpeed.Length; n++)
        {
            App.charaSpeed[n] = 0;
        }
        for (int n = 0; n < App.chara.Length; n++)
        {
            int level = 0;
            if (App.chara[n].Length < Enum.GetNames(typeof(CHARA_CSV)).Length)
                continue;
            int.TryParse(App.chara[n][(int)CHARA_CSV.DEFAULT_LEVEL], out level);
            if (level < 0)
            {
                level = 0;
            }
            App.charaNum[n] = level;
        }
        // The tap damage comes from the first character's level, so that table must have at least
        // one row.
        App.touchPower = Calc.GetTapDamage(App.charaNum[0]);

        App.itemNum = new int[App.item.Length];
        for (int n = 0; n < App.item.Length; n++)
        {
            int level = 0;
            if (App.item[n].Length < Enum.GetNames(typeof(ITEM_CSV)).Length)
                continue;
            int.TryParse(App.item[n][(int)ITEM_CSV.DEFAULT_LEVEL], out level);
            App.itemNum[n] = level;
        }


        App.isTutorial = new bool[20];
        App.isAnnotation = new bool[1];


        App.stageMax = 1;
        App.floor = 1;
        App.stage = 1;
        App.touchID = 0;
        App.spAttackID = 1;
        App.backgroundID = 1;
        // If the boss_timer bind value is missing or does not parse, the friend's maximum HP falls
        // back to 30.
        if (!double.TryParse(Server.GetBind("boss_timer",0), out App.FriendMAXHP))
        {
            App.FriendMAXHP = 30;
        }
        App.friendHP = App.FriendMAXHP;
        App.enemyHP = 100;
        App.enemySize = 1f;
        App.EnemyMAXHP = 100;
        // The special-attack timer and its maximum both start at 600, which is 60 * 10.
        App.spAttackTimer = 60 * 10;
        App.spAttackMax = 60 * 10;
        App.isNegativeFeedBack = false;
        App.tapCnt = 0;
        App.prodBoostSpeed = 1;

        Debug.Log("stage:" + App.stage);

    }

    IEnumerator Init()
    {
        yield return StartCoroutine(LoadCSV());

        // Defaults are set first so that User.Load and UserToApp can overwrite them with saved
        // values.
        InitAppData();
        User.Load();
        UserDataManager.instance.UserToApp();

        // 起動時のこれ▽で落ちるので以下の処理を追記
        App.item[1][0] = "1";
        // These assignments need at least four item rows and two character rows.
        App.item[2][0] = "1";
        App.item[3][0] = "1";
        App.chara[1][0] = "1";

        yield return null;
        // App.isFinish is set one frame after the data setup finishes.
        App.isFinish = true;
    }

}
