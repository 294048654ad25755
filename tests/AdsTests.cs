// Ads from the game's counts and the networks' public calls; leaving and coming back to the app.
using System;
using System.Linq;
using UnityEngine;
using VelriNex;
using Xunit;

public class AdsTests
{
	/// <summary>
	/// The indicator object held by IndicatorManager; its activeSelf tells the tests whether an ad
	/// is covering the screen.
	/// </summary>
	static GameObject Indicator { get { return IndicatorManager.instance.indicator; } }

	/// <summary>
	/// Reads whether the GR component on Canvas is enabled, which these tests take as the game
	/// running; it needs Canvas in the scene, as after ToGame.
	/// </summary>
	static bool GameRuns { get { return GameObject.Find("Canvas").GetComponent<GR>().enabled; } }

	// The indicator covers and the game stands still until the stand-in has shown the ad; then all runs again.
	static void AdShownWhileThePlayWaits(string type)
	{
		// Checks that AdManager picked the expected counter, then gives the indicator 1 second to
		// appear with the game paused and 5 seconds to go away.
		Assert.Equal(type, AdManager.ins.interstitial_type);
		Assert.True(Runtime.RunUntil(() => Indicator.activeSelf, 1));
		Assert.False(GameRuns);
		Assert.True(Runtime.RunUntil(() => !Indicator.activeSelf, 5));
		// The expected ad unit id is the server setting admob_ plus the type, so tap_inter reads
		// admob_tap_inter.
		Assert.True(Play.Logged("[AdMob] InterstitialAd.Show " + Server.GetBind("admob_" + type)));
		Assert.True(GameRuns);
		Play.Run("wait 1.1"); // the next ad is held back a moment
	}

	// Taps the enemy until the floor is cleared, letting an ad that comes first finish; one that comes with the
	// next floor is left to the caller.
	static void Kill()
	{
		long floor = App.floor;
		// Capped at 600 taps so that a floor which never clears fails the assertion below instead
		// of hanging the run.
		for (int i = 0; i < 600 && App.floor == floor; i++)
		{
			Play.Run("tap Bt_Bg");
			// Only an ad that comes while the floor is unchanged is awaited here; if the killing
			// tap also brings an ad, the loop exits and the caller checks it.
			if (App.floor == floor && Indicator.activeSelf) AdShownWhileThePlayWaits(AdManager.ins.interstitial_type);
		}
		Assert.NotEqual(floor, App.floor);
	}

	[Fact]
	public void EveryThirtiethTapShowsAnAdWhileTheGameWaits()
	{
		Play.ToGame();
		// Twenty-nine taps must not load any interstitial; the thirtieth, below, starts one.
		for (int i = 0; i < 29; i++) Play.Run("tap Bt_Bg");
		Assert.False(Play.Logged("InterstitialAd.LoadAd"));
		Play.Run("tap Bt_Bg");
		// The tap after the thirtieth leaves the enemy's HP as it was, so input is held while the
		// ad is pending.
		double hp = App.enemyHP;
		Play.Run("tap Bt_Bg");
		Assert.Equal(hp, App.enemyHP);
		AdShownWhileThePlayWaits("tap_inter");
		Assert.False(Play.Logged("InterstitialAd.Destroy")); // 見せた広告は後のフレームで壊さない
		Play.NoErrors();
	}

	[Fact]
	public void EverySixthViewOpeningShowsATransitionAd()
	{
		Play.ToGame();
		// Five open-and-close rounds of the status view bring no ad; the sixth opening brings
		// trans_inter.
		for (int i = 0; i < 5; i++)
		{
			Play.Run("tap Bt_Status");
			Play.Run("tap Bt_Close_StatusView");
		}
		Assert.False(Play.Logged("InterstitialAd.LoadAd"));
		Play.Run("tap Bt_Status");
		AdShownWhileThePlayWaits("trans_inter");
		Server.bind.Remove("trans_interstitial_cnt"); // 設定がなければ 5 回ごとのまま
		// Loads are counted here so that another opening soon after the ad can be shown to load
		// none within a second.
		int loads = Play.log.Count(l => l.Contains("InterstitialAd.LoadAd"));
		Play.Run("tap Bt_Close_StatusView");
		Play.Run("tap Bt_Status");
		Play.Run("wait 1");
		Assert.Equal(loads, Play.log.Count(l => l.Contains("InterstitialAd.LoadAd")));
	}

