/*
 * Holds master data decoded from MessagePack server responses. This covers top-page drama groups,
 * recommendations, dramas and episodes keyed by id, the language list and per-language text
 * tables. Each collection property creates an empty collection on first read, so callers never get
 * null, and setting a property to null just resets it. Text tables arrive through
 * ResponseI18NList, which also writes them as binary files under the temporary cache path.
 * LoadLocalI18n reads such a file back and checks its version against the language list. I18N
 * looks up text for the user's language and returns the key itself when nothing matches.
 */
using MsgPack;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo {
    public class MasterDataManager : SingletonMonoBehaviour<MasterDataManager> {
        private const string MASTER_DATA_DIRECTORY = "ms";
        private const string MASTER_LANGUAGE_DIRECTORY = "lang";

        private List<DramaGroupData> topDramaList { get; set; }

        // UI表示設定
        public List<DramaGroupData> TopDramaList {
            // The new empty list is stored, so later reads and Adds use the same instance.
            get { var value = topDramaList ?? new List<DramaGroupData>(); topDramaList = value; return value; }
            set { topDramaList = value; }
        }

        // おすすめの作品
        private List<RecommendDramaData> recommendDramaList { get; set; }
        public List<RecommendDramaData> RecommendDramaList {
            get { var value = recommendDramaList ?? new List<RecommendDramaData>(); recommendDramaList = value; return value; }
            set { recommendDramaList = value; }
        }
        // 作品課金
        public DramaResourceResponse DramaResourceResponseData { get; set; }
        public ShopProductResponse ShopProductResponseData { get; set; }
        public DramaSearchResponse DramaSearchResponseData { get; set; }
        // 単品課金情報
        private IDictionary<int, LocalProductMasterData> localProducts { get; set; }
        public IDictionary<int, LocalProductMasterData> LocalProducts {
            get { var value = localProducts ?? new Dictionary<int, LocalProductMasterData>(); localProducts = value; return value; }
            set { localProducts = value; }
        }
        // 単品課金情報の取得系メソッドを持っておく
        public LocalProductMasterData GetLocalProduct(int episodeId, string key) {
            // Scans every product in turn; the first one with a matching episode id and key wins,
            // and null is returned if there is none.
            return LocalProducts.Values
                .Where(P => P.EpisodeId == episodeId && string.Equals(key, P.Key))
                .FirstOrDefault();
        }
        public bool IsPurchasedProduct(int episodeId, string key) {
            var product = GetLocalProduct(episodeId, key);
            if (product != null) {
                // A product counts as purchased when the user holds more than zero of it.
                return SingletonMonoBehaviour<UserDataManager>.Instance.GetLocalProductNum(product) > 0;
            }
            return false;
        }
        // エピソード情報
        private IDictionary<int, EpisodeMasterData> episodeList { get; set; }
        private IDictionary<int, EpisodeMasterData> EpisodeList {
            get { var value = episodeList ?? new Dictionary<int, EpisodeMasterData>(); episodeList = value; return value; }
            set { episodeList = value; }
        }
        // エピソードレスポンスは作品情報を持っているため余計な取得軽減のために格納しておく
        public void SetEpisodeMasterData(EpisodeMasterData emd) {
            // Overwrites any entry with the same episode id.
            EpisodeList[emd.EpisodeId] = emd;
        }
        // エピソードデータの取得
        public EpisodeMasterData GetEpisodeMasterData(int episodeId) {
            if (EpisodeList.ContainsKey(episodeId)) {
                return EpisodeList[episodeId];
            }
            return null;
        }
        // 作品リスト
        private IDictionary<int, DramaMasterData> dramaList { get; set; }
        private IDictionary<int, DramaMasterData> DramaList {
            get { var value = dramaList ?? new Dictionary<int, DramaMasterData>(); dramaList = value; return value; }
            set { dramaList = value; }
        }
        public void SetDramaMasterData(DramaMasterData dmd) {
            // Replaces the drama by id and also stores each of its episodes, so
            // GetEpisodeMasterData finds episodes that arrived inside drama responses.
            DramaList[dmd.DramaId] = dmd;
            foreach (var episode in dmd.EpisodeList) {
                SetEpisodeMasterData(episode);
            }
        }
        public DramaMasterData GetDramaMasterData(string packageName) {
            // Linear scan that returns the first drama with an equal package name, or null.
            return DramaList.Values.FirstOrDefault(item =>  string.Equals(item.PackageName, packageName));
        }
        public DramaMasterData GetDramaMasterData(int dramaId) {
            if (DramaList.ContainsKey(dramaId)) {
                return DramaList[dramaId];
            }
            return null; ;
        }

        // 多言語化データ
        private List<LanguageMasterData> languageList { get; set; }
        public List<LanguageMasterData> LanguageList {
            get { var value = languageList ?? new List<LanguageMasterData>(); languageList = value; return value; }
            set { languageList = value; }
        }
        // テキストデータ
        private Dictionary<int, I18nMaster> i18nList = null;
        public Dictionary<int, I18nMaster> I18nList {
            get { Dictionary<int, I18nMaster> value = i18nList ?? new Dictionary<int, I18nMaster>(); i18nList = value; return value; }
            set { i18nList = value; }
        }
        public LanguageMasterData CurrentLanguage {
            // UserStatus must already be set. The result is null when the user's language id is
            // not in LanguageList.
            get { return GetLanguageMasterData(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId); }
        }
        public void Awake() {
            // 複数個作成された場合は、2個目以降は削除
            if (this != Instance) {
                Destroy(this);
                return;
            }
            // 初期化
            ShopProductResponseData = null;
            DramaSearchResponseData = null;
        }

        // I18nデータのバイナリを読み込み
        public bool LoadLocalI18n(int languageId) {
            // 強制的にloginレスポンスから得られた言語リストを取得する
            //この処理はすでにlistを取得した後であることが前提．
            if (LanguageList.Count == 0) {
            }

            // Returns true only when the file is read and its version equals the one in
            // LanguageList. A missing or unreadable file, an unlisted language or a different
            // version returns false. For example, a file at version 3 with the list at version 4
            // gives false, yet the file's table stays in I18nList because LoadI18nMaster already
            // stored it.
            if (LoadI18nMaster(languageId)) {
                // バイナリからデータを生成
                I18nMaster master = GetI18nMaster(languageId);
                // 最新データと所持データのバージョンを比較してStreamingData[ここだけ読み込み]或いは、ダウンロードデータからデータ展開
                LanguageMasterData lmd = GetLanguageMasterData(languageId);
                if (lmd == null) {
                    return false;
                }
                if (string.Equals(lmd.Version, master.Version)) {
                    return true;
                }
            }
            return false;
        }
        // 端末に登録されている言語データを取得する
        // テキストデータを持っていない可能性があるのでnullを返す可能性がある
        private LanguageMasterData GetLanguageMasterData(int languageId) {
            // Returns the first entry whose id matches.
            foreach (LanguageMasterData lmd in LanguageList) {
                if (lmd.LanguageId == languageId) {
                    return lmd;
                }
            }
            return null;
        }
        public void ResponseRecommendDramaList(MessagePackObject obj) {
            // 作品一覧を取得
            SingletonMonoBehaviour<MasterDataManager>.Instance.RecommendDramaList.Clear();
            // The list was cleared first, so a response that is not a dictionary, or has no
            // drama_list key, leaves it empty.
            if (obj.IsDictionary) {
                MessagePackObjectDictionary dic = obj.AsDictionary();
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> kvp in dic) {
                    string key = kvp.Key.AsString();
                    MessagePackObject value = kvp.Value;

                    if (string.Equals("drama_list", key)) {
                        foreach (MessagePackObject dataObj in value.AsList()) {
                            RecommendDramaData data = RecommendDramaData.Unpack(dataObj);
                            SingletonMonoBehaviour<MasterDataManager>.Instance.RecommendDramaList.Add(data);

                        }
                    }
                }
            }
        }
        // ローカルのマイドラマのリストに、今einしたものをマイドラマの先頭へ。
        public void PutTopToQuavoTo(int dramaId) {
            foreach (var gd in TopDramaList ) {
                if (string.Equals(gd.Name, "QUAVOTO_TITLE")) {
                    // Only groups named QUAVOTO_TITLE change. With banner drama ids [5,7,9],
                    // dramaId 7 gives [7,5,9]. dramaId 3 gives [3,5,7,9], where the new entry has
                    // episode_id 0 and the THUMBNAIL_M type.
                    var index = gd.BannerList.FindIndex(x => x["drama_id"] == dramaId);
                    if (index >= 0) {
                        var data = gd.BannerList[index];
                        gd.BannerList.RemoveAt(index);
                        gd.BannerList.Insert(0, data);
                    } else {
                        var dict = new Dictionary<string, int>();
                        dict["drama_id"] = dramaId;
                        dict["episode_id"] = 0;
                        dict["thumbnail_type_id"] = ResourceDataManager.RESOURCE_TYPE.THUMBNAIL_M;
                        gd.BannerList.Insert(0, dict);
                    }
                }
            }
        }
        // これはTOPのみ
        public void ResponseDramaList(MessagePackObject obj) {
            // 作品一覧を取得
            SingletonMonoBehaviour<MasterDataManager>.Instance.TopDramaList.Clear();

            // Only drama_group and dmd_list keys are read. TopDramaList was cleared, but DramaList
            // is not, so dmd_list entries merge into the dramas already stored.
            MessagePackObjectDictionary dic = obj.AsDictionary();
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> kvp in dic) {
                string key = kvp.Key.AsString();
                MessagePackObject value = kvp.Value;

                if (string.Equals("drama_group", key)) {
                    foreach (MessagePackObject dataObj in value.AsList()) {
                        DramaGroupData data = DramaGroupData.Unpack(dataObj);
                        SingletonMonoBehaviour<MasterDataManager>.Instance.TopDramaList.Add(data);
                    }
                } else if (string.Equals("dmd_list", key)) {
                    foreach (MessagePackObject dataObj in value.AsList()) {
                        DramaMasterData dmd = DramaMasterData.Unpack(dataObj);
                        SingletonMonoBehaviour<MasterDataManager>.Instance.SetDramaMasterData(dmd);
                    }
                }
            }

        }

        // 言語リストデータから条件に当てはめて現在の言語IDから言語記述版をリストから抜き出す
        public void ResponseLanguageList(MessagePackObject value) {
            // Replaces the whole list and keeps the response's order.
            LanguageList.Clear();

            foreach (MessagePackObject obj in value.AsList()) {
                LanguageMasterData lmd = LanguageMasterData.Unpack(obj);
                LanguageList.Add(lmd);
            }
        }

        // 言語文書リストデータ
        // 1.内容一致で同文章は置き換え、無いものは追加する
        // 2.ローカルに保存する
        public void ResponseI18NList(MessagePackObject value) {
            MessagePackObjectDictionary dic = value.AsDictionary();
            // language_id, version and i18n must all be present. If any is missing, nothing is
            // saved and the existing table stays in place.
            if (dic.ContainsKey("language_id")) {
                int languageId = dic["language_id"].AsInt32();
                if (dic.ContainsKey("version")) {
                    string version = dic["version"].AsString();
                    I18nMaster master = new I18nMaster() {
                        Version = version,
                        LanguageId = languageId
                    };
                    if (dic.ContainsKey("i18n")) {
                        MessagePackObject i18nObj = dic["i18n"];
                        ;
                        foreach (MessagePackObject obj in i18nObj.AsList()) {
                            I18nMasterData imd = I18nMasterData.Unpack(obj);
                            if (master.I18nDict.ContainsKey(imd.I18nKey)) {
                                // 1.既にデータが存在する場合は文字を置換え
                            }
                            // 2.キー値からデータを取得する機能を設けるので、Dictionaryで管理
                            master.I18nDict[imd.I18nKey] = imd;
                        }
                        // 最新のデータはローカルへ保存しておく
                        SaveI18nMaster(master);
                        // The file is written before the in-memory table is replaced.
                        // LoadI18nMaster later reads the same path.
                        I18nList[languageId] = master;
                    }
                }
            }
        }
        // 言語データを取得検証用の為アクセス修飾子は一時的にprivate
        private I18nMaster GetI18nMaster(int languageId) {
            if (I18nList.ContainsKey(languageId)) {
                return I18nList[languageId];
            }
            return null;
        }
        // i18nのバイナリデータを読み込む
        public bool LoadI18nMaster(int languageId) {
            string path = ToI18nMasterPath(languageId);
            I18nMaster i18n = new I18nMaster();
            // ローカルにデータが無いまたは、バイナリの読み込みに失敗したら読み込み失敗
            if (SingletonMonoBehaviour<FileIOManager>.Instance.Exists(path)) {
                // バイナリはぬるぽしない限りは読み込み失敗はしない、バイナリファイルそのものが破損しない限り
                if (SingletonMonoBehaviour<FileIOManager>.Instance.ReadBinary(path, i18n.Read)) {
                    // The freshly read table replaces any table in memory, but only when
                    // ReadBinary reports success.
                    I18nList[languageId] = i18n;
                    return true;
                }
            }
            return false;
        }
        // i18nのバイナリデータを書き込む, キャッシングをしていないためI/Oが発生することになる
        private void SaveI18nMaster(I18nMaster master) {
            string path = ToI18nMasterPath(master.LanguageId);
            SingletonMonoBehaviour<FileIOManager>.Instance.WriteBinary(path, master.Write);
        }

        // 含有をしないメソッドは静的メソッドにはしない、リストの情報に依存しているため
        // keyから現在の言語IDを基にリストから取り出して変換を行う
        // この処理はGameUIManagerで行われるConvertText処理は代替しない
        public string I18N(string key) {
            // ユーザーステータスの初期化ができていない時は言語IDが決まらない
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus != null) {
                int languageId = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId;
                return I18N(key, languageId);
            }
            // Until UserStatus exists, the key comes back unchanged.
            return key;
        }
        // keyから指定した言語IDを基にリストから取り出して返す
        public string I18N(string key, int languageId) {
            // Returns the key when the language has no table or the table lacks it. For example,
            // I18N("NETWORK_DEFAULT_ERROR", 2) with no table for language 2 gives
            // "NETWORK_DEFAULT_ERROR".
            if (I18nList.ContainsKey(languageId)) {
                I18nMaster master = I18nList[languageId];
                if (master.I18nDict.ContainsKey(key)) {
                    return master.I18nDict[key].I18nValue;
                }
            }
            // 論外だが全て置換え文字列で対処できない時のためにキーをそのまま返しておく
            return key;
        }

        public static string ToI18nMasterPath(int languageId) {
            // Language 2 maps to TemporaryCachePath/ms/lang/2, one file per language shared by
            // saving and loading.
            return FileUtil.CombinePath(QuavoTo.FileIOManager.TemporaryCachePath, MASTER_DATA_DIRECTORY, MASTER_LANGUAGE_DIRECTORY, languageId.ToString());
        }
    }
}
