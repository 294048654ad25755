// The start: plays Unity's part for the game's scripts. It reads its settings, starts the game-server stand-in,
// points the game's Server URLs at it, builds the scenes (Scenes.cs), runs the frames and takes a player's
// commands on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using VelriNex;

public static class Program
{
	public static GameServer server;

	public static int Main(string[] args)
	{
		// Each line is split at its first '=' only, so values may contain '='. Lines without '='
		// are dropped, and a repeated key makes ToDictionary throw.
		var settings = File.ReadAllLines(args.Length > 0 ? args[0] : "host/settings.txt")
			.Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
		server = GameServer.Start(int.Parse(settings["server_port"]), settings["server_data"]);
		var dataPath = Path.GetFullPath(settings["data_folder"]);
		Directory.CreateDirectory(dataPath);
		using (var log = new StreamWriter(Path.Combine(dataPath, "player.log"), false) { AutoFlush = true })
		{
			Runtime.log = log;
			// The language must be spelled exactly like a SystemLanguage member; otherwise
			// Enum.Parse throws.
			Boot(server.Url, dataPath, (SystemLanguage)Enum.Parse(typeof(SystemLanguage), settings["language"]));
			System.Console.WriteLine(Run("show"));
			string line;
			// Runs until standard input ends or a quit command sets quitRequested. Each input line
			// is echoed with "> " before its result.
			while (!Runtime.quitRequested && (line = System.Console.ReadLine()) != null)
			{
				System.Console.WriteLine("> " + line);
				System.Console.WriteLine(Run(line));
			}
		}
		server.Stop();
		return 0;
	}

	// Unity が起動シーンを読み込むところから、タイトルが出るまで
	public static void Boot(string serverUrl, string dataPath, SystemLanguage language)
	{
		// Invariant culture keeps float parsing, such as in the wait command, the same on every
		// machine.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Runtime.Reset();
		Runtime.dataPath = dataPath;
		Runtime.language = language;
		Server.SERVER_ROOT = serverUrl;
		Server.AMS_UPLOAD = serverUrl + "/upload.php";
		Server.AMS_DOWNLOAD = serverUrl + "/download.php";
		Server.AMS_TIME = serverUrl + "/time.php";
		Server.AMS_TIMEFORMAT = serverUrl + "/time_format.php";
		// APP_ROOT has to be set before AMS_CHIP_API, because that URL is built from it.
		Server.APP_ROOT = serverUrl + "/" + Server.APP_ROOT_DIRECTORY;
		Server.AMS_CHIP_API = Server.APP_ROOT + "/chip_api_v3.php";
		Scenes.Register();
		Application.LoadLevel("Start");
		Runtime.RunUntil(() => Application.loadedLevelName == "Title", 120);
		// Thirty more frames, which is one second at the 30 frames per second that wait assumes.
		Runtime.Frames(30);
	}

	// プレイヤーと端末の操作
	public static string Run(string command)
	{
		// Splits into at most four words, so send's ARG keeps its spaces: "send A M hello world"
		// gives ARG "hello world".
		var words = command.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return string.Empty;
		switch (words[0])
		{
			case "tap": if (words.Length > 1) return Tap(words[1]); break;
			case "wait":
				float seconds;
				if (words.Length < 2 || !float.TryParse(words[1], out seconds)) break;
				// Seconds become frames at 30 per second, truncated: wait 0.5 runs 15 frames, and
				// wait 0.01 runs none.
				Runtime.Frames((int)(seconds * 30));
				return Show();
			case "yes":
			case "no":
				// Answer closes the oldest dialog first. On a Submit dialog, "no" still comes back
				// as true.
				if (DialogManager.instance.OpenDialogs.Count == 0) return "no dialog is open";
				DialogManager.instance.Answer(words[0] == "yes");
				Runtime.Frame();
				return Show();
			case "pause": Runtime.Pause(true); return "paused";
			case "resume":
				// resume 秒数：その間アプリを離れていたことにする
				long away = 0;
				// With no argument, away stays 0. Offsets add up over several resumes, so the
				// server clock never moves back.
				if (words.Length > 1 && !long.TryParse(words[1], out away)) break;
				server.clockOffset += away;
				Runtime.Pause(false);
				Runtime.Frames(60);
				return Show();
			case "send":
				if (words.Length < 3) break;
				var target = GameObject.Find(words[1]);
				if (target == null) return "no object " + words[1];
				if (words.Length > 3) target.SendMessage(words[2], words[3]);
				else target.SendMessage(words[2]);
				Runtime.Frame();
				return Show();
			case "show": return Show();
			case "quit": Runtime.quitRequested = true; return "bye";
		}
		// Reached by unknown commands and by every case that breaks on a missing or bad argument.
		return "commands: tap NAME | wait SECONDS | yes | no | pause | resume [SECONDS_AWAY] | send OBJECT METHOD [ARG] | show | quit";
	}

	// タッチ（当たり判定のあるもの）かボタンのクリック。NAME は 親/子 と書いてもよい
	static string Tap(string path)
	{
		var names = path.Split('/');
		var go = GameObject.Find(names[0]);
		// Each later part is looked for below the previous match. Once one part is missing, go
		// stays null for the rest of the path.
		foreach (var n in names.Skip(1)) go = go == null ? null : go.FindDeep(n);
		if (go == null) return "nothing named " + path + " on the screen";
		var collider = go.GetComponent<BoxCollider2D>();
		var button = go.GetComponent<Button>();
		// A collider takes precedence over a button. It is pressed as a mouse at the object's
		// screen point for one frame, released, and then given three frames to react.
		if (collider != null && collider.enabled)
		{
			var point = Camera.main.WorldToScreenPoint(go.transform.position);
			Input.SetMouse(point, true);
			Runtime.Frame();
			Input.SetMouse(point, false);
			Runtime.Frames(3);
		}
		else if (button != null && button.enabled && button.interactable)
		{
			// A button is clicked by invoking onClick directly, without going through Input.
			button.onClick.Invoke();
			Runtime.Frame();
		}
		else return path + " cannot be tapped now";
		return Show();
	}

	// 画面に出ているもの：文字、押せるボタン、開いているダイアログ
	public static string Show()
	{
		var sb = new StringBuilder("[" + Application.loadedLevelName + "]\n");
		foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != string.Empty))
			sb.AppendLine(t.name + ": " + t.text.Replace(Environment.NewLine, " "));
		// A button that is enabled but not interactable is listed in parentheses, for example
		// "(Bt_Buy)".
		var buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.enabled).Select(b => b.interactable ? b.name : "(" + b.name + ")");
		sb.AppendLine("buttons: " + string.Join(" ", buttons));
		// Images that belong to buttons are left out, and a repeated name is listed once.
		var images = UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.enabled && i.GetComponent<Button>() == null).Select(i => i.name);
		sb.AppendLine("images: " + string.Join(" ", images.Distinct()));
		if (DialogManager.instance != null)
			foreach (var d in DialogManager.instance.OpenDialogs)
				sb.AppendLine("dialog: " + (d.title + " " + d.message).Trim().Replace("\n", " ") + (d.kind == DialogManager.Kind.Select ? " [yes/no]" : " [yes]"));
		return sb.ToString().TrimEnd();
	}
}
