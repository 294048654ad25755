// Save and restore, sound, server errors, native callbacks, sprites by type, user id and tracking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using VelriNex;
using Xunit;

public class SystemTests
{
	static void TapUntil(Func<bool> done)
	{
		// Allows at most 300 taps, half the limit used in the shop tests.
		for (int i = 0; i < 300 && !done(); i++) Play.Run("tap Bt_Bg");
		Assert.True(done());
	}

	// 失敗するチップ通信を、ダイアログが出るまで続ける
	static string FailUntilDialog(int tries = 100)
	{
		// Open dialogs are checked before each call, so no call is made while a dialog is already
		// open; tries caps the number of calls.
		for (int i = 0; i < tries && DialogManager.instance.OpenDialogs.Count == 0; i++)
		{
			ServerManager.instance.ChipAPI("login", 0, null);
			Runtime.Frames(2);
		}
		// Returns the last line of the show output, which the tests compare with the dialog text.
		return Play.Run("show").Split('\n').Last();
	}

	/// <summary>
	/// The start shared by both connection dialog lines; each line then ends with its own question.
	/// </summary>
	const string Connection = "dialog: Interrupte connection.  This app you need to connect to the network. ";

	[Fact]
	public void ARestartedGameGoesOnFromTheSavedFloorProdAndParty()
	{
		Play.ToGame();
		TapUntil(() => App.floor == 3);
		Play.Run("tap Bt_Party");
		Play.Run("tap AutoProd_0/Bt_Buy");
		Play.Run("tap Bt_Close_PartyView");
		TapUntil(() => App.floor == 4);
		long floor = App.floor;
		double prod = App.prod;
		int[] party = App.charaNum.ToArray();
		// A single buy of AutoProd_0 raises its count to 2, which later shows as Hero lv.2.
		Assert.Equal(2, party[0]);

		Play.Restart();
		// After the restart a tap on the background moves on to the game scene, waited for with a
		// limit of 10.
		Play.Run("tap Bt_Bg");
		Assert.True(Runtime.RunUntil(() => Application.loadedLevelName == Scenes.GameScene, 10));
		Assert.Equal(floor, App.floor);
		Assert.Equal(prod, App.prod);
		Assert.Equal(party, App.charaNum);
		// The floor text reads 4/5F, so the saved floor is shown as well as stored.
		Assert.Contains("Text_Floor: 4/5F", Play.Run("wait 0.1"));
		Assert.Contains("Text_Title: Hero lv.2", Play.Run("tap Bt_Party"));
		Play.NoErrors();
	}

	[Fact]
	public void FloorMusicAndSoundEffectsPlayFromTheDownloadedFiles()
	{
		Play.ToGame();
		// soundAmountSize before the stage change, to check that it grows by exactly the music
		// file's size in bytes.
		double read = SoundManager.soundAmountSize;
		Play.Run("tap Bt_NextStage");
		Runtime.Frame();
		Assert.True(Play.Logged("AudioSource.Play: se/ok.wav"));
		Assert.True(Play.Logged("AudioSource.Play: bgm/bgm01.wav (loop)"));
		Assert.Equal(read + new FileInfo(Path.Combine(Play.dataPath, "bgm/bgm01.wav")).Length, SoundManager.soundAmountSize);

		Play.Run("tap Bt_BackStage"); // 同じ BGM は鳴らし直さない
		Runtime.Frame();
		// Only one music play is logged, so going back to a stage with the same track does not
		// start it again.
		Assert.Single(Play.log, l => l.StartsWith("AudioSource.Play: bgm/"));

		// With the file deleted the load fails: a file-not-found line is logged and nothing is
		// played.
		File.Delete(Path.Combine(Play.dataPath, "se/cancel.wav"));
		Play.Run("tap Bt_Close_TutorialView");
		Runtime.Frame();
		Assert.Contains(Play.log, l => l.StartsWith("Could not find file") && l.Contains("se/cancel.wav"));
		Assert.False(Play.Logged("AudioSource.Play: se/cancel.wav"));

		File.Copy(Path.Combine(Play.dataPath, "se/ok.wav"), Path.Combine(Play.dataPath, "se/cancel.wav"));
		SoundManager.instance.Play("se/cancel.wav", false); // 失敗したものは読み直し、読み込み中は二度読まない
		SoundManager.instance.Play("se/cancel.wav", false);
		Runtime.Frames(2);
		// Two calls in the same frame produce one play.
		Assert.Single(Play.log, l => l == "AudioSource.Play: se/cancel.wav");

		SoundManager.instance.volume.Voice = 0.5f;
		Runtime.Frame();
		// Setting Voice to 0.5 brings exactly four of the manager's AudioSources to that volume.
		Assert.Equal(4, SoundManager.instance.GetComponents<AudioSource>().Count(a => a.volume == 0.5f));
	}

