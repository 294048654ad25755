// The start's stand-in for Unity's scene and prefab files: it builds the objects, names and components the
// game's scripts look up. Art is a blank placeholder.
using UnityEngine;
using UnityEngine.UI;
using VelriNex;

public static class Scenes
{
	public const string GameScene = "Main";

	/// <summary>
	/// Program.Boot calls this before the first LoadLevel. Scene builders are keyed by scene name,
	/// and prefab builders by resource path.
	/// </summary>
	public static void Register()
	{
		Runtime.RegisterScene("Start", BuildStart);
		Runtime.RegisterScene("Title", BuildTitle);
		Runtime.RegisterScene("Loading", BuildLoading);
		Runtime.RegisterScene(GameScene, BuildMain);

		Runtime.RegisterPrefab("Prefab/ManagerManager/SubCamera", () => Add<Camera>(Obj("SubCamera")));
		Runtime.RegisterPrefab("Prefab/ManagerManager/CoverManager", () =>
		{
			var cover = Obj("CoverManager");
			// IndicatorManager's indicator is the Indicator image created under the cover object.
			Add<IndicatorManager>(cover).indicator = Img("Indicator", cover).gameObject;
		});
		Runtime.RegisterPrefab("Prefab/ManagerManager/AMoAdIndicator", () =>
		{
			var ind = Obj("AMoAdIndicator");
			Add<BoxCollider2D>(Add<Button>(Img("Img_Filter", ind).gameObject).gameObject);
			// The close button calls the AD_AMoAdManager singleton, so that manager has to exist
			// by the time the button is pressed.
			Add<Button>(Img("Bt_Close", ind).gameObject).onClick.AddListener(() => AD_AMoAdManager.ins.HideWebviewInterstitial());
		});
		// These prefabs have no parent, so each build gives a new root object.
		Runtime.RegisterPrefab("Prefab/DamageDispNum", () => Add<DamageDispNum>(Label("DamageDispNum", null).gameObject));
		Runtime.RegisterPrefab("Prefab/GameMain/MainView/Img_Tap", () => Img("Img_Tap", null));
		Runtime.RegisterPrefab("Prefab/GameMain/MainView/Img_Tishibuki", () => Img("Img_Tishibuki", null));
		Runtime.RegisterPrefab("Prefab/Ad/AdMobIndicator", () => Img("AdMobIndicator", null));
	}

	static void BuildStart()
	{
		var cam = Obj("Main Camera");
		// Camera.main finds this camera by the MainCamera tag, and Program.Tap uses Camera.main to
		// turn world positions into screen points.
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		Add<Camera>(cam);
		Add<ManagerManager>(Obj("ManagerManager"));
		Add<ReviewManager>(Obj("ReviewManager"));
		var start = Obj("StartController");
		Add<StartController>(start);
		// StartController and BackGroundManager share one object.
		Add<BackGroundManager>(start);
		Add<StartBehaviour>(Obj("StartBehaviour"));
		Add<IDManager>(Obj("IDManager"));
		Add<DownloadManager>(Obj("DownloadManager"));
		Add<ZipDownloader>(Obj("ZipDownloader"));
		Add<SoundManager>(Obj("SoundManager"));
		Add<UserDataManager>(Obj("UserDataManager"));
		// CheatCheck lives on an object named SystemManager, not on one named after the component.
		Add<CheatCheck>(Obj("SystemManager"));
		var ads = Obj("AdNetworks");
		Add<TapjoyLib>(ads);
		Add<AD_IGAWorks>(ads);
		Add<CARewardManager>(ads);
		Add<AdstirVideoReward>(ads);
		// Only the ad-network object is kept across scene loads here. The other Start objects last
		// only if their own scripts call DontDestroyOnLoad, as AdManager does.
		Object.DontDestroyOnLoad(ads);
	}

	static void BuildTitle()
	{
		var root = Obj("TitleController");
		var bg = Img("Bt_Bg", root).gameObject;
		// A collider the size of the game screen on Bt_Bg catches a tap anywhere, and its
		// MessageSender targets the TitleController root.
		Add<BoxCollider2D>(bg).size = new Vector2(CameraUtility.gameScreenWidth, CameraUtility.gameScreenHeight);
		Add<MessageSender>(bg).target = root;
		Add<TitleView>(root).uiImage_Tap = Img("Img_Tap", root);
		Add<TitleModel>(root);
		Add<TitleController>(root);
	}

	static void BuildLoading()
	{
		var root = Obj("LoadingView");
		Label("Text_Mes", root);
		Label("Text_Progress", root);
		// Nine heart images, named Img_Heart_1 to Img_Heart_9, under LoadingView.
		for (int i = 1; i <= 9; i++) Img("Img_Heart_" + i, root);
		Add<LoadingView>(root);
	}

