/*
 * A static class holding one settable flag that needs no setup before use.
 */
using UnityEngine;

namespace VelriNex {
	//言語不要のゲームで言語データが無くても使うことの出来るものだけここに一時定義する
	//言語が必要な場合は必ずApp.csに定義すること
	public static class Global {
		public static bool isBackInterstitial = false; //バックボタンでインタースティシャル広告を表示するか
	}
}
