/*
 * Sets up a popup of four boost purchase buttons, enables each one only while the player's chip
 * balance covers its cost, and applies the boost when a purchase goes through. Start caches the
 * buttons and fills in localized labels, and Update re-checks affordability every frame. A button
 * press reaches OnRecieve, which reads the boost number from the button's name.
 * CostCheckOnBoostPopup then charges chips through the server. On success the timer and speed
 * values for that boost are written into App, and the Canvas is told to go back to the previous
 * view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using VelriNex;

public class BoostView : MonoBehaviour, IRecieverMessage {
	
	Button[] uiBt_Boost;
	Text uiText_Title;
	Text uiText_Detail;

	void Start () {
		uiBt_Boost = new Button[4];
		// Boost numbers run from 1 to 4 and match the object names Bt_Free_1 to Bt_Free_4, so
		// buyID - 1 is the array slot.
		for (int buyID = 1; buyID < 5; buyID++) {
			GameObject obj = this.transform.FindDeep("Bt_Free_" + buyID);
			uiBt_Boost [buyID - 1] = obj.GetComponent<Button> ();
			Text text = obj.FindDeep ("Text_In").GetComponent<Text> ();
			Text cost = obj.FindDeep ("Text_Out").GetComponent<Text> ();
			text.text = App.GetLang ("boost_popup_coin_get_mes_" + buyID);
			cost.text = App.GetLang ("boost_popup_out_buy_mes_" + buyID);
		}
		uiText_Title = this.transform.FindDeep ("Text_Title").GetComponent<Text> ();
		uiText_Title.text = App.GetLang ("boost_popup_title");
		uiText_Detail = this.transform.FindDeep ("Text_Detail").GetComponent<Text> ();
		uiText_Detail.text = App.GetLang ("boost_popup_detail");

	}

	void Update () {		// 有料チケ所持チェック
		for (int buyID = 1; buyID < 5; buyID++) {
			int cost = 0;
			// If the cost text does not parse, cost stays 0 and the button is enabled.
			int.TryParse (App.GetLang ("boost_popup_cost_" + buyID), out cost);
			if (User.chip >= cost) {
				uiBt_Boost [buyID - 1].interactable = true;
			} else {
				uiBt_Boost [buyID - 1].interactable = false;
			}
		}
		uiText_Detail.text = App.GetLang ("boost_popup_detail");
	}
	public void OnRecieve(string callFuncName, GameObject sender, string param){
		Debug.Log ("OnRecieve :" + callFuncName);
		if (callFuncName == "OnBoostBuy") {
			// The boost number is the third underscore-separated part of the sender's name, so
			// "Bt_Free_3" gives buyID 3; a name with fewer than three parts throws here.
			string[] nameParts = sender.name.Split ('_');

			int buyID = 0;
			int cost = 0;
			int.TryParse (nameParts [2], out buyID);
			int.TryParse(App.GetLang ("boost_popup_cost_" + buyID),out cost);
			CostCheckOnBoostPopup (cost, buyID, (bool res) => {
				if (res) {
					SoundManager.instance.Play ("se/ok.wav", false, false);
					App.isUpdatedCharaSpeed = false;
					// The duration and production multiplier for this boost are read from language
					// entries keyed by buyID and stored straight into App.
					float.TryParse(App.GetLang ("boost_popup_sec_"+buyID),out App.boostTimer);
					double.TryParse(App.GetLang ("boost_popup_dps_"+buyID),out App.prodBoostSpeed);

					ExecuteEvents.Execute<IRecieverMessage> 
						(target: GameObject.Find("Canvas"), 
							eventData: null, 
							functor: (recieveTarget, y) => recieveTarget.OnRecieve ("OnBackView", this.gameObject, string.Empty)); // アイテム画面に戻る
				} else {
					
				}
			});
		}
	}

	/// <summary>
	/// When the balance is enough, the server deducts the cost (passed as a negative amount) and
	/// the callback reports the server's result; otherwise the callback gets false and no server
	/// call is made.
	/// </summary>
	void CostCheckOnBoostPopup(int cost, int bt_buyID, Action<bool> callback)
	{
		if (User.chip >= cost) {
			ServerManager.instance.ChipAPI ("buy", -cost, (bool res) => {
				if(res){
					callback(true);
				}else{
					callback(false);
				}
			});
		} else {
			Debug.Log("購入できませんでした." + User.chip + "/" + cost);
			callback(false);
		}
	}
}
