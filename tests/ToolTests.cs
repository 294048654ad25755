// Camera, debug tools, animations.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VelriNex;
using Xunit;

public class ToolTests
{
	// アニメーションの send を受け取るもの
	class Receiver : MonoBehaviour, IRecieverMessage
	{
		/// <summary>
		/// Each entry is the call name, the sender's name and the parameter, joined by spaces.
		/// </summary>
		public readonly List<string> got = new List<string>();
		public void OnRecieve(string callFuncName, GameObject sender, string param) { got.Add(callFuncName + " " + sender.name + " " + param); }
	}

	/// <summary>
	/// The camera rect as x, y, width and height, so it can be compared with an array.
	/// </summary>
	static float[] Rect(Camera camera) { return new[] { camera.rect.x, camera.rect.y, camera.rect.width, camera.rect.height }; }

	[Fact]
	public void TheCameraFillsA640x1136ScreenAndSceneTransMovesIt()
	{
		Play.Boot();
		// On the default 640x1136 screen the camera covers the whole screen.
		Assert.Equal(new[] { 0f, 0f, 1f, 1f }, Rect(Camera.main));
		var cameras = CameraUtility.instance;
		cameras.SceneTrans("HomeScene");
		cameras.SceneTrans("ShopScene");
		Assert.Equal("ShopScene", App.sceneName);
		Assert.Equal(new Vector3(1620, -2508, -15), Camera.main.transform.position);
		// BackTrans returns to the scene before ShopScene, and the camera moves back to that
		// scene's position.
		cameras.BackTrans();
		Assert.Equal("HomeScene", App.sceneName);
		Assert.Equal(new Vector3(320, -568, -15), Camera.main.transform.position);
	}

	[Fact]
	public void WiderScreensGetBarsAtTheSidesAndTallerOnesAboveAndBelow()
	{
		// The finally block restores 640x1136, so the tests that follow boot at the default size.
		try
		{
			Runtime.screenWidth = 768;
			Runtime.screenHeight = 1024;
			Play.Boot();
			// The 768x1024 screen is wider than 640:1136; the view width is 1024×640/1136 ≈ 577,
			// 577/768 ≈ 0.7512, and each side bar is (1 − 0.7512)/2 = 0.1244.
			Assert.Equal(new[] { 0.1244f, 0f, 0.7512f, 1f }, Rect(Camera.main).Select(v => (float)System.Math.Round(v, 4)));
			Runtime.screenWidth = 720;
			Runtime.screenHeight = 1440;
			Play.Boot();
			// On the 720x1440 screen the view height is 720×1136/640 = 1278, 1278/1440 = 0.8875,
			// and the bars are (1 − 0.8875)/2 ≈ 0.0563.
			Assert.Equal(new[] { 0f, 0.0563f, 1f, 0.8875f }, Rect(Camera.main).Select(v => (float)System.Math.Round(v, 4)));
		}
		finally
		{
			Runtime.screenWidth = 640;
			Runtime.screenHeight = 1136;
		}
	}

	[Fact]
	public void DebugToolsShowStatsThrowTheProjectileAndLayOutCopies()
	{
		Play.ToGame();
		var screen = Play.Run("wait 2.1");
		Assert.Contains("Text_Console: 30.000 FPS ave UsedMem:", screen);
		Assert.Contains("AllocRate:", screen);

		// Img_Row itself is gone and copies Img_Row_1 to Img_Row_3 sit 100 apart under Debug.
		Assert.Null(GameObject.Find("Img_Row"));
		var rows = Enumerable.Range(1, 3).Select(i => GameObject.Find("Img_Row_" + i).transform).ToArray();
		Assert.Equal(new[] { 0f, 100f, 200f }, rows.Select(r => r.localPosition.x));
		Assert.All(rows, r => Assert.Equal("Debug", r.parent.name));

		var sim = GameObject.Find("Thrower").GetComponent<ThrowSimulation>();
		// isSim starts the throw; after 4 s the projectile is mid-flight, and after 9 s it has
		// landed near (300, 0).
		sim.isSim = true;
		Play.Run("wait 4");
		Assert.InRange(sim.Projectile.localPosition.x, 140f, 160f);
		Assert.InRange(sim.Projectile.localPosition.y, 60f, 80f);
		Play.Run("wait 5");
		Assert.InRange(sim.Projectile.localPosition.x, 299f, 301.5f);
		Assert.InRange(sim.Projectile.localPosition.y, -1.5f, 1.5f);
	}

