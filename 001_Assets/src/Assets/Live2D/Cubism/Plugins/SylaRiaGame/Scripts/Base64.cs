/*
 * Stores text in a file as Base64 of its UTF-8 bytes. WriteAllText encodes the whole string, and
 * ReadAllText decodes the whole file back.
 */
using System;
using System.IO;
using System.Text;

namespace VelriNex {
	//テキストをBase64(UTF-8)にしてファイルに読み書きする
	public static class Base64 {

		//ファイルがない場合は空文字
		public static string ReadAllText(string path){
			Util.Touch (path);
			// Convert.FromBase64String throws a FormatException if the file holds anything other
			// than valid Base64, such as plain text.
			return Encoding.UTF8.GetString (Convert.FromBase64String (File.ReadAllText (path)));
		}

		public static void WriteAllText(string path,string text){
			File.WriteAllText (path, Convert.ToBase64String (Encoding.UTF8.GetBytes (text)));
		}
	}
}
