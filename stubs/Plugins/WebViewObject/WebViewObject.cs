// Stands in for gree unity-webview's WebViewObject (2016-17, 6-argument Init): no browser; it logs, and reports each URL as loaded.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public delegate void Callback(string msg);

	static readonly List<WebViewObject> views = new List<WebViewObject>();
	static WebViewObject() { Host.Resetting += views.Clear; }
	Callback onJS, onError, onLoaded;

	public string Url { get; private set; }
	public bool Visible { get; private set; }
	public int[] Margins { get; private set; } = new int[4];

	public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback ld = null, bool enableWKWebView = false)
	{
		onJS = cb;
		onError = err;
		onLoaded = ld;
		if (!views.Contains(this)) views.Add(this);
	}

	public void LoadURL(string url)
	{
		Debug.Log("[WebViewObject] LoadURL " + url);
		Url = url;
		onLoaded?.Invoke(url);
	}

	public void EvaluateJS(string js) => Debug.Log("[WebViewObject] EvaluateJS " + js.Trim());

	public void SetMargins(int left, int top, int right, int bottom, bool relative = false) => Margins = new[] { left, top, right, bottom };

	public void SetVisibility(bool v) => Visible = v;

	// Test hook: a message the page sends (as Unity.call(msg) would), delivered to every live initialised view's callback.
	public static void DeliverMessageFromPage(string message)
	{
		views.RemoveAll(v => v == null);
		foreach (var view in views.ToArray()) view.onJS?.Invoke(message);
	}
}
