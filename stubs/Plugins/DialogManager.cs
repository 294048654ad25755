// Stand-in for the native OS dialog plug-in (DialogManager). Nothing is drawn: each dialog is
// printed and stays open in OpenDialogs until the host answers it with Answer(yes), which closes
// the oldest open dialog and calls its callback.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class DialogManager : MonoBehaviour {
	public enum Kind { Submit, Select }

	public class Dialog {
		public readonly Kind kind;
		public readonly string title;
		public readonly string message;
		internal readonly Action<bool> callback;

		internal Dialog(Kind kind, string title, string message, Action<bool> callback) {
			this.kind = kind;
			this.title = title;
			this.message = message;
			this.callback = callback;
		}
	}

	public static DialogManager instance = null;

	private string yesLabel = "YES", noLabel = "NO", closeLabel = "CLOSE";
	private readonly List<Dialog> openDialogs = new List<Dialog>();

	public ReadOnlyCollection<Dialog> OpenDialogs {
		get { return openDialogs.AsReadOnly(); }
	}

	private void Awake() {
		instance = this;
	}

	public void SetLabel(string decide, string cancel, string close) {
		yesLabel = decide;
		noLabel = cancel;
		closeLabel = close;
	}

	public void ShowSubmitDialog(string title, string msg, Action<bool> callback) {
		Open(Kind.Submit, title, msg, callback);
	}

	public void ShowSubmitDialog(string msg, Action<bool> callback) {
		Open(Kind.Submit, string.Empty, msg, callback);
	}

	public void ShowSelectDialog(string title, string msg, Action<bool> callback) {
		Open(Kind.Select, title, msg, callback);
	}

	public void ShowSelectDialog(string msg, Action<bool> callback) {
		Open(Kind.Select, string.Empty, msg, callback);
	}

	// ホスト用: いちばん古いダイアログに答える (Submit のボタンは 1 つなので常に true)
	public void Answer(bool yes) {
		Dialog d = openDialogs[0];
		openDialogs.RemoveAt(0);
		bool res = d.kind == Kind.Submit || yes;
		Debug.Log("[Dialog] answered " + (d.kind == Kind.Submit ? closeLabel : (res ? yesLabel : noLabel)));
		d.callback(res);
	}

	private void Open(Kind kind, string title, string msg, Action<bool> callback) {
		openDialogs.Add(new Dialog(kind, title, msg, callback));
		string buttons = kind == Kind.Submit ? "[" + closeLabel + "]" : "[" + yesLabel + "] [" + noLabel + "]";
		Debug.Log("[Dialog] " + (title.Length > 0 ? title + "\n" : string.Empty) + msg + "\n" + buttons);
	}
}
