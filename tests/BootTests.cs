using System.IO;
using UnityEngine;
using VelriNex;
using Xunit;

public class BootTests
{
	[Fact]
	public void StartSceneLogsInLoadsEverythingAndShowsTheTitle()
	{
		Play.Boot();
		Assert.Equal("Title", Application.loadedLevelName);
		Assert.Equal("en", User.languageDir);
		Assert.NotEqual(string.Empty, ServerManager.instance.time);
		Assert.Equal(8, App.chara.Length);
		Assert.True(App.num.ContainsKey("tap_damage_base"));
		foreach (var dir in new[] { "bgm", "chara_popup", "se", "stage" })
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(Play.dataPath, dir)));
		Assert.True(File.Exists(Path.Combine(Play.dataPath, "en/en.txt")));
		Assert.True(ManagerManager.instance.isInitedAllManager);
		Assert.True(AdManager.instance.isInited);
		Play.NoErrors();
	}
}
