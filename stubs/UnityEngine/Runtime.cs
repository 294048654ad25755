// Stand-in for Unity's player loop: scenes built by registered builders, Awake/OnEnable/Start/Update,
// coroutines, Invoke, end-of-frame Destroy and level loading. The host (the start) drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Runtime
	{
		// 設定（ホストが起動時に決める）
		public static string dataPath = Path.Combine(Path.GetTempPath(), "unity-data");
		public static SystemLanguage language = SystemLanguage.English;
		public static string deviceId = "device-0001";
		public static int screenWidth = 640, screenHeight = 1136;
		public static TextWriter log = Console.Out;
		public static bool quitRequested;
		public static int frameCount;

		internal static int buildingAsset, deferDepth;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Tuple<MonoBehaviour, string, float>> invokes = new List<Tuple<MonoBehaviour, string, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Action> prefabs = new Dictionary<string, Action>();
		internal static string levelToLoad, loadedLevel = string.Empty;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		public static void RegisterPrefab(string path, Action build) { prefabs[path] = build; }

		internal static IEnumerable<GameObject> SceneObjects() { return objects.ToArray(); }

		internal static void Register(GameObject go)
		{
			if (!go.isAsset) objects.Add(go);
		}

		// ホスト用：1フレーム進める
		public static void Frame()
		{
			frameCount++;
			Input.Step();
			foreach (var b in behaviours.ToArray())
			{
				if (!Live(b) || b.started) continue;
				b.started = true;
				object routine;
				TryCall(b, "Start", new object[0], out routine);
				if (routine is IEnumerator) StartCoroutine(b, (IEnumerator)routine);
			}
			// Update is the only per-frame message sent; LateUpdate, FixedUpdate and Unity's other
			// per-frame messages are never called by this loop.
			foreach (var b in behaviours.ToArray())
				if (Live(b) && b.started) Call(b, "Update", new object[0]);
			foreach (var c in coroutines.ToArray())
			{
				var www = c.wait as WWW;
				if (www != null) www.Wait();
			}
			RunCoroutines(false);
			foreach (var i in invokes.ToArray())
			{
				if (Time.time < i.Item3) continue;
				invokes.Remove(i);
				// A method that cannot be found is skipped silently here, whereas Unity logs that
				// the Invoke couldn't be called.
				if (i.Item1) Call(i.Item1, i.Item2, new object[0]);
			}
			RunCoroutines(true);
			foreach (var d in destroyQueue.ToArray())
			{
				if (Time.time < d.Value) continue;
				destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
			if (levelToLoad != null) LoadLevelNow();
			Time.Advance();
		}

		public static void Frames(int n) { for (int i = 0; i < n && !quitRequested; i++) Frame(); }

		// 条件が満たされるまで（ゲーム時間で最大 seconds 秒）フレームを進める
		public static bool RunUntil(Func<bool> condition, float seconds)
		{
			for (int i = 0; i < seconds * 30 && !quitRequested; i++)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		// 端末がアプリを中断・再開した
		public static void Pause(bool paused)
		{
			foreach (var b in behaviours.ToArray())
				if (!b.destroyed && b.awoken && b.go.activeInHierarchy) Call(b, "OnApplicationPause", new object[] { paused });
		}

		// 全オブジェクトを破棄して最初の状態に戻す
		public static void Reset()
		{
			foreach (var go in objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); pending.Clear(); coroutines.Clear();
			destroyQueue.Clear(); invokes.Clear();
			Resources.cache.Clear();
			PlayerPrefs.loadedPath = null;
			levelToLoad = null; loadedLevel = string.Empty;
			quitRequested = false;
			Time.timeScale = 1f;
		}

		static void LoadLevelNow()
		{
			var name = levelToLoad;
			levelToLoad = null;
			foreach (var go in objects.Where(g => g.transform.parent == null && !g.keep).ToArray()) DestroyNow(go);
			loadedLevel = name;
			Action build;
			if (!scenes.TryGetValue(name, out build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded"); return; }
			// No OnLevelWasLoaded message is sent after the new scene is built, though Unity sends
			// it to scripts once a level has loaded.
			Defer(build);
		}

		// シーン読み込みや Instantiate の間は Awake を遅らせる（フィールドが設定された後に呼ばれるように）
		internal static void Defer(Action build)
		{
			deferDepth++;
			try { build(); }
			finally { deferDepth--; }
			if (deferDepth > 0) return;
			var list = pending.ToArray();
			pending.Clear();
			foreach (var b in list) UpdateState(b);
		}

		static bool Live(MonoBehaviour b) { return !b.destroyed && b.awoken && b.enabled && b.go.activeInHierarchy; }

		internal static Component AddComponent(GameObject go, Type type)
		{
			// 必要なコンポーネントが無ければ先に付ける
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(r.type) == null) AddComponent(go, r.type);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			foreach (var f in Fields(type))
			{
				if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) != null) continue;
				if (f.FieldType == typeof(string)) f.SetValue(c, string.Empty);
				else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
			}
			go.components.Add(c);
			var b = c as MonoBehaviour;
			if (b != null && !go.isAsset)
			{
				behaviours.Add(b);
				if (deferDepth > 0) pending.Add(b); else UpdateState(b);
			}
			return c;
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly) yield return f;
		}

		internal static void Refresh(GameObject go)
		{
			if (go.isAsset || deferDepth > 0) return;
			foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) UpdateState(b);
			foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
		}

		internal static void Refresh(Behaviour b)
		{
			var m = b as MonoBehaviour;
			if (m != null && !m.go.isAsset && deferDepth == 0) UpdateState(m);
		}

		static void UpdateState(MonoBehaviour b)
		{
			if (b.destroyed) return;
			bool active = b.go.activeInHierarchy;
			if (active && !b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake", new object[0]);
			}
			bool on = active && b.enabled && b.awoken;
			if (on && !b.enableCalled) { b.enableCalled = true; Call(b, "OnEnable", new object[0]); }
			else if (!on && b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable", new object[0]); }
			if (!active) coroutines.RemoveAll(c => c.owner == b);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj) destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void DestroyNow(Object obj)
		{
			if (!obj) return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) DestroyComponent(c);
				go.destroyed = true;
				go.transform.SetParent(null);
				objects.Remove(go);
				return;
			}
			var comp = obj as Component;
			if (comp == null) { obj.destroyed = true; return; }
			// A Transform is removed like any other component here, while Unity refuses to destroy
			// a Transform and logs an error.
			DestroyComponent(comp);
			comp.go.components.Remove(comp);
		}

		static void DestroyComponent(Component c)
		{
			var b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable", new object[0]); }
				if (b.awoken) Call(b, "OnDestroy", new object[0]);
				behaviours.Remove(b);
				coroutines.RemoveAll(co => co.owner == b);
			}
			c.destroyed = true;
		}

		// Instantiate：階層ごと複製し、階層内を指す参照は複製先に付け替える
		internal static Object Instantiate(Object original)
		{
			var srcRoot = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = null;
			Defer(() =>
			{
				clone = CloneTree(srcRoot, null, map);
				clone.name = srcRoot.name + "(Clone)";
				foreach (var pair in map.ToArray())
				{
					if (!(pair.Key is Component) || pair.Key is Transform) continue;
					// Every field that is not readonly is copied, private and non-serialized ones
					// included, whereas Unity's Instantiate copies only serialized fields and
					// leaves the others at their initial values.
					foreach (var f in Fields(pair.Key.GetType())) f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
				}
			});
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag };
			go.active = src.active;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localScale = src.transform.localScale;
			((RectTransform)go.transform).sizeDelta = ((RectTransform)src.transform).sizeDelta;
			foreach (var c in src.components.Where(c => !(c is Transform)).ToArray()) map[c] = AddComponent(go, c.GetType());
			foreach (var child in src.transform.children.ToArray()) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object mapped;
			var obj = value as Object;
			if (obj != null) return map.TryGetValue(obj, out mapped) ? mapped : value;
			var arr = value as Array;
			if (arr != null && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
			{
				var copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			var ev = value as Events.UnityEvent;
			if (ev != null)
			{
				var copy = (Events.UnityEvent)Activator.CreateInstance(ev.GetType());
				foreach (var l in ev.listeners) copy.AddListener((Events.UnityAction)Remap(l, map));
				return copy;
			}
			var d = value as Delegate;
			if (d != null && d.Target is Object && map.TryGetValue((Object)d.Target, out mapped))
				return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
			return value;
		}

		// コルーチン
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			// No check is made that the owner's object is active, so the routine starts and runs
			// its first step even on an inactive object, whereas Unity refuses to start it and
			// logs an error.
			var co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed) { coroutines.Remove(co); co.done = true; continue; }
				if (!coroutines.Contains(co) || co.endOfFrame != endOfFrame) continue;
				if (!endOfFrame && co.lastFrame == frameCount) continue;
				if (Ready(co)) Step(co);
			}
		}

		static bool Ready(Coroutine co)
		{
			var w = co.wait;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).done;
			// Any other yielded value, an AsyncOperation included, counts as ready and resumes on
			// the next frame, while Unity waits until such an operation is done.
			return true;
		}

		static void Step(Coroutine co)
		{
			co.lastFrame = frameCount;
			co.wait = null;
			co.endOfFrame = false;
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; coroutines.Remove(co); return; }
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				co.done = true;
				coroutines.Remove(co);
				return;
			}
			var cur = co.routine.Current;
			if (cur is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)cur).seconds;
			if (cur is WaitForEndOfFrame) co.endOfFrame = true;
			else if (cur is IEnumerator) co.wait = StartCoroutine(co.owner, (IEnumerator)cur);
			else co.wait = cur;
		}

		internal static void Invoke(MonoBehaviour b, string method, float time)
		{
			invokes.Add(Tuple.Create(b, method, Time.time + time));
		}

		// メッセージ呼び出し（Awake, Start, Update, SendMessage …）
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static bool Call(MonoBehaviour b, string name, object[] args)
		{
			object result;
			return TryCall(b, name, args, out result);
		}

		static bool TryCall(MonoBehaviour b, string name, object[] args, out object result)
		{
			result = null;
			var type = b.GetType();
			var key = type.FullName + ":" + name + ":" + args.Length;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
				methods[key] = m;
			}
			if (m == null) return false;
			try { result = m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float resumeAt;
		internal bool done, endOfFrame;
		internal int lastFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