	[Fact]
	public void FloorAndKillCountsShowTheirAds()
	{
		// Boot rather than ToGame, so the stored floor count is set before the title tap leads to
		// Main.
		Play.Boot();
		PlayerPrefs.SetInt("floor_cnt_0", 9); // nine floors cleared since the last floor ad, as the device keeps it
		Play.Run("tap Bt_Bg");
		Assert.True(Runtime.RunUntil(() => Application.loadedLevelName == "Main", 10));
		Runtime.Frames(2);
		// The first kill makes the tenth cleared floor, which brings floor_inter.
		Kill();
		AdShownWhileThePlayWaits("floor_inter");
		// That kill plus eight more make nine wins, short of the destroy ad; the next kill makes
		// winCnt 10 and brings destroy_inter.
		for (int i = 0; i < 8; i++) Kill();
		Assert.False(Play.Logged("InterstitialAd.LoadAd " + Server.GetBind("admob_destroy_inter")));
		Kill();
		Assert.Equal(10, App.winCnt);
		AdShownWhileThePlayWaits("destroy_inter");
	}

	[Fact]
	public void EveryThirdLostBossFightShowsARewardVideoThatPaysChips()
	{
		Play.ToGame();
		// Each round kills up to the boss at stage 5, then waits 32 seconds for the boss timer to
		// run out and send the party back to floor 1; only the third lost fight shows the reward
		// video.
		for (int lost = 1; lost <= 3; lost++)
		{
			Assert.False(Play.Logged("RewardBasedVideoAd.Show"));
			while (App.stage < 5) Kill();
			Play.Run("wait 32");
			Assert.Equal(1, App.floor);
		}
		Assert.True(Play.Logged("[AdMob] RewardBasedVideoAd.Show " + Server.GetBind("admob_rewardview")));
		// The reward arrives as one chip within 5 seconds, with its dialog, and the pause is
		// lifted.
		Assert.True(Runtime.RunUntil(() => User.chip == 1, 5));
		Assert.Contains("dialog: You got 1 chips!", Play.Run("show"));
		Assert.False(Indicator.activeSelf);
		Assert.True(GameRuns);
	}

	[Fact]
	public void AdMobBannersAndAdxAdsShowThroughTheStandIn()
	{
		Play.ToGame();
		var admob = AD_AdMob.ins;
		// Only log lines written after this index are compared, so earlier ads in ToGame don't
		// count.
		int from = Play.log.Count;
		admob.StartCoroutine(admob.ShowBanner());
		admob.HideBanner();
		admob.ShowBannerADX("adx-banner");
		admob.HideBannerADX();
		admob.ShowInterstitialADX("adx-inter");
		// An ADX interstitial raises the indicator at once, in the same call.
		Assert.True(Indicator.activeSelf);
		Assert.True(Runtime.RunUntil(() => !Indicator.activeSelf && GameRuns, 1));
		var banner = Server.GetBind("admob_banner");
		// Substring(8) drops the 8-character "[AdMob] " prefix, so the sequence shows a banner
		// shown and hidden, the ADX banner shown and hidden, then the ADX interstitial shown.
		Assert.Equal(new[] { "BannerView.Show " + banner, "BannerView.Hide " + banner, "BannerView.Show adx-banner",
			"BannerView.Hide adx-banner", "InterstitialAd.Show adx-inter" },
			Play.log.Skip(from).Where(l => l.Contains(".Show ") || l.Contains(".Hide ")).Select(l => l.Substring(8)));
		admob.ShowBannerADX("adx-banner2"); // the next ADX ads destroy the ones before them
		admob.ShowInterstitialADX("adx-inter2");
		Assert.True(Play.Logged("[AdMob] BannerView.Destroy adx-banner"));
		Assert.True(Play.Logged("[AdMob] InterstitialAd.Destroy adx-inter"));
		Assert.True(Runtime.RunUntil(() => !Indicator.activeSelf && GameRuns, 1));
		admob.HideInterstitialADX();
		Assert.True(Play.Logged("[AdMob] InterstitialAd.Destroy adx-inter2"));
		Play.Run("wait 4"); // past the ADX time-out, which leaves a shown ad alone
		Assert.False(Indicator.activeSelf);
		Assert.True(GameRuns);
	}

	[Fact]
	public void ABannerThatFailsIsReplacedAndAFailedRewardVideoStopsWaiting()
	{
		Play.ToGame();
		var admob = AD_AdMob.ins;
		admob.StartCoroutine(admob.ShowBanner());
		admob.bannerID = string.Empty; // an ad without an ad unit id fails to load
		admob.RequestBanner();
		int from = Play.log.Count;
		// With an empty id the banner fails to load; the id is put back and another 3.5 seconds
		// pass, after which the failed banner (logged with the empty id) is destroyed and one with
		// the real id loaded, without any Hide.
		Play.Run("wait 3.5");
		admob.bannerID = Server.GetBind("admob_banner");
		Play.Run("wait 3.5");
		var banners = Play.log.Skip(from).Where(l => l.Contains("BannerView.")).ToList();
		Assert.Contains("[AdMob] BannerView.Destroy ", banners);
		Assert.Contains("[AdMob] BannerView.LoadAd " + admob.bannerID, banners);
		Assert.DoesNotContain(banners, l => l.Contains("BannerView.Hide"));

		admob.rewardVideoID = string.Empty;
		var video = admob.ShowRewardVideo();
		// The coroutine is stepped by hand each frame instead of through StartCoroutine; it must
		// end within a second with no video shown and no indicator left up.
		Assert.True(Runtime.RunUntil(() => !video.MoveNext(), 1));
		Assert.False(Play.Logged("RewardBasedVideoAd.Show"));
		Assert.False(Indicator.activeSelf);
	}

