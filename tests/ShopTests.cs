// Boost, buying chips, the free chips wall, sharing and the review, as a player uses the shop.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using VelriNex;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Checks the condition before every tap, so it taps nothing if the condition already holds,
	/// and stops after 600 taps; the final assert turns a condition never reached into a failed
	/// test instead of an endless loop.
	/// </summary>
	static void TapUntil(Func<bool> done)
	{
		for (int i = 0; i < 600 && !done(); i++) Play.Run("tap Bt_Bg");
		Assert.True(done());
	}

	// The oldest open dialog's text, answered with yes.
	static string Answer()
	{
		// Fails the test if no dialog is open within the limit of 5 given to RunUntil.
		Assert.True(Runtime.RunUntil(() => DialogManager.instance.OpenDialogs.Count > 0, 5));
		// The dialog is taken before the yes is sent, so its title and message are still at hand
		// once it has been answered.
		var d = DialogManager.instance.OpenDialogs[0];
		Play.Run("yes");
		// Trim removes the joining space when the title is empty, so a dialog that only has the
		// message "You got 30 chips!" returns exactly that text.
		return (d.title + " " + d.message).Trim();
	}

	// Chips the way the game grants them: the server adds them and a dialog tells so.
	static void GrantChips(int chips)
	{
		ServerManager.instance.ChipAPI("addchip", chips, null);
		// The exact dialog text is asserted and the dialog is answered, so no grant dialog stays
		// open to be picked up by a later Answer call.
		Assert.Equal("You got " + chips + " chips!", Answer());
	}

	// A footer view, then its tutorial closed; every few openings a transition ad covers the screen for a moment.
	static void OpenView(string footerButton)
	{
		Play.Run("tap " + footerButton);
		// The wait comes before the close tap so that the tap lands after any covering ad has
		// gone.
		Play.Run("wait 2");
		Play.Run("tap Bt_Close_TutorialView");
	}

	static void OpenShop(string button)
	{
		// Every shop button is reached through the item footer view, so each shop test passes
		// through OpenView first.
		OpenView("Bt_Item");
		Play.Run("tap " + button);
	}

	[Fact]
	public void BoostWithEnoughChipsIsPaidOnTheServerAndMultipliesTheDpsForItsSeconds()
	{
		Play.ToGame();
		// 30 chips are granted and 20 remain after the boost, so Bt_Free_1 costs 10 here (30 − 10
		// = 20).
		GrantChips(30);
		// Taps gather at least 50 prod before AutoProd_1 is bought, which gives a nonzero DPS for
		// the boost to multiply.
		TapUntil(() => App.prod >= 50);
		OpenView("Bt_Party");
		Play.Run("tap AutoProd_1/Bt_Buy");
		Play.Run("tap Bt_Close_PartyView");
		// The DPS before the boost is the baseline for both the doubled check and the restored
		// check.
		double dps = App.prodSpeed;
		Assert.True(dps > 0);

		OpenShop("Bt_Boost");
		Play.Run("tap BoostView/Bt_Free_1");
		// Polls instead of asserting at once, because the boost only takes effect after the server
		// call returns.
		Assert.True(Runtime.RunUntil(() => App.prodSpeed > dps, 5));
		Assert.Equal(20, User.chip);
		// Compared to 6 decimal places, so a DPS of 1.5 must read 3.0 while the boost lasts.
		Assert.Equal(dps * 2, App.prodSpeed, 6);
		var screen = Play.Run("show");
		Assert.Contains("Text_Dps: DPS:2倍中", screen);
		Assert.Contains("(Bt_Boost)", screen);
		// Waiting 61 seconds outlasts the boost, and the DPS then has to match the baseline again.
		Play.Run("wait 61");
		Assert.Equal(dps, App.prodSpeed, 6);
		// After the restart the chip count comes from saved data, so 20 proves the spent chips
		// were stored.
		Play.Restart();
		Assert.Equal(20, User.chip);
	}

	[Fact]
	public void BoostWithoutEnoughChipsBuysNothing()
	{
		Play.ToGame();
		// 10 chips are too few for Bt_Free_2, which is why its tap is refused.
		GrantChips(10);
		OpenShop("Bt_Boost");
		var screen = Play.Run("show");
		// Bt_Free_1 shows plain, while Bt_Free_2 is in parentheses, the form that the next tap is
		// refused for.
		Assert.Contains(" Bt_Free_1 (Bt_Free_2)", screen);
		Assert.Contains("cannot be tapped", Play.Run("tap BoostView/Bt_Free_2"));
		// A click that gets through all the same meets the view's own check.
		var view = GameObject.Find("BoostView");
		// Calls the view's handler directly with the button and an empty parameter, the way a
		// click that got through would reach it.
		view.GetComponent<BoostView>().OnRecieve("OnBoostBuy", view.FindDeep("Bt_Free_2"), string.Empty);
		Play.Run("wait 1");
		Assert.True(Play.Logged("購入できませんでした.10/20"));
		// A multiplier of 1 means no boost was applied, and the view stays open after the refusal.
		Assert.Equal(1, App.prodBoostSpeed);
		Assert.Equal(10, User.chip);
		Assert.NotNull(GameObject.Find("BoostView"));
	}

	[Fact]
	public void PaidPurchaseIsConsumedAndTheServerGrantsItsChips()
	{
		Play.ToGame();
		OpenShop("Bt_IAB");
		var screen = Play.Run("show");
		foreach (var label in new[] { "100 chips", "550 chips", "1200 chips" }) Assert.Contains("Text: " + label, screen);
		// Applies to the next purchase; the unpaid test taps a buy button without this call and
		// gets the not-paid failure.
		OnePF.OpenIAB.SetNextPurchasePaidForTest();
		Play.Run("tap IABView/Bt_Buy_2");
		// The chip product bought with Bt_Buy_2 is consumed before its 550 chips are granted.
		Assert.True(Play.Logged("[OpenIAB] consumeProduct legendhero.chip550"));
		Assert.Equal("You got 550 chips!", Answer());
		Assert.Equal(550, User.chip);
		Assert.False(IndicatorManager.instance.indicator.activeSelf);
		// The restart proves that the 550 granted chips were saved.
		Play.Restart();
		Assert.Equal(550, User.chip);
	}

	[Fact]
	public void UnpaidPurchaseGrantsNothingAndHidesTheIndicator()
	{
		Play.ToGame();
		OpenShop("Bt_IAB");
		Play.Run("tap IABView/Bt_Buy_1");
		Assert.True(Play.Logged("purchaseFailedEvent: The purchase was not paid."));
		// the indicator's list still held the purchase when the failure hid it
		Assert.True(Play.Logged("list:InAppBillingManager"));
		// Even on failure the busy indicator is switched off and the Canvas GR component is
		// enabled again.
		Assert.False(IndicatorManager.instance.indicator.activeSelf);
		Assert.True(GameObject.Find("Canvas").GetComponent<GR>().enabled);
		// After two seconds there is still no dialog, no chips and no consume call, so nothing was
		// granted late.
		Play.Run("wait 2");
		Assert.Empty(DialogManager.instance.OpenDialogs);
		Assert.Equal(0, User.chip);
		Assert.False(Play.Logged("consumeProduct"));
	}

	[Fact]
	public void FreeChipsButtonsFollowTheWallOrderAndOpenEachNetwork()
	{
		Play.ToGame();
		OpenShop("Bt_Free");
		// The wall order comes from the server bind; button i+1 opens the i-th entry of that
		// order.
		Assert.Equal("ca|tapjoy|noah|chartboost|adstir", Server.GetBind("wall_order"));
		var opened = new[] { "[CAReward] OnOpen", "[Tapjoy] GetShowOffers", "[Noah] OpenWall",
			"[AdMob] RewardBasedVideoAd.Show", "[AdStir] Load video reward 1" };
		for (int i = 0; i < opened.Length; i++)
		{
			// The log length is taken before each tap, so only lines written by this tap are
			// searched and an earlier network cannot satisfy a later check.
			int from = Play.log.Count;
			Play.Run("tap FreeView/Bt_Free_" + (i + 1));
			Assert.Contains(Play.log.Skip(from), l => l.StartsWith(opened[i]));
		}
		// The first dialog after the five taps grants a single chip.
		Assert.Equal("You got 1 chips!", Answer());
		Assert.Equal(1, User.chip);
		Assert.False(IndicatorManager.instance.indicator.activeSelf);
	}

	[Fact]
	public void ShareSendsTheTextUrlAndScreenshotAndGrantsTheShareChips()
	{
		Play.ToGame();
		Play.Run("tap Bt_Close_TutorialView");
		TapUntil(() => App.floor == 2);
		Play.Run("tap Bt_Close_TutorialView");
		Play.Run("tap Bt_Share");
		Play.Run("tap Bt_Close_TutorialView");
		// The screenshot must exist before sharing, because the intent attaches it as a file.
		var shot = Play.dataPath + "/Img/src.png";
		Assert.True(File.Exists(shot));
		Play.Run("tap ShareView/Bt_Twitter");
		Assert.True(Play.Logged("Intent.setPackage(com.twitter.android)"));
		// The intent text is the share text and the share URL joined by a tab, both read from
		// server binds.
		Assert.True(Play.Logged("Intent.putExtra(android.intent.extra.TEXT, " + Server.GetBind("share_text_en") + "\t" + Server.GetBind("share_url") + ")"));
		Assert.True(Play.Logged("new java.io.File(" + shot + ")"));
		Assert.True(Play.Logged("UnityPlayer.startActivity(android.content.Intent)"));
		Assert.Equal("You got 5 chips!", Answer());
		Assert.Equal(5, User.chip);
	}

	[Fact]
	public void SharesPastTheDailyLimitShowTheLimitMessageAndGrantNothing()
	{
		Play.ToGame();
		OpenShop("Bt_ShopShare");
		// Each of the three shares grants 5 chips, which gives the 15 asserted below.
		for (int i = 0; i < 3; i++)
		{
			Play.Run("tap ShopShareView/Bt_Facebook");
			Assert.Equal("You got 5 chips!", Answer());
		}
		Play.Run("tap ShopShareView/Bt_Facebook");
		// The date is the current time plus the server clock offset plus one day (86400 s), shown
		// at UTC+9; 20:00 UTC on day D becomes 05:00 on day D+2.
		var tomorrow = DateTimeOffset.UtcNow.AddSeconds(Play.server.clockOffset + 86400).ToOffset(TimeSpan.FromHours(9));
		var message = Answer();
		Assert.StartsWith("You have used today's share bonus.", message);
		Assert.EndsWith("Share again after " + tomorrow.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ".", message);
		// After two seconds no second dialog has opened, so the refused share paid nothing.
		Play.Run("wait 2");
		Assert.Empty(DialogManager.instance.OpenDialogs);
		Assert.Equal(15, User.chip);
		// a share with no limit still pays
		SNSManager.instance.OnNonLimitShare();
		Assert.Equal("You got 5 chips!", Answer());
	}

	[Fact]
	public void LineAndPlainSharesOpenLineOrTheChooserAndCountAsShares()
	{
		Play.ToGame();
		SNSManager.instance.PostToLINE("Legend Hero", "https://legendhero.example/", "/img/a.png");
		Assert.True(Play.Logged("OpenURL: line://msg/image/img/a.png"));
		Assert.Equal("You got 5 chips!", Answer());
		int from = Play.log.Count;
		// Share sets no package, so the system chooser opens instead of one app; the log lines
		// written by this call are collected to check that.
		SNSManager.instance.Share("Legend Hero", "https://legendhero.example/");
		var sent = Play.log.Skip(from).ToList();
		Assert.Contains("AndroidJavaObject: android.content.Intent.setType(text/plain)", sent);
		Assert.Contains("AndroidJavaObject: android.content.Intent.putExtra(android.intent.extra.TEXT, Legend Hero\thttps://legendhero.example/)", sent);
		Assert.DoesNotContain(sent, l => l.Contains("setPackage"));
		Assert.Equal("You got 5 chips!", Answer());
		// nowCallCnt counts both shares, so it reads 2.
		Assert.Equal(2, PlayerPrefs.GetInt("nowCallCnt"));
	}

	[Fact]
	public void ReviewOpensTheStoreAndGrantsTheReviewChips()
	{
		Play.ToGame();
		OpenShop("Bt_ShopReview");
		Assert.Contains("Text_Review: Write a review and get free chips!", Play.Run("show"));
		Play.Run("tap Bt_Review");
		// This is the review_url bind, the same URL that the next test counts.
		Assert.True(Play.Logged("OpenURL: https://store.example/apps/details?id=legendhero"));
		Assert.Equal("You got 10 chips!", Answer());
		Assert.Equal(10, User.chip);
	}

	[Fact]
	public void ReviewChipsAreGrantedOnlyOnce()
	{
		Play.ToGame();
		OpenShop("Bt_ShopReview");
		Play.Run("tap Bt_Review");
		Assert.Equal("You got 10 chips!", Answer());
		// The second tap opens the store again, so the URL is logged twice, but no dialog appears
		// and the chips stay at 10.
		Play.Run("tap Bt_Review");
		Play.Run("wait 2");
		Assert.Equal(2, Play.log.Count(l => l == "OpenURL: " + Server.GetBind("review_url")));
		Assert.Empty(DialogManager.instance.OpenDialogs);
		Assert.Equal(10, User.chip);
	}

	[Fact]
	public void StageCheckpointsLeadToTheMailOrTheReviewDialogs()
	{
		Play.ToGame();
		// Reaching floor 4 asks the question; answering no leads to the mail dialog, which opens a
		// mailto URL.
		TapUntil(() => App.floor == 4);
		Assert.Contains("dialog: Are you enjoying Legend Hero? [yes/no]", Play.Run("show"));
		Play.Run("no");
		Assert.Equal("Sorry to hear that. Would you send us your opinion by mail?", Answer());
		Assert.True(Play.Logged("OpenURL: mailto:"));
		// At floor 11 the question comes back, and its answers are read in order because Answer
		// always takes the oldest dialog: yes, then the review request, then 10 chips.
		TapUntil(() => App.floor == 11);
		Assert.Equal("Are you enjoying Legend Hero?", Answer());
		Assert.Equal("Thank you! Would you write a review in the store?", Answer());
		Assert.True(Play.Logged("OpenURL: " + Server.GetBind("review_url")));
		Assert.Equal("You got 10 chips!", Answer());
	}
}
