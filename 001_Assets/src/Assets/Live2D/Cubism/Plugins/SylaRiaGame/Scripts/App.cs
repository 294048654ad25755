/*
 * Holds the game's shared state as static fields and the helpers that change it. The state covers
 * progress and stats, the current enemy and ally values, animation flags and the loaded data
 * tables. Init builds the config path and then calls User.Init. LoadFloorData reads the current
 * stage's row from stagedata and uses Calc and Server bind values to set up the next enemy, so
 * stagedata, num and Server's table must be filled before it runs. AddDamage and AddHurt report a
 * win or a loss, and GetLang returns stored text after Rep fills in its placeholders.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace VelriNex {
	public static class App {

		public static string name = "legendhero"; //サーバに登録されているアプリ名 --.teとは違う名称

		public static string confPath = string.Empty;
		public static string confFileName = "legendhero.txt";

		public static GameObject nowPopupObj;
		public static double enemyDamage = 0;
		public static string sceneName = "LoadingScene";

		public static string[][] chara;
		public static string[][] item;

		public static bool isTutorialShare = false;

		public static GameObject uiEventTouchObj;
		/// <summary>
		/// Rows of stage fields. LoadFloorData reads row stage - 1 and uses columns 3, 4 and 6 to
		/// 10, where "-" (or an empty string for 9 and 10) means the current value is kept.
		/// </summary>
		public static string[][] stagedata;

		/// <summary>
		/// Tuning values by key. Every Calc formula indexes this directly, so each key those
		/// formulas use must be present or the lookup throws KeyNotFoundException.
		/// </summary>
		public static Dictionary<string,float> num;

		public static readonly int charaNoEvoID = 3; //キャラの進化を行わないID（最後にしないと出っぱなしになる）
		public static readonly int charaEvoNumV1 = 50;
		public static readonly int charaEvoNumV2 = 100;

		public static bool[] isTutorial;

		public static GameObject nowWindowObj;

		public static int loadCompleteZIP = 0;

		public static string sharePath = string.Empty;

        //--ここから下シリアル化しないとダメ

        //ステージ
        public static long floor = 1;
		public static int stage = 1;
		public static int stageMax = 1;
		public static int loopcnt = 0;
		public static double prod = 0; //プロダクション..AndroidでName変数に引っかかる
		public static double ruikeiProd = 0; //累計プロダクションと累計タイム
		public static double highProd = 0; //最高生産力
		public static double prodSpeed = 0;
		public static double ruikeiDamage = 0; //累計ダメージ
		public static double highDamage = 0; //最高ダメージ
		public static double touchRuikeiDamage = 0; //タッチからの累計ダメージ

		public static string firstTimePlay = string.Empty;
		public static int enemyEncountCnt = 0;
		public static int winCnt = 0;
		public static int loseCnt = 0;

		//サーバから取得したMaxSPTimerの値を入れてそのStage時間が再生成される
		//スペシャルアタックのスピードがActiveSkillEffectで再生成時間になるので、ステージをLoadしないとゲッターで変更されない
		public static float boostTimer;
		public static float spAttackTimer = 180;

		public static int enemyEvo;
		public static float enemySize;
		public static double enemyHP = 100;
		public static double friendHP = 0; //敵の倒す時間を計測する時間にフェードアウトの機能を追加
		public static double enemyPower = 1; //インフレ用パラメータ
		public static int spAttackMax = 180;
		public static double EnemyMAXHP = 100;
		public static double FriendMAXHP = 0;

		public static bool isClearAnim = false; //クリアアニメーション
		public static bool isGameOverAnim = false; //ゲームオーバーアニメーション
		public static bool isStoryModeAnim = false;
		public static bool isEffectAnim = false; //タッチやその他諸々...
		public static bool isTouchAnim = false; //タッチ時の特別な演出
		public static bool isCoinGetAnim = false; //コイン獲得
		public static bool isNextStageAnim = false; //次のステージに行くアニメーション
		public static bool isRetryStageAnim = false; //同じステージに行くアニメーション
		public static bool isLoadingAnim = false; //ロード時
		public static bool isStageStartAnim = false; //ステージ開始時
		public static bool isTutorialPopupAnim = false; //チュートリアル

		public static int naviID;

		public static int selectPopupCharaID = 0;
		public static string selectPopupCharaMode = "walk";
	public static int selectPopupCharaType = 0;
		public static int selectPopupItemID = 0;
		public static int selectStoryID = 0;

		/// <summary>
		/// Counts per character number, indexes 0 to 19. JudgeCharaEvo compares entries against
		/// charaEvoNumV1 and charaEvoNumV2.
		/// </summary>
		public static int[] charaNum = new int[20];
		public static double[] charaSpeed = new double[20];
		public static bool isUpdatedCharaSpeed = false;

		public static long resumeTimer = 0;
		public static long oldResumeTimer = 0;

		public static bool isInputWait = false;

		//インジケータープレハブをインスタンスとして扱うことでenabledを操作できるようにする
		public static GameObject indicator = null;

		public static int tapCnt = 0;
		public static int touchID = 0;
		public static double touchPower = 1;
		public static bool isTouchClock = false;
		public static bool isTouchAble = false;
		public static Dictionary<int,string> tapUnlockList = new Dictionary<int, string> ();

		public static bool isNegativeFeedBack = false;

		//ブースト
		public static long stopFloor = 0;
		public static int spAttackID = 1;
		public static double prodBoostSpeed = 0;

		public static int enemyID = 0;
		public static double enemyGold = 0;
		public static int[] itemNum = new int[20];
		public static bool[] isAnnotation = new bool[20];

		public static int[] cntLookedStory = new int[10];

		public static int storyPage = 0;
		public static int StoryPageMAX = 1;

		public static bool isMesBoxClick = false;

		public static int backgroundID = 1;

		public static int BGM_ID = -1;

		public static int[] enemyIDs = new int[1];
		public static float enemyX = 0;
		public static float enemyY = 0;

		public static bool isDebug = false;
		public static bool isInit = false;
		public static bool isFinish = false;

		/// <summary>
		/// prod and the running total each change only when the result stays above zero, so prod 5
		/// with delta -8 stays 5. highProd then keeps the largest prod seen.
		/// </summary>
		public static void AddProd(double delta){

			if (prod + delta > 0) {
				prod += delta;
			}
			if( ruikeiProd + delta > 0 )
				ruikeiProd += delta;
			if (prod > highProd) {
				highProd = prod;
			}
		}

		//減算
		public static void SubProd(double delta){
			// Callers pass a negative delta to subtract. Unlike AddProd, the result is clamped at
			// 0, so prod 5 with delta -8 becomes 0.
			prod += delta;
			if (prod < 0) {
				prod = 0;
			}
		}


		//敵を倒したらtrueを返す
		public static bool AddDamage(double delta,bool isTouch){
			// Damage arrives as a negative delta on enemyHP, while both totals store its absolute
			// value. Any HP below 1 counts as a kill: for example, 100.5 HP with delta -100 leaves
			// 0.5, which is pinned to 0, adds to winCnt and returns true.
			bool eval = false;
			enemyHP += delta;
			//ダメージの絶対値を累計する
			ruikeiDamage += (delta < 0) ? -delta : delta;
			if (isTouch) {
				touchRuikeiDamage += (delta < 0) ? -delta : delta;
			}

			if (enemyHP < 1) {
				enemyHP = 0;
				winCnt++;
				eval = true;
			}
			return eval;
		}

		/// <summary>
		/// delta is negative for harm. At or below zero, stage 1 pins friendHP at 1 so that stage
		/// cannot be lost, while any other stage sets 0, counts a loss and returns true.
		/// </summary>
		public static bool AddHurt(double delta){
			friendHP += delta;
			bool eval = false;
			if (friendHP <= 0) {
				if (stage == 1) {
					friendHP = 1;
				}else{
					friendHP = 0;
					loseCnt++;
					eval = true;
				}


			}
			return eval;
		}

		//文字を置き換えるためのメソッド
		public static string Rep(string str){
			// Only the exact empty string returns early. %prod% goes through FormatDoubleUnit, so
			// 123456 becomes 12万3456, and %LANGUAGE% uses the folder that Server.SetBind picked.
			if (str == string.Empty)
				return string.Empty;

			str = str.Replace("%newline%",Environment.NewLine);
			str = str.Replace("%comma%",",");

			str = str.Replace ("%chip%", string.Empty + User.chip);
			str = str.Replace ("%prod%", string.Empty + FormatDoubleUnit(prod));
			str = str.Replace ("%LANGUAGE%", User.languageDir);

			return str;
		}
		//単位変換
		public static string[] unit = {
			string.Empty,//00
			"万",        //01
			"億",        //02
			"兆",        //03
			"京",        //04
			"垓",        //05
			"撃",        //06
			"滅",        //07
			"醒",        //08
			"狂",        //09
			"豪",        //10
			"皇",        //11
			"鬼",        //12
			"龍",        //13
			"羅",        //14
			"仙",        //15
			"聖",        //16
			"神",        //17
			"月",        //18
			"星",        //19
			"獄",        //20
			"天",        //21
			"宙",        //22
			"幻",        //23
			"?",         //24
		};

		public static string[] stringSet = {
			"0","1","2","3","4",
			"5","6","7","8","9",
		};

		public static string charSet = "0123456789";

		/// <summary>
		/// Matches an optional sign, then digits with at most one decimal point and at least one
		/// digit after it, then an optional exponent. For example "-1.5e3" and ".5" match, but "5."
		/// does not.
		/// </summary>
		public static string floatingpointCheckPattern = @"^[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?$";

		//単位　ここから下関数
		public static string FormatUnit(double x,bool isFloatingPoint = false){

			// Divides by 10000 until the whole part is under 10000 and counts the steps to pick
			// the unit: 123456789 reaches 1.23456789 after two steps and prints 1 with unit[2].
			// With no steps the plain number is printed, and 25 or more steps fall back to
			// scientific notation of the original value.
			double v = x;
			int cnt = 0;
			while (Math.Floor (x) >= 10000) {
				x /= 10000;
				cnt++;
			}

			if (cnt == 0) {
				if (isFloatingPoint) {
					return x.ToString ("0.0");
				}else{
					return x.ToString ("0");
				}
			} else if( cnt >= unit.Length){
				return v.ToString("E");
			} else {
				return Math.Floor (x).ToString () + unit [cnt];
			}

		}

		public static string FormatDoubleUnit(double x,bool isFloatingPoint = false){

			double v = x;
			int cnt = 0;
			while (Math.Floor (x) >= 10000) {
				x /= 10000;
				cnt++;
			}

			if (cnt == 0) {
				if (isFloatingPoint) {
					return x.ToString ("0.0");
				}else{
					return x.ToString ("0");
				}
			} else if( cnt >= unit.Length){
				return v.ToString("E");
			} else {
				double a = Math.Floor (x);
				// b holds the four digits the floor dropped, so 123456789 gives a = 1 and b =
				// 2345, printed as a with unit[2] followed by b with unit[1].
				double b = Math.Floor (x*10000 - a*10000);

				return a+unit[cnt]+b+unit[cnt-1];
			}
		}
		//単位　ここまで上関数

		public static int JudgeCharaEvo(int n){
			//0ならLv進化なし 1ならノーマル進化 2ならアイドル進化--新規キャラクタではここに追加する
			int eval = 1;
			if (charaNum [n] >= charaEvoNumV2) {
				eval = 1;
			} else if (charaNum [n] >= charaEvoNumV1) {
				eval = 1;
			}
			return eval;
		}

		public static void LoadFloorData(){

			// The stage must be between 1 and the number of stagedata rows, because the row index
			// is stage - 1.
			enemyEncountCnt++;

			isStageStartAnim = true;

			//背景メーカー仕様
			string[] fields = stagedata [App.stage - 1];

			//--背景初期化
			if (fields[3] != "-") {
				// int.TryParse writes 0 on failure, so a non-numeric entry sets background 0
				// instead of keeping the old one.
				int.TryParse (fields [3], out backgroundID);
			}
			if( fields[4] != "-" ){
				SoundManager.instance.Play(fields[4],true,false);
			}

			if( fields[6] != "-" ){
				// Only the loop where loopcnt + 1 reaches stageMax uses the enemy named in the
				// row. Earlier loops get a random enemy.
				if (loopcnt + 1 >= stageMax) {
					//通常の敵
					enemyID = 0;
					int.TryParse (fields [6], out enemyID);
					EnemyMAXHP = Calc.GetEnemyHP (floor);
					// GetEnemyGold makes its own GetEnemyHP call with a fresh random roll, so gold
					// follows a separate draw, not this EnemyMAXHP.
					enemyGold = Calc.GetEnemyGold (floor);
					enemyHP = EnemyMAXHP;
					enemyEvo = 0;
					enemySize = 1;
					// enemyEvo and enemySize are preset to 0 and 1, but a failed parse still
					// overwrites them with 0.
					int.TryParse (fields [7], out enemyEvo);
					float.TryParse (fields [8], out enemySize);
				} else {
					//お札モンスター
					float[] sizeList = new float[]{ 0.5f, 0.66f, 1 };
					// Random.Range with int bounds excludes the top, so enemyID is 3 or 6.
					enemyID = UnityEngine.Random.Range (1, 3) * 3;

					EnemyMAXHP = Calc.GetEnemyHP (floor);
					enemyGold = Calc.GetEnemyGold (floor);
					enemyHP = EnemyMAXHP;
					enemyEvo = 0;
					enemySize = sizeList [UnityEngine.Random.Range (0, 2)];
				}
			}

			// boss_timer from the server sets the ally's starting value. A missing or non-numeric
			// entry falls back to 30.
			if (!double.TryParse (Server.GetBind ("boss_timer"), out FriendMAXHP)) {
				FriendMAXHP = 30;
			}
			//ボス演出
			if (fields [9] != string.Empty) {
				float.TryParse(fields [9],out enemyX);
			}
			if (fields [10] != string.Empty) {
				float.TryParse (fields [10], out enemyY);
			}
			// friendHP is refilled last so it starts from the FriendMAXHP just read.
			friendHP = FriendMAXHP;

		}

		//アプリの初期化処理
		public static void Init(){

			// The file at this path is deleted if it exists. User.Init then sets the frame rate,
			// save path, device id and language, and Server.SetBind later reads that language.
			confPath = Application.persistentDataPath+"/"+confFileName;
			//SDK Ver.4.0.xで問題発生時にここでファイルを削除するように変更
			if (File.Exists (confPath)) {
				File.Delete (confPath);
			}
			Util.texAmountSize = 0; //--テクスチャサイズをリセット

			User.Init ();
		}

		//言語テーブル用
		private static Dictionary<string,string> lang = new Dictionary<string, string> ();

		/// <summary>
		/// Adds a new key or overwrites an existing one, so a repeated key keeps its last value.
		/// </summary>
		public static void UpdateLang(string key,string val){
			if (lang.ContainsKey (key)) {
				lang [key] = val;
			} else {
				lang.Add (key, val);
			}
		}

		/// <summary>
		/// Text passes through Rep on every read, so %prod% and %chip% show current values. An
		/// unknown key is logged and returns an empty string.
		/// </summary>
		public static string GetLang(string key){
			if (lang.ContainsKey (key)) {
				return Rep (lang [key]);
			}
			Debug.Log ("Failed Get Lang:" + key);
			return string.Empty;
		}
	}
}