	[Fact]
	public void AMoAdBannersInterstitialsAndWebViewsShowThroughTheStandIn()
	{
		Play.ToGame();
		var amoad = AD_AMoAdManager.ins;
		amoad.StartCoroutine(amoad.ShowBanner());
		Assert.Contains(Server.GetBind("amoad_banner_sid"), AMoAdUnityPlugin.visibleBanners);
		amoad.HideBanner();
		Assert.Empty(AMoAdUnityPlugin.visibleBanners);
		amoad.StartCoroutine(amoad.ShowWebviewBanner());
		Assert.True(Play.Logged("LoadURL " + Server.APP_ROOT + "/webview/banner.html"));

		// The type is set first because the interstitial's sid is read from amoad_ plus the type's
		// first word, here amoad_floor_interstitial_sid.
		AdManager.ins.interstitial_type = "floor_inter";
		amoad.StartCoroutine(amoad.ShowInterstitial());
		Assert.True(Indicator.activeSelf);
		Assert.False(GameRuns);
		Assert.True(Runtime.RunUntil(() => !Indicator.activeSelf, 2));
		Assert.True(Play.Logged("[AMoAd] Show interstitial " + Server.GetBind("amoad_floor_interstitial_sid")));
		Assert.True(GameRuns);

		// The webview interstitial also follows floor_inter, loading floor.html, and pauses both
		// by the indicator and by a timeScale of 0; Bt_Close undoes both.
		amoad.StartCoroutine(amoad.ShowWebviewInterstitial());
		Runtime.Frames(2);
		Assert.True(Play.Logged("LoadURL " + Server.APP_ROOT + "/webview/floor.html"));
		Assert.True(amoad.indicator.activeSelf);
		Assert.False(GameRuns);
		Assert.Equal(0f, Time.timeScale);
		Play.Run("tap Bt_Close");
		Assert.False(amoad.indicator.activeSelf);
		Assert.True(GameRuns);
		Assert.Equal(1f, Time.timeScale);

		// 設定にバナーの ID が無くても、インタースティシャルのために初期化は終わる
		Server.bind["amoad_banner_sid"] = string.Empty;
		// The static ins is cleared before a second manager is added; the new one borrows the old
		// indicator and must finish init within a second without registering a banner.
		AD_AMoAdManager.ins = null;
		var noBanner = new GameObject().AddComponent<AD_AMoAdManager>();
		noBanner.indicator = amoad.indicator;
		Assert.True(Runtime.RunUntil(() => noBanner.isInited, 1));
		Assert.False(noBanner.isRegistBanner);
	}

	[Fact]
	public void PauseSetsARepeatingNotificationAndResumeCancelsItAndPaysTheGoldEarnedAway()
	{
		Play.ToGame();
		Play.Run("pause");
		// Single fails unless pausing scheduled exactly one notification.
		int id = LocalNotification.scheduledIds.Single();
		Assert.True(Play.Logged("[LocalNotification] schedule " + id + " delay:3600 interval:3600 Legend Hero"));
		// A resume with no time away cancels that notification and pays nothing, though
		// resumeTimer is set.
		var screen = Play.Run("resume");
		Assert.Empty(LocalNotification.scheduledIds);
		Assert.Contains(id, LocalNotification.cancelledIds);
		Assert.True(App.resumeTimer > 0);
		Assert.DoesNotContain("dialog:", screen);
		Assert.Equal(0, App.prod);

		Play.Run("pause");
		double gold = Calc.GetEnemyGold(App.floor); // one enemy's gold (the enemy's HP varies by 5%)
		// 7200 seconds away at a 3600-second interval is two intervals, so about two enemies' gold
		// is paid and shown in the away dialog.
		screen = Play.Run("resume 7200");
		Assert.InRange(App.prod, gold * 2 * 0.9, gold * 2 * 1.1); // two notification intervals away
		Assert.Contains("dialog: While you were away your party earned " + App.FormatDoubleUnit(App.prod) + " gold.", screen);
		Assert.Empty(LocalNotification.scheduledIds);
	}

	[Fact]
	public void ResumingWithinTheNotificationTimeAddsNoGold()
	{
		Play.ToGame();
		Play.Run("pause");
		Play.Run("resume");
		Play.Run("pause");
		// 3000 seconds is short of one 3600-second interval, so no gold and no dialog.
		Assert.DoesNotContain("dialog:", Play.Run("resume 3000"));
		Assert.Equal(0, App.prod);
	}
}
