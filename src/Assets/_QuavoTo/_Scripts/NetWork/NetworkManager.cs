/*
 * Posts MessagePack-encoded request batches over HTTP from a coroutine and reports the decoded map
 * or a failure through callbacks. RequestMsgPack starts _RequestMsgPack on this singleton, which
 * packs the request, polls the WWW each frame, unpacks the body and requires a map. An HTTP error,
 * an unpack exception or a non-map response goes to OnError, which logs it and, unless the request
 * carried the ignore-error header, shows a localized confirm modal before cbFailed runs.
 * OauthRequest reports success at once without any network call.
 */
using MsgPack;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// 通信処理。API サーバへ MsgPack のバッチを POST し、レスポンスのマップを返す。
    /// </summary>
    public class NetworkManager : SingletonMonoBehaviour<NetworkManager>
    {
        #region Constant
        /// <summary> 送信データの形式 </summary>
        private const string CONTENT_TYPE = "application/x-msgpack";

        /// <summary> 通信エラーをユーザに表示しないリクエストのヘッダ </summary>
        private const string HEADER_IGNORE_ERROR = "X-ignoreError";
        #endregion

        #region Public Method
        public void Awake()
        {
            // A duplicate removes only this component, not its GameObject, so the registered
            // Instance stays the one that runs requests.
            if (this != Instance)
            {
                Destroy(this);
                return;
            }
        }

        /// <summary>
        /// 認証処理。この環境にはサインインのサービスが無いため、そのまま成功とする。
        /// </summary>
        /// <param name="cbSuccess">成功時のアクション</param>
        /// <param name="cbFailed">失敗時のアクション</param>
        public void OauthRequest(Action cbSuccess, Action cbFailed)
        {
            cbSuccess?.Invoke();
        }

        /// <summary>
        /// MsgPack 形式でリクエストを送信する。
        /// </summary>
        /// <param name="url">送信先</param>
        /// <param name="req">リクエスト（呼び出しマップの配列）</param>
        /// <param name="headers">送信ヘッダ</param>
        /// <param name="cbSuccess">レスポンス（API ID をキーとするマップ）を受け取るアクション</param>
        /// <param name="cbFailed">HTTP エラー、またはレスポンスが読めない時のアクション</param>
        public void RequestMsgPack(string url, MessagePackObject req, Dictionary<string, string> headers, Action<MessagePackObject> cbSuccess, Action cbFailed)
        {
            // The coroutine runs on this MonoBehaviour, so deactivating or destroying its
            // GameObject stops a request in flight, and neither callback fires.
            StartCoroutine(_RequestMsgPack(url, req, headers, cbSuccess, cbFailed));
        }
        #endregion

        #region Private Method
        private IEnumerator _RequestMsgPack(string url, MessagePackObject req, Dictionary<string, string> headers, Action<MessagePackObject> cbSuccess, Action cbFailed)
        {
            // The caller's header map is copied so that adding Content-Type leaves it unchanged;
            // Content-Type always overrides any value the caller passed.
            var sendHeaders = (headers != null) ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            sendHeaders["Content-Type"] = CONTENT_TYPE;

            byte[] postData = MessagePackObjectSerializer.Pack(req);

            using (var www = new WWW(url, postData, sendHeaders))
            {
                // Polled once per frame; the using block disposes the WWW only after the callbacks
                // below have run.
                while (!www.isDone)
                {
                    yield return null;
                }

                string error = www.error;
                MessagePackObject response = MessagePackObject.Nil;
                if (string.IsNullOrEmpty(error))
                {
                    try
                    {
                        response = MessagePackObjectSerializer.Unpack(www.bytes);
                        if (!response.IsDictionary)
                        {
                            // A body that decodes to anything other than a map is treated as an
                            // error, so cbSuccess only ever receives a dictionary.
                            error = "response is not a map";
                        }
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                }

                if (string.IsNullOrEmpty(error))
                {
                    cbSuccess?.Invoke(response);
                }
                else
                {
                    // The ignore flag comes from the header's presence in the sent headers; its
                    // value is never read.
                    OnError(url, error, sendHeaders.ContainsKey(HEADER_IGNORE_ERROR));
                    cbFailed?.Invoke();
                }
            }
        }

        /// <summary>
        /// 通信エラーの通知。X-ignoreError の付いたリクエストはログのみ。
        /// </summary>
        private void OnError(string url, string error, bool ignoreError)
        {
            if (ignoreError)
            {
                Debug.Log("Network error (ignored): " + url + " " + error);
                return;
            }

            Debug.LogWarning("Network error: " + url + " " + error);

            var masterData = SingletonMonoBehaviour<MasterDataManager>.Instance;
            // Falls back to the raw key as the message text when no MasterDataManager instance
            // exists.
            string message = (masterData != null) ? masterData.I18N("NETWORK_DEFAULT_ERROR") : "NETWORK_DEFAULT_ERROR";
            GlobalSceneManager.ShowConfirmModal(message, null, false);
        }
        #endregion
    }
}
