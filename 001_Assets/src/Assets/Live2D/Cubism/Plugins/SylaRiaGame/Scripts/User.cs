/*
 * Keeps the player's save data as a string-to-string table and moves it to and from savedata.txt
 * under persistentDataPath through Base64's read and write calls. Init must set confPath before
 * Load, Save or Clear are used. Values go in through SetData as their ToString text and come back
 * through typed GetData overloads, which yield 0, false or empty for missing or unparsable
 * entries.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace VelriNex {
	public static class User {

		private static Dictionary<string,string> savedata = new Dictionary<string, string>();

		public static int chip = 0;

		public static string confPath = string.Empty; //--ユーザデータパス

		public static string uid = string.Empty; //ユーザ固有UID
		public static string language = string.Empty; //ユーザ端末の言語設定

		public static string languageFile = string.Empty;
		public static string languageDir = string.Empty;

		public static void Init(){

			QualitySettings.vSyncCount = 0; //Vsyncのカウントを0にしてフレーム固定ではないようにしてFPSを上げる
			Application.targetFrameRate = 30; //30FPSに指定

			confPath = Application.persistentDataPath + "/" + "savedata.txt";

			chip = 0;
			uid = SystemInfo.deviceUniqueIdentifier;
			// The enum name, such as "Japanese", is what Server.SetBind matches against its
			// use_language list.
			language = Application.systemLanguage.ToString();

		}

		public static void Load(){

			// Each line is split on every comma and only column 1 is kept, so text after a second
			// comma is dropped. Blank keys are skipped, lines without a value are logged, and for
			// duplicate keys the first value wins.
			string data = Base64.ReadAllText (confPath);
			savedata = new Dictionary<string, string> ();
			string[] rec = data.Replace ("\r",string.Empty).Split (new char[] {'\n'});

			foreach (var r in rec) {
				string[] col = r.Split (new char[] {','});
				string key = col [0];
				if(key == string.Empty)continue;
				if (col.Length < 2) {
					Debug.Log ("Failed SetBind length:" + key);
					continue;
				}
				if (savedata.ContainsKey (key)) {
					Debug.Log ("Failed SetBind duplicate:" + key);
					continue;
				}else{
					savedata.Add (key,col[1]);
				}
			}


		}

		public static void Save(bool fromSaveDataCheck = false){
			
			// Writes only when called with fromSaveDataCheck or when the table holds a check_data
			// key. Otherwise nothing is written.
			bool isCheck = false;
			StringBuilder sb = new StringBuilder ();

			if (fromSaveDataCheck) {
				foreach (var pair in User.savedata) {
					sb.AppendLine (pair.Key + "," + pair.Value);
				}
				isCheck = true;
			} else {
				foreach (var pair in User.savedata) {
					if (pair.Key == "check_data")
						isCheck = true;
					sb.AppendLine (pair.Key + "," + pair.Value);
				}
			}

			if (isCheck)
				Base64.WriteAllText (confPath, sb.ToString ());
		}

		public static void Clear(){
			// Writes an empty file rather than deleting it, and leaves the in-memory table as it
			// is.
			Base64.WriteAllText (confPath, string.Empty);
		}

		public static void SetData<T>(string key,T val){
			// null stores an empty string, so a later numeric GetData reads it as 0.
			if (val == null) {
				savedata [key] = string.Empty;
			} else if (savedata.ContainsKey (key)) {
				savedata [key] = val.ToString ();
			} else {
				savedata.Add(key,val.ToString());
			}
		}

		public static bool IsUserData(string key){
			return savedata.ContainsKey (key);
		}

		/// <summary>
		/// TryParse sets dest to 0 when it fails, so a missing key and an unparsable value both
		/// give 0. The other numeric overloads work the same way.
		/// </summary>
		public static void GetData(string key,out double dest){
			if (savedata.ContainsKey (key)) {
				double.TryParse (savedata [key], out dest);
			} else {
				double.TryParse (string.Empty, out dest);
			}
		}

		public static void GetData(string key,out long dest){
			if (savedata.ContainsKey (key)) {
				long.TryParse (savedata [key],out dest);
			} else {
				long.TryParse (string.Empty, out dest);
			}
		}

		public static void GetData(string key,out int dest){
			if (savedata.ContainsKey (key)) {
				int.TryParse (savedata [key],out dest);
			} else {
				int.TryParse (string.Empty, out dest);
			}
		}

		public static void GetData(string key,out float dest){
			if (savedata.ContainsKey (key)) {
				float.TryParse (savedata [key],out dest);
			} else {
				float.TryParse (string.Empty, out dest);
			}
		}

		/// <summary>
		/// Only the exact text "True", as bool.ToString writes it, gives true.
		/// </summary>
		public static void GetData(string key,out bool dest){
			if (savedata.ContainsKey (key)) {
				//tryparse boolが見つからないエラーになる場合が調査中、その回避
				dest = (savedata [key] == "True");   
			} else {
				dest = false;
			}
		}

		public static void GetData(string key,out string dest){
			if (savedata.ContainsKey (key)) {
				dest = savedata [key];
			} else {
				dest = string.Empty;
			}
		}

		public static Dictionary<string,string> CheckData(){
			// Returns the live table itself, so changes made by the caller alter what Save writes.
			return savedata;
		}

		public static void Set(Dictionary<string,string> dic){
			// The caller's dictionary becomes the save table itself.
			savedata = dic;
		}

	}
}
