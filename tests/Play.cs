// Test helper: one game-server stand-in for the run, and a fresh device (data folder, id) for each boot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using VelriNex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared state for every test; the assembly attribute runs tests one at a time because they all
/// share this state and the game's statics.
/// </summary>
public static class Play
{
	public static readonly GameServer server;
	public static readonly string serverData;
	public static readonly List<string> log = new List<string>();
	public static string dataPath;

	static Play()
	{
		var dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "data", "spapp_gp"))) dir = Path.GetDirectoryName(dir);
		serverData = Path.Combine(dir, "data");
		// One server for the whole run; Boot and Restart use it unless given another.
		server = GameServer.Start(0, serverData);
		Program.server = server;
		Runtime.log = TextWriter.Null;
		// Plain messages are kept as they are and the rest get their type in front, such as
		// "Error: ", which NoErrors looks for.
		Application.logMessageReceived += (message, trace, type) => log.Add(type == LogType.Log ? message : type + ": " + message);
	}

	// 新しい端末で起動してタイトルまで
	public static void Boot(SystemLanguage language = SystemLanguage.English, GameServer from = null)
	{
		// A new temp folder and device id make each Boot a device seen for the first time.
		dataPath = Path.Combine(Path.GetTempPath(), "legendhero-test-" + Guid.NewGuid().ToString("N"));
		Runtime.deviceId = Guid.NewGuid().ToString("N");
		Restart(language, from);
	}

	// 同じ端末のまま再起動
	public static void Restart(SystemLanguage language = SystemLanguage.English, GameServer from = null)
	{
		log.Clear();
		// 新しいプロセスと同じに：ゲームとプラグインの static を既定値にしてから初期化子を走らせ直す
		// （= 0 や = null の初期化子はコンパイラが省くので、初期化子だけでは前の起動の値が残る）
		foreach (var type in new[] { typeof(App), typeof(DialogManager) }.SelectMany(t => t.Assembly.GetTypes()))
		{
			// Open generic types are skipped, as their static fields can't be set.
			if (type.ContainsGenericParameters) continue;
			foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			// Running the type initializer again restores the non-default initial values.
			if (type.TypeInitializer != null) type.TypeInitializer.Invoke(null, null);
		}
		Program.Boot((from ?? server).Url, dataPath, language);
	}

	// タイトルをタップしてゲーム画面へ
	public static void ToGame()
	{
		Boot();
		Run("tap Bt_Bg");
		Assert.True(Runtime.RunUntil(() => Application.loadedLevelName == "Main", 10));
		Runtime.Frames(2);
	}

	public static string Run(string command) { return Program.Run(command); }

	/// <summary>
	/// True when any log line contains the text anywhere in it.
	/// </summary>
	public static bool Logged(string part) { return log.Any(l => l.Contains(part)); }

	public static void NoErrors()
	{
		// LogType names the prefixes, so this catches logged exceptions and errors but not
		// warnings.
		Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
	}
}
