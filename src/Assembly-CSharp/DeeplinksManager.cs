/*
 * Turns a deeplink URL into an app command: the host becomes the command name and the query string
 * becomes a key-to-value dictionary passed to AppManager.AddCommand, while links without a host
 * are dropped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using QuavoTo;
using Notification;

public class DeeplinksManager : SingletonMonoBehaviour<DeeplinksManager>
{
    void Start()
    {
    }
    public void ParseLink(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        Uri uri = new Uri(url);
        string host = uri.Host;
        string query = uri.Query.TrimStart('?');
        Dictionary<string, string> param = new Dictionary<string, string>();
        if (query.Length > 0)
        {
            // Only the first occurrence of a repeated key is kept, and a key without '=' maps to
            // null; e.g. "a=1&a=2&b" gives {a:"1", b:null}, with only values unescaped.
            param = query.Split('&').Select(p => p.Split('=')).GroupBy(p => p[0], (k, g) => g.First()).ToDictionary(p => p[0], p => (p.Length > 1 ? Uri.UnescapeDataString(p[1]) : null));
        }
        if (!string.IsNullOrEmpty(host))
        {
            QuavoTo.SingletonMonoBehaviour<QuavoTo.AppManager>.Instance.AddCommand(host, param);
        }
    }
    public void onDeeplink(string deeplink)
    {
    }
}
