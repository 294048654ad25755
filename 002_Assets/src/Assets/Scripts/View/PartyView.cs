/*
 * Lists the party characters and handles buying levels for them. Init waits until the
 * UtilPrefabPool has spawned rows. It then caches each child whose name contains "AutoProd_", with
 * its cost text, buy button, icon, title and damage text, in dictionaries keyed by that name.
 * After init, UpdateUI runs every frame: it recalculates each row's cost and enables the buy
 * button when App.prod covers it. It refreshes a row through UpdateCharaNum whenever the cached
 * level differs from App.charaNum. OnRecieve("OnBuy") changes only App state, and the row text
 * catches up on the next UpdateUI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using VelriNex;

public class PartyView : MonoBehaviour, IRecieverMessage
{
	// UIコンポーネント.
	private Dictionary<string, GameObject> AutoProd;
	private Dictionary<string, Text> uiTexts;
	private Dictionary<string, Button> uiButtons;
	private Dictionary<string, Image> uiBt_Chara;
	private Dictionary<string, Text> uiText_Title;
	private Dictionary<string, Text> uiText_Dps;

	// チート画面表示検知用データ群
	private int[] charaNum;

	private UtilPrefabPool prefabPool;
	/// <summary>
	/// Guards Update, since the dictionaries are null until Init finishes.
	/// </summary>
	private bool isInited;

	// 起動
	// Use this for initialization
	void Start ()
	{
		prefabPool = GetComponent<UtilPrefabPool> ();

		StartCoroutine (Init ());
	}

	/// <summary>
	/// プレハブ生成を待機して初期化処理.
	/// </summary>
	/// <returns>The init.</returns>
	private IEnumerator Init ()
	{
		// prefabPool.activeCntがちゃんとプレハブが生成されるまで待つ
		while (prefabPool.activeCnt <= 0) {
			// Waits one frame at a time, because the rows do not exist yet when Start runs.
			yield return null;
		}

		AutoProd = new Dictionary<string, GameObject> ();
		uiTexts = new Dictionary<string, Text> ();
		uiButtons = new Dictionary<string, Button> ();
		uiBt_Chara = new Dictionary<string, Image> ();
		uiText_Title = new Dictionary<string, Text> ();
		uiText_Dps = new Dictionary<string, Text> ();

		foreach (Transform child in transform) {
			if (child.gameObject.name.IndexOf ("AutoProd_") == -1) {
				//ここをスルー
			} else {
				AutoProd.Add (child.gameObject.name, child.gameObject);
				child.gameObject.SetActive (true);
				child.gameObject.FindDeep ("Text_Label").GetComponent<Text> ().enabled = true;
				uiTexts.Add (child.gameObject.name, child.gameObject.FindDeep ("Text_Cost").GetComponent<Text> ());
				GameObject Bt_Buy = child.gameObject.FindDeep ("Bt_Buy");
				Bt_Buy.GetComponent<Image> ().enabled = true;
				uiButtons.Add (child.gameObject.name, Bt_Buy.GetComponent<Button> ());
				uiBt_Chara.Add (child.gameObject.name, child.gameObject.FindDeep ("Bt_Chara").GetComponent<Image> ());
				uiText_Title.Add (child.gameObject.name, child.gameObject.FindDeep ("Text_Title").GetComponent<Text> ());
				uiText_Dps.Add (child.gameObject.name, child.gameObject.FindDeep ("Text_Dps").GetComponent<Text> ());
			}
		}
		
		// チート画面表示検知用データ群を格納
		charaNum =new int[App.charaNum.Length];
		// charaNum caches the level last shown per character. Seeding it here and calling
		// UpdateCharaNum fills every row once, and index 0 sets App.touchPower.
		for (int i = 0; i < charaNum.Length; i++) {
			charaNum [i] = App.charaNum [i];
			UpdateCharaNum (i);
		}

		// プロダクトコインの時に呼ぶ
		UpdateUI ();
		isInited = true;
	}


	/// <summary>
	/// UIの更新
	/// </summary>
	private void UpdateUI ()
	{
		
		// 作成済みのパーティリストのPrefabをスキャン
		for (int i = 0; i < AutoProd.Count; i++) {
			// chara[i]の武器の値段取得
			double cost = 0;
			double cost_b = 0;
			// Rows are looked up as "AutoProd_"+i for each i below the row count. So rows must be
			// named AutoProd_0 to AutoProd_N-1, and App.chara and App.charaNum need at least that
			// many entries.
			double.TryParse (App.chara [i] [(int)CHARA_CSV.COST], out cost);
			double.TryParse (App.chara [i] [(int)CHARA_CSV.COST_GROWTH], out cost_b);
			
			// 次のLvでの値段を算出
			cost = Calc.CostChara (cost, App.charaNum [i], i);
			
			// 買う為のお金がなければ、UIButtonを無効にする。
			if (App.prod < cost) {
				uiButtons ["AutoProd_" + i].interactable = false;
			} else {
				uiButtons ["AutoProd_" + i].interactable = true;
			}
			
			// （通常キャラ）キャラを既に取得してる時は表示するように処理(StatsTableの最初のレベル調整して表示である処理なので、プレイ回数でUPを意識)
			if (App.charaNum [i] >= 1) {
				AutoProd ["AutoProd_" + i].SetActive (true);
			} else if(App.prod < cost/10) {
				// An unowned row stays hidden while prod is below a tenth of its cost; a cost of
				// 1000 with prod 150 already shows it.
				AutoProd ["AutoProd_" + i].SetActive (false);
			} else {
				AutoProd ["AutoProd_" + i].SetActive (true);
			}

			// UIを更新する必要があるなら値を更新し、UIも更新する。
			if (charaNum [i] != App.charaNum [i]) {
				charaNum [i] = App.charaNum [i];
				UpdateCharaNum (i);
			}
			  
			// UIを更新する毎回している処理
			if (!uiTexts ["AutoProd_" + i].enabled) {
				uiTexts ["AutoProd_" + i].enabled = true;
			}

			// 文字列に計算結果を格納し、表示。
			uiTexts ["AutoProd_" + i].text = App.FormatUnit (cost) + App.GetLang ("prod_unit");
		}
	}

	private void Update ()
	{
		if (!isInited) {
			return;
		}

		// UIをアップデート
		UpdateUI ();
	}

	// 各パーティUIとダメージ計算を更新
	private void UpdateCharaNum (int n)
	{
		App.isUpdatedCharaSpeed = false;

		// パーティ配列が0の時、タップダメージ計算の為に呼ばれる
		if (n == 0) {
			// Character 0 supplies tap damage instead of per-second damage, which is why its label
			// below reads touch power.
			App.touchPower = Calc.GetTapDamage (App.charaNum [0]);
		} else if (charaNum [n] > 0) {
			// 配列に入っているレベルが0以上なら(つまり、解放されていたら)
			// ダメージをダメージ計算クラスで割り出して格納
			// --- ここからDPS計算
			
			// chara配列2番目の数値を取得
			double cost_d = 0;
			double.TryParse (App.chara [n] [(int)CHARA_CSV.COST], out cost_d);
			
			// DPSを各キャラの配列に入っているレベルと自動パーティの攻撃倍率を考えて計算
			App.charaSpeed [n] = Calc.GetCharaDamage (n, charaNum [n], cost_d);
			App.isUpdatedCharaSpeed = false;
		}
		
		// evo is used 1-based below. It picks the icon file and the title, so n 2 with evo 1 loads
		// "Image/chara_icon/i03_1" and the first "|"-separated title.
		int evo = App.JudgeCharaEvo (n);

		// 各パーティのUIに表示データを更新
		uiBt_Chara ["AutoProd_" + n].sprite = Resources.Load<Sprite> (string.Format ("Image/chara_icon/i{0:D2}_{1}", n + 1, evo));
		uiBt_Chara ["AutoProd_" + n].color = new Color (1f, 1f, 1f, 1f);

		// 現在レベル
		string[] str_title = App.chara [n] [(int)CHARA_CSV.TITLE].Split ("|" [0]);
		long lv = App.charaNum [n];
		uiText_Title ["AutoProd_" + n].text = str_title [evo - 1] + " lv." + lv;

		if (n == 0) {
			uiText_Dps ["AutoProd_" + n].text = App.FormatDoubleUnit (App.touchPower) + App.GetLang ("touchpower");
		} else {
			uiText_Dps ["AutoProd_" + n].text = App.FormatDoubleUnit (App.charaSpeed [n]) + App.GetLang ("dps");
		}
	}

	/// <summary>
	/// ボタンが押された時のイベントを貰うインターフェイス.
	/// </summary>
	/// <param name="callFuncName">Button型の駒で、呼び出された関数名.</param>
	/// <param name="sender">Sender.</param>
	/// <param name="param">Parameter.</param>
	public void OnRecieve (string callFuncName, GameObject sender, string param)
	{
		Debug.Log ("OnRecieve :" + callFuncName);

		if (callFuncName == "OnBuy") {
			SoundManager.instance.Play ("se/ok.wav", false);

			// The tutorial step runs when the key is absent or equal to 2. Setting it to 3 makes
			// the step happen once.
			if (!PlayerPrefs.HasKey ("tutorial_first_partyview") || PlayerPrefs.GetInt ("tutorial_first_partyview") == 2) {
				PlayerPrefs.SetInt ("tutorial_first_partyview", 3);


				// 矢印表示
				ExecuteEvents.Execute<IRecieverMessage>(
					GameObject.Find ("Canvas"),
					null, (recieveTarget, y) => {
						recieveTarget.OnRecieve ("OnTutorialArrowViewClose", gameObject, "Img_Arrow_3");
					}
				);
			}

			// The clicked button sits two levels under its row, so a row named AutoProd_4 yields
			// partyNo 4.
			string[] nameParts = sender.transform.parent.parent.name.Split ("_" [0]);

			// クリックされたpartyNo.を数値に格納
			int partyNo = 0;
			int.TryParse (nameParts [1], out partyNo);
			// 格納されているレベルをcountに格納
			long cnt = App.charaNum [partyNo];
			// partyNoを参照して、キャラ作成時にstatesTableに入力した値を[][]配列に格納
			string[] item = App.chara [partyNo];

			// statesTableの上限レベルをmaxCharaに格納
			int maxChara = 0;
			int.TryParse (item[(int)CHARA_CSV.MAX_LEVEL], out maxChara);

			// A max level of -1 in the character data means no cap.
			if (maxChara == -1) {
				maxChara = int.MaxValue;
			}

			// スタータ捨ての為の処理。
			if (cnt >= -2 && cnt <= maxChara) {

				// Levels from -2 up to the cap are accepted, and a negative level is priced as
				// level 0.
				if (cnt < 0) {
					cnt = 0;
				}

				// costに初期価格、cost_bに上昇率を格納し、
				// costを使い、価格計算。
				double cost = 0;
				double cost_b = 0;
				double.TryParse (item [(int)CHARA_CSV.COST], out cost);
				double.TryParse (item [(int)CHARA_CSV.COST_GROWTH], out cost_b);
				cost = Calc.CostChara (cost, cnt, partyNo);

				// On success the level rises by one and the damage is recomputed at once. The row
				// labels refresh next frame, when UpdateUI sees the changed level.
				if (CostCheck (item, cost, 11)) {
					// レベルをインクリメントして
					App.charaNum [partyNo]++;
					// Charaダメージ
					double cost_d;
					double.TryParse (App.chara [partyNo] [(int)CHARA_CSV.COST], out cost_d);
					App.charaSpeed [partyNo] = Calc.GetCharaDamage (partyNo, App.charaNum [partyNo], cost_d);
					App.isUpdatedCharaSpeed = false;

					// パーティーを買ったチェックポイント通知
					ReviewManager.instance.CheckPoint_CharaBuy (partyNo, App.charaNum [partyNo]);
				}
			}
		}
	}

	// カスタムコスト用メソッド
	private bool CostCheck (string[] item, double cost, int getIndex)
	{
		// Both sides are floored, so prod 99.9 buys an item costing 99.2 because 99 >= 99. A
		// failed check only logs.
		if (Math.Floor (App.prod) >= Math.Floor (cost)) {
			App.SubProd (-cost);
			return true;
		}
		Debug.Log ("購入できませんでした." + App.prod + "/" + cost);
		return false;
	}
}