	[Fact]
	public void AFailedChipCallShowsTheConnectionDialogAndHoldsTheGameUntilClosed()
	{
		Play.ToGame();
		Server.AMS_CHIP_API = Server.SERVER_ROOT + "/no_such_api.php"; // サーバは 404 を返す
		Play.Run("pause");
		// Pausing and resuming makes a chip call, which fails against the 404 and opens the
		// dialog.
		var screen = Play.Run("resume");
		Assert.Contains(Connection + "Could you check your network environment again? [yes]", screen);
		// The game is held with timeScale at 0 while the dialog is open; yes brings it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Play.Run("yes");
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(DialogManager.instance.OpenDialogs);

		Play.Run("wait 1.1"); // 閉じて少したてば、また失敗したときにもう一度出る
		// A cap of 3 calls is enough for the dialog to open again.
		Assert.EndsWith("Could you check your network environment again? [yes]", FailUntilDialog(3));
	}

	[Fact]
	public void RepeatedFailuresOfferToQuitAndOnlyYesQuits()
	{
		Play.ToGame();
		Server.AMS_CHIP_API = Server.SERVER_ROOT + "/no_such_api.php";
		// Three failures each show the retry dialog; the fourth offers to quit.
		for (int i = 0; i < 3; i++)
		{
			Assert.EndsWith("Could you check your network environment again? [yes]", FailUntilDialog());
			Play.Run("yes");
		}
		Assert.Equal(Connection + "Because the network is unstable, you sure you want to end this app? [yes/no]", FailUntilDialog());
		// No keeps the game running at normal speed, and the next failure asks about quitting
		// again.
		Play.Run("no");
		Assert.False(Runtime.quitRequested);
		Assert.Equal(1f, Time.timeScale);
		Assert.EndsWith("[yes/no]", FailUntilDialog());
		Play.Run("yes");
		Assert.True(Runtime.quitRequested);
	}

	[Fact]
	public void ARefusedConnectionOrABrokenAnswerAlsoFailsTheCallWithTheDialog()
	{
		// Port 0 gets a free port; stopping the listener then leaves that port closed, so
		// connecting to it is refused.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string closedPort = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/chip_api_v3.php";
		probe.Stop();
		string page = Path.GetTempFileName(); // 200 で返ってくるメンテナンス画面
		File.WriteAllText(page, "<html>Service Unavailable</html>");
		// Tests both a refused connection and a 200 page that is not the expected answer.
		foreach (var url in new[] { closedPort, "file://" + page })
		{
			Play.ToGame();
			Server.AMS_CHIP_API = url;
			bool? result = null;
			ServerManager.instance.ChipAPI("use", 0, res => result = res);
			Server.AMS_TIME = url;
			bool? timeResult = null;
			// GetNowTime is a coroutine, so it has to be started through the manager to run.
			ServerManager.instance.StartCoroutine(ServerManager.instance.GetNowTime(res => timeResult = res));
			Runtime.Frames(3);
			// The bool? results start as null, so false proves that each callback ran with failure
			// rather than not running at all.
			Assert.False(result);
			Assert.False(timeResult);
			Assert.EndsWith("Could you check your network environment again? [yes]", Play.Run("show"));
		}
	}

