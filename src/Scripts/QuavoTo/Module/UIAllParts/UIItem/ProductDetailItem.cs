/*
 * Shows a drama's title, description, thumbnail and chapter progress, and labels the start button
 * from the user's save state. ExecuteAfterOneFrame passes the DramaMasterData in Data to
 * SetDramaMasterData. That method fills the texts, loads the thumbnail and calls UpdateUserStatus.
 * UpdateUserStatus and OnStartPrologue read the drama from Data, not from an argument, so Data
 * must hold it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ProductDetailItem : GNUIComponent
	{
		[SerializeField]
		Text m_Title;
		[SerializeField]
		Text m_Description;
		[SerializeField]
		Text m_Progress;
		[SerializeField]
		RawImageDownloader ThumbnailImage;
		[SerializeField]
		Button StartButton;
		
		public override void Init ()
		{
			base.Init();
			SetTitle(string.Empty);
			SetDescription(string.Empty);
		}
		
		
		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			if(Data != null && Data.ContainsKey("DramaMasterData"))
			{
				var dmd = (DramaMasterData)Data["DramaMasterData"];
				SetDramaMasterData(dmd);
			}
		}
		
		public void SetTitle(string title)
		{
			m_Title.text = title;
		}
		
		public void SetDescription(string desc)
		{
			m_Description.text = desc;
		}
		
		public void SetDramaMasterData(DramaMasterData dmd)
		{
			SetTitle(dmd.title);
			SetDescription(dmd.description);
			var url = dmd.GetUrl(3);
			// A cached GetUrl(3) image loads directly. Otherwise GetUrl(2) loads first and
			// GetUrl(3) is requested in its completion callback.
			if(DownloadManager.IsCached(url))
			{
				ThumbnailImage.LoadImage(url);
			}else
			{
				url = dmd.GetUrl(2);
				ThumbnailImage.LoadImage(url,()=>
				{
					url = dmd.GetUrl(3);
					ThumbnailImage.LoadImage(url);
				});
			}
			UpdateUserStatus();
		}
		
		public void UpdateUserStatus()
		{
			var dmd = (DramaMasterData)Data["DramaMasterData"];
			var prologueId =dmd.PrologueEpisodeId;
			var episode = SingletonMonoBehaviour<MasterDataManager>.Instance.GetEpisodeMasterData(prologueId);
			var chapterNum = 1;
			// Save data is looked up for the prologue episode in the default slot.
			if(SingletonMonoBehaviour<GameManager>.Instance.ExistsSaveData(dmd.DramaId, episode.EpisodeId, GameManager.DEFAULT_SAVE_SLOT))
			{
                // If a running game has the prologue loaded, the out-game flag is set. If the
                // loaded chapter differs from the episode's ChapterNum, the prologue restarts
                // through OnStartPrologue.
                if(SingletonMonoBehaviour<GameManager>.Instance.IsInGame && SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.EpisodeId == prologueId)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.SetOutGameFlg();
                    //状態が違ったらプロローグからスタート
		            if(SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.ChapterId != episode.ChapterNum)
   		            {
   		                this.OnStartPrologue();
                    }
                }
				var userSaveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, episode.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
		        StartButton.GetComponentInChildren<Text>().text = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_RESUME");
		        
		        // A null save keeps chapterNum at 1.
		        if(userSaveData != null)
		        {
		            chapterNum = userSaveData.ChapterId;
		        }
		    }
			else if(dmd.EpisodeList.Count > 1)
			{
		        StartButton.GetComponentInChildren<Text>().text = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_PROLOGUE");
			}else{
		        StartButton.GetComponentInChildren<Text>().text = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_START");
			}

			var fString = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EPISODE_PROGRESS");
			// For example, a save at chapter 3 with an episode ChapterNum of 8 passes 3 and 8 to
			// the EPISODE_PROGRESS format.
			m_Progress.text = string.Format(fString, chapterNum, episode.ChapterNum);
		}
		
		public void OnStartPrologue()
		{
			var dmd = (DramaMasterData)Data["DramaMasterData"];
			SingletonMonoBehaviour<GameManager>.Instance.RequestGameStart(dmd.DramaId, dmd.PrologueEpisodeId, GameManager.DEFAULT_SAVE_SLOT);
		}
	}
}
