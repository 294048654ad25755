/*
 * Reports when the title data is ready through isInited, which TitleController polls. Start waits
 * for ServerManager to exist and then for the server to be initialized, and Init sets the flag one
 * frame later. The download callbacks are set up in Awake and cleared in OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;


public class TitleModel : MonoBehaviour {

	public static string TITLE_MODEL_URL = "http://game-server.example/spapp_gp/cardapp/Model/TitleModel.php";

	public bool isInited = false;
	
	private System.Action<string> OnDownloadSuccess;
	private System.Action<string> OnDownloadFailed;

	void Awake() {
		
		OnDownloadSuccess = delegate(string res) {
			// The response is split at the first '|' only, so "ok|{...}" gives the JSON text
			// "{...}" as elements[1].
			string [] elements = res.Split ("|".ToCharArray(),2);
			Dictionary<string, object> items = Json.Deserialize(elements[1]) as Dictionary<string, object>;
			
			isInited =  true;
		};
		
		OnDownloadFailed = delegate(string res) {
			// 失敗時
		};
	}
	
	
	IEnumerator Start() {	
		isInited = false;
		
		while (ServerManager.instance == null) {
			yield return new WaitForSeconds(0.1f);
		}
		while (ServerManager.instance.isServerInited==false) {
			yield return new WaitForSeconds(0.1f);
		}

		yield return StartCoroutine(Init());
	}
	
	void OnDisable() {
		OnDownloadSuccess = null;
		OnDownloadFailed = null;
	}
	
	void DownloadGameData() {
	}

	IEnumerator Init() {
		yield return null;
		isInited = true;
	}
}
