// The rules the game rests on: save data, config, App's sums and number formats, Calc, TimePauser, AdManager, chips.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VelriNex;
using Xunit;

public class RuleTests
{
	/// <summary>
	/// Saved and parsed text is expected with the platform's line ending, not a bare \n.
	/// </summary>
	static readonly string NL = Environment.NewLine;

	// 設定の最低限（言語の3行は SetBind が必ず読む）
	const string LangConf = "use_language,English|Japanese\nlanguage_file,en|jp\nlanguage_dir,en|ja\n";

	[Fact]
	public void SaveDataIsWrittenInBase64AndARestartedGameGoesOnFromIt()
	{
		Play.Boot();
		// 7階まで遊ぶと長いので値を直接置く
		App.floor = 7; App.stage = 2; App.prod = 1234.5; App.charaNum[1] = 3;
		// App's values are copied into User before saving, as Save writes User's data.
		UserDataManager.instance.AppToUser();
		User.Save();
		var file = Path.Combine(Play.dataPath, "savedata.txt");
		// The raw file is encoded, so floor,7 only shows once decoded.
		Assert.DoesNotContain("floor,7", File.ReadAllText(file));
		Assert.Contains("floor,7" + NL, Base64.ReadAllText(file));
		App.prod = 0; App.charaNum[1] = 0; // 新しいプロセスの値
		// Restart keeps dataPath, so the game loads this save.
		Play.Restart();
		Assert.Equal(7, App.floor);
		Assert.Equal(2, App.stage);
		Assert.Equal(1234.5, App.prod);
		Assert.Equal(3, App.charaNum[1]);
		// UserToApp はセーブにあるキーだけを読む
		User.Set(new Dictionary<string, string> { { "floor", "9" }, { "charaNum", "4" } });
		UserDataManager.instance.UserToApp();
		Assert.Equal(9, App.floor);
		Assert.Equal(1234.5, App.prod);
		// The single saved charaNum value fills member 0 only, while member 1 keeps 3.
		Assert.Equal(new[] { 4, 3 }, new[] { App.charaNum[0], App.charaNum[1] });
		App.prod = 0;
	}

	[Fact]
	public void SaveNeedsCheckDataAndLoadSkipsBadLines()
	{
		var saved = User.confPath;
		// The save path is pointed at a fresh temp file and put back in finally, so the device's
		// real save is not touched.
		User.confPath = Path.Combine(Path.GetTempPath(), "legendhero-save-" + Guid.NewGuid().ToString("N"));
		try
		{
			User.Load(); // ファイルがなければ空
			Assert.False(User.IsUserData("floor"));
			User.SetData("floor", 9);
			User.Save();
			// A plain Save without check_data leaves the file empty.
			Assert.Equal(string.Empty, File.ReadAllText(User.confPath));
			User.Save(true); // データチェックからの保存は check_data なしでも書く
			Assert.Equal("floor,9" + NL, Base64.ReadAllText(User.confPath));
			Base64.WriteAllText(User.confPath, "a,1\r\na,2\nshort\nb,x,y\nc,True\n");
			// The duplicate keeps its first value "1", the line without a comma is dropped, extra
			// fields after the second are ignored, True reads as a bool and a missing key gives 0.
			User.Load();
			string a, b; bool c; int missing;
			User.GetData("a", out a); User.GetData("b", out b); User.GetData("c", out c); User.GetData("none", out missing);
			Assert.Equal(new object[] { "1", "x", true, 0 }, new object[] { a, b, c, missing });
			Assert.False(User.IsUserData("short"));
		}
		finally
		{
			File.Delete(User.confPath);
			User.confPath = saved;
		}
	}

	[Fact]
	public void SetBindKeepsTheFirstOfDuplicatesDropsShortLinesAndFallsBackToTheFirstLanguage()
	{
		// The settings and language are saved here and restored in finally, as SetBind replaces
		// them.
		var bind = Server.bind; var keys = Server.useKeyCheck; var lang = User.language;
		try
		{
			Play.log.Clear();
			User.language = "French";
			// The C# "\\" puts one backslash in the setting, so b reads x\y, which GetBind returns
			// with a newline between x and y and without the third field.
			Server.SetBind("a,1\r\na,2\nshort\n\nb,x\\y,z\n" + LangConf);
			Assert.Equal("1", Server.GetBind("a"));
			Assert.Equal("x" + NL + "y", Server.GetBind("b"));
			Assert.Equal(string.Empty, Server.GetBind("short"));
			Assert.True(Play.Logged("Failed SetBind duplicate:a"));
			Assert.True(Play.Logged("Failed SetBind length:short"));
			// French is not in use_language, so the first language, English, gives the en files.
			Assert.Equal("en", User.languageDir);
			Assert.Equal("en", User.languageFile);
		}
		finally
		{
			Server.bind = bind; Server.useKeyCheck = keys; User.language = lang;
		}
	}

