/*
 * Tutorial tile that shows a drama's image and title and starts its prologue when clicked. On
 * click it loads any save for the prologue. It resumes from that save's chapter and slot, or
 * starts at chapter 1 in the default slot. It then asks ApiManager to start the episode and, on
 * success, starts the game with the save data read again after the request.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class TutorialThumbnailItem : GNUIComponent
	{
		[SerializeField]
		MaskImageDownloader MaskImage;
		[SerializeField]
		Text m_Title;
		
		public override void Init ()
		{
			base.Init();
		}
		
		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			var thumbType = 4;
			if(Data != null && Data.ContainsKey("DramaMasterData"))
			{
				var dmd = (DramaMasterData)Data["DramaMasterData"];
				
				MaskImage.LoadImage(dmd.GetUrl(thumbType));
			}
			if(Data != null && Data.ContainsKey("title"))
			{
				m_Title.SetText((string)Data["title"]);
			}
		}
		
		public void OnClick()
		{
			if(Data != null && Data.ContainsKey("UserClickBehavior"))
			{
				var ucb = (UserClickBehavior)Data["UserClickBehavior"];
				AnalyticsHelper.PushData(ucb, false);
			}
			if(Data != null && Data.ContainsKey("DramaMasterData"))
			{
				var dmd = (DramaMasterData)Data["DramaMasterData"];
				var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, dmd.PrologueEpisodeId, GameManager.DEFAULT_SAVE_SLOT);
				FirebaseManager.LogFirstDrama (dmd.DramaId);
				//章..1 or 前回のセーブデータからチャプターを取得
				var chapterId = 1;
				var saveSlot = GameManager.DEFAULT_SAVE_SLOT;
				if(saveData != null)
				{
					chapterId = saveData.ChapterId;
					saveSlot = saveData.SaveSlot;
				}
                GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                SingletonMonoBehaviour<ApiManager>.Instance.RequestEpisodeStart(dmd.DramaId, dmd.PrologueEpisodeId, chapterId, saveSlot, () => {
                    if(loading != null)
                    {
                        loading.Hide();
                    }
    				// The save is read again from the chosen slot so StartGame gets the data as it
    				// stands after the request. On failure only the overlay is hidden.
    				saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, dmd.PrologueEpisodeId, saveSlot);
    				SingletonMonoBehaviour<GameManager>.Instance.StartGame(dmd, saveData, null, null);
                }, ()=>{
                    if(loading != null)
                    {
                        loading.Hide();
                    }
                });
			}
		}
	}
}
