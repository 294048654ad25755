// Stand-in for Unity's engine services the game calls: time, input, application, logging,
// PlayerPrefs (kept in a file in the data folder), Resources (registered prefabs, blank placeholder art), device info.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public const float frameTime = 1f / 30f;
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static float timeScale = 1f;
		public static float time { get; private set; }
		/// <summary>
		/// Every frame lasts a fixed 1/30 s times timeScale here (1/15 s at scale 2), while Unity
		/// measures the real frame time.
		/// </summary>
		public static float deltaTime { get { return frameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return frameTime; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		internal static void Advance() { time += deltaTime; }
	}

	public static class Input
	{
		static bool pressed, wasPressed, nextPressed;
		public static Vector3 mousePosition { get; private set; }

		// ホスト用：指の位置と押下状態（次のフレームから有効）
		public static void SetMouse(Vector3 position, bool down) { mousePosition = position; nextPressed = down; }
		internal static void Step() { wasPressed = pressed; pressed = nextPressed; }

		/// <summary>
		/// Only button 0 is tracked, and its state changes only at Step. Other buttons are always
		/// false here, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressed && !wasPressed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !pressed && wasPressed; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum SystemLanguage { English, Japanese, Korean, Chinese, French, German, Spanish, Unknown }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static int targetFrameRate;

		public static string persistentDataPath { get { Directory.CreateDirectory(Runtime.dataPath); return Runtime.dataPath; } }
		public static SystemLanguage systemLanguage { get { return Runtime.language; } }
		/// <summary>
		/// This stub always reports a local network, while Unity reports the device's actual
		/// connection.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string loadedLevelName { get { return Runtime.loadedLevel; } }

		public static void LoadLevel(string name) { Runtime.levelToLoad = name; }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); Runtime.quitRequested = true; }

		internal static void Log(string message, string trace, LogType type)
		{
			Runtime.log.WriteLine((type == LogType.Log ? string.Empty : type + ": ") + message);
			var handler = logMessageReceived;
			if (handler != null) handler(message, trace, type);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Application.Log(string.Empty + message, string.Empty, LogType.Log); }
		public static void LogWarning(object message) { Application.Log(string.Empty + message, string.Empty, LogType.Warning); }
		public static void LogError(object message) { Application.Log(string.Empty + message, string.Empty, LogType.Error); }
		public static void LogException(Exception e) { Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception); }
	}

	public static class Screen
	{
		public static int width { get { return Runtime.screenWidth; } }
		public static int height { get { return Runtime.screenHeight; } }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Runtime.deviceId; } }
		public static string operatingSystem { get { return "Android OS (stand-in)"; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount;
	}

	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)GC.GetTotalMemory(false); } }
		public static long GetMonoUsedSize() { return GC.GetTotalMemory(false); }
		public static long GetMonoHeapSize() { return Environment.WorkingSet; }
		public static long GetTotalAllocatedMemory() { return GC.GetTotalMemory(false); }
	}

	// 端末に保存される設定値。データフォルダの PlayerPrefs.txt に書く
	public static class PlayerPrefs
	{
		internal static string loadedPath;
		static Dictionary<string, string> values = new Dictionary<string, string>();

		static Dictionary<string, string> Values
		{
			get
			{
				var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (loadedPath == path) return values;
				loadedPath = path;
				values = File.Exists(path)
					? File.ReadAllLines(path).Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2)
						.ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
					: new Dictionary<string, string>();
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			string v; int i;
			return Values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static void SetString(string key, string value)
		{
			Values[key] = value;
			// Values[key] runs first, which sets loadedPath. The file is rewritten on every set
			// here, whereas Unity writes on PlayerPrefs.Save or at quit.
			File.WriteAllLines(loadedPath, values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
	}

	public class AsyncOperation : YieldInstruction { }

	// Resources：登録されたプレハブを返す。絵や音は無いので、パス名の空のプレースホルダ
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		static Object Load(string path, Type type)
		{
			Object o;
			var key = type.Name + ":" + path;
			if (cache.TryGetValue(key, out o)) return o;
			// Only GameObject paths need a registered builder. A blank Sprite, AudioClip or
			// Texture2D is made for any path, where Unity returns null if no such asset exists.
			if (type == typeof(GameObject))
			{
				Action build;
				if (!Runtime.prefabs.TryGetValue(path, out build)) return null;
				Runtime.buildingAsset++;
				try { o = Prefab(build); }
				finally { Runtime.buildingAsset--; }
			}
			else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else if (type == typeof(Texture2D)) o = new Texture2D(4, 4);
			else return null;
			o.name = path;
			cache[key] = o;
			return o;
		}

		// プレハブの組み立て：ビルダーが最初に作った GameObject が根
		static Object Prefab(Action build)
		{
			GameObject root = null;
			AssetCreated = go => { if (root == null) root = go; };
			try { build(); }
			finally { AssetCreated = null; }
			return root;
		}
		internal static Action<GameObject> AssetCreated;

		public static T[] LoadAll<T>(string path) where T : Object
		{
			// Unity returns every asset in the folder at path; here the result has at most the
			// single asset at path.
			var one = Load<T>(path);
			return one == null ? new T[0] : new[] { one };
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