	[Fact]
	public void AnImageAnimationRunsItsCommandsInOrderThenChangesToTheNextAndIsDestroyed()
	{
		Play.Boot();
		var panel = new GameObject("Panel");
		var go = new GameObject("Img_Star");
		go.transform.SetParent(panel.transform, false);
		var image = go.AddComponent<Image>();
		var receiver = new GameObject("Receiver").AddComponent<Receiver>();
		var show = go.AddComponent<UtilAnimation>();
		show.animName = "Show";
		// The move acts on the parent Panel, whose position ends at (100, 50), and the send names
		// Panel as the sender; none,0.6 holds back the send.
		show.command = new[] { "sprite,Image/effect/star", "color,1,0,0,0.5", "fadein,0.1", "move,0,0,r100,r50,0.5", "none,0.6", "send,Receiver,OnArrived,star", "change,Hide" };
		var hide = go.AddComponent<UtilAnimation>();
		hide.animName = "Hide";
		hide.command = new[] { "fadeout,0.2", "destroy" };
		// Only Show starts here; Hide starts through change,Hide.
		show.isAnimating = true;

		// One command runs per frame at the start: first the sprite, then the color.
		Runtime.Frame();
		Assert.Equal("Image/effect/star", image.sprite.name);
		Runtime.Frame();
		Assert.Equal(new Color(1, 0, 0, 0.5f), image.color);
		Assert.True(Runtime.RunUntil(() => image.color.a >= 0.99f && image.color.g == 1, 1));
		Assert.True(Runtime.RunUntil(() => panel.transform.localPosition.x > 0, 1));
		// Nothing has been sent yet, because the send command comes after the move and the delay.
		Assert.Empty(receiver.got);
		Assert.True(Runtime.RunUntil(() => receiver.got.Count > 0, 2));
		Assert.Equal(new[] { "OnArrived Panel star" }, receiver.got);
		Assert.Equal(new Vector3(100, 50, 0), panel.transform.localPosition);
		Assert.True(Runtime.RunUntil(() => hide.isAnimating && !show.isAnimating && image.color.a < 0.9f, 1));
		// After destroy, the object compares equal to null through Unity's equality check.
		Assert.True(Runtime.RunUntil(() => go == null, 1));
	}

	[Fact]
	public void ATextAnimationWritesMovesSendsFadesAndIsDestroyed()
	{
		Play.Boot();
		var go = new GameObject("Text_Gold");
		go.transform.localPosition = new Vector3(10, 20, 0);
		var receiver = new GameObject("BattleMainController").AddComponent<Receiver>();
		var anim = go.AddComponent<UtilTextAnimation>();
		var text = go.GetComponent<Text>(); // 付けると要る Text も付く
		// The x stays at 10 while y ends 40 above its start, going from 20 to 60; the send names
		// no target and reaches BattleMainController.
		anim.command = new[] { "text,+100G", "color,1,1,0,1", "move,p,p,r0,r40,0.2", "send,OnShown,gold", "none,0.3", "fadeout,0.1", "destroy" };
		anim.isAnimating = true;

		Runtime.Frame();
		Assert.Equal("+100G", text.text);
		Runtime.Frame();
		Assert.Equal(new Color(1, 1, 0, 1), text.color);
		Runtime.Frame();
		// One frame into the move, y lies strictly between its start and its end.
		Assert.InRange(go.transform.localPosition.y, 20.1f, 59.9f);
		Assert.Equal(10f, go.transform.localPosition.x);
		Runtime.Frame();
		Assert.Equal(new[] { "OnShown Text_Gold gold" }, receiver.got);
		Assert.True(Runtime.RunUntil(() => text.color.a < 1, 1));
		Assert.Equal(new Vector3(10, 60, 0), go.transform.localPosition);
		Assert.True(Runtime.RunUntil(() => go == null, 1));
	}

	[Fact]
	public void ATapPlaysTheEnemysDamageFramesThenChangesBackToItsNormalFrames()
	{
		Play.ToGame();
		var enemy = GameObject.Find("Img_Enemy").GetComponent<Image>();
		var seen = new List<string>();
		Play.Run("tap Bt_Bg");
		for (int i = 0; i < 30; i++)
		{
			Runtime.Frame();
			// Keeps the last three characters, so a sprite named ...1chara1_2_1 gives 2_1.
			string name = enemy.sprite.name.Substring(enemy.sprite.name.Length - 3);
			// Only changes are recorded, so each frame name appears once per run.
			if (seen.LastOrDefault() != name) seen.Add(name);
		}
		// The normal frames shown before the tap takes effect are skipped, and the damage frames
		// come next.
		Assert.Equal(new[] { "2_1", "2_2", "2_3", "1_1" }, seen.SkipWhile(n => n.StartsWith("1_")));
	}
}
