/*
 * Waits for the end of the frame, reads the whole screen into an RGB texture, saves it as PNG,
 * frees the texture and reports success through the callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

// 画面を persistentDataPath/Img/src.png に書き出す
public class ScreenShotCamera : MonoBehaviour {
	public static ScreenShotCamera instance;

	private void Awake() {
		instance = this;
	}

	public void ScreenShot(Action<bool> callback) {
		StartCoroutine(Capture(callback));
	}

	private IEnumerator Capture(Action<bool> callback) {
		// ReadPixels needs the finished frame, which only exists after rendering ends.
		yield return new WaitForEndOfFrame();

		int w = Screen.width;
		int h = Screen.height;
		Texture2D tex = new Texture2D(w, h, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();
		File.WriteAllBytes(Application.persistentDataPath + "/Img/src.png", tex.EncodeToPNG());
		Destroy(tex);

		callback(true);
	}
}
