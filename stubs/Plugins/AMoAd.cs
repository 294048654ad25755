// Stand-in for the AMoAd Unity SDK (AMoAdUnityPlugin). No ad service is reached: banners are
// registered, shown and hidden by sid, an interstitial is loaded at once, and a shown
// interstitial is closed by the user at once, which the native side reports by sending
// "OnCloseInterstitial" to the named GameObject.
using System.Collections.Generic;
using UnityEngine;

public static class AMoAdUnityPlugin {
	public enum BannerSize { B320x50 }
	public enum HorizontalAlign { Center }
	public enum VerticalAlign { Bottom }
	public enum AdjustMode { Responsive }
	public enum RotateTransition { FlipFromLeft }
	public enum ClickTransition { Jump }
	public enum AndroidRotateTransition { None }
	public enum AndroidClickTransition { None }

	// 表示中のバナーの sid
	public static readonly HashSet<string> visibleBanners = new HashSet<string>();
	private static readonly HashSet<string> loadedInterstitials = new HashSet<string>();

	public static void Register(string sid, BannerSize bannerSize, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign,
	                            AdjustMode adjustMode, RotateTransition rotateTransition, ClickTransition clickTransition,
	                            string imageName, int x, int y,
	                            AndroidRotateTransition androidRotateTransition, AndroidClickTransition androidClickTransition, int timeoutMillis) {
		Debug.Log("[AMoAd] Register banner " + sid + " " + bannerSize + " " + horizontalAlign + "/" + verticalAlign);
	}

	public static void Show(string sid) {
		Debug.Log("[AMoAd] Show banner " + sid);
		visibleBanners.Add(sid);
	}

	public static void Hide(string sid) {
		Debug.Log("[AMoAd] Hide banner " + sid);
		visibleBanners.Remove(sid);
	}

	public static void RegisterInterstitialAd(string sid, int timeoutMillis) {
		Debug.Log("[AMoAd] Register interstitial " + sid);
	}

	public static void LoadInterstitialAd(string sid) {
		Debug.Log("[AMoAd] Load interstitial " + sid);
		loadedInterstitials.Add(sid);
	}

	public static bool IsLoadedInterstitialAd(string sid) {
		return loadedInterstitials.Contains(sid);
	}

	// 表示した広告はすぐにユーザーが閉じたものとし、ネイティブ側と同じく閉じたことを知らせる
	public static void ShowInterstitialAd(string sid, string gameObjectName) {
		Debug.Log("[AMoAd] Show interstitial " + sid);
		loadedInterstitials.Remove(sid);
		Debug.Log("[AMoAd] Interstitial closed " + sid);
		GameObject.Find(gameObjectName).SendMessage("OnCloseInterstitial");
	}

	public static void CloseInterstitialAd(string sid) {
		Debug.Log("[AMoAd] Close interstitial " + sid);
		loadedInterstitials.Remove(sid);
	}
}
