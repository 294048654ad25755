// Boot, title, loading, and the game scene as a player plays it.
using System;
using System.IO;
using UnityEngine;
using VelriNex;
using Xunit;

public class GameTests
{
	/// <summary>
	/// Taps at most 300 times, then asserts the condition, so a game that never gets there fails
	/// instead of looping.
	/// </summary>
	static void TapUntil(Func<bool> done)
	{
		for (int i = 0; i < 300 && !done(); i++) Play.Run("tap Bt_Bg");
		Assert.True(done());
	}

	[Fact]
	public void StartSceneLogsInLoadsEverythingAndShowsTheTitle()
	{
		Play.Boot();
		Assert.Equal("Title", Application.loadedLevelName);
		Assert.Equal("en", User.languageDir);
		Assert.NotEqual(string.Empty, ServerManager.instance.time);
		Assert.Equal(8, App.chara.Length);
		Assert.True(App.num.ContainsKey("tap_damage_base"));
		// Each downloaded asset folder must hold at least one file.
		foreach (var dir in new[] { "bgm", "chara_popup", "se", "stage" })
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(Play.dataPath, dir)));
		Assert.True(File.Exists(Path.Combine(Play.dataPath, "en/en.txt")));
		Assert.True(ManagerManager.instance.isInitedAllManager);
		Assert.True(AdManager.instance.isInited);
		Play.NoErrors();

		string icon = Path.Combine(Play.dataPath, "share_icon.png"); // 落としたアイコンは次の起動で落とし直さない
		File.WriteAllText(icon, "kept");
		// Restart keeps dataPath, so the icon written above is still on disk and must come through
		// unchanged.
		Play.Restart();
		Assert.Equal("kept", File.ReadAllText(icon));

		// 定数ファイルが落とせなくても、その前に読んだ言語ファイルを定数として読まない
		string src = Play.serverData, data = Path.Combine(Play.dataPath, "server");
		// Copies the whole server tree into this device's folder, keeping each relative path, so
		// one file can be deleted without touching the shared server.
		foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(data + file.Substring(src.Length)));
			File.Copy(file, data + file.Substring(src.Length));
		}
		File.Delete(Path.Combine(data, "spapp_gp/legendhero/in_game_const.txt"));
		// A second server on this copy, used for one boot and stopped once that boot is over.
		var noConst = GameServer.Start(0, data);
		Play.Boot(SystemLanguage.English, noConst);
		noConst.Stop();
		Assert.True(Play.Logged("in_game_const読み込み失敗"));
		Assert.Empty(App.num);
	}

	[Fact]
	public void TitleShowsTheTapImageAndATapOnTheBackgroundLeavesIt()
	{
		Play.Boot();
		Assert.Contains("Img_Tap", Play.Run("show"));
		// Each incomplete command answers with the command list instead of acting.
		foreach (var half in new[] { "tap", "wait", "wait soon", "resume later", "send Bt_Bg" })
			Assert.StartsWith("commands:", Play.Run(half));
		Play.Run("tap Bt_Bg");
		Assert.NotEqual("Title", Application.loadedLevelName);
	}

	[Fact]
	public void LoadingShowsTheDownloadThenTheGameSceneFollows()
	{
		Play.Boot();
		App.isFinish = false; // 起動処理がまだ終わっていない間の画面を見る
		Application.LoadLevel("Loading");
		Runtime.Frames(2);
		var screen = Play.Run("show");
		// The loading screen shows one of one download done and the ninth heart image.
		Assert.Contains("Text_Progress: 1/1", screen);
		Assert.Contains("Img_Heart_9", screen);
		App.isFinish = true;
		Runtime.Frames(2);
		Assert.Equal(Scenes.GameScene, Application.loadedLevelName);
	}

	[Fact]
	public void TappingTheEnemyTakesTheTouchPowerShowsTheDamageAndPlaysTheTouchSound()
	{
		Play.ToGame();
		double hp = App.enemyHP;
		var screen = Play.Run("tap Bt_Bg");
		// Compared to 6 decimal places, as touch power is not a whole number.
		Assert.Equal(hp - App.touchPower, App.enemyHP, 6);
		Assert.Contains("DamageDispNum(Clone): -" + App.FormatDoubleUnit(App.touchPower), screen);
		Assert.Contains("Img_Tap(Clone)", screen);
		Assert.Contains("Img_Tishibuki(Clone)", screen);
		Assert.True(Play.Logged("AudioSource.Play: se/touch.wav"));
		Play.NoErrors();

		// 重なった当たり判定では、親の下にあっても一番手前のものが選ばれる
		var bg = GameObject.Find("Bt_Bg").transform.position;
		var front = new GameObject("Front").AddComponent<BoxCollider2D>();
		front.size = new Vector2(100, 100);
		front.transform.SetParent(new GameObject("FrontParent").transform);
		// The parent sits 10 below the background on z and the collider 9 above the parent, so the
		// collider ends at bg.z - 1, in front of the background while under another transform.
		front.transform.parent.position = new Vector3(bg.x, bg.y, bg.z - 10);
		front.transform.localPosition = new Vector3(0, 0, 9);
		var point = Camera.main.WorldToScreenPoint(bg);
		// Pressing and then releasing at the background's screen point makes the input manager
		// pick the front collider.
		Input.SetMouse(point, true);
		Runtime.Frame();
		Assert.Same(front.gameObject, InputManager2.instance.obj);
		Input.SetMouse(point, false);
		Runtime.Frame();
	}

	[Fact]
	public void KillsPayGoldLoadTheNextFloorAndSaveAndTheBossTimerFallsBack()
	{
		Play.ToGame();
		TapUntil(() => App.floor == 3);
		Assert.True(App.prod > 0);
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<EffectGold>());
		// The save file is Base64, so it is decoded before checking that floor 3 was saved.
		Assert.Contains("floor,3", Base64.ReadAllText(User.confPath));

		TapUntil(() => App.stage == 5);
		Assert.True(App.enemyEvo >= 1);
		Assert.Contains("Text_Timer", Play.Run("show"));
		// At stage 5 a boss timer shows; 31 seconds let it run out, sending the party back to
		// floor 1 with one loss.
		Play.Run("wait 31");
		Assert.Equal(1, App.floor);
		Assert.Equal(1, App.loseCnt);

		App.charaSpeed[1] = 5; // パーティを買った後と同じ
		App.isUpdatedCharaSpeed = false;
		double hp = App.enemyHP;
		// With the member's speed set, one second of party damage must lower the enemy's HP.
		Play.Run("wait 1");
		Assert.True(App.enemyHP < hp);
	}

	[Fact]
	public void BuyingAPartyMemberSpendsProdAndRaisesItsPowerButNotWithoutEnoughProd()
	{
		Play.ToGame();
		Play.Run("tap Bt_Party");
		// With no gold the buy button refuses taps; calling OnTouch directly goes past that, and
		// the buy still fails, leaving the hero at level 1.
		Assert.Contains("cannot be tapped", Play.Run("tap AutoProd_0/Bt_Buy"));
		GameObject.Find("AutoProd_0").FindDeep("Bt_Buy").GetComponent<MessageSender>().OnTouch();
		Assert.Equal(1, App.charaNum[0]);
		Assert.True(Play.Logged("購入できませんでした"));

		App.AddProd(1000); // 何体か倒した後の所持金
		Runtime.Frame();
		double power = App.touchPower;
		Assert.Contains("Hero lv.2", Play.Run("tap AutoProd_0/Bt_Buy"));
		// Going from level 1 to 2 costs CostMainChara(1), taken from the 1000 added.
		Assert.Equal(1000 - Calc.CostMainChara(1), App.prod, 6);
		Assert.True(App.touchPower > power);
		Play.Run("tap AutoProd_1/Bt_Buy");
		Assert.Equal(1, App.charaNum[1]);
		Assert.True(App.prodSpeed > 0);
	}

	[Fact]
	public void ViewsOpenAndCloseAndTheTutorialFollowsTheProgress()
	{
		Play.ToGame();
		// The tutorial text moves from message 1 to 3 as the party view opens, and each close of
		// the party view shows the next arrow until the view is gone.
		Assert.Contains("Text_Title: " + App.GetLang("tutorial_mes_1"), Play.Run("show"));
		Play.Run("tap Bt_Close_TutorialView");
		Assert.NotNull(GameObject.Find("Img_Arrow_1"));
		Assert.Contains("Text_Title: " + App.GetLang("tutorial_mes_3"), Play.Run("tap Bt_Party"));
		Play.Run("tap Bt_Close_PartyView");
		Assert.NotNull(GameObject.Find("Img_Arrow_2"));
		Play.Run("tap Bt_Close_PartyView");
		Assert.NotNull(GameObject.Find("Img_Arrow_3"));
		Play.Run("tap Bt_Close_PartyView");
		Assert.Null(GameObject.Find("PartyView"));

		PlayerPrefs.SetInt("tutorial_first_shopview", 2); // 店のチュートリアルは済んだものとする
		Play.Run("tap Bt_Item");
		foreach (var view in new[] { "IABView", "BoostView", "FreeView" })
		{
			// Each button is Bt_ plus the view's name without View, so IABView is opened by
			// Bt_IAB.
			Play.Run("tap Bt_" + view.Replace("View", string.Empty));
			Assert.NotNull(GameObject.Find(view));
			Play.Run("tap Bt_Close_" + view);
			Assert.Null(GameObject.Find(view));
			Assert.NotNull(GameObject.Find("ItemView"));
		}
		var canvas = GameObject.Find("Canvas");
		// An unknown view name closes ItemView and leaves MainView.
		canvas.GetComponent<MainController>().OnRecieve("OnOpenView", canvas, "NoSuchView");
		Assert.Null(GameObject.Find("ItemView"));
		Assert.NotNull(GameObject.Find("MainView"));
	}

	[Fact]
	public void NextAndBackStageMoveFloorStageAndLoopAndReloadTheEnemy()
	{
		Play.ToGame();
		// From floor 1 the next stage is floor 6 with loopcnt 1, its enemy at full HP that differs
		// from 100; going back gives floor 1, stage 1, loopcnt 0.
		Assert.Contains("Text_Stage: Stage 2", Play.Run("tap Bt_NextStage"));
		Assert.Equal(6, App.floor);
		Assert.Equal(1, App.loopcnt);
		Assert.Equal(App.EnemyMAXHP, App.enemyHP);
		Assert.NotEqual(100, App.EnemyMAXHP);
		Play.Run("tap Bt_BackStage");
		Assert.Equal(1, App.floor);
		Assert.Equal(0, App.loopcnt);
		Assert.Equal(1, App.stage);
	}
}
