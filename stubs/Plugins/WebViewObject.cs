// Stand-in for the unity-webview plug-in's WebViewObject (a native web view over the game).
// Nothing is rendered and no page calls back: it keeps the view's visibility, margins and URL
// and logs them.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour {
	public bool visibility;
	public int marginLeft, marginTop, marginRight, marginBottom;
	public string url = string.Empty;

	public void Init(Action<string> cb, bool transparent) {
		Debug.Log("[WebView] Init " + name + " transparent:" + transparent);
	}

	public void SetVisibility(bool v) {
		visibility = v;
		Debug.Log("[WebView] " + name + " visible:" + v);
	}

	public void LoadURL(string url, string target) {
		this.url = url;
		Debug.Log("[WebView] " + name + " LoadURL " + url + " (" + target + ")");
	}

	public void SetMargins(int left, int top, int right, int bottom) {
		marginLeft = left;
		marginTop = top;
		marginRight = right;
		marginBottom = bottom;
		Debug.Log("[WebView] " + name + " margins " + left + "," + top + "," + right + "," + bottom);
	}
}
