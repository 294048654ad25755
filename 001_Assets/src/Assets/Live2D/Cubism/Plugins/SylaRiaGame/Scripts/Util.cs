/*
 * Unity helpers for files, prefabs and sprites. Touch makes an empty file when one is missing, and
 * CreateIndicator and CreateGameObject instantiate prefabs from Resources. GetSprite loads image
 * files from persistentDataPath through ImageToSprite and caches each sprite by file name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace VelriNex {
	public static class Util {

		public static Texture2D tex;
		public static Vector2 center = new Vector2 (0.5f,0.5f); //アンカー中央

		public static double texAmountSize = 0; //画像の合計容量を調べる変数

		private static Dictionary<string,Sprite> sprites = new Dictionary<string, Sprite>();

		//ファイルがない場合新規作成
		public static void Touch(string path){
			if (!File.Exists (path)) {
				File.Create (path).Close(); //Closeしないとエラーになる
			}
		}
		//ゲームで使用するインジケータプレハブを生成して内部に保存
		public static GameObject CreateIndicator(){
			// Only one indicator exists at a time: the old one is destroyed before App.indicator
			// is replaced.
			if (App.indicator != null) {
				GameObject.Destroy (App.indicator);
			}
			App.indicator = GameObject.Instantiate( Resources.Load<GameObject> ("Prefab/Ad/AdMobIndicator"));
			App.indicator.name = "AdMobIndicator";
			return App.indicator;
		}

		public static GameObject CreateGameObject(string path,string name,Transform parent = null){
			var prefab = Resources.Load<GameObject> (path);
			// Logs and returns null when Resources finds no prefab at the path.
			if (prefab == null) {
				Debug.Log ("Not Found Prefab :" + path);
				return prefab;
			}
			GameObject go = GameObject.Instantiate (prefab);
			go.name = name;
			if (parent != null) {
				go.transform.SetParent (parent);
			}
			return go;
		}


		//バイト配列からスプライトに変換する
		public static Sprite ImageToSprite(byte[] bytes,Vector2 pivot){
			tex = new Texture2D(16,16,TextureFormat.ARGB32,false); //--中身はなくていい

			// LoadImage resizes the texture to the decoded image, so the Rect covers the whole
			// picture at 1 pixel per unit. Each call replaces the shared tex field.
			tex.LoadImage (bytes);
			tex.filterMode = FilterMode.Trilinear;
			return Sprite.Create ( tex, new Rect (0, 0, tex.width, tex.height), pivot, 1f );
		}

		//Sprite取得
		public static Sprite GetSprite(string file,Vector2 pivot,bool isOverWrite = false){

			string key = file;

			// A cached sprite is reused unless isOverWrite is set. A missing file returns null
			// even when an older sprite is cached.
			if (!isOverWrite && sprites.ContainsKey (key))
				return sprites [key];

			string path = Application.persistentDataPath + "/" + file;
            if (!File.Exists(path))
                return null;
			if (sprites.ContainsKey (key))
				sprites [key] = ImageToSprite (File.ReadAllBytes (path), pivot);
            else {
                sprites.Add(key, ImageToSprite(File.ReadAllBytes(path), pivot));
			    // The name is set only when the sprite is first added, not when it is overwritten.
			    sprites [key].name = file;
            }
            return sprites [key];
		}
	}
}
