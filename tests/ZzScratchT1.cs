using System;
using System.IO;
using System.Linq;
using UnityEngine;
using VelriNex;
using Xunit;
using Xunit.Abstractions;

public class ZzScratchT1
{
	readonly ITestOutputHelper o;
	public ZzScratchT1(ITestOutputHelper o) { this.o = o; }
	void P(string s) { o.WriteLine(s); }
	int n;
	void L() { foreach (var l in Play.log.Skip(n)) if (!l.Contains("InterstitialAd.Destroy") && !l.StartsWith("list:") && !l.StartsWith("AudioSource")) P("LOG " + l); n = Play.log.Count; }
	void R(string c) { P("> " + c); P(Play.Run(c)); L(); }
	void S() { P("ind " + IndicatorManager.instance.indicator.activeSelf + " amoadInd " + AD_AMoAdManager.ins.indicator.activeSelf + " root " + GameObject.Find("Canvas").GetComponent<GameRoot>().enabled + " ts " + Time.timeScale + " type " + AdManager.ins.interstitial_type); }
	[Fact]
	public void Explore()
	{
		Play.ToGame();
		n = Play.log.Count;
		for (int i = 0; i < 29; i++) Play.Run("tap Bt_Bg");
		L();
		R("tap Bt_Bg"); S();
		for (int i = 0; i < 40; i++) { Runtime.Frame(); S(); L(); if (!IndicatorManager.instance.indicator.activeSelf) break; }
		P("---- ADX");
		AD_AdMob.ins.ShowInterstitialADX("adx-key"); L(); S();
		R("wait 4"); S();
		AD_AdMob.ins.HideInterstitialADX(); L(); S();
		P("---- banners");
		AD_AdMob.ins.StartCoroutine(AD_AdMob.ins.ShowBanner()); R("wait 0.1");
		AD_AdMob.ins.HideBanner(); L();
		AD_AdMob.ins.ShowBannerADX("adx-banner"); L(); AD_AdMob.ins.HideBannerADX(); L();
		AD_AMoAdManager.ins.StartCoroutine(AD_AMoAdManager.ins.ShowBanner()); R("wait 0.1");
		AD_AMoAdManager.ins.HideBanner(); L();
		AD_AMoAdManager.ins.StartCoroutine(AD_AMoAdManager.ins.ShowWebviewBanner()); R("wait 0.1");
		AD_AMoAdManager.ins.HideWebviewBanner(); L();
		P("---- amoad inter");
		AdManager.ins.interstitial_type = "floor_inter";
		AD_AMoAdManager.ins.StartCoroutine(AD_AMoAdManager.ins.ShowInterstitial()); L(); S();
		R("wait 0.1"); S();
		R("wait 1.1"); S();
		P("---- webview inter");
		AdManager.ins.interstitial_type = "tap_inter";
		AD_AMoAdManager.ins.StartCoroutine(AD_AMoAdManager.ins.ShowWebviewInterstitial()); L(); S();
		R("wait 1"); S();
		R("tap AMoAdIndicator/Bt_Close"); S();
		R("wait 1"); S();
	}
}
