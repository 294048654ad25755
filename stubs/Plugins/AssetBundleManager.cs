// Stand-in for Unity's AssetBundleManager (AssetBundles namespace). The engine's bundle format is
// not read: a bundle is a zip of PNGs at <url><bundle>.zip on the game server, downloaded with WWW
// (listed in m_DownloadingWWWs meanwhile) and unzipped with System.IO.Compression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace AssetBundles {
	public abstract class AssetBundleLoadOperation : IEnumerator {
		public virtual object Current { get { return null; } }
		public bool MoveNext() { return !IsDone(); }
		public void Reset() { }
		public abstract bool IsDone();
	}

	// 読み込むマニフェストはないので、すぐに終わる
	public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation {
		public override bool IsDone() { return true; }
	}

	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
		private readonly string bundleName;
		private readonly string assetName;
		private readonly bool all;
		private readonly WWW www;
		private bool done;
		private UnityEngine.Object asset;
		private readonly List<UnityEngine.Object> assets = new List<UnityEngine.Object>();

		internal AssetBundleLoadAssetOperation(string bundleName, string assetName, bool all, WWW www) {
			this.bundleName = bundleName;
			this.assetName = assetName;
			this.all = all;
			this.www = www;
		}

		// ダウンロード中はその WWW を待つ
		public override object Current { get { return www; } }

		public override bool IsDone() {
			if(done) return true;
			if(!www.isDone) return false;
			done = true;
			// Removing the finished request lets a later load of the same bundle download it
			// again; this stub never caches a loaded bundle.
			AssetBundleManager.m_DownloadingWWWs.Remove(bundleName);
			if(!string.IsNullOrEmpty(www.error)) {
				Debug.LogError("[AssetBundle] " + bundleName + ": " + www.error);
				return true;
			}
			using(var zip = new ZipArchive(new MemoryStream(www.bytes), ZipArchiveMode.Read)) {
				foreach(var entry in zip.Entries) {
					if(!entry.FullName.EndsWith(".png")) continue;
					string name = entry.FullName.Substring(0, entry.FullName.Length - ".png".Length);
					if(all) {
						Texture2D tex = ReadTexture(entry);
						Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
						sprite.name = name;
						assets.Add(sprite);
					} else if(name == assetName) {
						asset = ReadTexture(entry);
					}
				}
			}
			Debug.Log("[AssetBundle] " + bundleName + " loaded " + (all ? assets.Count + " sprites" : assetName));
			return true;
		}

		public T GetAsset<T>() where T : UnityEngine.Object {
			return asset as T;
		}

		public T[] GetAssetAll<T>() where T : UnityEngine.Object {
			return assets.OfType<T>().ToArray();
		}

		private static Texture2D ReadTexture(ZipArchiveEntry entry) {
			var bytes = new MemoryStream();
			using(var s = entry.Open()) s.CopyTo(bytes);
			var tex = new Texture2D(2, 2);
			tex.LoadImage(bytes.ToArray());
			return tex;
		}
	}

	public static class AssetBundleManager {
		public static Dictionary<string, WWW> m_DownloadingWWWs = new Dictionary<string, WWW>();
		private static string baseDownloadingURL = string.Empty;

		public static void SetSourceAssetBundleURL(string absolutePath) {
			baseDownloadingURL = absolutePath;
		}

		public static AssetBundleLoadManifestOperation Initialize() {
			Debug.Log("[AssetBundle] source " + baseDownloadingURL);
			return new AssetBundleLoadManifestOperation();
		}

		/// <summary>
		/// The type argument is ignored here, unlike the real manager, which loads the asset as
		/// that type. The stub gives a Texture2D for a PNG entry whose name matches, and null
		/// otherwise.
		/// </summary>
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type) {
			return new AssetBundleLoadAssetOperation(assetBundleName, assetName, false, Download(assetBundleName));
		}

		public static AssetBundleLoadAssetOperation LoadAssetAllAsync(string assetBundleName, string assetName, Type type) {
			return new AssetBundleLoadAssetOperation(assetBundleName, assetName, true, Download(assetBundleName));
		}

		// 同じバンドルをダウンロード中ならその WWW を使う
		private static WWW Download(string assetBundleName) {
			WWW www;
			if(!m_DownloadingWWWs.TryGetValue(assetBundleName, out www)) {
				string url = baseDownloadingURL + assetBundleName + ".zip";
				Debug.Log("[AssetBundle] download " + url);
				www = new WWW(url);
				m_DownloadingWWWs.Add(assetBundleName, www);
			}
			return www;
		}
	}
}
