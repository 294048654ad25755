/*
 * Shows up to three purchase buttons, labels them from the server binding "iab_button_name" and
 * forwards a click to the billing manager. Start hides the buttons. Only if the binding is
 * non-empty does it split the binding on "|", then enable and label the first N buttons. The
 * binding is read once here rather than every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using VelriNex;
using System;

public class IABView : MonoBehaviour, IRecieverMessage
{
	public GameObject Buy1;
	public GameObject Buy2;
	public GameObject Buy3;

	/// <summary>
	/// UI Text_Title
	/// </summary>
	private Text uiText_Title;

	private string[] wallOrders;
	private string wall_order;

	#region IRecieverMessage implementation

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		if (callFuncName == "Wall") {
			// 広告獲得画面の「FreeButton」は名称から順番を取る
			string[] arr = sender.name.Split("_"[0]);
			if (arr.Length < 3) {
				return;
			}

			int num = 0;
			int.TryParse(arr[2], out num);
			InAppBillingManager.instance.OnBuy (num - 1);
		}
	}

	#endregion

	// Use this for initialization
	void Start ()
	{
		// UIText_Title
		uiText_Title = transform.FindDeep ("Text_Title").GetComponent<Text> ();
		uiText_Title.text = App.GetLang ("iab_popup_detail");

		Buy1.SetActive (false);
		Buy2.SetActive (false);
		Buy3.SetActive (false);

		//先読みされていて未起動だったSceneでも変数が更新されるようnullチェック
		if (Server.GetBind ("iab_button_name") != string.Empty) {
			// 広告獲得を順番を配列化し
			wall_order = Server.GetBind ("iab_button_name");

			// スプリット文字セット
			wallOrders = wall_order.Split (new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);

			// 各フリー広告ボタンに表示する
			int num = wallOrders.Length;

			// Each label is the split string at the same position. Counts other than 1 to 3 leave
			// all three buttons hidden.
			if (num == 1) {
				Buy1.SetActive (true);
				Buy1.FindDeep ("Text").GetComponent<Text> ().text = wallOrders [0];
				Buy2.SetActive (false);
				Buy3.SetActive (false);
			}

			if (num == 2) {
				Buy1.SetActive (true);
				Buy1.FindDeep ("Text").GetComponent<Text> ().text = wallOrders [0];
				Buy2.SetActive (true);
				Buy2.FindDeep ("Text").GetComponent<Text> ().text = wallOrders [1];
				Buy3.SetActive (false);
			}

			if (num == 3) {
				Buy1.SetActive (true);
				Buy1.FindDeep ("Text").GetComponent<Text> ().text = wallOrders [0];
				Buy2.SetActive (true);
				Buy2.FindDeep ("Text").GetComponent<Text> ().text = wallOrders [1];
				Buy3.SetActive (true);
				Buy3.FindDeep ("Text").GetComponent<Text> ().text = wallOrders [2];
			}
		}
	}
}