	[Fact]
	public void NativeCallbacksFromTheDeviceActAsWritten()
	{
		Play.ToGame();
		// The send command passes the object, the method and a parameter; the memory warning logs
		// its parameter.
		Play.Run("send MemoryManager DidReceiveMemoryWarning low");
		Assert.Contains("low", Play.log);
		Play.Run("send IDManager OnGetIDFA 38400000-8cf0-11bd-b23e-10b96e40000d");
		Assert.Equal("38400000-8cf0-11bd-b23e-10b96e40000d", IDManager.instance.trackingID);

		var amoad = AD_AMoAdManager.ins;
		AdManager.instance.interstitial_type = "tap_inter";
		// While the interstitial is up, the indicator is on and the Canvas GR component is off;
		// the close callback turns both back and leaves timeScale at 1.
		amoad.StartCoroutine(amoad.ShowInterstitial()); // AMoAd の広告が出ている間
		Assert.True(IndicatorManager.instance.indicator.activeSelf);
		Assert.False(GameObject.Find("Canvas").GetComponent<GR>().enabled);
		Play.Run("send AD_AMoAdManager OnCloseInterstitial");
		Assert.False(IndicatorManager.instance.indicator.activeSelf);
		Assert.True(GameObject.Find("Canvas").GetComponent<GR>().enabled);
		Assert.Equal(1f, Time.timeScale);
		Play.NoErrors();
	}

	[Fact]
	public void GetSpriteHandsEveryKindOfSpriteToTheCallback()
	{
		Play.Boot();
		// The results are keyed by type, so a count of 6 means that each of the six types called
		// back.
		var got = new Dictionary<DownloadManager.DOWNLOAD_TYPE, Sprite[]>();
		Action<DownloadManager.DOWNLOAD_TYPE, string, string> get = (type, bundle, name) =>
			DownloadManager.instance.GetSprite(type, bundle, name, sprites => got[type] = sprites);
		get(DownloadManager.DOWNLOAD_TYPE.LOCAL, null, "stage/Stage02.png");
		get(DownloadManager.DOWNLOAD_TYPE.RESOURCE, null, "Image/boss/chara1/1chara1_1_1");
		get(DownloadManager.DOWNLOAD_TYPE.RESOURCE_MULTI, null, "Image/chara_icon/i01_1");
		get(DownloadManager.DOWNLOAD_TYPE.ASSETBUNDLE, "zip/stage", "Stage03");
		get(DownloadManager.DOWNLOAD_TYPE.ASSETBUNDLE_MULTI, "zip/chara_popup", null);
		get(DownloadManager.DOWNLOAD_TYPE.WWW, null, "Img/share_icon.png");
		Assert.True(Runtime.RunUntil(() => got.Count == 6, 5));
		Assert.Equal("stage/Stage02.png", got[DownloadManager.DOWNLOAD_TYPE.LOCAL].Single().name);
		Assert.Equal("Image/boss/chara1/1chara1_1_1", got[DownloadManager.DOWNLOAD_TYPE.RESOURCE].Single().name);
		Assert.Equal("Image/chara_icon/i01_1", got[DownloadManager.DOWNLOAD_TYPE.RESOURCE_MULTI].Single().name);
		Assert.Equal("Stage03", got[DownloadManager.DOWNLOAD_TYPE.ASSETBUNDLE].Single().name);
		// The multi bundle gives 8 sprites named 1_1 to 8_1, in that order.
		Assert.Equal(Enumerable.Range(1, 8).Select(i => i + "_1"), got[DownloadManager.DOWNLOAD_TYPE.ASSETBUNDLE_MULTI].Select(s => s.name));
		// The downloaded image is 4 pixels wide.
		Assert.Equal(4, got[DownloadManager.DOWNLOAD_TYPE.WWW].Single().rect.width);
		// No download is left pending once every callback has run.
		Assert.Empty(AssetBundles.AssetBundleManager.m_DownloadingWWWs);
		Play.NoErrors();
	}

