/*
 * Drives the main battle screen. Start caches UI parts and the enemy's UtilAnimation components by
 * name. Update copies App's stage, currency, damage, HP and boss-timer values into the texts every
 * frame and picks which enemy animation runs. OnRecieve("OnUpdateEnemy") loads the new enemy's
 * sprite sequences and stage background. Both Update and OnUpdateEnemy index the animations
 * "Normal", "Damage" and "Destroy", so the Img_Enemy object needs components with those animName
 * values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using VelriNex;

public class MainView : MonoBehaviour, IRecieverMessage
{
	/// <summary>
	/// ボスキャラの画像表示用GameObject.
	/// </summary>
	private GameObject Img_Enemy;
	/// <summary>
	/// Background whose Image sprite is swapped to the current stage in OnUpdateEnemy.
	/// </summary>
	private GameObject Bt_Bg;

	/// <summary>
	/// 点滅処理用.
	/// </summary>
	private Dictionary<string, UtilAnimation> Img_Enemy_Anim;

	/// <summary>
	/// Ui text stage.
	/// </summary>
	private Text uiText_Stage;

	/// <summary>
	/// Ui text floor.
	/// </summary>
	private Text uiText_Floor;

	/// <summary>
	/// Ui text coin
	/// </summary>
	private Text uiText_Coin;

	/// <summary>
	/// Ui text tap damage
	/// </summary>
	private Text uiText_TapDamage;

	/// <summary>
	/// Ui text dps
	/// </summary>
	private Text uiText_Dps;

	/// <summary>
	/// Ui image gage
	/// </summary>
	private Image uiImg_Gage;

	/// <summary>
	/// Ui text HP
	/// </summary>
	private Text uiText_HP;

	/// <summary>
	/// Ui text boss timer
	/// </summary>
	private Image uiImg_BossTimer;
	private Text uiText_BossTimer;

	/// <summary>
	/// Container for the boss timer, shown only while App.enemyEvo is at least 1.
	/// </summary>
	private GameObject Root5;

	/// <summary>
	/// Only "OnUpdateEnemy" is acted on; other names are just logged.
	/// </summary>
	public void OnRecieve (string callFuncName, GameObject sender, string param)
	{
		Debug.Log ("OnRecieve :" + callFuncName);

		if (callFuncName == "OnUpdateEnemy") {
			OnUpdateEnemy ();
		}
	}

	// Use this for initialization
	void Start ()
	{
		Img_Enemy = transform.FindDeep ("Img_Enemy");

		Bt_Bg = transform.FindDeep ("Bt_Bg");

		// 処理切り替え用アニメー・ション
		UtilAnimation[] animations = Img_Enemy.GetComponents<UtilAnimation> ();

		Img_Enemy_Anim = new Dictionary<string, UtilAnimation>();
		for (int i = 0; i < animations.Length; i++) {
			// Animations are keyed by animName, so two components with the same name make Add
			// throw here.
			Img_Enemy_Anim.Add (animations [i].animName, animations [i]);
		}

		// UIText_Stage
		uiText_Stage = transform.FindDeep ("Text_Stage").GetComponent<Text> ();

		// UIText_Floor
		uiText_Floor = transform.FindDeep ("Text_Floor").GetComponent<Text> ();

		// UIText_Coin
		uiText_Coin = transform.FindDeep ("Text_Coin").GetComponent<Text> ();

		// UIText_TapDamage
		uiText_TapDamage = transform.FindDeep ("Text_TapDamage").GetComponent<Text> ();

		// uiText_Dps
		uiText_Dps = transform.FindDeep ("Text_Dps").GetComponent<Text> ();

		// UIImage_Gage
		uiImg_Gage = transform.FindDeep ("Img_Gage").GetComponent<Image> ();

		// UIText_HP
		uiText_HP = transform.FindDeep ("Text_HP").GetComponent<Text> ();

		Root5 = transform.FindDeep ("Root_5");

		// UIText_BossTimer
		uiText_BossTimer = Root5.transform.FindDeep ("Text_Timer").GetComponent<Text> ();
	}


	// Update is called once per frame
	void Update()
	{
		// The clear animation takes priority. While isClearAnim stays true, a tap does not switch
		// to Damage and isTouchClock stays set.
		if (App.isClearAnim) {
			Img_Enemy_Anim ["Normal"].isAnimating = false;
			Img_Enemy_Anim ["Damage"].isAnimating = false;
			Img_Enemy_Anim ["Destroy"].isAnimating = true;
		}else if (App.isTouchClock) {
			Img_Enemy_Anim ["Normal"].isAnimating = false;
			Img_Enemy_Anim ["Damage"].isAnimating = true;
			Img_Enemy_Anim ["Destroy"].isAnimating = false;
			// Clearing the flag makes each tap start the Damage animation once rather than every
			// frame.
			App.isTouchClock = false;
		} 


		// Lvesをステージに変更
		uiText_Stage.text = "Stage "+(App.loopcnt + 1);

		// Stageを表示
		if(App.loopcnt+1 >= App.stageMax){
			// The floor total is the stagedata row count minus one, so 11 rows give "x/10F". The
			// text is only shown once the loop count reaches stageMax.
			uiText_Floor.text = string.Empty + App.stage + "/" + (App.stagedata.GetLength(0)-1) + "F";
		} else {
			uiText_Floor.text = string.Empty;
		}
		// Prodを表示
		uiText_Coin.text = App.GetLang ("prod_name") + ":" + Environment.NewLine + App.FormatDoubleUnit (App.prod) +App.GetLang ("prod_unit");
		// TapClickごとのスピードを表示
		uiText_TapDamage.text =  App.GetLang ("touchpower") + ":" + Environment.NewLine + App.FormatDoubleUnit (App.touchPower);
		// 1秒当たりに与えるダメージを表示
		if (App.boostTimer > 0f) {
			// While the boost timer runs, the multiplier App.prodBoostSpeed is shown before the
			// per-second value.
			uiText_Dps.text = App.GetLang ("dps") + ":" + App.prodBoostSpeed + "倍中" + Environment.NewLine + App.FormatDoubleUnit (App.prodSpeed);
		}else{
			uiText_Dps.text = App.GetLang ("dps") + ":" + Environment.NewLine + App.FormatDoubleUnit (App.prodSpeed);
			App.GetLang ("touchpower");
		}
		
		// UIImage_Gage
		if (App.EnemyMAXHP < 1) {
			// A max HP below 1 shows a full gauge and keeps the ratio from dividing by it.
			// Otherwise HP below 1 shows empty, and 250 of 1000 fills a quarter.
			uiImg_Gage.fillAmount = 1;
		} else if (App.enemyHP < 1) {
			uiImg_Gage.fillAmount = 0;
		} else {
			uiImg_Gage.fillAmount = Mathf.Clamp01 ((float)(App.enemyHP / App.EnemyMAXHP));
		}

		// HPMAXを表示
		uiText_HP.text = string.Empty + App.FormatDoubleUnit (App.enemyHP) + "/" + App.FormatDoubleUnit (App.EnemyMAXHP);
		
		if (App.enemyEvo >= 1) {
			Root5.SetActive (true);
			// friendHP is shown as the remaining boss seconds with one decimal, so 12.34 shows
			// "12.3 Sec".
			uiText_BossTimer.text = string.Empty + App.friendHP.ToString ("0.0") + " Sec";
		} else {
			Root5.SetActive (false);
		}
	}

	private void OnUpdateEnemy ()
	{
		App.isTouchClock = false;

		// The stage id cycles through 1 to rows−1. With 11 stagedata rows and loopcnt 12, id = 12
		// % 10 + 1 = 3.
		int id = ((App.loopcnt) % (App.stagedata.GetLength (0) - 1)) + 1;

		// Sprite prefixes for three enemy forms; id 3 gives "Image/boss/chara3/3chara1", and each
		// frame appends _sequence_frame.
		string Enemy1 = "Image/boss/chara" + id + "/" + id + "chara" + 1;
		string Enemy2 = "Image/boss/chara" + id + "/" + id + "chara" + 3;
		string Enemy3 = "Image/boss/chara" + id + "/" + id + "chara" + 5;


		Img_Enemy.transform.localPosition = new Vector3 (App.enemyX, App.enemyY, 0);
		
		Debug.Log(App.enemyID);
		// enemyID 0–3, 4–6 and 7–10 pick the first, second and third prefix. Any other ID keeps
		// the previous commands and animation state.
		if (App.enemyID >= 0 && App.enemyID <= 3) {
			
			string[] commandInfo = {
				"interval,0.5",
				"sprite," + Enemy1 + "_1_1",
				"sprite," + Enemy1 + "_1_2",
				"sprite," + Enemy1 + "_1_3"
			};
			// The damage sequence ends with "change,Normal". The Normal sequence is started below,
			// so a new enemy begins in its idle loop.
			string[] commandInfo2 = {
				"interval,0.05",
				"sprite," + Enemy1 + "_2_1",
				"sprite," + Enemy1 + "_2_2",
				"sprite," + Enemy1 + "_2_3",
				"change,Normal"
			};
			string[] commandInfo3 = {
				"interval,0.2",
				"sprite," + Enemy1 + "_3_1",
				"sprite," + Enemy1 + "_3_2",
				"sprite," + Enemy1 + "_3_3"
			};
			Img_Enemy_Anim ["Normal"].command = commandInfo;
			Img_Enemy_Anim ["Damage"].command = commandInfo2;
			Img_Enemy_Anim ["Destroy"].command = commandInfo3;
			Img_Enemy_Anim ["Normal"].isAnimating = true;
			Img_Enemy_Anim ["Damage"].isAnimating = false;
			Img_Enemy_Anim ["Destroy"].isAnimating = false;
		} else if (App.enemyID >= 4 && App.enemyID <= 6) {
			
			string[] commandInfo = {
				"interval,1.0",
				"sprite," + Enemy2 + "_1_1",
				"sprite," + Enemy2 + "_1_2",
				"sprite," + Enemy2 + "_1_3"
			};
			string[] commandInfo2 = {
				"interval,0.05",
				"sprite," + Enemy2 + "_2_1",
				"sprite," + Enemy2 + "_2_2",
				"sprite," + Enemy2 + "_2_3",
				"change,Normal"
			};
			string[] commandInfo3 = {
				"interval,0.2",
				"sprite," + Enemy2 + "_3_1",
				"sprite," + Enemy2 + "_3_2",
				"sprite," + Enemy2 + "_3_3"
			};
			Img_Enemy_Anim ["Normal"].command = commandInfo;
			Img_Enemy_Anim ["Damage"].command = commandInfo2;
			Img_Enemy_Anim ["Destroy"].command = commandInfo3;
			Img_Enemy_Anim ["Normal"].isAnimating = true;
			Img_Enemy_Anim ["Damage"].isAnimating = false;
			Img_Enemy_Anim ["Destroy"].isAnimating = false;
		} else if (App.enemyID >= 7 && App.enemyID <= 10) {
			
			string[] commandInfo = {
				"interval,1.0",
				"sprite," + Enemy3 + "_1_1",
				"sprite," + Enemy3 + "_1_2",
				"sprite," + Enemy3 + "_1_3"
			};
			string[] commandInfo2 = {
				"interval,0.05",
				"sprite," + Enemy3 + "_2_1",
				"sprite," + Enemy3 + "_2_2",
				"sprite," + Enemy3 + "_2_3",
				"change,Normal"
			};
			string[] commandInfo3 = {
				"interval,0.2",
				"sprite," + Enemy3 + "_3_1",
				"sprite," + Enemy3 + "_3_2",
				"sprite," + Enemy3 + "_3_3"
			};
			Img_Enemy_Anim ["Normal"].command = commandInfo;
			Img_Enemy_Anim ["Damage"].command = commandInfo2;
			Img_Enemy_Anim ["Destroy"].command = commandInfo3;
			Img_Enemy_Anim ["Normal"].isAnimating = true;
			Img_Enemy_Anim ["Damage"].isAnimating = false;
			Img_Enemy_Anim ["Destroy"].isAnimating = false;
		}

		Img_Enemy.transform.localScale = new Vector3 (1f, 1f, 1f);

		Image BtImg = Bt_Bg.GetComponent<Image> ();
		// Stage 1's background is loaded from Resources; other stages go through Util.GetSprite,
		// so id 3 reads "stage/Stage03.png".
		if (id == 1) {
			BtImg.sprite = Resources.Load<Sprite> ("Image/stage/Stage01");
		} else {
			BtImg.sprite = Util.GetSprite (string.Format ("stage/Stage{0:D2}.png", id), Util.center, false);
		}
	}
}
