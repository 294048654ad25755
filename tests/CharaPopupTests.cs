// A party member's popup, opened from the party view.
using System;
using UnityEngine;
using UnityEngine.UI;
using VelriNex;
using Xunit;

public class CharaPopupTests
{
	/// <summary>
	/// Searches the open CharaView deeply for a Text by name; it throws if the popup is not open.
	/// </summary>
	static string TextOf(string name)
	{
		return GameObject.Find("CharaView").FindDeep(name).GetComponent<Text>().text;
	}

	static void OpenPopup(int member)
	{
		// Each party row is named AutoProd_ plus the member's index; two frames let the popup
		// build before it is looked up.
		Play.Run("tap AutoProd_" + member + "/Bt_Chara");
		Runtime.Frames(2);
		Assert.NotNull(GameObject.Find("CharaView"));
	}

	static void OpenParty()
	{
		Play.Run("tap Bt_Party");
		Play.Run("wait 2"); // a transition ad may cover the screen for a moment
		Play.Run("tap Bt_Close_TutorialView");
	}

	[Fact]
	public void HeroPopupShowsThePictureTitleWithLevelDetailAndTouchPower()
	{
		Play.ToGame();
		OpenParty();
		OpenPopup(0);
		Assert.Equal("chara_popup/1_1.png", GameObject.Find("Img_Chara").GetComponent<Image>().sprite.name);
		Assert.Equal("Hero lv.1", TextOf("Text_Title"));
		Assert.Equal("The young hero who climbs the tower. Tap the enemy to attack.", TextOf("Text_Detail"));
		Assert.Equal(App.FormatDoubleUnit(App.touchPower) + "Tap power", TextOf("Text_Param"));
		Play.NoErrors();
	}

	[Fact]
	public void MemberPopupShowsItsDpsAndSharesItsPicture()
	{
		Play.ToGame();
		// Up to 600 taps until prod reaches 50, so that member 1 can be bought below.
		for (int i = 0; i < 600 && App.prod < 50; i++) Play.Run("tap Bt_Bg");
		OpenParty();
		Play.Run("tap AutoProd_1/Bt_Buy");
		OpenPopup(1);
		Assert.Equal("chara_popup/2_1.png", GameObject.Find("Img_Chara").GetComponent<Image>().sprite.name);
		Assert.Equal("Swordsman lv.1", TextOf("Text_Title"));
		Assert.Equal(App.FormatDoubleUnit(App.charaSpeed[1]) + "DPS", TextOf("Text_Param"));
		Assert.NotEqual("0DPS", TextOf("Text_Param"));
		Play.Run("tap CharaView/Bt_Twitter");
		Assert.True(Play.Logged("new java.io.File(" + Play.dataPath + "/chara_popup/2_1.png)"));
		Assert.True(Play.Logged("Intent.setPackage(com.twitter.android)"));
	}
}
