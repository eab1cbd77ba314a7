/*
 * Wraps each game server call as a method on one singleton MonoBehaviour: the method fills a
 * request object, takes its packed MessagePack list and hands it to SendRequest along with success
 * and failure handlers. SendRequest adds shared headers (the advertising id while one is held, and
 * an analytics flag) and, when analytics data is pickable, appends an extra entry to the list
 * before posting it through NetworkManager.Instance.RequestMsgPack. On a response, the handlers
 * here unpack sections of that same response into response types or singleton managers such as
 * UserDataManager, MasterDataManager and GameManager, then run the caller's callback. The
 * advertising id is fetched in Init and cleared by the next successful response, so it travels
 * only on requests sent while it is held.
 */
using MsgPack;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuavoTo
{
    public partial class ApiManager : SingletonMonoBehaviour<ApiManager>
    {
        #region Constant
        /// <summary>
        /// タイムスタンプの種類
        /// </summary>
        public enum TimeStampType
        {
            /// <summary>
            /// UpdateTimeStamp turns the chosen member into exactly one true flag among four
            /// booleans on the request; for example TICKET_CONSUMED sets LastTicketConsumed to true
            /// and LastLogin, LastLocalPurchase and LastRemotePurchase to false.
            /// </summary>
            LOGIN,
            TICKET_CONSUMED,
            LOCAL_PURCHASE,
            REMOTE_PURCHASE,
        }
        #endregion

        #region Field
        /// <summary> 広告 ID </summary>
        string adId = string.Empty;
        #endregion

        #region Property
        #endregion

        #region Public Method
        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public void Awake()
        {
            // A duplicate instance destroys only this component, not its GameObject, and returns
            // before Init, so the advertising id lookup is started only by the instance that
            // Instance returns.
            if (this != Instance)
            {
                Destroy(this);
                return;
            }

            // Init is public and can be run again; because it empties adId first, an id held from
            // an earlier run is dropped until the new async lookup reports back.
            Init();
        }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public void Init()
        {
            //広告IDの初期化
            adId = string.Empty;

            // The callback fires later, so until it runs adId stays empty and SendRequest leaves
            // out the X-adid header. The error message is not inspected; only the tracking flag
            // decides whether the id is kept.
            Application.RequestAdvertisingIdentifierAsync(
             (advertisingId, trackingEnabled, errorMsg) =>
             {
                 if (trackingEnabled)
                 {
                     // The id is stored only when tracking is enabled, so a device with tracking
                     // off never has an X-adid header added.
                     adId = advertisingId;
                 }
             }
            );
        }

        /// <summary>
        /// APIサーバに対してリクエスト処理を行います。
        /// </summary>
        /// <remarks>
        /// リクエストパラメータがヘッダで送信する構造のため、送信ヘッダを保存できる。
        /// </remarks>
        /// <param name="request">リクエストパラメータリスト</param>
        /// <param name="cbSuccess">リクエスト成功時のアクション</param>
        /// <param name="cbFailed">リクエスト失敗時のアクション</param>
        /// <param name="headers">送信ヘッダ</param>
        public void SendRequest(IList<MessagePackObject> request, Action<MessagePackObject> cbSuccess = null, Action cbFailed = null, Dictionary<string, string> headers = null)
        {
            // ヘッダ生成
            if (headers == null)
            {
                // With no caller headers a new dictionary is used; when a caller passes one, the
                // X-adid and X-analytics entries below are written into that same dictionary.
                headers = new Dictionary<string, string>();
            }

            // adId is filled by Init's callback and emptied by the success handler below, so this
            // header appears only on requests built while an id is held.
            if (!string.IsNullOrEmpty(adId))
            {
                headers["X-adid"] = adId;
            }

            // プレイ状態収集
            if (AnalyticsHelper.IsPickable())
            {
                // This entry also acts as a marker: both response handlers check for X-analytics
                // to decide whether SyncEnd must run, so the SyncStart on the next line is matched
                // by a SyncEnd in whichever handler is called.
                headers["X-analytics"] = "1";
                AnalyticsHelper.SyncStart();

                // The picked data is wrapped in a map with "id" and "json" keys and added as one
                // more element of the request list; the list passed in is changed in place, so it
                // ends with this extra entry.
                var json = AnalyticsHelper.PickData();
                var param = new MessagePackObjectDictionary();
                param.Add(new MessagePackObject("id"), new MessagePackObject("011002"));
                param.Add(new MessagePackObject("json"), new MessagePackObject(json));
                request.Add(new MessagePackObject(param));
            }

            // The whole list, including any appended analytics entry, becomes a single MessagePack
            // array that is sent as the request body.
            MessagePackObject req = new MessagePackObject(request);
            // debug
            string apiUrl = "https://api.story.example/api";
            if (DebugManager.Instance.IsDebugBuild && UserDataManager.Instance.UseDev)
            {
                apiUrl = "https://api.story.example/api";
            }
            // Both lambdas capture headers and adId, so they see the dictionary as completed above
            // and adId as it stands when the reply arrives, not when the request was built.
            NetworkManager.Instance.RequestMsgPack(apiUrl, req, headers,
                (response) =>
                {
                    if(headers.ContainsKey("X-analytics"))
                    {
                        // The analytics part of the response is read and the sync is ended before
                        // the caller's handler runs, so cbSuccess sees analytics state already
                        // updated.
                        AnalyticsHelper.Unpack(response);
                        AnalyticsHelper.SyncEnd();
                    }

                    // Any successful response clears the id, including one for a request that was
                    // sent before the id arrived; later requests omit X-adid until Init runs
                    // again.
                    if (!string.IsNullOrEmpty(adId))
                    {
                        adId = string.Empty;
                    }

                    // The caller's handler runs last, after analytics processing and the adId
                    // reset; a null handler is skipped.
                    cbSuccess?.Invoke(response);
                },
                () =>
                {
                    // On failure only the sync is ended: nothing is unpacked and adId is kept, so
                    // the id is sent again with the next request.
                    if (headers.ContainsKey("X-analytics"))
                    {
                        AnalyticsHelper.SyncEnd();
                    }
                    cbFailed?.Invoke();
                });
        }

        /// <summary>
        /// ドラマのリソース情報を取得する。
        /// </summary>
        /// <param name="dramaId">ドラマID</param>
        /// <param name="hashList">ハッシュリスト</param>
        /// <param name="cbSuccess">成功時のアクション</param>
        /// <param name="cbFailed">失敗時のアクション</param>
        public void RequestDramaResource(int dramaId, string packageName, List<string> hashList, Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            // The same X-ignoreError value is also set by RequestSaveUserData, RequestUserChoice
            // and RequestUpdateEmail; the other request methods leave it out.
            headers["X-ignoreError"] = "1";

            var request = new DramaResourceRequest();
            request.drama_id = dramaId;
            request.package_name = packageName;
            request.hash_list = hashList;

            // On success the unpacked result replaces MasterDataManager's stored
            // DramaResourceResponseData; on failure the previously stored value is left as it was.
            SendRequest(request.packed,
            (res) =>
            {
                MasterDataManager.Instance.DramaResourceResponseData = DramaResourceResponse.Unpack(res);
                cbSuccess?.Invoke();
            },
            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }

        /// <summary>
        /// 差分情報を取得する。
        /// </summary>
        public void RequestArchivedManifest(int drama_id, int serial, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new ArchivedManifestRequest();
            request.drama_id = drama_id;
            request.serial = serial;

            SendRequest(request.packed,
            (res) =>
            {
                // The return value of Unpack is discarded here, so cbSuccess carries no data and
                // callers get the result only through what Unpack itself records.
                ArchivedManifestResponse.Unpack(res);
                cbSuccess?.Invoke();
            },
            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// エピソードのスケジュールを更新。
        /// </summary>
        public void RequestEpisodeStart(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
        {
            // App version, OS type, the version check flag and the package name are sent with this
            // call; RequestUserStoryOpen and RequestPurchase send the same set without the package
            // name, and RequestLogin adds more.
            var headers = new Dictionary<string, string>();
            headers["X-appVersion"] = DeviceUtil.GetAppVersion();
            headers["X-osType"] = DeviceUtil.GetOSType();
            headers["X-versionCheck"] = "1";
            headers["X-packagename"] = DeviceUtil.GetPakcageName();

            var request = new EpisodeStartRequest();
            request.DramaId = dramaId;
            request.EpisodeId = episodeId;
            request.ChapterId = chapterId;
            request.SaveSlot = saveSlot;

            SendRequest(request.packed,
            (res) =>
            {
                // Local products, user status, save data and the episode schedule are all read
                // from the one response, in this order, before cbSuccess runs.
                LocalProductsResponse.Unpack(res);
                UserStatusResponse.Unpack(res);
                GameManager.Instance.ResponseSaveData(res);
                UserDataManager.Instance.ResponseEpisodeSchedule(res);
                cbSuccess?.Invoke();
            },
            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }

        /// <summary>
        /// 商品情報を取得する。
        /// </summary>
        public void RequestProductPage(int drama_id, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new ProductPageRequest();
            request.drama_id = drama_id;

            SendRequest(request.packed,
            (res) =>
            {
                var data = ProductPageResponse.Unpack(res);
                // Only the drama part of the product page reply is kept, passed to
                // MasterDataManager as master data for that drama.
                MasterDataManager.Instance.SetDramaMasterData(data.drama);
                cbSuccess?.Invoke();
            },
            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// ユーザステータスAPI リクエスト処理
        /// </summary>
        /// <param name="cbSuccess">レス成功時アクション</param>
        /// <param name="cbFailed">レス失敗時アクション</param>
        public void RequestUserStatus(Action cbSuccess = null, Action cbFailed = null)
        {
            var apiIdList = new List<string>();
            // A SimpleApiRequest carries only a list of API id strings; this call sends the single
            // id "050001", the same key RequestUpdateEmail reads user status from in its response.
            apiIdList.Add("050001");
            var request = new SimpleApiRequest();
            request.ApiIdList = apiIdList; 

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// チケット回復
        /// </summary>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestTicketRefill(Action cbSuccess = null, Action cbFailed = null)
        {
            // リクエスト
            var request = new RefillAssetRequest();
            // The asset id sent for a refill is fixed at 0; the method takes no asset argument.
            request.AssetID = 0;

            SendRequest(request.packed, 

            (res) =>
            {
                // Every top-level key of the response is scanned; user status is unpacked and the
                // refill is logged to Firebase only when the "050011" entry is true. If that entry
                // is missing or false, status is not refreshed but cbSuccess still runs.
                var dict = res.AsDictionary();
                foreach (var pair in dict)
                {
                    var key = pair.Key.AsString();
                    var value = pair.Value;

                    if (String.Equals("050011", key))
                    {
                        if(pair.Value.AsBoolean())
                        {
                            if (GameManager.Instance != null && !GameManager.Instance.IsInGame)
                            {
                                UserStatusResponse.Unpack(res);
                            }
                            else
                            {
                                UserStatusResponse.Unpack(res);
                            }

                            FirebaseManager.LogRefillTicket();
                        }
                    }
                }

                cbSuccess?.Invoke();
            },
            
            () =>
            {
                cbFailed?.Invoke();
            });
        }
        
        /// <summary>
        /// ユーザストーリーリスタートAPI リクエスト処理
        /// </summary>
        /// <param name="dramaId">ドラマID</param>
        /// <param name="episodeId">エピソードID</param>
        /// <param name="chapterId">チャプターID</param>
        /// <param name="saveSlot">セーブスロット</param>
        /// <param name="cbSuccess">レス取得成功時アクション</param>
        /// <param name="cbFailed">レス取得失敗時アクション</param>
        public void RequestUserStoryRestart(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
        {
            // An empty dictionary is passed, so this request carries only what SendRequest adds
            // (advertising id, analytics flag).
            var headers = new Dictionary<string, string>();

            var request = new UserStoryRestartRequest();
            request.DramaId = dramaId;
            request.EpisodeId = episodeId;
            request.ChapterId = chapterId;
            request.SaveSlot = saveSlot;
            
            SendRequest(request.packed,

            (res) =>
            {
                // User status is read first, then save data is handed to GameManager, before
                // cbSuccess runs.
                UserStatusResponse.Unpack(res);
                GameManager.Instance.ResponseSaveData(res);

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }
        /// <summary>
        /// ユーザストーリーオープン API リクエスト処理
        /// </summary>
        /// <param name="dramaId">ドラマID</param>
        /// <param name="episodeId">エピソードID</param>
        /// <param name="chapterId">チャプターID</param>
        /// <param name="saveSlot">セーブスロット</param>
        /// <param name="cbSuccess">レス取得成功時アクション</param>
        /// <param name="cbFailed">レス取得失敗時アクション</param>
        public void RequestUserStoryOpen(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            headers["X-appVersion"] = DeviceUtil.GetAppVersion();
            headers["X-osType"] = DeviceUtil.GetOSType();
            // The same version check headers as RequestEpisodeStart, but without X-packagename.
            headers["X-versionCheck"] = "1";

            var request = new UserStoryOpenRequest();
            request.DramaId = dramaId;
            request.EpisodeId = episodeId;
            request.ChapterId = chapterId;
            request.SaveSlot = saveSlot;

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                GameManager.Instance.ResponseSaveData(res);

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }

        /// <summary>
        /// デバッグユーザストーリーオープン API リクエスト処理
        /// </summary>
        /// <param name="dramaId">ドラマID</param>
        /// <param name="episodeId">エピソードID</param>
        /// <param name="chapterId">チャプターID</param>
        /// <param name="saveSlot">セーブスロット</param>
        /// <param name="cbSuccess">レス取得成功時アクション</param>
        /// <param name="cbFailed">レス取得失敗時アクション</param>
        public void RequestDummyUserStoryOpen(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();

            // A debug variant of RequestUserStoryOpen: a different request type, no version
            // headers, and the same status and save data handling on success.
            var request = new UserDebugStoryOpenRequest();
            request.DramaId = dramaId;
            request.EpisodeId = episodeId;
            request.ChapterId = chapterId;
            request.SaveSlot = saveSlot;

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                GameManager.Instance.ResponseSaveData(res);

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }
      
        /// <summary>
        /// ストーリー終了時に保存するユーザデータを送信する。
        /// </summary>
        public void RequestStoryEnd(UserSaveData saveData, Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();

            var request = new UserStoryEndRequest();
            request.SaveData = saveData;

            SendRequest(request.packed,

            (res) =>
            {
                // Story end results and user status are both unpacked before HasEpisodeBonus is
                // checked.
                UserStoryEndResponse.Unpack(res);
                UserStatusResponse.Unpack(res);
                
                if (UserDataManager.Instance.HasEpisodeBonus())
                {
                    // When a bonus exists, cbSuccess is handed to AnnounceEpisodeBonus instead of
                    // being called here, so the caller's continuation runs only when that method
                    // invokes it.
                    UserDataManager.Instance.AnnounceEpisodeBonus(cbSuccess);
                }
                else
                {
                    cbSuccess?.Invoke();
                }
            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }
        /// <summary>
        /// ユーザセーブデータを送信する。
        /// </summary>
        public void RequestSaveUserData(UserSaveData saveData, UserDramaSaveData dramaSaveData, Action cbSuccess = null, Action cbFailed = null)
        {
            // A null argument counts as not dirty. For example, a dirty saveData with a null
            // dramaSaveData still sends a request, with DramaSaveData left null.
            var updateSaveData = (saveData != null && saveData.IsDirty) || (dramaSaveData != null && dramaSaveData.IsDirty);

            if (updateSaveData)
            {
                var headers = new Dictionary<string, string>();
                headers["X-ignoreError"] = "1";

                var request = new UserStorySaveRequest();
                request.SaveData = saveData;
                request.DramaSaveData = dramaSaveData;

                SendRequest(request.packed,

                (res) =>
                {
                    // The dirty flags cleared are those on GameManager's loaded objects, not on
                    // the arguments; they are the same only when the caller passed GameManager's
                    // own loaded data.
                    var saves = GameManager.Instance.LoadedSaveData;
                    var dramaData = GameManager.Instance.LoadedDramaSaveData;

                    if (saves != null)
                    {
                        saves.IsDirty = false;
                    }
                    if (dramaData != null)
                    {
                        dramaData.IsDirty = false;
                    }

                    cbSuccess?.Invoke();
                },

                () =>
                {
                    cbFailed?.Invoke();
                }, headers);
            }
            else
            {
                // With nothing dirty, no request is made and cbSuccess runs at once,
                // synchronously.
                cbSuccess?.Invoke();
            }
        }

        /// <summary>
        /// ユーザチョイスデータを送信する。
        /// </summary>
        public void RequestUserChoice(UserChoiceRequest request, Action cbSuccess = null, Action cbFailed = null)
        {
            // editorでの実行時はここで終了
            if(EditorInteractManager.IsInEditorMode())
            {
                // In editor mode the method returns without calling either callback, so a caller
                // waiting on cbSuccess or cbFailed is not notified.
                return;
            }

            var headers = new Dictionary<string, string>();
            headers["X-ignoreError"] = "1";

            SendRequest(request.packed,

            (res) =>
            {
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }

        /// <summary>
        /// アンケート回答データを送信する。
        /// </summary>
        public void RequestSurvey(SurveyRequest request, Action cbSuccess = null, Action cbFailed = null)
        {
            // No headers are passed and the response is not read; the survey call reports only
            // success or failure.
            SendRequest
            (
                request.packed,
                (res) =>
                {
                    cbSuccess?.Invoke();
                },
                () =>
                {
                    cbFailed?.Invoke();
                }
            );
        }

        /// <summary>
        /// 端末引き継ぎメールアドレスを更新処理
        /// </summary>
        /// <param name="email">更新メールアドレス</param>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestUpdateEmail(string email,Action cbSuccess = null, Action<string> cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            headers["X-ignoreError"] = "1";

            //リクエスト
            var request = new UpdateEmailRequest();
            request.email = email;

            SendRequest(request.packed,

            (res) =>
            {
                var keyList = res.AsDictionary().Keys.ToList();
                keyList.ForEach(K => 
                {
                });
                
                // User status is read from the "050001" entry of the reply before the result flag
                // is checked, so it is refreshed whether the update succeeded or not.
                UserDataManager.Instance.ResponseUserStatusRequest(res.AsDictionary()[(MessagePackObject)"050001"]);

                // The "050012" entry is a list whose element 0 is a result flag and element 1 a
                // message. For example [true, ...] calls cbSuccess, while [false, "text"] calls
                // cbFailed("text"); each callback is skipped when null.
                var message = res.AsDictionary()[(MessagePackObject)"050012"].AsList();
                if (cbSuccess != null)
                {
                    if (message[0].AsBoolean())
                    {
                        cbSuccess.Invoke();
                    }
                }
                if (cbFailed != null)
                {
                    if (!message[0].AsBoolean())
                    {
                       cbFailed.Invoke(message[1].AsString());
                    }
                }
            },

            () =>
            {
                if (cbFailed != null)
                {
                    // A network failure gives cbFailed a fixed English message, so callers show
                    // either the server message or this text through the same string parameter.
                    cbFailed.Invoke("Update fail. Please try again later or check your connection.");
                }
            }, headers);
        }

        /// <summary>
        /// ログイン
        /// </summary>
        /// <param name="cbSuccess">レス取得成功時アクション</param>
        /// <param name="cbFailed">レス取得失敗時アクション</param>
        public void RequestLogin(Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            headers["X-appVersion"] = DeviceUtil.GetAppVersion();
            headers["X-osType"] = DeviceUtil.GetOSType();
            headers["X-versionCheck"] = "1";
            headers["X-countryCode"] = DeviceUtil.GetLocalCountryCode();
            headers["X-deviceName"] = DeviceUtil.GetDeviceName();
            headers["X-referrer"] = DeviceUtil.GetReferrer();
            headers["X-appType"] = DeviceUtil.GetAppType();
            // The language header reads UserDataManager.Instance.UserStatus, so UserStatus must
            // already be set when login is requested or this line throws.
            headers["X-langId"] = UserDataManager.Instance.UserStatus.LanguageId.ToString();
            headers["X-packagename"] = DeviceUtil.GetPakcageName();

            // Both Firebase events are logged as the request is sent, before its outcome is known,
            // so they are logged for failed logins too.
            FirebaseManager.LogLoginEvent();
            FirebaseManager.LogRetention();

            SendRequest(new LoginRequest().packed,

            (res) =>
            {
                LoginResponse.Unpack(res);

                // The login reply also carries shop products; they are stored before
                // PurchaseManager.InitializePurchasing is called, the same order
                // RequestShopProduct uses.
                var response = ShopProductResponse.Unpack(res);
                MasterDataManager.Instance.ShopProductResponseData = response;
                
                PurchaseManager.Instance.InitializePurchasing();

                var localuserdata = UserDataManager.Instance.UserLocal;
                // The local last-login time is set in seconds since the epoch and saved to local
                // storage only once the login has succeeded.
                localuserdata.LastLoginAt = TimeUtil.SecondsSinceEpoch;
                UserDataManager.Instance.SaveUserLocalData();

                GameManager.Instance.ResponseSaveData(res);

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            },
            
            headers);
        }
        
        /// <summary>
        /// ユーザストーリーリセットAPI リクエスト処理
        /// </summary>
        /// <param name="saveData">ユーザ保存データ</param>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestUserStoryReset(UserSaveData saveData, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new UserStoryResetRequest();
            // saveData is used both in the request and again in the success handler, so it must
            // not be null.
            request.SaveData = saveData;
            
            SendRequest(request.packed,

            (res) =>
            {
                UserStoryResetResponse.Unpack(res);
                // After the server reset, the backup and the save for the same drama, episode and
                // slot are deleted locally, backup first, using the ids from the saveData passed
                // in.
                GameManager.Instance.DeleteBackupData(saveData.DramaId, saveData.EpisodeId, saveData.SaveSlot);
                GameManager.Instance.DeleteSaveData(saveData.DramaId, saveData.EpisodeId, saveData.SaveSlot);

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// ドラマ検索API リクエスト処理
        /// </summary>
        /// <param name="keyword">検索キーワード</param>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestDramaSearch(string keyword, Action cbSuccess = null, Action cbFailed = null)
        {
            // リクエスト
            var request = new DramaSearchRequest();
            request.keyword = keyword;

            SendRequest(request.packed,

            (res) =>
            {
                var response = DramaSearchResponse.Unpack(res);
                // Each search replaces the previously stored search result; on failure the old
                // result stays.
                MasterDataManager.Instance.DramaSearchResponseData = response;
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// 言語の選択のリクエスト。
        /// </summary>
        public void RequestLanguageSelect(int language_id, Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            // Only the app type header is added here, with nothing for version checking.
            headers["X-appType"] = DeviceUtil.GetAppType();

            var request = new LanguageSelectRequest();
            request.language_id = language_id;

            SendRequest(request.packed,

            (res) =>
            {
                // User status is unpacked first; then the loop looks for the "070002" entry, the
                // same key RequestI18nMaster reads, so a language change also refreshes
                // translation data when the reply includes it.
                UserStatusResponse.Unpack(res);

                var dict = res.AsDictionary();
                foreach (var pair in dict)
                {
                    var key = pair.Key.AsString();
                    var value = pair.Value;
                    if (String.Equals("070002", key))
                    {
                        MasterDataManager.Instance.ResponseI18NList(value);
                    }
                }

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }

        /// <summary>
        /// ショップ商品一覧を取得する。
        /// </summary>
        public void RequestShopProduct(Action cbSuccess = null, Action cbFailed = null)
        {
            SendRequest(new ShopProductRequest().packed,

            (res) =>
            {
                MasterDataManager.Instance.ShopProductResponseData = ShopProductResponse.Unpack(res);
                // Purchasing is initialised again after each product list refresh, following the
                // stored products, as in RequestLogin.
                PurchaseManager.Instance.InitializePurchasing();
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// Copies the asset id and count and the exchange group id and count from the master data
        /// into the request; on success only user status is refreshed.
        /// </summary>
        public void RequestExchangeAsset(ExchangeProductMasterData data, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new ExchangeAssetRequest();

            request.asset_id = data.AssetId;
            request.asset_num = data.AssetNum;
            request.exchange_asset_group_id = data.ExchangeAssetGroupId;
            request.exchange_asset_num = data.ExchangeAssetNum;

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }
        /// <summary>
        /// 端末引き継ぎ ストアURL取得 リクエスト処理
        /// </summary>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestStoreUrl(Action<string> cbSuccess = null, Action cbFailed = null)
        {
            SendRequest(new StoreUrlRequest().packed,

                (res) => 
                {
                    var response = StoreUrlResponse.Unpack(res);

                    // Only the url field of the unpacked response reaches the caller.
                    cbSuccess?.Invoke(response.url);
                },

                () => 
                {
                    cbFailed?.Invoke();
                });
        }

        #region Purchase
        /// <summary>
        /// ダミーの課金リクエスト。
        /// </summary>
        public void RequestDummyPurchase(ShopProductMasterData data, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new DummyPurchaseRequest();
            // Only the shop product id is sent; no store receipt is involved, and on success only
            // user status is refreshed.
            request.ShopProductId = data.ShopProductId;

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        // 本番用の購入リクエスト（Android）
        public void RequestPurchase(Product product, System.Action cbSuccess = null, System.Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            headers["X-appVersion"] = DeviceUtil.GetAppVersion();
            headers["X-osType"] = DeviceUtil.GetOSType();
            headers["X-versionCheck"] = "1";

            var request = new PurchaseAndroidRequest();
            // The store Product object is placed on the request as a whole; how it is serialised
            // is up to PurchaseAndroidRequest.
            request.product = product;

            SendRequest(request.packed, 

            (res) => 
            {
                // Each purchase id in the reply is completed with PurchaseManager before status is
                // refreshed; an empty list completes nothing but the status still refreshes. On
                // failure no receipt is completed.
                var purchaseIdList = AndroidPurchaseResponse.Unpack(res);
                foreach (var purchaseId in purchaseIdList)
                {
                    PurchaseManager.Instance.CompleteReceipt(purchaseId);
                }
                // ユーザステータス更新
                UserStatusResponse.Unpack(res);
                cbSuccess?.Invoke();
            }, 
            
            () => 
            {
                cbFailed?.Invoke(); 
            },

            headers);
        }
        #endregion

        // デバッグ機能;
        #region Debug

        /// <summary>
        /// デバッグイニシャライズ処理 リクエスト処理
        /// </summary>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestDebugInit(Action cbSuccess = null, Action cbFailed = null)
        {
            var apiIdList = new List<string>();
            // Sends the single id "012001"; the reply is not read and only the callbacks run.
            apiIdList.Add("012001");
            var request = new SimpleApiRequest();
            request.ApiIdList = apiIdList;
            
            SendRequest(request.packed,

            (res) =>
            {
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }
        /// <summary>
        /// デバッグアセット付与 リクエスト処理
        /// </summary>
        /// <param name="assetId">アセットID</param>
        /// <param name="assetNum">アセット数</param>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestDebugAssetGrant(int assetId, int assetNum, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new DebugAssetGrantRequest();
            request.asset_id = assetId;
            // The asset id and count are sent as given; the reply refreshes user status.
            request.asset_num = assetNum;

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// デバッグアセットイニシャライズ処理 リクエスト処理
        /// </summary>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestDebugAssetInit(Action cbSuccess = null, Action cbFailed = null)
        {
            var apiIdList = new List<string>();

            apiIdList.Add("012002");
            // Two ids in one request, with "050001" alongside, so the reply also carries the user
            // status unpacked below.
            apiIdList.Add("050001");

            var request = new SimpleApiRequest();
            request.ApiIdList = apiIdList;
            
            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }


        /// <summary>
        /// 言語一覧を取得するリクエスト。
        /// </summary>
        public void RequestLanguageList(Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            headers["X-appType"] = DeviceUtil.GetAppType();
            // Sends the app type and package name with the request so the reply can be matched to
            // this app build.
            headers["X-packagename"] = DeviceUtil.GetPakcageName();

            SendRequest(new LanguageListRequest().packed,

            (res) =>
            {
                var dict = res.AsDictionary();
                foreach (var pair in dict)
                {
                    var key = pair.Key.AsString();
                    var value = pair.Value;
                    // Only the "070001" entry is passed on; other keys in the reply are ignored,
                    // and a reply without it still calls cbSuccess.
                    if (String.Equals("070001", key))
                    {
                        MasterDataManager.Instance.ResponseLanguageList(value);
                    }
                }

                cbSuccess?.Invoke();

            },

            () =>
            {
                cbFailed?.Invoke();
            }, headers);
        }

        /// <summary>
        /// 指定の言語の翻訳情報を取得するリクエスト。
        /// </summary>
        public void RequestI18nMaster(int languageId, Action cbSuccess = null, Action cbFailed = null)
        {
            // リクエスト
            var request = new I18nMasterRequest();
            // Only the language id is sent; the translation list comes back under the "070002" key
            // read below.
            request.LangugeId = languageId;

            SendRequest(request.packed,

            (res) =>
            {
                var dict = res.AsDictionary();
                foreach (var pair in dict)
                {
                    var key = pair.Key.AsString();
                    var value = pair.Value;
                    if (String.Equals("070002", key))
                    {
                        MasterDataManager.Instance.ResponseI18NList(value);
                    }
                }

                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// ローカルプロダクト一覧取得 リクエスト処理
        /// </summary>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestLocalProductList(int TypeID, int UserID, int DramaID, int EpisodeID, int ChapterID, Action cbSuccess = null, Action cbFailed = null)
        {
            // リクエスト
            var request = new LocalProductsRequest();
            // All five ids are copied into the request as given; on success only the local product
            // list is unpacked.
            request.TypeID = TypeID;
            request.UserID = UserID;
            request.DramaID = DramaID;
            request.EpisodeID = EpisodeID;
            request.ChapterID = ChapterID;

            SendRequest(request.packed,

            (res) =>
            {
                LocalProductsResponse.Unpack(res);
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// 端末引き継ぎ ローカルプロダクト購入リクエスト処理
        /// </summary>
        /// <param name="product">プロダクトデータ</param>
        /// <param name="productNum">生成数</param>
        /// <param name="cbSuccess">成功時アクション</param>
        /// <param name="cbFailed">失敗時アクション</param>
        public void RequestLocalPurchase(LocalProductMasterData product, int productNum = 1, Action cbSuccess = null, Action cbFailed = null)
        {
            // リクエスト
            var request = new LocalPurchaseRequest();
            request.Data = product;
            // productNum defaults to 1; on success user status is unpacked before the local
            // product list.
            request.productNum = productNum;

            SendRequest(request.packed,

            (res) =>
            {
                UserStatusResponse.Unpack(res);
                LocalProductsResponse.Unpack(res);
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// 端末引継ぎ タイムスタンプ更新リクエスト処理
        /// </summary>
        public void UpdateTimeStamp(TimeStampType timeStampType, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new TimeStampRequest();
            // Exactly one of the four flags ends up true, the one matching timeStampType; the
            // reply is not read.
            request.LastLogin = timeStampType == TimeStampType.LOGIN;
            request.LastTicketConsumed = timeStampType == TimeStampType.TICKET_CONSUMED;
            request.LastLocalPurchase = timeStampType == TimeStampType.LOCAL_PURCHASE;
            request.LastRemotePurchase = timeStampType == TimeStampType.REMOTE_PURCHASE;

            SendRequest(request.packed,

            (res) =>
            {
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }

        /// <summary>
        /// 通知配信希望イベント登録リクエスト処理
        /// </summary>
        public void RequestSubscribeEvent(string eventKey, string userToken, bool remoteRegist = true, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new EventSubscribeRequest();
            request.key = eventKey;
            request.token = userToken;
            // remoteRegist defaults to true and is sent with the event key and token; the reply is
            // not read.
            request.remoteRegist = remoteRegist;
            
            SendRequest(request.packed,

            (res) =>
            {
                cbSuccess?.Invoke();
            },

            () =>
            {
                cbFailed?.Invoke();
            });
        }
        #endregion

        #endregion
    }
}