	[Fact]
	public void AJapaneseDeviceGetsTheJapaneseFilesAndStrings()
	{
		Play.Boot(SystemLanguage.Japanese);
		Assert.Equal("ja", User.languageDir);
		Assert.Equal("jp", User.languageFile);
		Assert.True(File.Exists(Path.Combine(Play.dataPath, "ja/ja.txt")));
		Assert.Equal("レジェンドヒーロー", App.GetLang("mes_title_0"));
		Play.NoErrors();
	}

	[Fact]
	public void DamageKillsBelowOneAndHurtNeverLosesOnTheFirstStage()
	{
		int stage = App.stage, wins = App.winCnt, loses = App.loseCnt;
		double touch = App.touchRuikeiDamage;
		App.enemyHP = 10;
		// Damage of 5 leaves 10 at 5 and, as it is not a touch, leaves the touch total alone.
		Assert.False(App.AddDamage(-5, false));
		Assert.Equal(touch, App.touchRuikeiDamage);
		// The next 4.5 leaves 0.5, below one, so the enemy dies with HP 0, one more win and 4.5
		// added to the touch total.
		Assert.True(App.AddDamage(-4.5, true));
		Assert.Equal(0, App.enemyHP);
		Assert.Equal(wins + 1, App.winCnt);
		Assert.Equal(touch + 4.5, App.touchRuikeiDamage);
		App.stage = 1; App.friendHP = 2;
		// On stage 1 a hurt of 5 from 2 stops at 1 and does not lose; on stage 2 the same hurt
		// reaches 0 and counts a loss.
		Assert.False(App.AddHurt(-5));
		Assert.Equal(1, App.friendHP);
		App.stage = 2;
		Assert.True(App.AddHurt(-5));
		Assert.Equal(0, App.friendHP);
		Assert.Equal(loses + 1, App.loseCnt);
		App.stage = stage; App.winCnt = wins; App.loseCnt = loses;
	}

	[Fact]
	public void ProdNeverGoesBelowZeroAndKeepsItsHighMark()
	{
		App.prod = 10; App.ruikeiProd = 10; App.highProd = 10;
		App.AddProd(-20); // 足りない減算は何もしない
		Assert.Equal(10, App.prod);
		Assert.Equal(10, App.ruikeiProd);
		App.AddProd(15);
		Assert.Equal(25, App.prod);
		Assert.Equal(25, App.highProd);
		// SubProd takes a negative amount: 25 - 20 = 5, and the next 20 stops at 0 while the high
		// mark stays 25.
		App.SubProd(-20);
		Assert.Equal(5, App.prod);
		App.SubProd(-20); // 引き過ぎは0で止まる
		Assert.Equal(0, App.prod);
		Assert.Equal(25, App.highProd);
		App.ruikeiProd = 0; App.highProd = 0;
	}

	[Fact]
	public void NumbersShowWithManAndOkuAndInENotationPastTheLastUnit()
	{
		Assert.Equal("9999", App.FormatUnit(9999));
		Assert.Equal("12.3", App.FormatUnit(12.34, true));
		// FormatUnit keeps only the top unit, so 12345678 is 1234万; FormatDoubleUnit keeps two
		// units, giving 1234万5678.
		Assert.Equal("1234万", App.FormatUnit(12345678));
		Assert.Equal("1億", App.FormatUnit(123456789));
		Assert.Equal("1234万5678", App.FormatDoubleUnit(12345678));
		Assert.Equal("1億2345万", App.FormatDoubleUnit(123456789));
		Assert.Equal("2?0幻", App.FormatDoubleUnit(2e96));
		// Past the last unit both fall back to .NET's E format.
		Assert.Equal((1e100).ToString("E"), App.FormatUnit(1e100));
		Assert.Equal((3e101).ToString("E"), App.FormatDoubleUnit(3e101));
	}

