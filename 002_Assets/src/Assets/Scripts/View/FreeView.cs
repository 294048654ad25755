/*
 * Shows up to five free-reward buttons and sends a click on one to the ad provider listed at that
 * position. Update rereads the server binding "wall_order" each frame while it is non-empty,
 * builds wallOrders from it and enables the first N buttons; Start only hides them all. OnRecieve
 * maps a clicked button back to a provider key through the same wallOrders array, so the order of
 * the buttons and the order of the split string must match.
 */
using UnityEngine;
using UnityEngine.UI;
using VelriNex;
using System;
using System.Collections.Generic;

public class FreeView : MonoBehaviour, IRecieverMessage
{
	/// <summary>
	/// The free1.
	/// </summary>
	public GameObject Free1;
	public GameObject Free2;
	public GameObject Free3;
	public GameObject Free4;
	public GameObject Free5;

	/// <summary>
	/// UI Text_Title
	/// </summary>
	private Text uiText_Title;

	/// <summary>
	/// Provider keys in display order; button n (counting from 1) uses element n-1.
	/// </summary>
	private string[] wallOrders;
	private string wall_order;

	private static Dictionary<string, int> kt;

	#region IRecieverMessage implementation

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		if (callFuncName == "Wall") {
			// 広告獲得画面の「FreeButton」は名称から順番を取る
			string[] nameParts = sender.name.Split("_"[0]);
			if (nameParts.Length < 3) {
				return;
			}

			int num = 0;
			int.TryParse(nameParts [2], out num);

			// Positions beyond the number of providers are ignored.
			if (wallOrders.Length < num) {
				return;
			}

			string key = wallOrders [num - 1];

			// クリック処理を呼び出す
			switch (key) {
				case "ca":
					AdManager.ins.DeactiveInterstitial (1f);
					CARewardManager.instance.OnOpen ();
					break;
				case "tapjoy":
					AdManager.ins.DeactiveInterstitial (1f);
					TapjoyLib.instance.GetShowOffers ();
					break;
				case "noah":
					AdManager.ins.DeactiveInterstitial (1f);
					AD_NoahManager.instance.OpenWall ();
					break;
				case "chartboost":
					AdManager.ins.DeactiveInterstitial(1f);
					AdManager.ins.ShowRewardVideo ();
					break;
				case "adstir":
					int id = 0;
					// The video id comes from the binding "adstir_start_reward_video"; a value
					// that does not parse leaves it at 0.
					int.TryParse (Server.GetBind ("adstir_start_reward_video"), out id);

					AdstirVideoReward.instance.Load (id);
					break;
				default:
					break;
			}
		}
	}

	#endregion

	// Use this for initialization
	void Start ()
	{
		// UIText_Stage
		uiText_Title = transform.FindDeep ("Text_Title").GetComponent<Text> ();
		uiText_Title.text = App.GetLang ("free_popup_detail");

		Free1.SetActive (false);
		Free2.SetActive (false);
		Free3.SetActive (false);
		Free4.SetActive (false);
		Free5.SetActive (false);
	}

	/// <summary>
	/// Removing "noah" before the split leaves an empty slot, which RemoveEmptyEntries drops, so
	/// "ca|noah|tapjoy" becomes "ca||tapjoy" and then two entries.
	/// </summary>
	private void Update ()
	{
		//先読みされていて未起動だったSceneでも変数が更新されるようnullチェック
		if (Server.GetBind ("wall_order") != string.Empty) {
			// 広告獲得を順番を配列化し
			wall_order = Server.GetBind ("wall_order");

			// 一部の広告が無き場合
			if (!AD_NoahManager.instance.IsOpenWallCheck()) {
				// 文字列を削除し配列作成
				wall_order = wall_order.Replace ("noah", string.Empty);
			}

			// スプリット文字セット
			wallOrders = wall_order.Split (new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);

			// 各フリー広告ボタンに表示する
			int num = wallOrders.Length;

			// Only the single-button case sets a label. A count of 0 or more than five matches no
			// branch, so the buttons keep their last state.
			if (num == 1) {
				Free1.SetActive (true);
				Free2.SetActive (false);
				Free3.SetActive (false);
				Free4.SetActive (false);
				Free5.SetActive (false);
				Free1.FindDeep ("Text").GetComponent<Text> ().text = ("Free");
			}

			if (num == 2) {
				Free1.SetActive (true);
				Free2.SetActive (true);
				Free3.SetActive (false);
				Free4.SetActive (false);
				Free5.SetActive (false);
			}

			if (num == 3) {
				Free1.SetActive (true);
				Free2.SetActive (true);
				Free3.SetActive (true);
				Free4.SetActive (false);
				Free5.SetActive (false);
			}
			if (num == 4) {
				Free1.SetActive (true);
				Free2.SetActive (true);
				Free3.SetActive (true);
				Free4.SetActive (true);
				Free5.SetActive (false);
			}
			if (num == 5) {
				Free1.SetActive (true);
				Free2.SetActive (true);
				Free3.SetActive (true);
				Free4.SetActive (true);
				Free5.SetActive (true);
			}
		}
	}
}