	static void BuildMain()
	{
		var templates = Obj("Templates");
		// Templates stays inactive, so the coin and party-member originals under it never show;
		// only their copies do.
		templates.SetActive(false);
		var canvas = Obj("Canvas");

		// メイン画面（GR より先に Start する）
		var main = Obj("MainView", canvas);
		var bg = Img("Bt_Bg", main).gameObject;
		Add<BoxCollider2D>(bg).size = new Vector2(CameraUtility.gameScreenWidth, CameraUtility.gameScreenHeight);
		// The background's MessageSender targets the canvas with OnTapDamage.
		Send(bg, canvas, "OnTapDamage");
		var enemy = Img("Img_Enemy", main);
		enemy.sprite = Resources.Load<Sprite>("Image/boss/chara1/1chara1_1_1");
		// Three UtilAnimation components on one enemy object, one each for Normal, Damage and
		// Destroy.
		foreach (var anim in new[] { "Normal", "Damage", "Destroy" }) Add<UtilAnimation>(enemy.gameObject).animName = anim;
		foreach (var t in new[] { "Text_Stage", "Text_Floor", "Text_Coin", "Text_TapDamage", "Text_Dps", "Text_HP" }) Label(t, main);
		Img("Img_Gage", main);
		// Text_Timer sits one level deeper, under Root_5.
		Label("Text_Timer", Obj("Root_5", main));
		Obj("Effect_Tap", main);
		Obj("Effect_Tishibuki", main);
		Add<DamageDisp>(Obj("DamageDisp", main));
		var coin = Img("Coin", templates).gameObject;
		Add<EffectGold>(coin);
		var gold = Add<UtilPrefabPool>(Obj("Effect_Gold", main));
		// count is left at 0, so Start makes no coins and each coin is created on first demand. GR
		// is given the same pool.
		gold.prefab = coin;
		Button("Bt_Party", main, canvas, "OnOpenView", "PartyView");
		Button("Bt_Item", main, canvas, "OnOpenView", "ItemView");
		Button("Bt_Status", main, canvas, "OnOpenView", "StatusView");
		Button("Bt_Share", main, canvas, "OnOpenView", "ShareView");
		Button("Bt_NextStage", main, canvas, "OnNextStage");
		Button("Bt_BackStage", main, canvas, "OnBackStage");
		Add<MainView>(main);

		Add<MainController>(canvas);
		// MainController and GR share the canvas, which is the target of most buttons here.
		Add<GR>(canvas).Effect_Gold = gold;

		// パーティ：メンバー1人分のひな形を8つ並べる
		var party = View("PartyView", canvas);
		var member = Obj("AutoProd", templates);
		foreach (var t in new[] { "Text_Label", "Text_Cost", "Text_Title", "Text_Dps" }) Label(t, member);
		Button("Bt_Chara", member, canvas, "OnOpenView", "CharaView");
		// Bt_Buy sits under a Root child and sends to PartyView, while Bt_Chara sends to the
		// canvas.
		Button("Bt_Buy", Obj("Root", member), party, "OnBuy");
		var pool = Add<UtilPrefabPool>(party);
		pool.prefab = member;
		pool.count = 8;
		// The copies are named AutoProd_0 to AutoProd_7.
		pool.nameFormat = "AutoProd_{0}";
		Add<PartyView>(party);

		var item = View("ItemView", canvas);
		// Bt_Boost both opens BoostView and carries ItemBoost.
		Add<ItemBoost>(Button("Bt_Boost", item, canvas, "OnOpenView", "BoostView").gameObject);
		Button("Bt_IAB", item, canvas, "OnOpenView", "IABView");
		Button("Bt_Free", item, canvas, "OnOpenView", "FreeView");
		Button("Bt_ShopShare", item, canvas, "OnOpenView", "ShopShareView");
		Button("Bt_ShopReview", item, canvas, "OnOpenView", "ShopReviewView");

		var iab = View("IABView", canvas);
		Label("Text_Title", iab);
		var iabView = Add<IABView>(iab);
		// IABView's Buy1 to Buy3 get the wall buttons, and each one sends Wall to IABView itself.
		iabView.Buy1 = Wall("Bt_Buy_1", iab);
		iabView.Buy2 = Wall("Bt_Buy_2", iab);
		iabView.Buy3 = Wall("Bt_Buy_3", iab);

		var free = View("FreeView", canvas);
		Label("Text_Title", free);
		var freeView = Add<FreeView>(free);
		freeView.Free1 = Wall("Bt_Free_1", free);
		freeView.Free2 = Wall("Bt_Free_2", free);
		freeView.Free3 = Wall("Bt_Free_3", free);
		freeView.Free4 = Wall("Bt_Free_4", free);
		freeView.Free5 = Wall("Bt_Free_5", free);

		var boost = View("BoostView", canvas);
		for (int i = 1; i <= 4; i++)
		{
			// Each of Bt_Free_1 to Bt_Free_4 sends OnBoostBuy to BoostView and holds Text_In and
			// Text_Out labels.
			var b = Button("Bt_Free_" + i, boost, boost, "OnBoostBuy").gameObject;
			Label("Text_In", b);
			Label("Text_Out", b);
		}
		Label("Text_Title", boost);
		Label("Text_Detail", boost);
		Add<BoostView>(boost);

		var shopShare = SharePanel("ShopShareView", canvas);
		// ShopShareView and ShareView are built the same way, each with a ShareView component and
		// its own Text_Share.
		Add<ShareView>(shopShare).uiText = Label("Text_Share", shopShare);
		var review = View("ReviewView", canvas);
		Add<ReviewView>(review).uiText = Label("Text_Review", review);
		Button("Bt_Review", review, review, "OnReview");
		// StatusView is only a closable view with one label and no view script.
		Label("Text_Status", View("StatusView", canvas));

		var chara = SharePanel("CharaView", canvas);
		Add<ImageSetterAfterLoading>(Img("Img_Chara", chara).gameObject);
		foreach (var t in new[] { "Text_Title", "Text_Detail", "Text_Param" }) Label(t, chara);
		Add<CharaPopupView>(chara);

		var share = SharePanel("ShareView", canvas);
		Add<ShareView>(share).uiText = Label("Text_Share", share);

		var tutorial = View("TutorialView", canvas);
		Label("Text_Title", tutorial);
		var arrows = Obj("TutorialArrowView", canvas);
		// TutorialArrowView is made with Obj rather than View, so it starts inactive with no close
		// button.
		arrows.SetActive(false);
		for (int i = 1; i <= 3; i++) Img("Img_Arrow_" + i, arrows);

		// デバッグ用の道具
		var debug = Obj("Debug");
		// Console here is the component type of that name, not System.Console; this file has no
		// using System.
		Add<Console>(Label("Text_Console", debug).gameObject);
		var thrower = Obj("Thrower", debug);
		var sim = Add<ThrowSimulation>(thrower);
		sim.Projectile = Obj("Projectile", debug).transform;
		sim.Target = Obj("Target", debug).transform;
		// Target starts 300 units to the right of Debug's origin.
		sim.Target.localPosition = new Vector3(300, 0, 0);
		var tool = Add<ToolOnHierachy>(Obj("RowTool", debug));
		tool.targetObj = Img("Img_Row", debug).gameObject;
		tool.objName = "Img_Row_{0}";
		tool.loopCnt = 3;
		tool.dx = 100;
	}

