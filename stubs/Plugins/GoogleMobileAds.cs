// Stand-in for the Google Mobile Ads (AdMob) Unity SDK, namespace GoogleMobileAds.Api.
// No ad service is reached: a requested ad loads at once (an interstitial on the next frame, as the
// SDK's events come after LoadAd returns), a shown interstitial or reward video is closed right after it
// opens, and a finished reward video pays the fixed reward below. A banner or reward video without an ad
// unit id fails to load on the next frame.
using System;
using System.Collections;
using UnityEngine;

// アプリ離脱はここでは起きない
#pragma warning disable 0067

namespace GoogleMobileAds.Api {
	public enum Gender { Male }

	public enum AdPosition { Bottom }

	public class AdSize {
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdRequest {
		public class Builder {
			/// <summary>
			/// Every builder method ignores its argument and Build returns an empty request, while
			/// the SDK's builder records the test devices, keywords, gender, birthday,
			/// child-directed tag and extras in the request it builds.
			/// </summary>
			public Builder AddTestDevice(string deviceId) { return this; }
			public Builder AddKeyword(string keyword) { return this; }
			public Builder SetGender(Gender gender) { return this; }
			public Builder SetBirthday(DateTime birthday) { return this; }
			public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) { return this; }
			public Builder AddExtra(string key, string value) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs {
		public string Message { get; set; }
	}

	public class Reward : EventArgs {
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	public class BannerView {
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		private readonly string adUnitId;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
			this.adUnitId = adUnitId;
			Debug.Log("[AdMob] BannerView " + adUnitId + " at " + position);
		}

		/// <summary>
		/// A banner with an ad unit id raises OnAdLoaded at once, inside LoadAd; in the SDK,
		/// OnAdLoaded comes later, after the ad has been fetched.
		/// </summary>
		public void LoadAd(AdRequest request) {
			Debug.Log("[AdMob] BannerView.LoadAd " + adUnitId);
			if(string.IsNullOrEmpty(adUnitId)) AdEvents.NextFrame(() => OnAdFailedToLoad(this, AdEvents.NoAdUnit));
			else if(OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
		}

		/// <summary>
		/// These three only log, while the SDK shows, hides or frees the native banner view.
		/// </summary>
		public void Show() { Debug.Log("[AdMob] BannerView.Show " + adUnitId); }
		public void Hide() { Debug.Log("[AdMob] BannerView.Hide " + adUnitId); }
		public void Destroy() { Debug.Log("[AdMob] BannerView.Destroy " + adUnitId); }
	}

	public class InterstitialAd {
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		private readonly string adUnitId;
		private bool loaded;

		public InterstitialAd(string adUnitId) {
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) {
			Debug.Log("[AdMob] InterstitialAd.LoadAd " + adUnitId);
			AdEvents.NextFrame(() => {
				loaded = true;
				if(OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
			});
		}

		public bool IsLoaded() { return loaded; }

		// 表示された広告はすぐにユーザーが閉じたものとする
		public void Show() {
			Debug.Log("[AdMob] InterstitialAd.Show " + adUnitId);
			loaded = false;
			if(OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
			Debug.Log("[AdMob] InterstitialAd closed " + adUnitId);
			if(OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
		}

		public void Destroy() {
			Debug.Log("[AdMob] InterstitialAd.Destroy " + adUnitId);
			loaded = false;
		}
	}

	// SDK のイベントを次のフレームで呼ぶ
	class AdEvents : MonoBehaviour {
		static AdEvents runner;
		public static readonly AdFailedToLoadEventArgs NoAdUnit = new AdFailedToLoadEventArgs { Message = "Invalid request: no ad unit id" };

		public static void NextFrame(Action raise) {
			if(runner == null) {
				var go = new GameObject("AdMobEvents");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<AdEvents>();
			}
			runner.StartCoroutine(Raise(raise));
		}

		static IEnumerator Raise(Action raise) {
			yield return null;
			raise();
		}
	}

	public class RewardBasedVideoAd {
		// 動画を最後まで見たときの報酬 (このスタンドインの固定値)
		public const string REWARD_TYPE = "chip";
		public const double REWARD_AMOUNT = 1;

		public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		private string adUnitId;
		private bool loaded;

		private RewardBasedVideoAd() { }

		public void LoadAd(AdRequest request, string adUnitId) {
			Debug.Log("[AdMob] RewardBasedVideoAd.LoadAd " + adUnitId);
			this.adUnitId = adUnitId;
			if(string.IsNullOrEmpty(adUnitId)) { AdEvents.NextFrame(() => OnAdFailedToLoad(this, AdEvents.NoAdUnit)); return; }
			loaded = true;
			if(OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
		}

		public bool IsLoaded() { return loaded; }

		// 動画は最後まで再生され、報酬を渡して閉じる
		public void Show() {
			Debug.Log("[AdMob] RewardBasedVideoAd.Show " + adUnitId);
			loaded = false;
			if(OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
			if(OnAdStarted != null) OnAdStarted(this, EventArgs.Empty);
			Debug.Log("[AdMob] RewardBasedVideoAd finished: " + REWARD_AMOUNT + " " + REWARD_TYPE);
			// The reward is always the fixed chip amount here; in the SDK, the reward's type and
			// amount come from the ad unit's settings.
			if(OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = REWARD_TYPE, Amount = REWARD_AMOUNT });
			Debug.Log("[AdMob] RewardBasedVideoAd closed " + adUnitId);
			if(OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
		}
	}
}