	[Fact]
	public void ASpriteThatCannotBeLoadedLogsTheFailureAndNeverCallsBack()
	{
		Play.Boot();
		int calls = 0;
		// LOCAL and WWW use the overload without a bundle name.
		DownloadManager.instance.GetSprite(DownloadManager.DOWNLOAD_TYPE.LOCAL, "stage/Stage99.png", s => calls++);
		DownloadManager.instance.GetSprite(DownloadManager.DOWNLOAD_TYPE.ASSETBUNDLE, "zip/stage", "Stage99", s => calls++);
		DownloadManager.instance.GetSprite(DownloadManager.DOWNLOAD_TYPE.ASSETBUNDLE, "zip/none", "Stage02", s => calls++);
		DownloadManager.instance.GetSprite(DownloadManager.DOWNLOAD_TYPE.WWW, "Img/none.png", s => calls++);
		Runtime.Frames(10);
		// After ten frames none of the four callbacks has run.
		Assert.Equal(0, calls);
		Assert.Contains("Error: Failed Load LOCAL:/stage/Stage99.png", Play.log);
		Assert.Contains("Error: Failed Load ASSETBUNDLE:zip/stage/Stage99", Play.log);
		// A missing bundle logs its 404 first, then the load failure for the sprite asked of it.
		Assert.Contains("Error: [AssetBundle] zip/none: 404 Not Found", Play.log);
		Assert.Contains("Error: Failed Load ASSETBUNDLE:zip/none/Stage02", Play.log);
		Assert.Contains("Error: Failed Load WWW:/Img/none.png", Play.log);
	}

	[Fact]
	public void TheUserIdIsTheDeviceIdAndTrackingCallsGoOutAndFailQuietly()
	{
		Play.ToGame();
		Assert.Equal(Runtime.deviceId, IDManager.instance.userID); // use_user_id,device
		Play.Run("send IDManager OnGetIDFA ad-id-1");
		Runtime.Frames(3);
		Assert.True(Play.Logged("TrackingID:ad-id-1"));
		// The tracking send fails and the failure is logged, but no error reaches the player.
		Assert.True(Play.Logged("Send Failed : "));
		App.floor = 10; // careward_stage の階まで進んだところ
		TapUntil(() => App.floor == 11);
		Runtime.Frames(3);
		Assert.True(Play.Logged("Send Success PID: 1"));
		// None of the open dialogs is a connection dialog, so tracking failures stay quiet.
		Assert.DoesNotContain(DialogManager.instance.OpenDialogs, d => d.title.StartsWith("Interrupte"));
		Play.NoErrors();
	}

	[Fact]
	public void TheUserIdFollowsARandomOrTrackingConfig()
	{
		Play.Boot();
		var id = IDManager.instance;
		Server.bind["use_user_id"] = "random"; // 設定ファイルにそう書かれたとき
		// Clearing userID makes IDManager choose it again on the next frame from the current bind.
		id.userID = string.Empty;
		Runtime.Frame();
		// Twelve lowercase hex digits, the same value as randomID.
		Assert.Matches("^[0-9a-f]{12}$", id.userID);
		Assert.Equal(id.randomID, id.userID);

		Server.bind["use_user_id"] = "tracking";
		id.userID = string.Empty;
		Runtime.Frames(3);
		Assert.Equal(string.Empty, id.userID); // 広告IDが届くまで待つ
		Play.Run("send IDManager OnGetIDFA ad-id-2");
		Runtime.Frame();
		Assert.Equal("ad-id-2", id.userID);
	}
}
