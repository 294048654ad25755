/*
 * Acts as the message hub for the game screen. It receives string-named messages through OnRecieve
 * and switches the child panels kept in View on and off. It also turns taps into enemy damage with
 * effects, moves between floor blocks, runs the tutorial steps saved in PlayerPrefs, and counts
 * toward interstitial ads. Start must run before any message arrives, because View is built there.
 * OnOpenView saves the active state of every panel in oldView, and the last branch of OnBackView
 * restores that saved state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;
using System.IO;
using System;

using VelriNex;

public class MainController : MonoBehaviour, IRecieverMessage
{
	/// <summary>
	/// Found anywhere under this object in Start; used to place the damage number and the blood
	/// effect.
	/// </summary>
	private GameObject Img_Enemy;
	/// <summary>
	/// Parent for the short-lived blood effects spawned by TouchProdProcess.
	/// </summary>
	private GameObject Effect_Tishibuki;
	/// <summary>
	/// Parent for the tap marker spawned at the pointer on each accepted tap.
	/// </summary>
	private GameObject Effect_Tap;
	
	/// <summary>
	/// Keyed by the name of each direct child; a second child with the same name makes View.Add in
	/// Start throw.
	/// </summary>
	private Dictionary<string, GameObject> View;
	/// <summary>
	/// Null until the first OnOpenView, and replaced on every open, so OnBackView can only return
	/// to the state before the latest open.
	/// </summary>
	private Dictionary<string, bool> oldView;
	
	/// <summary>
	/// Static, so the count survives scene reloads; it rises once per PartyView, ItemView or
	/// StatusView open and is reset when an ad is shown.
	/// </summary>
	private static int adCounterOnFooterButton;
	
	/**
	 * need input class fields
	 */
	
	public string temporaryScreenshotFilename = "Img/src.png";

	/**
	 * message dispatcher
	 */
	
	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		// Each message is matched against the names below in order; an unknown name does nothing
		// beyond this log.
		Debug.Log("OnRecieve :" + callFuncName);
		
		if (callFuncName == "OnOpenView")
		{
			// Panels cannot be opened until the tutorial_progress key exists; the attempt only
			// plays the cancel sound.
			if (!PlayerPrefs.HasKey("tutorial_progress"))
			{
				SoundManager.instance.Play("se/cancel.wav", false, false);
				
				return;
			}
			
			// Collect garbage and release unreferenced assets before the panel switch.
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			
			OnOpenView(sender, param);
		}
		else if (callFuncName == "OnBackView")
		{
			SoundManager.instance.Play("se/cancel.wav", false, false);
			
			OnBackView();
		}
		else if (callFuncName == "OnTapDamage")
		{
			TouchProdProcess();
		}
		else if (callFuncName == "OnBackStage")
		{
			SoundManager.instance.Play("se/ok.wav", false, false);
			
			// Falls back to 30.0 when the server value is not a number; the friend HP then starts
			// full.
			if (!Double.TryParse(Server.GetBind("boss_timer", 0), out App.FriendMAXHP))
				App.FriendMAXHP = 30.0;
			App.friendHP = App.FriendMAXHP;
			
			// Clear every animation flag so the new floor does not start in a leftover clear or
			// game-over state.
			App.isCoinGetAnim = false;
			App.isClearAnim = false;
			App.isEffectAnim = false;
			App.isGameOverAnim = false;
			App.isRetryStageAnim = false;
			
			// With N = stagedata rows - 1 and integer division, this goes to the first floor of
			// the previous block of N; with N=10, floor 23 gives 2*10 - 10 + 1 = 11.
			App.floor = ((App.floor - 1) / (App.stagedata.GetLength(0) - 1)) * (App.stagedata.GetLength(0) - 1) - (App.stagedata.GetLength(0) - 1) + 1;
			App.stage = 1;
			App.loopcnt --;
			
			// Load the floor data before the MainView refresh below, so the refresh reads the new
			// enemy.
			App.LoadFloorData();
			
			// ExecuteEvents calls OnRecieve on each IRecieverMessage component of the MainView
			// object.
			ExecuteEvents.Execute<IRecieverMessage>(
				target: this.transform.FindDeep("MainView"),
				eventData: null,
				functor: (recieveTarget, y) =>
				{
					recieveTarget.OnRecieve("OnUpdateEnemy", this.gameObject, string.Empty);
				}
			);
		}
		else if (callFuncName == "OnNextStage")
		{
			SoundManager.instance.Play("se/ok.wav", false, false);
			
			if (!Double.TryParse(Server.GetBind("boss_timer", 0), out App.FriendMAXHP))
				App.FriendMAXHP = 30.0;
			App.friendHP = App.FriendMAXHP;
			
			App.isCoinGetAnim = false;
			App.isClearAnim = false;
			App.isEffectAnim = false;
			App.isGameOverAnim = false;
			App.isRetryStageAnim = false;
			
			App.stage = 1;
			App.loopcnt ++;
			// Goes to the first floor of the next block: with N=10, floor 23 gives 20 + 10 + 1 =
			// 31, and floor 10 gives 0 + 10 + 1 = 11.
			App.floor = ((App.floor - 1) / (App.stagedata.GetLength(0) - 1)) * (App.stagedata.GetLength(0) - 1) + (App.stagedata.GetLength(0) - 1) + 1;
			
			App.LoadFloorData();
			
			ExecuteEvents.Execute<IRecieverMessage>(
				target: this.transform.FindDeep("MainView"),
				eventData: null,
				functor: (recieveTarget, y) =>
				{
					recieveTarget.OnRecieve("OnUpdateEnemy", this.gameObject, string.Empty);
				}
			);
		}
		else if (callFuncName == "OnTutorialView")
		{
			SoundManager.instance.Play("se/ok.wav", false, false);
			
			// param is the tutorial step; OnOpenView sends "3" to "6", so the title key becomes
			// tutorial_mes_3 and so on.
			View["MainView"].SetActive(true);
			View["TutorialView"].SetActive(true);
			View["TutorialArrowView"].SetActive(false);
			
			Text title = View["TutorialView"].FindDeep("Text_Title").GetComponent<Text>();
			title.text = App.GetLang("tutorial_mes_" + param);
		}
		else if (callFuncName == "OnTutorialArrowView")
		{
			SoundManager.instance.Play("se/ok.wav", false, false);
			
			View["MainView"].SetActive(true);
			View["TutorialView"].SetActive(false);
			View["TutorialArrowView"].SetActive(true);
			
			// Only the child named Img_Arrow_<param> stays visible; every other child of the arrow
			// panel is hidden.
			foreach (Transform child in View["TutorialArrowView"].transform)
				if (child.name == "Img_Arrow_" + param)
					child.gameObject.SetActive(true);
				else
					child.gameObject.SetActive(false);
		}
		else if (callFuncName == "OnTutorialArrowViewClose")
		{
			SoundManager.instance.Play("se/cancel.wav", false, false);
			
			// param is an object name; GameObject.Find only finds active objects.
			Destroy(GameObject.Find(param));
		}
	}
	
	/**
	 * event dispatch functions
	 */
	
	private static int tapInterstitialCnt = 0;
	
	void TouchProdProcess()
	{
		// Taps are ignored while the clear animation plays or while touch is disabled.
		if (App.isClearAnim || !App.isTouchAble) return;
		
		int tap_interstitial_cnt = 0;
		// If the parse fails the value stays 0, so every tap reaches the threshold below.
		Int32.TryParse(Server.GetBind("tap_interstitial_cnt", 0), out tap_interstitial_cnt);

		tapInterstitialCnt ++;
		
		Debug.Log(string.Format("tap{0}/{1}", tapInterstitialCnt, tap_interstitial_cnt));
		
		if(tapInterstitialCnt >= tap_interstitial_cnt)
		{
			if(AdManager.ins != null)
			{
				AdManager.ins.ShowInterstitial("tap_inter");
			}
			
			tapInterstitialCnt = 0;
		}
		
		// The world point of the pointer is used as the local position under Effect_Tap; the
		// marker is destroyed after 0.5 s.
		Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		GameObject imgTap = Instantiate(Resources.Load("Prefab/GameMain/MainView/Img_Tap")) as GameObject;
		imgTap.transform.SetParent(Effect_Tap.transform);
		imgTap.transform.localPosition = new Vector3(point.x, point.y, 0);
		imgTap.transform.localScale = new Vector3(1, 1, 1);
		GameObject.Destroy(imgTap, 0.5f);
		
		App.isTouchClock = true;
		App.tapCnt ++;
		
		if (App.enemyHP > 0)
		{
			// AddDamage gets the negated touch power; its result becomes isClearAnim, which blocks
			// further taps at the guard above.
			App.isClearAnim = App.AddDamage(-1 * App.touchPower, true);
			if (App.touchPower > App.highDamage) App.highDamage = App.touchPower;
			App.isTouchAnim = true;
			
			// Sound, damage number and blood effect only run at 25 fps or more; at deltaTime 0.05
			// (20 fps) they are skipped, but the damage above still applies.
			if (1 / Time.deltaTime >= 25f)
			{
				SoundManager.instance.Play ("se/touch.wav", false, false);
				
				// Sprite bounds centre with x mirrored, plus a fixed offset (60, 90), gives the
				// anchor; the number lands at a random spot within ±100 of it, at z -6.
				Vector3 pivotPos = Img_Enemy.GetComponent<Image>().sprite.bounds.center;
				Vector3 dispPos = Img_Enemy.transform.position + new Vector3(-1 * pivotPos.x, pivotPos.y, 0) + new Vector3(60, 90, 0);
				DamageDisp.instance.Init("-" + App.FormatDoubleUnit(App.touchPower, false), new Vector3(UnityEngine.Random.Range(dispPos.x - 100, dispPos.x + 100), UnityEngine.Random.Range(dispPos.y - 100, dispPos.y + 100), -6));
				
				GameObject imgTishibuki = Instantiate(Resources.Load("Prefab/GameMain/MainView/Img_Tishibuki")) as GameObject;
				imgTishibuki.transform.SetParent(Effect_Tishibuki.transform);
				// The blood effect sits 40 left of and 100 below the anchor, with ±50 of random
				// scatter on each axis.
				imgTishibuki.transform.localPosition = new Vector3(dispPos.x - 40 + UnityEngine.Random.Range(-50f, 50f), dispPos.y - 100 + UnityEngine.Random.Range(-50f, 50f), 0);
				imgTishibuki.transform.localScale = new Vector3(1, 1, 1);
				GameObject.Destroy(imgTishibuki, 0.5f);
			}
		}
	}
	
	/**
	 * Unity lifecycle functions
	 */
	
	// Use this for initialization
	void Start()
	{
		// Every direct child is registered and hidden, then only MainView is shown.
		View = new Dictionary<string, GameObject>();
		
		foreach (Transform child in this.transform)
		{
			View.Add(child.gameObject.name, child.gameObject);
			child.gameObject.SetActive(false);
		}
		
		View["MainView"].SetActive(true);
		
		/* 自分や子要素を再帰的に探索 */
		Img_Enemy = this.transform.FindDeep("Img_Enemy");
		Effect_Tishibuki = this.transform.FindDeep("Effect_Tishibuki");
		Effect_Tap = this.transform.FindDeep("Effect_Tap");
	}
	
	private void OnOpenView(GameObject sender, string param)
	{
		// MainView's state is saved as well, but it is never hidden here.
		oldView = new Dictionary<string, bool>();
		foreach (string vname in View.Keys)
		{
			oldView.Add(vname, View[vname].activeSelf);
			if (vname == "MainView") continue;
			View[vname].SetActive(false);
		}
		
		// Default ad threshold, also used when trans_interstitial_cnt does not parse.
		int interstitial_cnt = 5;
		
		switch (param)
		{
			case "IABView" :
				View["MainView"].SetActive(true);
				View["ItemView"].SetActive(true);
				View["IABView"].SetActive(true);
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "ShopShareView" :
				View["MainView"].SetActive(true);
				View["ItemView"].SetActive(true);
				View["ShopShareView"].SetActive(true);
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "ShopReviewView" :
				View["MainView"].SetActive(true);
				View["ItemView"].SetActive(true);
				View["ReviewView"].SetActive(true);
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "BoostView" :
				View["MainView"].SetActive(true);
				View["ItemView"].SetActive(true);
				View["BoostView"].SetActive(true);
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "FreeView" :
				View["MainView"].SetActive(true);
				View["ItemView"].SetActive(true);
				View["FreeView"].SetActive(true);
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "MainView" :
				View["MainView"].SetActive(true);
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "PartyView" :
				// 画面遷移時、広告処理
				if (!Int32.TryParse(Server.GetBind("trans_interstitial_cnt", 0), out interstitial_cnt)) interstitial_cnt = 5;
				// The check runs before the increment below; with a threshold of 5 the first ad
				// comes on the sixth footer open and then on every fifth.
				if (adCounterOnFooterButton >= interstitial_cnt)
				{
					if(AdManager.ins != null)
					{
						AdManager.ins.ShowInterstitial("trans_inter");
					}
					
					adCounterOnFooterButton = 0;
				}
				
				View["MainView"].SetActive(true);
				View["PartyView"].SetActive(true);

				// Flag value 1 marks the tutorial as shown; OnBackView later sets it to 2 so it is
				// handled only once.
				if (!PlayerPrefs.HasKey("tutorial_first_partyview") || PlayerPrefs.GetInt("tutorial_first_partyview") < 1)
				{
					PlayerPrefs.SetInt("tutorial_first_partyview", 1);

					// Sent to this object, so this controller's own OnRecieve shows tutorial step
					// 3 at once.
					ExecuteEvents.Execute<IRecieverMessage>(
						target: this.gameObject,
						eventData: null,
						functor: (recieveTarget, y) =>
						{
							recieveTarget.OnRecieve("OnTutorialView", this.gameObject, "3");
						}
					);
				}
				
				adCounterOnFooterButton ++;
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "ItemView" :
				// 画面遷移時、広告処理
				if (!Int32.TryParse(Server.GetBind("trans_interstitial_cnt", 0), out interstitial_cnt)) interstitial_cnt = 5;
				if (adCounterOnFooterButton >= interstitial_cnt)
				{
					if(AdManager.ins != null)
					{
						AdManager.ins.ShowInterstitial("trans_inter");
					}
					
					adCounterOnFooterButton = 0;
				}
				
				View["MainView"].SetActive(true);
				View["ItemView"].SetActive(true);
				
				if (!PlayerPrefs.HasKey("tutorial_first_shopview") || PlayerPrefs.GetInt("tutorial_first_shopview") < 1)
				{
					PlayerPrefs.SetInt("tutorial_first_shopview", 1);
					
					ExecuteEvents.Execute<IRecieverMessage>(
						target: this.gameObject,
						eventData: null,
						functor: (recieveTarget, y) =>
						{
							recieveTarget.OnRecieve("OnTutorialView", this.gameObject, "4");
						}
					);
				}
				
				adCounterOnFooterButton ++;
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "StatusView" :
				// 画面遷移時、広告処理
				if (!Int32.TryParse(Server.GetBind("trans_interstitial_cnt", 0), out interstitial_cnt)) interstitial_cnt = 5;
				if (adCounterOnFooterButton >= interstitial_cnt)
				{
					if(AdManager.ins != null)
					{
						AdManager.ins.ShowInterstitial("trans_inter");
					}

					adCounterOnFooterButton = 0;
				}

				View["MainView"].SetActive(true);
				View["StatusView"].SetActive(true);
				
				if (!PlayerPrefs.HasKey("tutorial_first_statusview") || PlayerPrefs.GetInt("tutorial_first_statusview") < 1)
				{
					PlayerPrefs.SetInt("tutorial_first_statusview", 1);

					ExecuteEvents.Execute<IRecieverMessage>(
						target: this.gameObject,
						eventData: null,
						functor: (recieveTarget, y) =>
						{
							recieveTarget.OnRecieve("OnTutorialView", this.gameObject, "5");
						}
					);
				}
				
				adCounterOnFooterButton ++;
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "CharaView" :
				View["MainView"].SetActive(true);
				
				// The sender's parent name must contain '_', and the part after the first one is
				// the index; if that part does not parse, idx is 0.
				string[] nameParts = sender.transform.parent.name.Split("_"[0]);
				int idx = 0;
				Int32.TryParse(nameParts[1], out idx);
				
				int evo = App.JudgeCharaEvo(idx);
				// selectNum is stored one-based: index 0 is saved as 1.
				CheatCheck.instance.bind["selectNum"] = idx + 1;
				CheatCheck.instance.bind["charaEvo"] = evo;
				
				View["PartyView"].SetActive(true);
				View["CharaView"].SetActive(true);
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
			case "ShareView" :
				// On the first visit only the tutorial is shown; the screenshot is taken when that
				// tutorial is closed through OnBackView.
				if (!PlayerPrefs.HasKey("tutorial_first_shareview") || PlayerPrefs.GetInt("tutorial_first_shareview") < 1)
				{
					PlayerPrefs.SetInt("tutorial_first_shareview", 1);
					
					ExecuteEvents.Execute<IRecieverMessage>(
						target: this.gameObject,
						eventData: null,
						functor: (recieveTarget, y) =>
						{
							recieveTarget.OnRecieve("OnTutorialView", this.gameObject, "6");
						}
					);
				}
				else
				{
					// Make sure the Img folder exists and remove the last screenshot before taking
					// a new one.
					if (!Directory.Exists(Application.persistentDataPath + "/Img")) Directory.CreateDirectory(Application.persistentDataPath + "/Img");
					File.Delete(Application.persistentDataPath + "/" + temporaryScreenshotFilename);
					
					View["MainView"].SetActive(true);
					
					// ShareView is shown in the callback whatever the result flag says.
					ScreenShotCamera.instance.ScreenShot((bool res) =>
					{
						View["ShareView"].SetActive(true);
					});
				}
				
				SoundManager.instance.Play("se/ok.wav", false, false);
				break;
		}
	}
	
	private void OnBackView()
	{
		// Each back press runs only the first branch that matches, so the tutorial steps advance
		// one per press: progress below 2 becomes 2, then below 4 becomes 4, then each first-visit
		// flag still at 1 becomes 2.
		if (!PlayerPrefs.HasKey("tutorial_progress") || PlayerPrefs.GetInt("tutorial_progress") < 2)
		{
			PlayerPrefs.SetInt("tutorial_progress", 2);
			
			ExecuteEvents.Execute<IRecieverMessage>(
				target: this.gameObject,
				eventData: null,
				functor: (recieveTarget, y) =>
				{
					recieveTarget.OnRecieve("OnTutorialArrowView", this.gameObject, "1");
				}
			);
			
			View["TutorialView"].SetActive(false);
		}
		else if (!PlayerPrefs.HasKey("tutorial_progress") || PlayerPrefs.GetInt("tutorial_progress") < 4)
		{
			PlayerPrefs.SetInt("tutorial_progress", 4);
			
			ExecuteEvents.Execute<IRecieverMessage>(
				target: this.gameObject,
				eventData: null,
				functor: (recieveTarget, y) =>
				{
					recieveTarget.OnRecieve("OnTutorialArrowView", this.gameObject, "2");
				}
			);
			
			View["TutorialView"].SetActive(false);
		}
		else if (PlayerPrefs.HasKey("tutorial_first_partyview") && PlayerPrefs.GetInt("tutorial_first_partyview") == 1)
		{
			PlayerPrefs.SetInt("tutorial_first_partyview", 2);
			
			ExecuteEvents.Execute<IRecieverMessage>(
				target: this.gameObject,
				eventData: null,
				functor: (recieveTarget, y) =>
				{
					recieveTarget.OnRecieve("OnTutorialArrowView", this.gameObject, "3");
				}
			);
			
			View["TutorialView"].SetActive(false);
		}
		else if (PlayerPrefs.HasKey("tutorial_first_shopview") && PlayerPrefs.GetInt("tutorial_first_shopview") == 1)
		{
			PlayerPrefs.SetInt("tutorial_first_shopview", 2);
			
			View["TutorialView"].SetActive(false);
		}
		else if (PlayerPrefs.HasKey("tutorial_first_statusview") && PlayerPrefs.GetInt("tutorial_first_statusview") == 1)
		{
			PlayerPrefs.SetInt("tutorial_first_statusview", 2);
			
			View["TutorialView"].SetActive(false);
		}
		else if (PlayerPrefs.HasKey("tutorial_first_shareview") && PlayerPrefs.GetInt("tutorial_first_shareview") == 1)
		{
			PlayerPrefs.SetInt("tutorial_first_shareview", 2);
			
			View["TutorialView"].SetActive(false);
			
			// Same screenshot steps as the ShareView open, run here once the share tutorial has
			// been closed.
			if (!Directory.Exists(Application.persistentDataPath + "/Img")) Directory.CreateDirectory(Application.persistentDataPath + "/Img");
			File.Delete(Application.persistentDataPath + "/" + temporaryScreenshotFilename);
			
			View["MainView"].SetActive(true);
			
			ScreenShotCamera.instance.ScreenShot((bool res) =>
			{
				View["ShareView"].SetActive(true);
			});
		}
		else
		{
			// Normal back: hide every panel except MainView, then show again each panel that was
			// active before the latest OnOpenView.
			foreach (string vname in View.Keys){
				if (vname == "MainView") continue;
				View[vname].SetActive(false);
			}
			
			if (oldView != null) {
				foreach (string vname in oldView.Keys){
					if (oldView[vname]) View[vname].SetActive(true);
				}
			}
		}
	}
}
