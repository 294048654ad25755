/*
 * Holds server-provided settings as a key-to-string table and counts how often each key is read.
 * SetBind parses the config text, gives each key a zero count and picks the language file and
 * folder that match User.language, so User.Init must have run first. GetBind returns values and
 * updates the counts, and KeyCheck logs them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace VelriNex {
	public static class Server {

		public static Dictionary<string,string> bind;

		public static Dictionary<string,int> useKeyCheck;

        public static string SERVER_ROOT = "https://game-server.example/spapp_gp";
        public static string AMS_UPLOAD = "https://game-server.example/spapp_gp/upload.php";
        public static string AMS_DOWNLOAD = "https://game-server.example/spapp_gp/download.php";
        public static string AMS_TIME = "https://game-server.example/spapp_gp/time.php";
        public static string AMS_TIMEFORMAT = "https://game-server.example/spapp_gp/time_format.php";
        
		public static string APP_ROOT_DIRECTORY = "legendhero";
		/// <summary>
		/// APP_ROOT_DIRECTORY is declared above, so static initialization sets it before these two
		/// concatenate it.
		/// </summary>
		public static string APP_ROOT = "https://game-server.example/spapp_gp/"+APP_ROOT_DIRECTORY;
        public static string AMS_CHIP_API = "https://game-server.example/spapp_gp/" + APP_ROOT_DIRECTORY + "/chip_api_v3.php";

		public static void SetBind(string conf){
			bind = new Dictionary<string, string> ();
			useKeyCheck = new Dictionary<string, int> ();
			// Each call starts fresh tables. Only column 1 of each line is kept, blank keys are
			// skipped, short lines are logged, and duplicate keys keep their first value.
			string[] rec = conf.Replace ("\r",string.Empty).Split (new char[] {'\n'});

			foreach (var r in rec) {
				string[] col = r.Split (new char[] {','});
				string key = col [0];
				if(key == string.Empty)continue;
				if (col.Length < 2) {
					Debug.Log ("Failed SetBind length:" + key);
					continue;
				}
				if (bind.ContainsKey (key)) {
					Debug.Log ("Failed SetBind duplicate:" + key);
					continue;
				}else{
					// A backslash in a value becomes a line break.
					bind.Add(key,col[1].Replace("\\",System.Environment.NewLine));
					useKeyCheck.Add (key,0);
				}
			}

			//マルチ言語はここで検出して選択した言語のファイル名のみ記録する
			string[] langSplitList = bind ["use_language"].Split( new char[]{'|'} ); //デバイスに設定してある言語
			// use_language, language_file and language_dir must all exist, with their |-separated
			// entries in matching order.
			string[] langFilesSplitList = bind ["language_file"].Split (new char[]{ '|' } ); //アセットバンドルにして用意したファイル
			string[] langDirSplitList = bind ["language_dir"].Split (new char[]{ '|' } ); //画像の場合に使用するパス

			int langFileCheckCnt = 0;
			// Finds the position of User.language in the list: with "Japanese|English" and
			// English, the index is 1. No match falls back to index 0.
			for (langFileCheckCnt = 0; langFileCheckCnt < langSplitList.Length; langFileCheckCnt++) {
				if (User.language == langSplitList [langFileCheckCnt]) {
					break;
				}
			}
			if (langFileCheckCnt == langSplitList.Length) {
				langFileCheckCnt = 0;
			}

			User.languageFile = langFilesSplitList [langFileCheckCnt];
			User.languageDir = langDirSplitList [langFileCheckCnt];
		}

		public static string GetBind(string key, int n = 0){
			// Called before SetBind, this creates empty tables and returns an empty string.
			if (bind == null) {
				bind = new Dictionary<string,string> ();
				useKeyCheck = new Dictionary<string, int> ();
				Debug.Log ("初期化される前に GetBindが呼び出されました");
				return string.Empty;
			}

			if (bind.ContainsKey (key)) {
				useKeyCheck [key]++; //キーが呼び出された数をチェックする
				return bind [key];
			}
			// A missing key is recorded as -99999 so KeyCheck shows it apart from keys read zero
			// or more times.
			useKeyCheck[key] = -99999;
			return string.Empty;
		}

		//キーが何回呼び出されているか
		public static void KeyCheck(){
			StringBuilder stb = new StringBuilder ();
			foreach (var pair in useKeyCheck) {
				stb.AppendLine (pair.Key + "," + pair.Value);
			}
			Debug.Log (stb.ToString());
		}
	}
}