	// Calc が読む定数を小さな表で置き、乱れ幅は0にする
	static void SetTable(params object[] pairs)
	{
		App.num = new Dictionary<string, float>();
		// Pairs of key and value; each value is stored as a float.
		for (int i = 0; i < pairs.Length; i += 2) App.num[(string)pairs[i]] = Convert.ToSingle(pairs[i + 1]);
	}

	[Fact]
	public void CostsFollowTheMainTableUpToItsMaxThenGrow()
	{
		var num = App.num;
		SetTable("main_cost_max", 2, "main_cost_n0", 5, "main_cost_n1", 8, "main_cost_n2", 12, "main_cost_growth", 2,
			"main_cost_scale", 3, "main_cost_base", 1, "chara_cost_growth", 2, "chara_cost_scale", 1, "chara_cost_base", 4);
		// Index 0 takes the main table, so the cost is main_cost_n0, 5, whatever the first
		// argument.
		Assert.Equal(5, Calc.CostChara(100, 0));
		Assert.Equal(12, Calc.CostMainChara(2));
		// Past main_cost_max of 2 the expectation goes on from n2: 12 times growth 2 to the power
		// 5 - 2 (8), times scale 3, plus base 1, or 289.
		Assert.Equal(12 * 8 * 3 + 1, Calc.CostMainChara(5));
		Assert.Equal(100 * 4 + 4, Calc.CostChara(100, 3, 1));
		App.num = num;
	}

	[Fact]
	public void BossFloorsMultiplyTheEnemyHpByTheirPattern()
	{
		var num = App.num; var bind = Server.bind; var keys = Server.useKeyCheck;
		SetTable("enemy_hp_interval", 1, "enemy_hp_border_floor", 100, "enemy_hp_scale", 1, "enemy_hp_growthA", 2,
			"enemy_hp_base", 0, "enemy_hp_r_a", 0, "enemy_hp_r_b", 0, "enemy_hp_base_div", 5, "enemy_hp_pat_max", 2,
			"enemy_hp_pat_div", 10, "enemy_hp_res_1", 5, "enemy_hp_mul_1", 3, "enemy_hp_res_2", 0, "enemy_hp_mul_2", 5);
		// The special boss from floor 12 with level 3 is set here; the language lines keep SetBind
		// satisfied.
		Server.SetBind("special_boss_floor,12\nspecial_boss_level,3\n" + LangConf);
		// With growthA 2 the expected HP is 2 to the power floor + 1, so floor 1 gives 4.
		Assert.Equal(Math.Pow(2, 2), Calc.GetEnemyHP(1));
		// Floors whose remainder by enemy_hp_pat_div 10 equals a res value take its mul: 5 and 15
		// take 3, 10 takes 5, 11 none.
		Assert.Equal(Math.Pow(2, 6) * 3, Calc.GetEnemyHP(5));
		Assert.Equal(Math.Pow(2, 11) * 5, Calc.GetEnemyHP(10));
		Assert.Equal(Math.Pow(2, 12), Calc.GetEnemyHP(11));
		Assert.Equal(Math.Pow(2, 13 + 3), Calc.GetEnemyHP(12)); // special_boss_floor から level 分強い
		Assert.Equal(Math.Pow(2, 16 + 3) * 3, Calc.GetEnemyHP(15));
		Server.SetBind(LangConf); // 設定がなければ 50 階から 15 段強い
		Assert.Equal(Math.Pow(2, 50), Calc.GetEnemyHP(49));
		// From floor 50 by default the exponent gains 15, so floor 51 gives 2 to the power 52 +
		// 15.
		Assert.Equal(Math.Pow(2, 52 + 15), Calc.GetEnemyHP(51));
		App.num = num; Server.bind = bind; Server.useKeyCheck = keys;
	}

	[Fact]
	public void ASecondDamageDispGoesAndAtMostThirtyDamageNumbersShowUntilTheyGo()
	{
		Play.ToGame();
		var disp = DamageDisp.instance;
		new GameObject("DamageDisp2").AddComponent<DamageDisp>();
		Runtime.Frame();
		// The second DamageDisp is removed after a frame and the first stays the instance.
		Assert.True(disp && DamageDisp.instance == disp);
		Func<int> shown = () => UnityEngine.Object.FindObjectsOfType<DamageDispNum>().Length;
		for (int round = 0; round < 2; round++) // 上限で断られた数字が、空きを二度返さない
		{
			// Forty numbers are asked for and only 30 show; after 3 seconds none remain, and the
			// second round must show 30 again.
			for (int i = 0; i < 40; i++) disp.Init("-1", Vector3.zero);
			Runtime.Frames(2);
			Assert.Equal(30, shown());
			Play.Run("wait 3");
			Assert.Equal(0, shown());
		}
		for (int i = 0; i < 30; i++) disp.Init("-1", Vector3.zero);
		Runtime.Frame();
		Application.LoadLevel(Scenes.GameScene); // 出ている数字はシーンと一緒に消える
		Runtime.Frames(2);
		DamageDisp.instance.Init("-1", Vector3.zero);
		Runtime.Frame();
		// After the scene reload only the one new number is found.
		Assert.Equal(1, shown());
	}

