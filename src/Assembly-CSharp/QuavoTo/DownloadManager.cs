/*
 * Queues and throttles WWW2 transfers, and downloads textures and asset files with retries,
 * integrity checks and an on-disk cache. Queued requests are started by a per-frame coroutine that
 * caps concurrent remote and local-file transfers, and an abort flag lets DestroyAllDownload stop
 * that loop before it disposes and clears everything. Textures are cached on disk by URL hash for
 * a fixed number of hours and loaded through a static shared texture pool; assets are written to a
 * caller-given path, optionally encrypted first. Both download paths retry by decrementing the
 * "retry" entry in the caller's parameter dictionary and starting a fresh download with the same
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace QuavoTo
{
    /// <summary>
    /// ダウンロード管理
    /// </summary>
    public class DownloadManager : SingletonMonoBehaviour<DownloadManager>
    {
        //ピクチャー
        //ディレクトリ名
        private const string IMAGE_CACHE_DIRECTORY = "cache";

        //テクスチャデータ
        private static SharedTextures m_textures = null;
        //テクスチャ保持数
        private const int TEX_CACHE_COUNT = 8;
        //テクスチャメモリ保持数
        private const int MEM_LIMIT_COUNT = 1024 * 1024;

        /// <summary>
        /// Keyed by WWW2.Key; the two name lists beside it track the same entries by UniqueName for
        /// display or inspection.
        /// </summary>
        public Dictionary<string, WWW2> DownloadQueue = new Dictionary<string, WWW2>();

        public List<string> CurrentDownloads = new List<string>();

        public List<string> CurrentQueue = new List<string>();

        public bool compress = true;

        /// <summary>
        /// Static flags shared by every instance: the running flag keeps a second queue loop from
        /// starting, and the abort flag pauses new additions and stops the loop during
        /// DestroyAllDownload.
        /// </summary>
        private static bool isQueueCheckRunning = false;

        private static bool isAbortDownload = false;

        private int MaxParallelDownloads = 5;

        private int MaxLocalFileDownloads = 3;

        public void Awake()
        {
            // Duplicate instances remove themselves so only the singleton instance sets up the
            // shared texture pool.
            if (this != SingletonMonoBehaviour<DownloadManager>.Instance)
            {
                Destroy(this);
                return;
            }

            // The pool is static, so it is created once and survives later instances; its limits
            // come from the two constants above.
            if (m_textures == null)
            {
                m_textures = new SharedTextures();
                m_textures.LimitCount = TEX_CACHE_COUNT;
                m_textures.MemLimitCount = MEM_LIMIT_COUNT;
            }
        }

        public void _DownloadQueueCheck()
        {
            // Finished entries are collected with ToList before removal, because removing from the
            // dictionary while enumerating it would throw.
            DownloadQueue.Where(D => D.Value.isDone).ToList().ForEach(D => {
                DownloadQueue.Remove(D.Key);
                CurrentDownloads.Remove(D.Value.UniqueName);
                CurrentQueue.Remove(D.Value.UniqueName);
            });

            // Take runs before the not-started filter, so started entries still use up slots: with
            // 7 remote entries of which the first 2 are running, only the next 3 are started,
            // keeping at most 5 active. Entries beyond the first five in enumeration order wait
            // for later frames.
            DownloadQueue.Where(D => !D.Value.IsLocalFile).Take(MaxParallelDownloads).Where(D => !D.Value.Started).ForEach(D => {
                D.Value.Start();
                CurrentDownloads.Add(D.Value.UniqueName);
            });
            // Local-file entries have their own cap of 3, counted the same way, so they do not
            // compete with remote transfers for slots.
            DownloadQueue.Where(D => D.Value.IsLocalFile).Take(MaxLocalFileDownloads).Where(D => !D.Value.Started).ForEach(D => {
                D.Value.Start();
                CurrentDownloads.Add(D.Value.UniqueName);
            });
        }

        private IEnumerator DownloadQueueCheck()
        {
            isQueueCheckRunning = true;
            // Runs once per frame until the queue drains or an abort is requested, then clears the
            // running flag so the next addition restarts it.
            while(DownloadQueue.Count > 0 && !isAbortDownload)
            {
                _DownloadQueueCheck();
                yield return null;
            }
            isQueueCheckRunning = false;
        }

        public void AddDownloadQueue(WWW2 www)
        {
            StartCoroutine(_AddDownloadQueue(www));
        }

        private IEnumerator _AddDownloadQueue(WWW2 www)
        {
            // New requests wait here while an abort is in progress, so they are not cleared by the
            // pending DestroyAllDownload.
            while (isAbortDownload)
            {
                yield return null;
            }
            // Dictionary.Add throws if a request with the same Key is already queued.
            DownloadQueue.Add(www.Key, www);
            CurrentQueue.Add(www.UniqueName);
            if (!isQueueCheckRunning)
            {
                StartCoroutine(DownloadQueueCheck());
            }
        }

        public void DestroyAllDownload()
        {
            // When no queue loop is running there is nothing in flight, so no abort is started.
            if (isQueueCheckRunning)
            {
                StartCoroutine(_DestroyAllDownload());
            }
        }

        private IEnumerator _DestroyAllDownload()
        {
            // Setting the abort flag makes the queue loop exit on its next frame; waiting for it
            // ensures no entry is started while the queue is disposed and cleared.
            isAbortDownload = true;
            while (isQueueCheckRunning)
            {
                yield return null;
            }
            DownloadQueue.ForEach(D =>
            {
                D.Value.Dispose();
            });
            DownloadQueue.Clear();
            CurrentDownloads.Clear();
            CurrentQueue.Clear();
            isQueueCheckRunning = false;
            isAbortDownload = false;
        }

        public void Start()
        {
        }

        /// <summary>
        /// 保存先パスの取得
        /// </summary>
        private static string GetCachePath(string url)
        {
            // The URL's hash is the file name, so the same URL always maps to the same cache file
            // under the temporary cache directory.
            return FileUtil.CombinePath(new string[] { FileIOManager.TemporaryCachePath, IMAGE_CACHE_DIRECTORY, FileUtil.GetHashString(url) });
        }

        /// <summary>
        /// DLキャッシュの取得
        /// </summary>
        public static bool IsCached(string url)
        {
            string path = GetCachePath(url);
            bool isExists = false;
            isExists = File.Exists(path);
            if (isExists)
            {
                //新しく保存した時間
                DateTime dt = System.IO.File.GetLastWriteTimeUtc(path);
                //今
                DateTime now = DateTime.UtcNow;
                // A cache file counts as valid only while its last write time is within
                // CACHED_HOUR hours of now: a file written 301 hours ago is treated as missing and
                // downloaded again.
                double hour = now.Subtract(dt).TotalHours;
                if (hour > CACHED_HOUR)
                {
                    isExists = false;
                }
            }
            return isExists;
        }

        private static int CACHED_HOUR = 300;

        /// <summary>
        /// DLキャッシュの取得
        /// </summary>
        public static WWW2 getCachedWWW(string url, byte[] postData = null, Dictionary<string, string> headers = null)
        {
            string path = GetCachePath(url);
            if (IsCached(url))
            {
                var cache_url = "file://" + path;
                return new WWW2(cache_url, null, null);
            }


            return new WWW2(url, postData, headers);
        }

        /// <summary>
        /// キャッシュしてなければする
        /// </summary>
        private static void CacheIfNotCached(WWW2 www, string url)
        {
            string path = GetCachePath(url);
            var is_cached = IsCached(url);
            // A successful response is written only when no valid cache exists; a failed response
            // deletes any valid cached file so the next request refetches.
            if (string.IsNullOrEmpty(www.W3.error))
            {
                if (!is_cached)
                {
                    if (SingletonMonoBehaviour<FileIOManager>.Instance.Write(path, www.W3.bytes)) ;
                }
                else
                {
                }
            }
            else
            {
                if (is_cached)
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// 画像のダウンロード(リトライ回数分処理)
        /// </summary>
        public void DownloadTexture(string url, Dictionary<string, object> param, Action<Texture2D> cb = null, Action<float> progressCB = null, Action cbFailed = null)
        {
            //まずはキャッシュ
            if (IsCached(url) && cb != null)
            {
                string path = GetCachePath(url);
                var texture = m_textures.Load(path);
                cb(texture);
                return;
            }
            StartCoroutine(_DownloadTexture(url, param, cb, progressCB, cbFailed));
        }

        IEnumerator _DownloadTexture(string url, Dictionary<string, object> param, Action<Texture2D> cb = null, Action<float> progressCB = null, Action cbFailed = null)
        {
            string s3_encryption_key;
            int retry;
            // Missing keys default to empty keys and zero retries; a null dictionary or a value of
            // the wrong type (e.g. a long under "retry") throws here and reports failure instead.
            try
            {
                s3_encryption_key = (param.ContainsKey("s3_encryption_key")) ? (string) param["s3_encryption_key"] : string.Empty;
                string encryption_key = (param.ContainsKey("encryption_key")) ? (string) param["encryption_key"] : string.Empty;
                retry = (param.ContainsKey("retry")) ? (int) param["retry"] : 0;
            }
            catch (Exception)
            {
                if (cbFailed != null)
                {
                    cbFailed();
                }
                yield break;
            }

            var headers = new Dictionary<string, string>();
            // With a key present, S3 customer-provided-key headers are sent: the algorithm, the
            // key as Base64 of its UTF-8 bytes, and a Base64 digest of the key computed by
            // FileUtil.GetHash.
            if (!string.IsNullOrEmpty(s3_encryption_key))
            {
                headers.Add("x-amz-server-side-encryption-customer-algorithm", "AES256");

                byte[] s3_encryption_key_byte_array = System.Text.Encoding.UTF8.GetBytes(s3_encryption_key);
                string s3_encryption_key_byte_array_base64 = System.Convert.ToBase64String(s3_encryption_key_byte_array);
                headers.Add("x-amz-server-side-encryption-customer-key", s3_encryption_key_byte_array_base64);

                string s3_encryption_key_md5 = System.Convert.ToBase64String(FileUtil.GetHash(s3_encryption_key));
                headers.Add("x-amz-server-side-encryption-customer-key-MD5", s3_encryption_key_md5);
            }

            // A valid cached copy is read from disk instead of the network; the using block
            // disposes the request once handled.
            using (var www = getCachedWWW(url, null, headers))
            {
                while (!www.isDone)
                {
                    if (progressCB != null)
                    {
                        progressCB(www.W3.progress);
                    }
                    yield return null;
                }

                if (www == null || www.W3 == null)
                {
                    yield break;
                }

                bool isBroken = false;//もしデータが正常でなかったらやり直す
                // Local reads skip the check; a remote response carrying the custom hash header is
                // marked broken when that value differs from FileUtil.CalcMd5 of the body.
                if (!www.IsLocalFile && www.W3.responseHeaders.ContainsKey("x-amz-meta-customhash"))
                {
                    var hash = www.W3.responseHeaders["x-amz-meta-customhash"];
                    if (!string.Equals(hash, FileUtil.CalcMd5(www.W3.bytes)))
                    {
                        isBroken = true;
                    }
                }
                else
                {
                    //chache復元が遅くなるので一時的にheaderに含まないものは壊れていないものとして扱う
                }

                if (!string.IsNullOrEmpty(www.W3.error) || isBroken)
                {
                    //リトライ回数分やり直す
                    if (retry > 0)
                    {
                        // The decremented count is written back into the caller's dictionary so
                        // the restarted download sees it: retry 2 allows up to three attempts
                        // before cbFailed runs.
                        retry--;
                        param["retry"] = retry;
                        DownloadTexture(url, param, cb, progressCB, cbFailed);
                    }
                    else
                    {
                        if (cbFailed != null)
                        {
                            cbFailed();
                        }
                    }
                }
                else
                {
                    //キャッシュ
                    CacheIfNotCached(www, url);
                    string path = GetCachePath(url);
                    var texture = m_textures.Load(path);

                    //通常時
                    if (cb != null)
                    {
                        cb(texture);
                    }
                }
            }
        }

        public void DownloadAsset(string url, string path, Dictionary<string, object> param, Action cbSuccess = null, Action cbFailed = null, Action<float> cbProgress = null)
        {
            StartCoroutine(_DownloadAsset(url, path, param, cbSuccess, cbFailed, cbProgress));
        }

        IEnumerator _DownloadAsset(string url, string path, Dictionary<string, object> param, Action cbSuccess = null, Action cbFailed = null, Action<float> cbProgress = null)
        {
            string s3_encryption_key;
            string encryption_key;
            int retry;
            try
            {
                // Unlike the texture path, encryption_key is kept here and used to encrypt the
                // downloaded bytes before they are saved.
                s3_encryption_key = (param.ContainsKey("s3_encryption_key")) ? (string)param["s3_encryption_key"] : string.Empty;
                encryption_key = (param.ContainsKey("encryption_key")) ? (string)param["encryption_key"] : string.Empty;
                retry = (param.ContainsKey("retry")) ? (int)param["retry"] : 0;
            }
            catch (Exception)
            {
                if (cbFailed != null)
                {
                    cbFailed();
                }
                yield break;
            }

            var check_time = Time.realtimeSinceStartup;

            var headers = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(s3_encryption_key))
            {
                headers.Add("x-amz-server-side-encryption-customer-algorithm", "AES256");

                byte[] s3_encryption_key_byte_array = System.Text.Encoding.UTF8.GetBytes(s3_encryption_key);
                string s3_encryption_key_byte_array_base64 = System.Convert.ToBase64String(s3_encryption_key_byte_array);
                headers.Add("x-amz-server-side-encryption-customer-key", s3_encryption_key_byte_array_base64);

                string s3_encryption_key_md5 = System.Convert.ToBase64String(FileUtil.GetHash(s3_encryption_key));
                headers.Add("x-amz-server-side-encryption-customer-key-MD5", s3_encryption_key_md5);
            }

            // Assets always come from the network; the texture disk cache is not consulted.
            using (WWW2 www = new WWW2(url, null, headers))
            {
                while (!www.isDone)
                {
                    if (cbProgress != null)
                    {
                        cbProgress(www.W3.progress);
                    }
                    yield return null;
                }
            
                if (www == null)
                {
                    yield break;
                }

                check_time = Time.realtimeSinceStartup - check_time;

                bool isSuccess = false;
                if (string.IsNullOrEmpty(www.W3.error))
                {
                    bool isBroken = false;//もしデータが正常でなかったらやり直す
                    // The hash check runs whenever the header is present, including for local
                    // URLs, and a response without the header is accepted as intact.
                    if(www.W3.responseHeaders.ContainsKey("x-amz-meta-customhash"))
                    {
                        var hash = www.W3.responseHeaders["x-amz-meta-customhash"];
                        if(!string.Equals(hash, FileUtil.CalcMd5(www.W3.bytes)))
                        {
                            isBroken = true;
                        }
                    }
                    else
                    {
                        //chache復元が遅くなるので一時的にheaderに含まないものは壊れていないものとして扱う
                    }

                    if (!isBroken)
                    {
                        byte[] bytes = www.W3.bytes;

                        //データ暗号化
                        if (!string.IsNullOrEmpty(encryption_key))
                        {
                            // Encrypted with Crypt.MasterKey plus the per-asset key, so the file
                            // written to path holds ciphertext, not the raw download.
                            bytes = Crypt.EncryptAES(bytes, Crypt.MasterKey, encryption_key, Crypt.CRYPT_TYPE.AES_256);
                        }

                        // Success requires the write to report true; a failed write is retried
                        // like a network error.
                        if (SingletonMonoBehaviour<FileIOManager>.Instance.Write(path, bytes))
                        {
                            isSuccess = true;
                        }
                    }
                }

                if (isSuccess)
                {
                    if (cbSuccess != null)
                    {
                        cbSuccess();
                    }
                }
                else
                {
                    // Retries start a new coroutine through DownloadAsset with the count
                    // decremented in the shared dictionary, e.g. retry 1 gives two attempts in
                    // total.
                    if (retry > 0)
                    {
                        retry--;
                        param["retry"] = retry;
                        DownloadAsset(url, path, param, cbSuccess, cbFailed, cbProgress);
                    }
                    else
                    {
                        if (cbFailed != null)
                        {
                            cbFailed();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// メモリ内の画像再利用データ
        /// </summary>
        public void ClearCachedPool()
        {
            // The pool is static, so this clears textures loaded by every caller, not just this
            // instance's.
            m_textures.Clear();
        }
    }
}
