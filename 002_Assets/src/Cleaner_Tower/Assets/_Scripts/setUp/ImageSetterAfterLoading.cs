/*
 * Load starts a coroutine that checks once per frame for persistentDataPath/<path>.png. As soon as
 * the file exists, it sets this object's Image sprite from Util.GetSprite, centre-pivoted.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using VelriNex;

// ダウンロードされた persistentDataPath/<path>.png をこのImageに設定する
public class ImageSetterAfterLoading : MonoBehaviour {
	public string path;

	public void Load(){
		StartCoroutine (SetSprite (path));
	}

	//ファイルができるまで待つ
	private IEnumerator SetSprite(string file){
		while (!File.Exists (Application.persistentDataPath + "/" + file + ".png")) {
			yield return null;
		}
		GetComponent<Image> ().sprite = Util.GetSprite (file + ".png", Util.center);
	}
}
