/*
 * AppToUser turns each App field into text under a fixed key, and UserToApp parses the same keys
 * back through typed helpers. A key or type changed in one method must change in the other.
 * Doubles and floats use round-trip format in the invariant culture, so 1.5 stays "1.5" under any
 * device locale. The component is a singleton kept across scene loads and reached through
 * instance.
 */
using UnityEngine;
using System;
using System.Globalization;
using VelriNex;

// App のプレイで変わる値と User のセーブデータの間のコピー
// (セーブは key,value の行なので値にカンマを入れない。配列は | で繋ぐ)
public class UserDataManager : MonoBehaviour
{
    public static UserDataManager instance = null;

    void Awake()
    {
        // A copy arriving with a later scene destroys its own GameObject, so the first instance
        // stays in instance.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void AppToUser()
    {
        User.SetData("floor", App.floor);
        User.SetData("stage", App.stage);
        User.SetData("stageMax", App.stageMax);
        User.SetData("loopcnt", App.loopcnt);
        User.SetData("prod", ToStr(App.prod));
        User.SetData("ruikeiProd", ToStr(App.ruikeiProd));
        User.SetData("highProd", ToStr(App.highProd));
        User.SetData("ruikeiDamage", ToStr(App.ruikeiDamage));
        User.SetData("highDamage", ToStr(App.highDamage));
        User.SetData("touchRuikeiDamage", ToStr(App.touchRuikeiDamage));
        User.SetData("firstTimePlay", App.firstTimePlay);
        User.SetData("enemyEncountCnt", App.enemyEncountCnt);
        User.SetData("winCnt", App.winCnt);
        User.SetData("loseCnt", App.loseCnt);
        // This float widens to double for ToStr. For example, 0.1f is stored as
        // "0.100000001490116", and ToFloat's cast gives back the same float.
        User.SetData("boostTimer", ToStr(App.boostTimer));
        User.SetData("prodBoostSpeed", ToStr(App.prodBoostSpeed));
        User.SetData("enemyID", App.enemyID);
        User.SetData("enemyEvo", App.enemyEvo);
        User.SetData("enemySize", ToStr(App.enemySize));
        User.SetData("enemyHP", ToStr(App.enemyHP));
        User.SetData("EnemyMAXHP", ToStr(App.EnemyMAXHP));
        User.SetData("enemyGold", ToStr(App.enemyGold));
        User.SetData("enemyX", ToStr(App.enemyX));
        User.SetData("enemyY", ToStr(App.enemyY));
        User.SetData("backgroundID", App.backgroundID);
        User.SetData("tapCnt", App.tapCnt);
        User.SetData("touchPower", ToStr(App.touchPower));
        // Integer arrays use default ToString joined by '|', so {3,0,12} becomes "3|0|12".
        User.SetData("charaNum", string.Join("|", App.charaNum));
        User.SetData("charaSpeed", string.Join("|", Array.ConvertAll(App.charaSpeed, ToStr)));
        User.SetData("itemNum", string.Join("|", App.itemNum));
        User.SetData("check_data", 1); // これが無いとUser.Saveは書き込まない
    }

    public void UserToApp()
    {
        // Each Load leaves its App field unchanged when the save lacks that key, so missing keys
        // keep the current values.
        Load("floor", ref App.floor, ToLong);
        Load("stage", ref App.stage, ToInt);
        Load("stageMax", ref App.stageMax, ToInt);
        Load("loopcnt", ref App.loopcnt, ToInt);
        Load("prod", ref App.prod, ToDouble);
        Load("ruikeiProd", ref App.ruikeiProd, ToDouble);
        Load("highProd", ref App.highProd, ToDouble);
        Load("ruikeiDamage", ref App.ruikeiDamage, ToDouble);
        Load("highDamage", ref App.highDamage, ToDouble);
        Load("touchRuikeiDamage", ref App.touchRuikeiDamage, ToDouble);
        // The identity parser means firstTimePlay is restored as the raw saved string.
        Load("firstTimePlay", ref App.firstTimePlay, s => s);
        Load("enemyEncountCnt", ref App.enemyEncountCnt, ToInt);
        Load("winCnt", ref App.winCnt, ToInt);
        Load("loseCnt", ref App.loseCnt, ToInt);
        Load("boostTimer", ref App.boostTimer, ToFloat);
        Load("prodBoostSpeed", ref App.prodBoostSpeed, ToDouble);
        Load("enemyID", ref App.enemyID, ToInt);
        Load("enemyEvo", ref App.enemyEvo, ToInt);
        Load("enemySize", ref App.enemySize, ToFloat);
        Load("enemyHP", ref App.enemyHP, ToDouble);
        Load("EnemyMAXHP", ref App.EnemyMAXHP, ToDouble);
        Load("enemyGold", ref App.enemyGold, ToDouble);
        Load("enemyX", ref App.enemyX, ToFloat);
        Load("enemyY", ref App.enemyY, ToFloat);
        Load("backgroundID", ref App.backgroundID, ToInt);
        Load("tapCnt", ref App.tapCnt, ToInt);
        Load("touchPower", ref App.touchPower, ToDouble);
        // Arrays are filled in place, so App.charaNum must already have its length when this runs.
        Load("charaNum", App.charaNum, ToInt);
        Load("charaSpeed", App.charaSpeed, ToDouble);
        Load("itemNum", App.itemNum, ToInt);
        App.isUpdatedCharaSpeed = false; // DPSを再計算させる
    }

    // セーブデータにあるキーだけ読む
    private static void Load<T>(string key, ref T dest, Func<string, T> parse)
    {
        if (!User.IsUserData(key)) return;
        string s;
        User.GetData(key, out s);
        // The numeric parsers never throw, because a failed TryParse yields 0. So "abc" loads as
        // 0.
        dest = parse(s);
    }

    // 配列は今の長さの分だけ読む
    private static void Load<T>(string key, T[] dest, Func<string, T> parse)
    {
        if (!User.IsUserData(key)) return;
        string s;
        User.GetData(key, out s);
        // For example, "5|2" into a length-3 array sets dest[0]=5 and dest[1]=2, and leaves
        // dest[2] as it was. Extra saved values are ignored. An empty string splits into one ""
        // element, which parses to 0.
        string[] vals = s.Split('|');
        for (int i = 0; i < dest.Length && i < vals.Length; i++)
        {
            dest[i] = parse(vals[i]);
        }
    }

    private static string ToStr(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
    private static double ToDouble(string s) { double v; double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v); return v; }
    /// <summary>
    /// A double beyond float range becomes infinity in the cast.
    /// </summary>
    private static float ToFloat(string s) { return (float)ToDouble(s); }
    private static long ToLong(string s) { long v; long.TryParse(s, out v); return v; }
    /// <summary>
    /// An int that overflows, such as "3000000000", fails TryParse and loads as 0.
    /// </summary>
    private static int ToInt(string s) { int v; int.TryParse(s, out v); return v; }
}
