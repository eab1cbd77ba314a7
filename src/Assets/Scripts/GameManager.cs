/*
 * Runs a drama session: it turns a saved position into a running command thread and keeps the
 * save, backup, asset and manifest files behind it. Each kind of start (manifest text, raw script,
 * or a server request through RequestGameStart) ends in StartGame. StartGame loads the game scene,
 * resets state, sets LoadedDramaData, LoadedSaveData and LoadedDramaSaveData, and then starts one
 * of three coroutines. The download path fetches and decrypts the manifest, downloads missing
 * assets, loads the chapter script and hands it to StartGameV1, which builds the thread and fades
 * it in. Input (Next, Auto, Pause, Jump) is forwarded to the active thread, and EndChapter and
 * EndGame report to the server before starting the next chapter or returning home. The nested
 * resource provider reads the downloaded files, unpacks asset packs and keeps their headers for
 * metadata lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using MsgPack;
using GameClient;
using GameStyle;

using QuavoTo.V1;


namespace QuavoTo
{
/// <summary>
/// Singleton that owns the session state; Awake removes any duplicate component, so only the
/// registered instance runs Init.
/// </summary>
public class GameManager : SingletonMonoBehaviour<GameManager>
{
    /// <summary>
    /// Seconds FadeAnimation waits for the thread to become ready before fading back in anyway; it
    /// is compared against summed Time.deltaTime.
    /// </summary>
    const int maxFadeDuration = 5;

	/// <summary>
	/// Slot numbers that form the last part of save and backup paths.
	/// </summary>
	public const int TEMPORARY_SLOT = 0;
	/// <summary>
	/// Default slot for every save, load and backup helper that takes a slot argument.
	/// </summary>
	public const int DEFAULT_SAVE_SLOT = 1;

	/// <summary>
	/// Parent of the engine object; Clear destroys all its children and LoadComponents finds or
	/// creates the engine under it.
	/// </summary>
	[SerializeField]
	private Transform Wrap;

	public CommandEngine engine;
    /// <summary>
    /// Fixed at 60; Init copies it into Application.targetFrameRate.
    /// </summary>
    public int targetFrameRate
    {
        get
        {
            return 60;
        }
    }

	public CommandEngine Engine
	{
		get { return engine; }
	}

	/// <summary>
	/// Set by SetInGameFlg and cleared by SetOutGameFlg; Update fires the rotation callback only
	/// while it is true.
	/// </summary>
	private bool m_isInGame;
	public bool IsInGame
	{
		get { return m_isInGame; }
	}

	public string InGameName
	{
		get
		{
			// Empty string when no drama save is loaded.
			return LoadedDramaSaveData != null ? LoadedDramaSaveData.NickName : string.Empty;
		}
	}

	/// <summary>
	/// Cache for the config asset, filled on first read of individualConfig.
	/// </summary>
	private StandaloneConfigAsset _individualConfig;
	/// <summary>
	/// Loads the config from Resources on first read and caches it; a null load result is loaded
	/// again on the next read. Assignments to the property are discarded.
	/// </summary>
	public StandaloneConfigAsset individualConfig
	{
		get
		{
			_individualConfig = _individualConfig ?? Resources.Load<StandaloneConfigAsset> (ENGINE_V1_COMPONENT.INDIVIDUAL_CNF_FILE);
			return _individualConfig;
		}
		set {}
	}

	// 現在プレイ中ドラマのエピソードID
	public int CurrentEpisodeId
	{
		get
		{
			// Falls back to 0 when no save is loaded.
			return LoadedSaveData != null ? LoadedSaveData.EpisodeId : 0;
		}
	}

	// 現在プレイ中ドラマのドラマID
	public int CurrentDramaId
	{
		get
		{
			// Falls back to 0 when no drama data is loaded.
			return LoadedDramaData != null ? LoadedDramaData.DramaId : 0;
		}
	}

	// ドラマ内のプレイヤー名
	public string PlayerName
	{
		get
		{
            // In editor mode the placeholder text is returned whatever save data is loaded.
            if (EditorInteractManager.IsInEditorMode())
            {
                return "<Player>";
            }
			return LoadedDramaSaveData != null ? LoadedDramaSaveData.NickName : string.Empty;
		}
	}

	// スクリプト限定マストデータ
	public DramaMasterData LoadedDramaData;
	/// <summary>
	/// Position of the current session (story, chapter, command, slot); StartGame assigns it and
	/// the save and end methods write it back.
	/// </summary>
	public UserSaveData LoadedSaveData;
	/// <summary>
	/// Per-drama save that holds the nickname used by PlayerName and InGameName.
	/// </summary>
	public UserDramaSaveData LoadedDramaSaveData;

	/// <summary>
	/// Thread running the current script; StartGameV1 creates it, and Clear, Stop, EndChapter and
	/// _ResumeGame drop it.
	/// </summary>
	private CommandThread activeThread;
	public CommandThread ActiveThread { get { return activeThread; } }


	/// <summary>
	/// Directory names joined under the persistent data path: data/ep holds episode saves, data/dm
	/// per-drama saves and data/bk chapter backups.
	/// </summary>
	private const string USER_SAVE_DATA_ROOT = "data";
	private const string USER_EPISODE_SAVE_DATA_DIRECTORY = "ep";
	private const string USER_DRAMA_SAVE_DATA_DIRECTORY = "dm";

	private const string USER_SAVE_BACKUP_DIRECTORY = "bk";
	/// <summary>
	/// Joined under the temporary cache path: assets/&lt;package&gt;/&lt;hash&gt; for downloaded
	/// files and manifests/&lt;package&gt;/&lt;hash&gt; for manifests.
	/// </summary>
	private const string DRAMA_ASSET_DIRECTORY = "assets";
	private const string DRAMA_MANIFEST_DIRECTORY = "manifests";

    void Start()
    {
        // Installs the nested provider as both the resource loader and the metadata source only
        // when no provider is registered yet.
        if (ResourcesProvider.provider == null)
        {
            var provider = new GameResProvider();
            ResourcesProvider.provider = provider;
            ResourceMeta.SetProvider(provider);
        }
    }

	public void Awake()
	{
		// Singleton
		if (this != SingletonMonoBehaviour<GameManager>.Instance)
		{
			// Only this component is destroyed, not its game object, and Init is skipped.
			Destroy(this);
			return;
		}
		Init();
	}

	/// <summary>
	/// Resets frame rate, vsync and the three loaded-data references, then configures prefabs.
	/// StartGame calls it again inside its scene-load callback, which is why the new loaded data is
	/// assigned only after that call.
	/// </summary>
	public void Init()
	{
		// Application
		Application.targetFrameRate = targetFrameRate;

		// QualitySettings
		QualitySettings.vSyncCount = 1;


		LoadedSaveData = null;
		LoadedDramaData = null;
		LoadedDramaSaveData = null;
		ConfigurePrefabs();
	}

	public void Clear()
	{
		// The engine object, and the thread object created under it, are children of Wrap and go
		// with it; LoadComponents must run again before Engine is used.
		Wrap.DestroyChildren();

		engine = null;
		activeThread = null;
	}

	public void LoadComponents()
	{
		// An existing child named "engine" is reused; only when it is absent is a new one created.
		engine = Wrap.transform.Find<CommandEngine>("engine");

		if (engine == null)
		{
			engine = Wrap.AddChildGameObjectComponent<CommandEngine>("engine");
		}
	}

	/// <summary>
	/// Starts from manifest XML without a server round trip: only the package name and episode ids
	/// are taken from it, a save for the episode is loaded or created, and story, chapter and
	/// command override its position. For example, episode 2, chapter 3, command 10 later makes
	/// GetChapterManifest pick Episodes[1].Chapters[2] and the thread starts at command 10.
	/// </summary>
	public void StartWithManifest(string manifest, int episode, int chapter, int commandID, int slot = DEFAULT_SAVE_SLOT)
	{
        var decoded = XmlUtil.DeserializeXml<QuavoToManifest>(manifest);

        var dramaMasterData = new DramaMasterData();
        dramaMasterData.PackageName = decoded.PackageName;
        dramaMasterData.EpisodeList = decoded.Episodes.Select(E => new EpisodeMasterData(){EpisodeId = E.EpisodeId}).ToList();

        var saveData = LoadSaveDataCreateIfMissing(dramaMasterData.DramaId, episode, slot);
        saveData.StoryId = episode;
        saveData.ChapterId = chapter;
        saveData.CommandId = commandID;

        StartGame(dramaMasterData, saveData, manifest);
	}

    // ドラマのスクリプト取得からゲーム開始
    public void StartWithScript(string script, string canvasURL, int commandID, int slot = DEFAULT_SAVE_SLOT)
    {
        // An empty or null script starts nothing.
        if (string.IsNullOrEmpty(script))
        {
            return;
        }

        // キャンバスのセットアップ
        if ( (canvasURL != null) && (!CanvasManager.Load(canvasURL)))
        {
            return;
        }

        // ロード
        DramaMasterData dramaMasterData = new DramaMasterData();
        dramaMasterData.PackageName = "Editor";
        dramaMasterData.DramaId = 0;

        // Editor runs always use drama 0, episode 1 in the chosen slot; only the command id is
        // overridden, and the script path does not consult story or chapter.
        var saveData = LoadSaveDataCreateIfMissing(0, 1, slot);
        saveData.CommandId = commandID;
        // ゲーム開始
        StartGame(dramaMasterData, saveData, null, script);
    }

	/// <summary>
	/// Marks the session in game and writes the flag with the last played drama and episode to
	/// local user data at once.
	/// </summary>
	private void SetInGameFlg(UserSaveData save)
	{
		m_isInGame = true;
		UserDataManager.Instance.UserLocal.InGame = true;
		UserDataManager.Instance.UserLocal.LastPlayedDramaId = save.DramaId;
		UserDataManager.Instance.UserLocal.LastPlayedEpisodeId = save.EpisodeId;
		UserDataManager.Instance.SaveUserLocalData();
	}

	// ゲーム再開ボタン再開用
	public void SetOutGameFlg()
	{
		// Only the flag is cleared; the last-played ids written by SetInGameFlg stay in place.
		m_isInGame = false;
		UserDataManager.Instance.UserLocal.InGame = false;
		UserDataManager.Instance.SaveUserLocalData();
	}

	/// <summary>
	/// Merges server save records into local files. Each record in the first list is matched
	/// against the local save for its drama, episode and slot, creating an empty one if none
	/// exists. Records in the optional second list overwrite the nickname in the per-drama save.
	/// </summary>
	public void ResponseSaveData(MessagePackObject obj)
	{
		MessagePackObjectDictionary rootDic = obj.AsDictionary();
		rootDic.FirstOrDefault(D => D.Key == "050005").Value.AsList().ToList().ForEach((save) => 
		{
			UserSaveData userSaveData = UserSaveData.Unpack(save);
			var localSaveData = LoadSaveDataCreateIfMissing(userSaveData.DramaId, userSaveData.EpisodeId, userSaveData.SaveSlot);
			// A differing chapter takes every server field and writes the file; a matching chapter
			// keeps the local command position unless the branch below applies.
			if (localSaveData.DramaId == userSaveData.DramaId && localSaveData.EpisodeId == userSaveData.EpisodeId && localSaveData.ChapterId != userSaveData.ChapterId)
			{
				localSaveData.DramaId = userSaveData.DramaId;
				localSaveData.EpisodeId = userSaveData.EpisodeId;
				localSaveData.StoryId = userSaveData.StoryId;
				localSaveData.ChapterId = userSaveData.ChapterId;
				localSaveData.LanguageId = userSaveData.LanguageId;
				localSaveData.CommandId = userSaveData.CommandId;
				localSaveData.SaveSlot = userSaveData.SaveSlot;
				localSaveData.LastPlayedAt = userSaveData.LastPlayedAt;
				localSaveData.Serial = userSaveData.Serial;
				localSaveData.Version = userSaveData.Version;
				// Point lags the chapter by one here, e.g. server chapter 4 gives Point 3, while
				// ReachChapterEnd sets Point equal to the finished chapter.
				localSaveData.Point = userSaveData.ChapterId - 1;
				WriteData(localSaveData);
				// A save at command 1 is also written as the backup of that chapter; the reset
				// branch below sets command 1 as well.
				if (localSaveData.CommandId == 1)
				{
					WriteBackupData(localSaveData);
				}
			}
			else if (localSaveData.DramaId == userSaveData.DramaId && localSaveData.EpisodeId == userSaveData.EpisodeId && localSaveData.ChapterId == userSaveData.ChapterId && userSaveData.CommandId == 0)
			{
				GameManager.Instance.CopyBackupToSaveIfExists(userSaveData.DramaId, userSaveData.EpisodeId, userSaveData.ChapterId, userSaveData.SaveSlot);
				localSaveData = GameManager.Instance.LoadSaveDataCreateIfMissing(userSaveData.DramaId, userSaveData.EpisodeId, userSaveData.SaveSlot);
				localSaveData.CommandId = 1;
				localSaveData.Serial = userSaveData.Serial;
				localSaveData.LastPlayedAt = userSaveData.LastPlayedAt;
				localSaveData.Point = userSaveData.ChapterId - 1;
				GameManager.Instance.WriteData(localSaveData);
			}
		});

		// The second list is optional; when absent the drama save on disk is left untouched.
		if (rootDic.Any(D => D.Key == "050014"))
		{
			rootDic.FirstOrDefault(D => D.Key == "050014").Value.AsList().ToList().ForEach((save) =>
			{
				UserDramaSaveData userDramaData = UserDramaSaveData.Unpack(save);
				// LoadedDramaSaveData is replaced for every record, so after the loop it holds the
				// drama save of the last record.
				LoadedDramaSaveData = GameManager.Instance.LoadDramaSaveDataCreateIfMissing(userDramaData.DramaId);
				if (LoadedDramaSaveData.DramaId == userDramaData.DramaId)
				{
					LoadedDramaSaveData.NickName = userDramaData.NickName;
					GameManager.Instance.WriteData(LoadedDramaSaveData);
				}
			});
		}
	}

	/// <summary>
	/// Reads the local chapter (1 when no save exists), shows the loading indicator and asks the
	/// server to start the episode. On success the save is read again, since the request may have
	/// rewritten it, and play starts unless the chapter end was reached, in which case a chapter
	/// modal is shown. On failure only the indicator is hidden.
	/// </summary>
	public void RequestGameStart(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
	{
		UserSaveData saveData = GameManager.Instance.LoadSaveData(dramaId, episodeId, slot);
		DramaMasterData dmd = MasterDataManager.Instance.GetDramaMasterData(dramaId);
		int chapterId = 1; // 初期値
		if (saveData != null)
		{
			chapterId = saveData.ChapterId;
		}

		var indicator = GlobalSceneManager.ShowLoading(true);

		ApiManager.Instance.RequestEpisodeStart(dramaId, episodeId, chapterId, slot, () =>
		{
			if (indicator != null)
			{
				indicator.Hide();
			}

			saveData = GameManager.Instance.LoadSaveData(dramaId, episodeId, slot);
			EpisodeMasterData emd = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);

			Dictionary<string, object> modaldata = new Dictionary<string, object>();
			modaldata.Add("DramaMasterData", dmd);
			modaldata.Add("EpisodeMasterData", emd);
			// At a chapter end with stories available: chapter 2 of 5 shows the end modal in game
			// and the start modal outside it, while the last chapter shows the restart modal.
			// Without availability, a positive ruby balance offers reading ahead, otherwise coming
			// soon.
			if (saveData.IsReachChapterEnd)
			{
				if (UserDataManager.Instance.UserStoryStatus.available)
				{
					if (saveData.ChapterId < emd.ChapterNum)
					{
						if (GameManager.Instance.IsInGame)
						{
							GlobalSceneManager.ShowModal<ModalChapterEnd>(ModalName.MODAL_CHAPTER_END, modaldata);
						}
						else
						{
							GlobalSceneManager.ShowModal<ModalChapterStart>(ModalName.MODAL_CHAPTER_START, modaldata);
						}
					}
					else
					{
						GlobalSceneManager.ShowModal<ModalChapterStart>(ModalName.MODAL_CHAPTER_RESTART, modaldata);
					}
				}
				else
				{
					if(UserDataManager.Instance.UserStoryStatus.ruby > 0)
					{
						GlobalSceneManager.ShowModal<ModalAheadRead>(ModalName.MODAL_AHEAD_READ, modaldata);
					}
					else
					{
						GlobalSceneManager.ShowModal<ModalComingSoon>(ModalName.MODAL_COMING_SOON, modaldata);
					}
				}
			}
			else
			{
				GameManager.Instance.StartGame(dmd, saveData);
			}
		},
		() =>
		{
			if (indicator != null)
			{
				indicator.Hide();
			}
		});
	}

    /// <summary>
    /// Cancels downloads, marks the session in game and hides the main UI, then finishes after the
    /// game scene loads. Inside the callback the order matters: InitAllGameObjects and Init clear
    /// the previous session and null the loaded data, so the new data is assigned after them, and
    /// UI and engine components are loaded before the start coroutine that uses them. A script
    /// takes precedence over a manifest, which takes precedence over downloading.
    /// </summary>
    public void StartGame(DramaMasterData dmd, UserSaveData save, string manifest = null, string script = null)
    {
		DownloadManager.Instance.DestroyAllDownload();
		SetInGameFlg(save);

        // Export and override modes prepare the debug override folder for this package before
        // anything is loaded.
        if (DebugManager.Instance.ExportCurrentDrama || DebugManager.Instance.ResourcesOverride)
        {
            DebugManager.Instance.InitOverride(dmd.PackageName);
        }

        if (UIManager.IsInstantiated())
		{
			UIManager.Instance.Activate(false);
		}

        GlobalSceneManager.LoadGameScene(() =>
        {
            // Runs in the new scene, after the previous scene's downloads were cancelled above.
            DownloadManager.Instance.ClearCachedPool();

            GameUIManager.Instance.Activate(true);
            InitAllGameObjects();
            Init();

            LoadedDramaData = dmd;
            LoadedSaveData = save;
			LoadedDramaSaveData = LoadDramaSaveDataCreateIfMissing(dmd.DramaId);
            if (!string.IsNullOrEmpty(script))
            {
                GameUIManager.Instance.LoadComponentsEditor();
            }
            else
            {
                GameUIManager.Instance.LoadComponents();
            }
            LoadComponents();

            if (GameUIManager.Instance.Loading != null)
            {
                GameUIManager.Instance.Loading.Open();
            }
            if (! string.IsNullOrEmpty(script))
            {
                StartCoroutine(StartInEditorWithScript(script, "Editor"));
            }
			else if (!string.IsNullOrEmpty(manifest))
			{
				StartCoroutine(StartInEditorMode(manifest));
			}
            else
            {
                StartCoroutine(DownloadAssetAndStart());
            }


            // 入力音量の設定
            SetAutoSpeed(UserDataManager.Instance.UserLocal.AutoDialogSpeed);
            // Volumes and auto speed come from local user settings at every start; SetAutoSpeed
            // also writes the speed back to them.
            AudioManager.SetVolume(AudioGroup.GroupType.BGM, UserDataManager.Instance.UserLocal.BGMVolume);
            AudioManager.SetVolume(AudioGroup.GroupType.VOICE, UserDataManager.Instance.UserLocal.VoiceVolume);
            AudioManager.SetVolume(AudioGroup.GroupType.SFX, UserDataManager.Instance.UserLocal.SFXVolume);
            LoadedSaveData.EnableHistoryLog ();
        });
    }

    /// <summary>
    /// Does nothing without a running thread; otherwise the whole game restarts at the given
    /// command.
    /// </summary>
    public void ResumeGame(int commandId)
	{
		if (ActiveThread == null) { return; }
		StartCoroutine(_ResumeGame(commandId));
	}

	/// <summary>
	/// Waits frame by frame until the thread reports termination before destroying it, so the old
	/// thread has stopped before StartGame builds a new one. The command id goes into the loaded
	/// save, which StartGameV1 reads as its start point.
	/// </summary>
	private IEnumerator _ResumeGame(int commandId)
	{
		ActiveThread.Terminate();

		while(!ActiveThread.IsTerminated)
		{
			yield return null;
		}

		Destroy(ActiveThread.gameObject);
		activeThread = null;

        LoadedSaveData.CommandId = commandId;

		StartGame(LoadedDramaData, LoadedSaveData);
	}

	/// <summary>
	/// Wraps the download-and-start routine; when it reports failure a popup offers a retry, which
	/// restarts this coroutine, or ending the game. Success needs nothing more because the inner
	/// routine has already started the thread.
	/// </summary>
	IEnumerator DownloadAssetAndStart()
	{
        var co = new CoroutineWithData(this, _DownloadAssetAndStart());
		yield return co.Coroutine;
        if (co.IsSuccess)
        {

        }
        else
        {
            var message = MasterDataManager.Instance.I18N ("DOWNLOAD_FAILED_MESSAGE");
			GameUIManager.Instance.OpenPopupMessage(message,
                () => 
                {
                    StartCoroutine(DownloadAssetAndStart());
                },
                () =>
                {
					GameManager.Instance.EndGame();
                });
        }
	}

	/// <summary>
	/// Maps the 1-based StoryId and ChapterId to list positions, e.g. story 2, chapter 3 gives
	/// Episodes[1].Chapters[2]. No manifest or an index outside either list gives null. StoryId is
	/// a position here, while IsEndEpisode compares it with EpisodeId.
	/// </summary>
	ChapterManifest GetChapterManifest()
	{
		if (engine.Manifest == null) { return null; }

		int storyIndex = LoadedSaveData.StoryId-1;
		if (storyIndex < 0 || storyIndex >= engine.Manifest.Episodes.Count) { return null; }

		EpisodeManifest eps = engine.Manifest.Episodes[storyIndex];

		int chapterIndex = LoadedSaveData.ChapterId-1;
		if (chapterIndex < 0 || chapterIndex >= eps.Chapters.Count) { return null; }

		return eps.Chapters[chapterIndex];
	}

	/// <summary>
	/// Steps in order: load the manifest, resolve the chapter, fix the screen orientation from the
	/// manifest, collect assets whose files are missing, download them and record timing, prefetch
	/// episode images during the prologue, then load the canvas and start the version 1 script. Any
	/// failing step yields "failed" and stops.
	/// </summary>
	IEnumerator _DownloadAssetAndStart()
	{
        FirebaseManager.LogFirstDownloadStart();
        var co = new CoroutineWithData(this, LoadManifest());
		yield return co.Coroutine;
        if (!co.IsSuccess)
        {
            yield return "failed";
            yield break;
        }

		List<AssetManifest> assets = new List<AssetManifest>();

		bool isSuccess = true;
		// 現在のチャプターのマニフェスト
		ChapterManifest chapterManifest = null;

		// チャプターを取得
		chapterManifest = GetChapterManifest();

        // マニフェストからアセットリストを取得
		if (chapterManifest != null)
		{
			// The manifest decides orientation before any asset is loaded.
			if (Engine.Manifest.Portrait.available)
			{
                FixPortrait();
			}
			else
			{
                FixLandScape();
			}
			try
			{
                
                // 初回時、エピソード内の全チャプターを事前にダウンロード
				if (UserDataManager.Instance.UserLocal.IsDownloadFirst(LoadedDramaData.DramaId))
				{
					// エピソード内全チャプター
					foreach (AssetManifest asset in Engine.Manifest.GetAssets ())
					{
						string path = ToDramaAssetPath (asset.Hash);
						if (!File.Exists (path))
						{
							assets.Add (asset);
						}
					}
				}
                else
                {
                    // 現チャプターのみ
					foreach (AssetManifest t in chapterManifest.Assets)
					{
						string storagePath = ToDramaAssetPath(t.Hash);
						if (!File.Exists(storagePath))
						{
							assets.Add(t);
						}
					}
                }
			}
			catch (Exception)
			{
				isSuccess = false;
			}
		}
		else
		{
			isSuccess = false;
		}

		if (!isSuccess)
		{
			yield return "failed";
            yield break;
		}

        // ファイルが存在しないアセットはダウンロード
		if (assets.Count > 0)
		{
            // Elapsed real time is floored to whole milliseconds, e.g. 1.2345 s gives 1234.
            float _startTime = Time.realtimeSinceStartup;
			var downloadCo = new CoroutineWithData(this, DownloadAssetManifests(assets));
			yield return downloadCo.Coroutine;
            if (!downloadCo.IsSuccess)
            {
                yield return "failed";
                yield break;
            }
            float _endTime = Time.realtimeSinceStartup;
            double _timeElapsed = Mathf.Floor((_endTime - _startTime)*1000.0f);

            var asset_data = new AssetDownloadAnalyticsData
            {
                drama_id = LoadedSaveData.DramaId,
                episode_id = LoadedSaveData.EpisodeId,
                chapter_id = LoadedSaveData.ChapterId,
                asset_num = assets.Count,
                ms = _timeElapsed
            };
            AnalyticsHelper.PushData(asset_data,false);
		}


        // プロローグ再生時、エピソードの画像を事前取得
        if (LoadedSaveData.EpisodeId == LoadedDramaData.PrologueEpisodeId)
        {
            foreach(var episode in LoadedDramaData.EpisodeList)
            {
                if (episode.EpisodeTypeId == (int)GameStyleMasterDefine.EPISODE_TYPE.MAIN_STORY)
                {
                    var url = episode.GetUrl(6);

                    var paramDic = new Dictionary<string, object> 
                    { 
                    };

                    // Prefetches start without callbacks and are not awaited; the routine goes on
                    // at once.
                    DownloadManager.Instance.DownloadTexture(url, paramDic, null, null, null);
                }
            }
        }

        FirebaseManager.LogFirstDownloadEnd();

        // Play starts only when the canvas loads, the chapter path names an asset in the manifest
        // and the engine version parses to exactly 1; every other case reaches the final "failed".
        if (CanvasManager.Load(chapterManifest.Canvas))
        {
			// ドラマ再生開始
			AssetManifest scriptAsset = Engine.Manifest.GetAsset(chapterManifest.Path);
            if (scriptAsset != null)
            {
				if (int.Parse(engine.Manifest.Engine.Version) == 1)
				{
					var startCo = new CoroutineWithData(this, StartGameV1(scriptAsset));
					yield return startCo.Coroutine;
					if (!startCo.IsSuccess)
					{
						yield return "failed";
						yield break;
					}
					// A null yield after the start routine marks success.
					yield return null;
					yield break;
				}
            }

        }

        yield return "failed";
	}

    /// <summary>
    /// Names the thread object "Editor" and never reports failure.
    /// </summary>
    IEnumerator StartInEditorWithScript(string script, string hash)
    {
        StartGameV1(script, hash);
        yield return null;
        yield break;
    }

	/// <summary>
	/// A parse error goes to OnError when given and is otherwise dropped, leaving the previous
	/// engine manifest in place. A missing chapter stops the session; the canvas result is not
	/// checked, and the script text is loaded through the resource provider by its path.
	/// </summary>
	IEnumerator StartInEditorMode(string manifest, Action<string> OnError = null)
	{
		try 
		{
			engine.Manifest = XmlUtil.DeserializeXml<QuavoToManifest>(manifest);
		}
		catch (Exception e)
		{
			if (OnError != null)
			{
				OnError(e.Message);
			}
		}
		ChapterManifest chapterManifest = GetChapterManifest();

		if (chapterManifest == null)
		{
			Stop();
			yield return "failed";
			yield break;
		}

		CanvasManager.Load(chapterManifest.Canvas);

		AssetManifest scriptAsset = Engine.Manifest.GetAsset(chapterManifest.Path);
		if (scriptAsset != null)
		{
			StartGameV1(ResourcesProvider.LoadText(scriptAsset.Path), scriptAsset.Hash);
			yield return null;
			yield break;
		}

		yield return "failed";
	}

	/// <summary>
	/// Gets the manifest entry for the save's serial, asking the server for it when absent and
	/// reading it again after the reply. The encrypted manifest is downloaded into the cache when
	/// its file is missing, then decrypted with the master key and the entry key, parsed into
	/// engine.Manifest, and any failing step yields "failed".
	/// </summary>
	private IEnumerator LoadManifest()
	{
		bool isSuccess = true;

        var data = LoadedDramaData.GetManifestData(LoadedSaveData.Serial);
		if (data == null)
		{
            var isRequesting = true;
			isSuccess = true;
			ApiManager.Instance.RequestArchivedManifest(LoadedDramaData.DramaId, LoadedSaveData.Serial,
				() =>
				{
					isRequesting = false;
					isSuccess = true;
				},
				() =>
				{
					isRequesting = false;
					isSuccess = false;
				}
			);
            // The callbacks only set flags; this loop polls each frame until one of them has run.
            while(isRequesting)
            {
                yield return null;
            }
			if (isSuccess)
			{
				data = LoadedDramaData.GetManifestData(LoadedSaveData.Serial);
			}
			else
			{
				yield return "failed";
				yield break;
			}
		}

		// マニフェストファイルを取得 
		string manifestPath = GetDramaManifestPath(LoadedDramaData.PackageName, data.hash);

        bool isDownloading = true;
			isSuccess = true;
			// A cached manifest file skips the download but is still decrypted and parsed below.
			if (!File.Exists(manifestPath))
			{
				Dictionary<string, object> headerDic = new Dictionary<string, object>();
				headerDic.Add("s3_encryption_key", data.encryption_key);
				headerDic.Add("encryption_key", data.encryption_key);
			headerDic.Add("retry", 5);
				DownloadManager.Instance.DownloadAsset(data.url, manifestPath, headerDic, () =>
				{
					isDownloading = false;
				},
				() =>
				{
					isSuccess = false;
					isDownloading = false;
				}, null);
			}
			else
			{
				isDownloading = false;
			}

            while (isDownloading)
            {
                yield return null;
            }

            if (isSuccess)
			{
                bool isDeserialized = true;
				try
				{
                    byte[] bytes = File.ReadAllBytes(manifestPath);
                    string text = string.Empty;

                    // デバッグ時はオーバライド点
                    if (DebugManager.Instance.IsOverridable(LoadedDramaData.PackageName, "manifest.xml"))
                    {
                        text = File.ReadAllText(DebugManager.Instance.getOverridablePath(LoadedDramaData.PackageName, "manifest.xml"));
                    }
                    else
                    {
                        // 復号
                        bytes = Crypt.DecryptAES(bytes, Crypt.MasterKey, data.encryption_key, Crypt.CRYPT_TYPE.AES_256);
                        text = FileUtil.GetTextWithoutBOM(bytes);
                        // Export mode writes the decrypted text to the override path, which the
                        // override branch above reads on later runs.
                        if (DebugManager.Instance.ExportCurrentDrama)
                        {
                            var path = DebugManager.Instance.getOverridablePath(LoadedDramaData.PackageName, "manifest.xml");
                            FileUtil.CreateDirectoryIfNotExist(path);
                            File.WriteAllText(path, text);
                        }
                    }
                    // load xml and save as object
                    engine.Manifest = XmlUtil.DeserializeXml<QuavoToManifest>(text);
				}
				catch (Exception)
				{
                    isDeserialized = false;
					// ファイル消して
					FileIOManager.Instance.Delete(manifestPath);
				}

                if (isDeserialized)
                {
                    yield return null;
                }
                else
                {
                    yield return "failed";
                }

			}
			else
			{
				yield return "failed";
			}
	}

	/// <summary>
	/// Asks the server for download info for the distinct hashes and fails unless the response
	/// lists exactly as many resources. All downloads then start together; each success moves the
	/// progress bar (3 of 4 gives 0.75), and the routine waits until every file arrives or one
	/// fails.
	/// </summary>
	private IEnumerator DownloadAssetManifests(List<AssetManifest> assetList)
	{
        GameUIManager.Instance.Loading.Progress(0);
		
		// リスト化
		HashSet<string> hashList = new HashSet<string>();
		foreach (AssetManifest t in assetList)
		{
			hashList.Add(t.Hash);
		}


        var isRequesting = true;
		var isSuccess = false;

        var dramaId = LoadedDramaData.DramaId;
        var packageName = LoadedDramaData.PackageName;
        ApiManager.Instance.RequestDramaResource( dramaId, packageName, hashList.ToList(),
			() =>
			{
				isSuccess = true;
				isRequesting = false;
			},
			() =>
			{
				isRequesting = false;
			}
		);

        while (isRequesting)
        {
            yield return null;
        }

		if (!isSuccess)
		{
			yield return "failed";
			yield break;
		}

		int total = hashList.Count;
		int cnt = 0;

		// Only the counts are compared; hashes in the response are not matched to the request.
		if (MasterDataManager.Instance.DramaResourceResponseData.resources.Count != hashList.Count)
		{
			yield return "failed";
			yield break;
		}

        var res = MasterDataManager.Instance.DramaResourceResponseData.resources;
        foreach (DramaResourceMasterData resource in res)
        {
			var storagePath = ToDramaAssetPath(resource.Hash, LoadedDramaData.PackageName);

			Dictionary<string, object> headerDic = new Dictionary<string, object>();
			headerDic.Add("s3_encryption_key", resource.EncryptionKey);
			headerDic.Add("retry", 3);

			DownloadManager.Instance.DownloadAsset(resource.Url, storagePath, headerDic, () =>
			{
				cnt++;
				float p = (float)cnt / (float)total;
                GameUIManager.Instance.Loading.Progress(p);
			},
			() =>
			{
				isSuccess = false;
			}, null);
        }

        // A failure ends the wait at once, without waiting for downloads still in flight.
        while( (total) != cnt && isSuccess)
        {
            yield return null;
        }

		if (!isSuccess)
		{
			yield return "failed";
			yield break;
		}

        GameUIManager.Instance.Loading.Progress(1.0f);

        yield return null;
	}

	public void JumpCommand(int commandId)
	{
		// Ignored when no thread is running.
		if (ActiveThread != null)
		{
			ActiveThread.Jump(commandId);
		}
	}

	/// <summary>
	/// Returns at once when there is no fade screen. Otherwise it hides loading, fades to black
	/// over 0.5 s, waits for the thread to become ready for at most about maxFadeDuration seconds,
	/// fades back in and runs the thread. After 2 s the UI is shown unless FirstVisibleSetup was
	/// set again during that time.
	/// </summary>
	IEnumerator FadeAnimation()
	{
		if (!GameUIManager.IsInstantiated() || GameUIManager.Instance.FadeScreen == null)
		{
            yield return null;
			yield break;
		} 

		if (GameUIManager.Instance.Loading != null)
		{
			GameUIManager.Instance.Loading.Hide();
		}
		
        yield return GameUIManager.Instance.FadeScreen.FadeTask(FadeScreenUI.FADE_TYPE.OUT, 
                0.5f, FadeScreenUI.FADE_COLOR.BLACK);

        float duration = 0f;
		while (!activeThread.IsReadyToPlay)
		{
            // The limit is checked before the frame time is added, so at 60 fps a thread that
            // never becomes ready is waited on for about 5 s plus one frame.
            if (duration > maxFadeDuration) { break; }
            duration += Time.deltaTime;
            yield return null;
		}

        yield return GameUIManager.Instance.FadeScreen.FadeTask(FadeScreenUI.FADE_TYPE.IN, 
                0.5f, FadeScreenUI.FADE_COLOR.BLACK);


        // 初回のみ
        GameUIManager.Instance.FirstVisibleSetup = false;

		activeThread.Run();
        yield return new WaitForSeconds (2.0f);

		if (GameUIManager.Instance && !GameUIManager.Instance.FirstVisibleSetup) {
			GameUIManager.Instance.UIHidden = false;
		}
	}

	/// <summary>
	/// Looks for a chapter numbered ChapterId + 1 in the episode whose EpisodeId equals StoryId;
	/// finding one means chapters remain. With chapters 1 to 4, chapter 3 gives false and chapter 4
	/// gives true. When no episode matches, the episode also counts as ended.
	/// </summary>
	bool IsEndEpisode()
	{
		foreach (EpisodeManifest eM in engine.Manifest.Episodes)
		{
			if (eM.EpisodeId == LoadedSaveData.StoryId)
			{
				foreach (ChapterManifest cM in eM.Chapters)
				{
					if (cM.ChapterId == LoadedSaveData.ChapterId + 1)
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Destroys the thread object if there is one, then resets scene, audio, UI and caches.
	/// </summary>
	public void Stop()
	{
		if (activeThread)
		{
			Destroy(activeThread.gameObject);
			activeThread = null;
		}
		GameManager.Instance.InitAllGameObjects();
	}

	/// <summary>
	/// Destroys the thread; in editor mode it reports the finish and stops. Otherwise it logs
	/// analytics, records the chapter as reached and tells the server the story ended. Each
	/// RequestStoryEnd passes EndChapter as its failure callback, so a failed request runs this
	/// whole method again.
	/// </summary>
	public void EndChapter()
	{
		if (activeThread != null)
		{
			Destroy(activeThread.gameObject);
			activeThread = null;
		}

		if (EditorInteractManager.IsInEditorMode())
		{
			EditorInteractManager.OnDramaFinish();
            Stop();
			return;
		}

		if (LoadedDramaData.PrologueEpisodeId == LoadedSaveData.EpisodeId)
		{
			// 初話時のチャプター終了ログ出力
			FirebaseManager.LogFirstChapterEnd();
		}
		else
		{
			// チャプター終了ログ出力
			FirebaseManager.LogChapterEnd(LoadedSaveData.ChapterId);
		}

		ReachChapterEnd();

		string message = string.Empty;
		if (IsEndEpisode())
		{
            // The prologue of a drama with more than one episode also resets the user story and
            // then leads to episode select, or home when no main-story episode exists.
            if (LoadedDramaData.PrologueEpisodeId == LoadedSaveData.EpisodeId && LoadedDramaData.EpisodeList.Count > 1)
            {
				
                ApiManager.Instance.RequestStoryEnd(LoadedSaveData,
                    () => 
                    {
						// A successful reset shows a message first; a failed reset goes straight
						// to the same episode-select-or-home choice.
						ApiManager.Instance.RequestUserStoryReset(LoadedSaveData,
                            ()=>
                            {
                                message = MasterDataManager.Instance.I18N ("PROLOGUE_END_MESSAGE");
                                GameUIManager.Instance.OpenPopupConfirm(null, message, () =>
                                {
                                    if ( LoadedDramaData.EpisodeList.Any(ep => ep.EpisodeTypeId == (int)GameStyleMasterDefine.EPISODE_TYPE.MAIN_STORY))
                                    {
                                        GameUIManager.ShowModal (ModalName.MODAL_EPISODE_SELECT, null,
                                            (IDictionary<string,object> data ) =>
                                        {
                                        });
                                    }
                                    else
                                    {
                                        GameManager.Instance.EndGame();
                                    }
                                });
                            },
                            ()=>
                            {
                                if ( LoadedDramaData.EpisodeList.Any(ep => ep.EpisodeTypeId == (int)GameStyleMasterDefine.EPISODE_TYPE.MAIN_STORY))
                                {
                                    GameUIManager.ShowModal (ModalName.MODAL_EPISODE_SELECT, null,
                                        (IDictionary<string,object> data ) =>
                                    {
                                    });
                                }
                                else
                                {
                                    GameManager.Instance.EndGame();
                                }
                                
                            });
                    },EndChapter);
            }
            else
            {

                ApiManager.Instance.RequestStoryEnd(LoadedSaveData,
                    () => 
                    {
                        // Other finished episodes show the review modal when it is due, otherwise
                        // an end message, and both end the game.
                        if (ModalReview.IsOpenPopup())
                        {
                            GameUIManager.ShowModal(ModalName.MODAL_REVIEW, null,
                                (IDictionary<string, object> data) =>
                                {
                                    GameManager.Instance.EndGame();
                                });
                        }
                        else
                        {
                            message = MasterDataManager.Instance.I18N ("CHAPTER_END_MESSAGE");
                            GameUIManager.Instance.OpenPopupConfirm(null, message, () =>
                            {
								GameManager.Instance.EndGame();
                            });
                        }
                    },EndChapter);
            }

		}
		else
		{
			// With chapters left, audio stops and the next chapter is requested after the server
			// records the end.
			AudioManager.StopAll (0.5f);
			ApiManager.Instance.RequestStoryEnd (LoadedSaveData,
				() => 
				{
					// RequestGameStart reads the save again after its own server request, so the
					// chapter it opens depends on what that request writes.
					GameManager.Instance.RequestGameStart(LoadedSaveData.DramaId, LoadedSaveData.EpisodeId, DEFAULT_SAVE_SLOT);
				},EndChapter);
		}
	}

	/// <summary>
	/// Fades out BGM; in editor mode it only stops. With a save file present it saves the thread
	/// position if a thread exists, flags the save dirty and uploads it with the drama save,
	/// returning home whether the upload succeeds or fails. Without a save file it goes home at
	/// once.
	/// </summary>
	public void EndGame()
	{
        AudioManager.Stop(AudioGroup.GroupType.BGM, 0.3f);

        if (EditorInteractManager.IsInEditorMode())
        {
            Stop();
            return;
        }

		// The existence check combines the drama id from the drama data with the episode and slot
		// of the loaded save.
		if (ExistsSaveData(LoadedDramaData.DramaId, LoadedSaveData.EpisodeId, LoadedSaveData.SaveSlot))
		{
			var indicator = GlobalSceneManager.ShowLoading(true);

			if (activeThread) SaveGame();
			LoadedSaveData.IsDirty = true;

			ApiManager.Instance.RequestSaveUserData(LoadedSaveData, LoadedDramaSaveData,
				() =>
				{
					indicator.Hide();
					BackToHome();
				},
				() =>
				{
					indicator.Hide();
					BackToHome();
				}
			);
		}
		else
		{
			BackToHome();
		}
	}

	/// <summary>
	/// Resets game objects, clears the in-game flag, deactivates the game UI, passes the drama id
	/// to the master data and loads the main scene; editor mode only stops.
	/// </summary>
	void BackToHome()
	{
        if (EditorInteractManager.IsInEditorMode())
        {
            Stop();
            return;
        }

		InitAllGameObjects();
		SetOutGameFlg();
		if (GameUIManager.IsInstantiated())
		{
			GameUIManager.Instance.Activate(false);
		}
		MasterDataManager.Instance.PutTopToQuavoTo(LoadedSaveData.DramaId);
		GlobalSceneManager.LoadMainScene(() =>
		{

		});
	}

	/// <summary>
	/// Resets scene state and applies it to the current engine, stops audio, destroys engine and
	/// game UI children and resumes the main UI window. The shared texture and audio caches are
	/// emptied before unused assets are unloaded.
	/// </summary>
	public void InitAllGameObjects()
	{
		SceneStateManager.ResetState();
		SceneStateManager.ApplyState(engine);
		SceneStateManager.Init();
		AudioManager.StopAll(0.5f);

		// 現存パーツの破棄
		GameManager.Instance.Clear();
		if (GameUIManager.IsInstantiated())
		{
			GameUIManager.Instance.Clear();
		}

		if (UIManager.IsInstantiated())
		{
			UIManager.Instance.ResumeActiveWindow();
		}

		// Resources Cache 
		// シーン単位
		SharedResources<Texture2D>.ClearAll();
		SharedResources<AudioClip>.ClearAll();

		Resources.UnloadUnusedAssets();

	}

	/// <summary>
	/// Ignored when no thread is running.
	/// </summary>
	public void Pause()
	{
		if (ActiveThread != null)
		{
			ActiveThread.Pause();
		}
	}

	public void Next()
	{
		if (ActiveThread != null)
		{
			// Auto advance is stopped before advancing, so a manual step always leaves auto mode.
			ActiveThread.StopAuto();
			ActiveThread.Next();
		}
	}

	/// <summary>
	/// Stops auto on the thread and fires the stop event on the game UI when that singleton exists;
	/// each part is skipped independently.
	/// </summary>
	public void AutoStop()
	{
		if(ActiveThread != null)
		{
			ActiveThread.StopAuto();
		}
		if(SingletonMonoBehaviour<GameUIManager>.Instance)
		{
			SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerateStops.Invoke();
		}
	}

	/// <summary>
	/// Fires the accelerate event and starts the thread's debug auto mode, which takes no speed
	/// values; AutoNormal passes the configured waits instead.
	/// </summary>
	public void Auto()
	{
		if (SingletonMonoBehaviour<GameUIManager>.Instance)
		{
			SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerate.Invoke();
		}
		if (ActiveThread != null)
		{
			ActiveThread.StartAutoDebug();
		}
	}

	//オートモード速度変更処理に特化(テキスト待機時間・テキスト表示時間)
	public void SetAutoSpeed(float percent)
	{
        UserDataManager.Instance.UserLocal.AutoDialogSpeed = percent;
		GameManager.Instance.AutoModeWaitMin = Mathf.Lerp(3f, 1f, percent);
		GameManager.Instance.AutoModeWaitPerChar = Mathf.Lerp (0.05f, 0.01f, percent);
	}

	//オートモード速度の取得
	public float GetAutoModeSpeed()
	{
        float minSpeed = Mathf.InverseLerp(3f, 1f, SingletonMonoBehaviour<GameManager>.Instance.AutoModeWaitMin);
        float charSpeed = Mathf.InverseLerp(0.05f, 0.01f, SingletonMonoBehaviour<GameManager>.Instance.AutoModeWaitPerChar);
		return (minSpeed + charSpeed) / 2.0f;
	}

	/// <summary>
	/// Fires the accelerate event, then starts auto on the thread with the current per-character
	/// and minimum waits.
	/// </summary>
	public void AutoNormal()
	{
		if (SingletonMonoBehaviour<GameUIManager>.Instance)
		{
			SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerate.Invoke();
		}
		if (ActiveThread != null)
		{
			ActiveThread.StartAuto(AutoModeWaitPerChar, AutoModeWaitMin);
		}
	}

	/// <summary>
	/// Last resolved orientation, compared in Update.
	/// </summary>
	private DeviceOrientation m_orientation = DeviceOrientation.Portrait;
    /// <summary>
    /// Auto waits in seconds, written by SetAutoSpeed and passed to the thread by AutoNormal.
    /// </summary>
    public float AutoModeWaitMin = 2.0f;
	public float AutoModeWaitPerChar = 0.03f;

    /// <summary>
    /// Compares the resolved orientation every frame and fires the rotation callback only on a
    /// change while in game. The stored value updates out of game too, so a change made there fires
    /// no callback later.
    /// </summary>
    void Update()
        {
			// Management Orientation
			var orientation = getOrientation();
			if (m_orientation != orientation)
			{
				m_orientation = orientation;
				if (IsInGame && m_deviceRotateCB != null)
				{
					m_deviceRotateCB();
				}
			}
		}

    // Command文字列中に存在する [name] タグをプレイヤー名に置換する
    public static string ReplacePlayerName(string text)
	{
        // [name] is first rewritten to [namae] and then every [namae] is replaced, so both tags
        // become the player name; null text stays null.
        return ((text != null) ? text.Replace("[name]", "[namae]").Replace("[namae]", GameManager.Instance.PlayerName) : null);
	}

    public void UpdateRemoteUserData()
	{
		// Skipped in editor mode; the upload gets no callbacks, so its result is not awaited or
		// handled.
		if (EditorInteractManager.IsInEditorMode()) { return; }

		// セーブデータリモート登録
        ApiManager.Instance.RequestSaveUserData (LoadedSaveData, LoadedDramaSaveData, null, null);
	}

	void ReachChapterEnd()
	{
		// Point becomes the finished chapter, e.g. chapter 4 gives Point 4, and is written to disk
		// at once.
		LoadedSaveData.Point = LoadedSaveData.ChapterId;
		WriteData(LoadedSaveData);
	}


	// 履歴ログ文字列
	public string GetHistoryLog()
	{
		if (LoadedSaveData == null)
		{
			return null;
		}

		List<int> historyTextIDs = LoadedSaveData.HistoryTextIDs;
		if (historyTextIDs == null)
		{
			return null;
		}

		if (ActiveThread == null || ActiveThread.Commands == null)
		{
			return null;
		}

		Dictionary<int, ContentCommand> index = new Dictionary<int, ContentCommand>();

        foreach (var t in ActiveThread.Commands)
        {
        	// AddContentCommandのみ
			if (t.GetType() != typeof(ContentCommand))
			{
				continue;
			}
			index[t.Id] = (ContentCommand)t;
        }

		string buffer = string.Empty;
		foreach (var textId in historyTextIDs)
		{
            // Each id scans the whole command list, so the cost grows with history length times
            // command count.
            foreach (var t in ActiveThread.Commands)
            {
                if (t.Id != textId) { continue; }
                // AddContentCommandのみ
                if (t.GetType() != typeof(ContentCommand)) { continue; }

				ContentCommand cmd = (ContentCommand)t;
                var nickName = string.IsNullOrEmpty (cmd.NickName) ? string.Empty: ReplacePlayerName(cmd.NickName) + ": ";
				var s = nickName + ReplacePlayerName(cmd.Text);
				buffer += s + "\n";
            }
		}

		return buffer;
	}

	public bool IsPortrait
	{
		get
		{
			DeviceOrientation orientation = getOrientation();
			// Upside-down portrait also counts as portrait.
			if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
			{
				return true;
			} else {
				return false;
			}
		}
	}
		
	/// <summary>
	/// Unknown and face-up or face-down readings fall back to the screen shape: 720x1280 gives
	/// Portrait, and a square or wider screen gives LandscapeLeft.
	/// </summary>
	DeviceOrientation getOrientation()
	{
		DeviceOrientation orientation = Input.deviceOrientation;
		if(orientation == DeviceOrientation.Unknown || 
			orientation == DeviceOrientation.FaceDown || 
			orientation == DeviceOrientation.FaceUp)
			{
				if(Screen.width < Screen.height)
				{
					orientation = DeviceOrientation.Portrait;
				}
				else
				{
					orientation = DeviceOrientation.LandscapeLeft;
				}
			}

			return orientation;
	}


    //======public==========
    public static void FixLandScape()
    {
        // Forces landscape-left and allows auto-rotation only between the two landscape sides.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
            
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
    }

	public static void FixPortrait()
    {
        // Forces portrait and allows auto-rotation only between the two portrait sides.
        Screen.orientation = ScreenOrientation.Portrait;

        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
	}

    //========Static=================

    public static void ConfigurePrefabs()
	{
        // The code name comes from the config, which the property loads on first use.
        PrefabManager.ConfigurePrefabs(GameManager.Instance.individualConfig.codeName, string.Empty);
	}

    // デバイス回転通知
    private Action m_deviceRotateCB = null;
    //===============================================================

    // ------------------------------------------------------------------
    // セーブデータ
    // ------------------------------------------------------------------

    // バックアップ格納パスを返す
	public static string BackupPath()
	{
        // Root of all backups: <persistent>/data/bk.
        return FileUtil.CombinePath(new string[]
        {
            FileIOManager.PersistentDataPath,
            USER_SAVE_DATA_ROOT, 
            USER_SAVE_BACKUP_DIRECTORY
        });
	}

    // バックアップパスを返す
    public static string ToBackupPath(int dramaId, int episodeId, int chapterId, int slot)
    {
        // One backup file per chapter and slot, e.g. drama 7, episode 2, chapter 3, slot 1 gives
        // data/bk/7/2/3/1.
        return FileUtil.CombinePath(new string[]
        {
            ToBackupDirectory(dramaId, episodeId),
            chapterId.ToString(),
            slot.ToString()
        });
    }
    // ドラマバックアップ格納ディレクトリパスを返す
    public static string ToBackupDirectory(int dramaId, int episodeId)
    {
        // Episode directory holding the chapter directories, removed as a whole by the
        // two-argument DeleteBackupData.
        return FileUtil.CombinePath(new string[]
        {
            BackupPath(),
            dramaId.ToString(),
            episodeId.ToString()
        });
    }

    // セーブデータ格納パスを返す
	public static string SaveDataPath()
	{
        // Root of episode saves: <persistent>/data/ep.
        return FileUtil.CombinePath(new string[]
        {
            FileIOManager.PersistentDataPath,
            USER_SAVE_DATA_ROOT, 
            USER_EPISODE_SAVE_DATA_DIRECTORY
        });
	}

    // セーブデータパスを返す
    public static string ToSaveDataPath(int dramaId, int episodeId, int slot)
    {
        // One save file per drama, episode and slot, e.g. drama 7, episode 2, slot 1 gives
        // data/ep/7/2/1.
        return FileUtil.CombinePath(new string[]
        {
            SaveDataPath(),
            dramaId.ToString(),
            episodeId.ToString(),
            slot.ToString()
        });
    }


    // ドラマごとのセーブデータ格納パスを返す
	public static string DramaSaveDataPath()
	{
        // Root of per-drama saves: <persistent>/data/dm.
        return FileUtil.CombinePath(new string[]
        {
            FileIOManager.PersistentDataPath,
            USER_SAVE_DATA_ROOT, 
            USER_DRAMA_SAVE_DATA_DIRECTORY
        });
	}

    // ドラマごとのセーブデータパスを返す
    public static string ToDramaSaveDataPath(int dramaId)
    {
        // One file per drama, e.g. drama 7 gives data/dm/7.
        return FileUtil.CombinePath(new string[]
        {
            DramaSaveDataPath(),
            dramaId.ToString(),
        });
    }




    // ------------------------------------------------------------------
    // バックアップデータ
    // ------------------------------------------------------------------
    // バックアップデータが存在するか
    public bool ExistsBackupData(int dramaId, int episodeId, int chapterId, int slot = DEFAULT_SAVE_SLOT)
    {
        // A backup counts as present only when it reads successfully, not merely when a file
        // exists.
        var path = ToBackupPath(dramaId, episodeId, chapterId, slot);
        var data = new UserSaveData(path);

        if (ReadData(data))
        {
            return true;
        }

        return false;
    }

    // バックアップに保存
    public void WriteBackupData(UserSaveData data)
    {
        // The path comes from the ids stored in the data, so the backup lands under its own
        // chapter and slot.
        FileIOManager.Instance.WriteBinary(ToBackupPath(data.DramaId, data.EpisodeId, data.ChapterId, data.SaveSlot), data.Write);
    }


    // 指定チャプター情報に該当するセーブデータに情報を上書きしセーブを保存
    public bool CopyBackupToSaveIfExists(int dramaId, int episodeId, int chapterId, int slot = DEFAULT_SAVE_SLOT)
    {
        // The backup must read and its stored ids must equal every argument; then its Path is
        // pointed at the episode save file and written there, overwriting that save. Otherwise
        // false is returned and the save is untouched.
        var path = ToBackupPath(dramaId, episodeId, chapterId, slot);
        var data = new UserSaveData(path);

        if (ReadData(data))
        {
            if (data.DramaId == dramaId && data.EpisodeId == episodeId && data.ChapterId == chapterId && data.SaveSlot == slot)
            {
                var savePath = ToSaveDataPath(dramaId, episodeId, slot);

                data.Path = savePath;

                // 保存
                WriteData(data);

                return true;
            }
        }

        return false;
    }


    // ドラマのバックアップを削除
    public void DeleteBackupData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
    {
        // Deletes each chapter directory, then the episode directory itself; the non-recursive
        // Directory.Delete throws if the directory still holds anything.
        var directoryPath = ToBackupDirectory(dramaId, episodeId);
        if (!Directory.Exists(directoryPath))
        {
            // ドラマのバックアップがなければ行わない
            return;
        }

        var chapterDirectories = Directory.GetDirectories(directoryPath);
        foreach (var path in chapterDirectories)
        {
            FileUtil.Delete(path);
        }

        Directory.Delete(directoryPath, false);
    }
    // ドラマのバックアップを削除
    public void DeleteBackupData(int dramaId, int episodeId, int chapterId, int slot = DEFAULT_SAVE_SLOT)
    {
        // Removes one chapter backup; a missing file is skipped.
        var path = ToBackupPath(dramaId, episodeId, chapterId, slot);
        if (FileIOManager.Instance.Exists(path))
        {
            File.Delete(path);
        }
    }


    // ------------------------------------------------------------------
    // セーブデータ
    // ------------------------------------------------------------------

    // データ抽象アクセス
    public bool WriteData(IBinaryIOItem data)
    {
        // The item carries its own path; FileIOManager does the write and its result is returned.
        return FileIOManager.Instance.WriteBinary(data);
    }

	public bool ReadData(IBinaryIOItem data)
	{
        return FileIOManager.Instance.ReadBinary(data);
	}

	// セーブデータが存在するかどうか
	public bool ExistsSaveData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
	{
        // The file must exist and also read successfully.
        string path = ToSaveDataPath(dramaId, episodeId, slot);
        if ( FileIOManager.Instance.Exists(path) )
        {
			UserSaveData data = new UserSaveData(path);
			return ReadData(data);
        }

        return false;
	}

	public UserDramaSaveData LoadDramaSaveData(int dramaId)
	{
		// Null when the file is missing or unreadable.
		string path = ToDramaSaveDataPath(dramaId);

		var data = new UserDramaSaveData(path);

		// Deserialize
		if (ReadData(data))
		{
			return data;
		}
		return null;
	}

	public UserDramaSaveData LoadDramaSaveDataCreateIfMissing(int dramaId)
    {
        // An unreadable or missing file gives a fresh object with only DramaId set, carrying the
        // same path.
        string path = ToDramaSaveDataPath(dramaId);
        var data = new UserDramaSaveData(path);

        // Deserialize
        if (!ReadData(data))
        {
			data.DramaId = dramaId;
        }
        return data;
	}

	public static void DeleteAllSaveData()
	{
		// Removes the per-drama, episode save and backup roots, each only when it exists.
		if( FileIOManager.Instance.Exists(DramaSaveDataPath()) )
		{
			FileIOManager.Instance.Delete( DramaSaveDataPath() );
		}

		if( FileIOManager.Instance.Exists(SaveDataPath()) )
		{
			FileIOManager.Instance.Delete( SaveDataPath() );
		}

		if( FileIOManager.Instance.Exists(BackupPath()) )
		{
			FileIOManager.Instance.Delete( BackupPath() );
		}
	}

	public void DeleteDramaSaveData(int dramaId)
	{
        // A missing file is skipped.
        string path = ToDramaSaveDataPath(dramaId);

        if (FileIOManager.Instance.Exists(path))
        {
            File.Delete(path);
        }
	}

	// 指定タグ内のセーブデータを取得
	public UserSaveData LoadSaveData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
	{
		// Null when the file is missing or unreadable.
		string path = ToSaveDataPath(dramaId, episodeId, slot);
        
        var data = new UserSaveData(path);

		// Deserialize
		if (ReadData(data))
		{
			return data;
		}

		return null;
	}

	public UserSaveData LoadSaveDataCreateIfMissing(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
    {
        // A missing or unreadable file gives a fresh save with only drama, episode and slot set,
        // carrying the same path.
        string path = ToSaveDataPath(dramaId, episodeId, slot);
        var data = new UserSaveData(path);

        // Deserialize
        if (!ReadData(data))
        {
            data.DramaId = dramaId;
            data.EpisodeId = episodeId;
            data.SaveSlot = slot;
        }

        return data;
	}

	// 指定タグ内のセーブデータ情報を削除
	public void DeleteSaveData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
	{
		// A missing file is skipped.
		string path = ToSaveDataPath(dramaId, episodeId, slot);
		if ( FileIOManager.Instance.Exists(path) )
		{
			File.Delete(path);
		}
	}


	// ゲームセーブ
	public void SaveGame()
	{
		// Only engine version 1 saves: the thread's command id and the local time in yyyy-MM-dd
		// HH:mm:ss form are written. A running thread is needed; EndGame calls this only when one
		// exists.
		if (int.Parse(Engine.Manifest.Engine.Version) == 1)
		{
			LoadedSaveData.CommandId = ActiveThread.CommandId;
			LoadedSaveData.LastPlayedAt = DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss");
			WriteData(LoadedSaveData);
		}
	}

	public void SaveGame(int slot)
	{
		// The loaded save's slot holds the given slot only during the write and is restored
		// afterwards, also when the version check skips the write.
		int beforeSlot = LoadedSaveData.SaveSlot;

		SetSlot(slot);

		if (int.Parse(Engine.Manifest.Engine.Version) == 1)
		{
			LoadedSaveData.CommandId = ActiveThread.CommandId;
			LoadedSaveData.LastPlayedAt = DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss");
			WriteData(LoadedSaveData);
		}

		SetSlot(beforeSlot);
	}

	public void SetSlot(int slot)
	{
		LoadedSaveData.SaveSlot = slot;
	}

	// Manifestに記録されたHash値からダウンロードしたアセットへのアクセスパスを返す
	public static string ToDramaAssetPath(string fileName)
	{
        // Takes the package name from the engine manifest, so the engine and its manifest must be
        // loaded first.
        return FileUtil.CombinePath(new string[] { 
            FileIOManager.TemporaryCachePath, 
            DRAMA_ASSET_DIRECTORY, 
            GameManager.Instance.Engine.Manifest.PackageName,
            fileName 
        });
	}

    // Manifestに記録されたHash値からダウンロードしたアセットへのアクセスパスを返す
	public static string ToDramaAssetPath(string fileName, string packageName)
	{
        // Same layout with an explicit package, for use before the manifest is loaded.
        return FileUtil.CombinePath(new string[] { 
            FileIOManager.TemporaryCachePath, 
            DRAMA_ASSET_DIRECTORY, 
            packageName,
            fileName 
        });
	}

	// DownloadマネージャーでのキャッシュもしくはAA取得の場合のmanifestsのパスを返す
	public string GetDramaManifestPath(string packageName, string hash)
	{
        // Manifests are stored by hash under their package, so a new hash gives a new file and an
        // old file is reused.
        return FileUtil.CombinePath(new string[] { 
            FileIOManager.TemporaryCachePath, 
            DRAMA_MANIFEST_DIRECTORY, 
            packageName,
            hash 
        });
	}


	public static bool ExistAssets(string packageName)
	{
		// Takes the directory part of an asset path in the package, assets/<package>, and checks
		// that it exists.
		string workDirectory = FileUtil.GetDirectoryPath(ToDramaAssetPath("tmp", packageName));
		return Directory.Exists(workDirectory);
	}

	public static void DeleteAssets(string packageName)
	{
		// Deletes the whole asset directory of the package.
		string workDirectory = FileUtil.GetDirectoryPath(ToDramaAssetPath("tmp", packageName));
		FileUtil.Delete(workDirectory);
	}

    /// <summary>
    /// In export mode copies every downloaded asset not yet overridden into the override folder,
    /// then refreshes overrides, loads the script text through the resource provider and starts it.
    /// Any exception yields "failed".
    /// </summary>
    IEnumerator StartGameV1(AssetManifest asset)
	{
		bool isSuccess = true;
		try
		{
			if (DebugManager.Instance.ExportCurrentDrama)
			{
				var assets = Engine.Manifest.GetAssets();
				foreach (var manifestAsset in assets)
				{
					string path = ToDramaAssetPath(manifestAsset.Hash, LoadedDramaData.PackageName);
					if (File.Exists(path) && !DebugManager.Instance.IsOverridable(LoadedDramaData.PackageName, manifestAsset.Path))
					{
						string exportPath = DebugManager.Instance.getOverridablePath(LoadedDramaData.PackageName, manifestAsset.Path);
						FileUtil.CreateDirectoryIfNotExist(exportPath);
						File.Copy(path, exportPath);
					}
				}
			}

			DebugManager.Instance.RefreshOverride(LoadedDramaData.PackageName);

			string text = ResourcesProvider.LoadText(asset.Path);
			StartGameV1(text, asset.Hash);
		}
		catch (Exception)
		{
			isSuccess = false;
		}

        if (isSuccess)
        {

        }
        else
        {
			yield return "failed";
		}
	}

	/// <summary>
	/// Builds a thread object named by the script hash under the engine, initializes and loads it
	/// at the saved command, then starts the fade, which runs it once ready. Earlier threads are
	/// removed by StartGame's reset, which every caller here passes through.
	/// </summary>
	private void StartGameV1(string text, string hash)
	{
		// Restore CommandID
		int commandId = LoadedSaveData.CommandId; 

		// アクティブスレッド削除・作成
		activeThread = Engine.transform.AddChildGameObjectComponent<CommandThreadV1>(hash);
		activeThread.Init(Engine, text, commandId);
		// コマンド読み込み
		activeThread.Load(commandId);

		// フェード開始
		StartCoroutine(FadeAnimation());
	}

	/// <summary>
	/// Names listed in the engine manifest resolve to the downloaded file for their hash, or its
	/// debug override; other names are used as file paths. Files that open as asset packs return
	/// their data section and store the header by name for GetMeta; other files are returned raw.
	/// </summary>
	class GameResProvider : ResourcesProvider, ResourceMeta.Provider
	{
		private Dictionary<string, AssetPack.Header> m_headers = new Dictionary<string, AssetPack.Header>();

		protected override byte[] LoadDataImplementation(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			string path;
			// Without an engine every name is treated as a plain path.
			var asset = GameManager.Instance.Engine != null ? GameManager.Instance.Engine.Manifest.GetAsset(name) : null;
			if (asset != null)
			{
				path = GameManager.ToDramaAssetPath(asset.Hash);
				if (string.IsNullOrEmpty(path))
					return null;

				// A manifest asset whose download is missing returns null even when an override
				// file exists.
				if (!File.Exists(path))
					return null;

				if (DebugManager.Instance.IsOverridable(GameManager.Instance.LoadedDramaData.PackageName, asset.Path))
				{
					path = DebugManager.Instance.getOverridablePath(GameManager.Instance.LoadedDramaData.PackageName, asset.Path);
				}
			}
			else
			{
				path = name;
			}

			if (!File.Exists(path))
				return null;

			var bytes = File.ReadAllBytes(path);
			if (bytes == null)
				return null;

			var assetPack = new AssetPack();
			if (!assetPack.Open(bytes))
			{
				return bytes;
			}

			// Headers are keyed by the requested name and replaced on each load; none are removed.
			m_headers[name] = assetPack.ReadHeader();
			return assetPack.ReadData();
		}

		/// <summary>
		/// Null until the name has been loaded as an asset pack whose header has metadata.
		/// </summary>
		public ResourceMeta GetMeta(string name)
		{
			AssetPack.Header header;
			if (m_headers.TryGetValue(name, out header) && header != null && header.meta != null)
			{
				return new ResourceMeta(header.meta);
			}
			return null;
		}
	}
}

}
