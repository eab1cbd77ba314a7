using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// ダウンロード用の WWW のラッパー。作成時に通信を開始する（DownloadManager は isDone を待つだけのため）。
    /// </summary>
    public class WWW2 : IDisposable
    {
        private readonly string url;
        private readonly byte[] postData;
        private readonly Dictionary<string, string> headers;

        public WWW2(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            this.postData = postData;
            this.headers = headers;
            Start();
        }

        /// <summary> 通信本体 </summary>
        public WWW W3 { get; private set; }

        /// <summary> ダウンロードキューのキー（URL） </summary>
        public string Key
        {
            get { return url; }
        }

        /// <summary> ダウンロードの識別名（URL のハッシュ） </summary>
        public string UniqueName
        {
            get { return FileUtil.GetHashString(url); }
        }

        /// <summary> キャッシュ済みのローカルファイルの読み込みか </summary>
        public bool IsLocalFile
        {
            get { return url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary> 通信を開始したか </summary>
        public bool Started
        {
            get { return W3 != null; }
        }

        public bool isDone
        {
            get { return W3 != null && W3.isDone; }
        }

        /// <summary>
        /// 通信を開始する（開始済みなら何もしない）。
        /// </summary>
        public void Start()
        {
            if (W3 == null)
            {
                W3 = new WWW(url, postData, headers);
            }
        }

        public void Dispose()
        {
            if (W3 != null)
            {
                W3.Dispose();
            }
        }
    }
}