	[Fact]
	public void TheIndicatorPausesAllButTheManagersAndRestoresOnlyWhatItStopped()
	{
		Play.ToGame();
		var main = GameObject.Find("Canvas").GetComponent<MainController>();
		var root = GameObject.Find("Canvas").GetComponent<GR>();
		// The root component is disabled before the indicator shows, so Hide must leave it
		// disabled.
		root.enabled = false; // 止まる前から止まっていたもの
		IndicatorManager.instance.Show(main.gameObject);
		Assert.False(main.enabled);
		bool answered = false; // 除外された ManagerManager の下は動き続ける
		// The server call must still answer while the indicator is up.
		ServerManager.instance.ChipAPI("login", 0, res => answered = res);
		Assert.True(Runtime.RunUntil(() => answered, 10));
		IndicatorManager.instance.Hide(main.gameObject);
		Assert.True(main.enabled);
		Assert.False(root.enabled);
		// Pause on a fresh pauser disables main; main is enabled by hand, and the second Pause
		// must leave it enabled.
		var pauser = new TimePauser(); // 二度目の Pause は何も止めない
		pauser.Pause();
		main.enabled = true;
		pauser.Pause();
		Assert.True(main.enabled);
		pauser.Resume();
		Assert.True(ServerManager.instance.enabled);
	}

	[Fact]
	public void InterstitialsAreHeldBackWhileDeactivatedAndWhenAdmodeInterIsOff()
	{
		Play.Boot();
		// The interstitial is held back for 60 frames, and after another 40 frames a new request
		// shows the tap ad.
		AdManager.ins.DeactiveInterstitial(3);
		AdManager.ins.ShowInterstitial("tap_inter");
		Runtime.Frames(60);
		Assert.False(Play.Logged("[AdMob] InterstitialAd.LoadAd"));
		Runtime.Frames(40);
		AdManager.ins.ShowInterstitial("tap_inter");
		Assert.True(Runtime.RunUntil(() => Play.Logged("[AdMob] InterstitialAd.Show " + Server.GetBind("admob_tap_inter")), 5));
		Runtime.Frames(60); // 閉じた後の1秒を待つ
		Play.log.Clear();
		// With admode_inter at 0 the transition ad loads nothing and the type stays tap_inter.
		Server.bind["admode_inter"] = "0";
		AdManager.ins.ShowInterstitial("trans_inter");
		Runtime.Frames(90);
		Assert.False(Play.Logged("[AdMob] InterstitialAd.LoadAd"));
		Assert.Equal("tap_inter", AdManager.ins.interstitial_type);
	}

	[Fact]
	public void ASpendBelowZeroLeavesTheChipBalance()
	{
		Play.Boot();
		ServerManager.instance.ChipAPI("addchip", 3, null);
		Assert.True(Runtime.RunUntil(() => DialogManager.instance.OpenDialogs.Count > 0, 10));
		Assert.Contains("dialog: You got 3 chips!", Play.Run("show"));
		// Yes closes the chip dialog so that none are open at the end.
		Play.Run("yes");
		int calls = 0;
		// A spend of 5 with 3 chips leaves the balance at 3; login is queued after it so both
		// callbacks can be counted.
		ServerManager.instance.ChipAPI("buy", -5, res => calls++);
		ServerManager.instance.ChipAPI("login", 0, res => calls++);
		Assert.True(Runtime.RunUntil(() => calls == 2, 10));
		Assert.Equal(3, User.chip);
		// A spend of 2 with 3 chips leaves 1, and no dialog opens for either spend.
		ServerManager.instance.ChipAPI("buy", -2, res => calls++);
		Assert.True(Runtime.RunUntil(() => calls == 3, 10));
		Assert.Equal(1, User.chip);
		Assert.Empty(DialogManager.instance.OpenDialogs);
	}
}