	// 閉じるボタン付きの画面（シーンでは閉じた状態）
	static GameObject View(string name, GameObject canvas)
	{
		var view = Obj(name, canvas);
		view.SetActive(false);
		Button("Bt_Close_" + name, view, canvas, "OnBackView");
		return view;
	}

	static GameObject SharePanel(string name, GameObject canvas)
	{
		// Twitter and Facebook buttons send to the panel itself, not to the canvas.
		var view = View(name, canvas);
		Button("Bt_Twitter", view, view, "OnTwitter");
		Button("Bt_Facebook", view, view, "OnFacebook");
		return view;
	}

	static GameObject Wall(string name, GameObject view)
	{
		// A wall button sends Wall to its own view and holds a Text child.
		var b = Button(name, view, view, "Wall").gameObject;
		Label("Text", b);
		return b;
	}

	public static GameObject Obj(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		// worldPositionStays false keeps the local transform as created instead of changing it to
		// hold the world position.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		return go;
	}

	static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

	static Text Label(string name, GameObject parent) { return Add<Text>(Obj(name, parent)); }

	static Image Img(string name, GameObject parent) { return Add<Image>(Obj(name, parent)); }

	// ボタン：押すと MessageSender が target の OnRecieve に送る
	static Button Button(string name, GameObject parent, GameObject target, string func, string param = "")
	{
		var go = Img(name, parent).gameObject;
		var sender = Send(go, target, func);
		sender.param = param;
		var button = Add<Button>(go);
		// The button's onClick calls the sender's OnTouch, so Program.Tap's onClick.Invoke reaches
		// the same sender that a touch would.
		button.onClick.AddListener(sender.OnTouch);
		return button;
	}

	static MessageSender Send(GameObject go, GameObject target, string func)
	{
		var sender = Add<MessageSender>(go);
		sender.target = target;
		sender.callFuncName = func;
		return sender;
	}
}
