// Stand-in for WebViewObject (gree/unity-webview): no browser; logs the page it would show.
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    bool visibility;

    public void Init(Callback cb = null, bool transparent = false) { }

    public void SetMargins(int left, int top, int right, int bottom) { }

    public void SetVisibility(bool v) { visibility = v; }

    public void LoadURL(string url) { Debug.Log("WebViewObject: would show " + url + (visibility ? "" : " (hidden)")); }

    public void EvaluateJS(string js) { Debug.Log("WebViewObject: would run " + js); }
}
