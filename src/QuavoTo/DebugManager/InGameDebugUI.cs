/*
 * Shows an on-screen debug readout of smoothed frame time, the active thread's command position,
 * the current chapter and the on-disk size of that chapter's assets. Update keeps a running
 * frame-time average, and OnGUI rebuilds the text through Refresh. Refresh starts the asset-size
 * coroutine whenever the saved episode or chapter differs from the cached ids. The coroutine waits
 * for an active thread, refreshes the ids and chapter count, and sums the sizes of the chapter's
 * asset files.
 */
using System.IO;
using System.Linq;
using QuavoTo.V1;
using UnityEngine;

namespace QuavoTo
{
	public class InGameDebugUI : GNUIGameComponent
    { 
        public UnityEngine.UI.Text details;

        /// <summary>
        /// Exponentially smoothed seconds per frame, written by Update and read by Refresh.
        /// </summary>
        float deltaTime = 0.0f;
        private int episodeId;
        private int chapterId;
        private int chapterNum;
        private long size;

        private System.Collections.Generic.List<Command> CMDS
        {
            get
            {
                // With no active thread or command list, an empty list is used so Count shows 0
                // instead of throwing.
                return GameManager.Instance.ActiveThread != null && GameManager.Instance.ActiveThread.Commands != null ? GameManager.Instance.ActiveThread.Commands : new System.Collections.Generic.List<Command>();
            }
        }


        private int CCMDID
        {
            get
            {
                // Shows 1 while no thread is active.
                return GameManager.Instance.ActiveThread != null ? GameManager.Instance.ActiveThread.CommandId : 1;
            }
        }

        public override void Init()
        {
			base.Init();
            // Zeroing the cached ids makes Refresh see a change and compute the chapter data once
            // save data holds nonzero ids.
            episodeId = 0;
            chapterId = 0;

			gameObject.SetActive(DebugManager.Instance.ShowDebugInfo);
        }

        System.Collections.IEnumerator CalcAssetsSize()
        {
            // Polls once per frame until a thread exists, since the save data and manifest are
            // read only after that.
            while (GameManager.Instance.ActiveThread == null)
            {
                yield return null;
            }
            episodeId = GameManager.Instance.LoadedSaveData.EpisodeId;
            chapterId = GameManager.Instance.LoadedSaveData.ChapterId;
            var emd = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
            chapterNum = emd.ChapterNum;
            // The manifest entry is matched on the save's StoryId, not on its EpisodeId.
            var episode = GameManager.Instance.Engine.Manifest.Episodes.Where((ep) =>
            {
                return ep.EpisodeId == GameManager.Instance.LoadedSaveData.StoryId;
            }).FirstOrDefault();
            // If the episode or chapter is not found, size keeps its previous value.
            if (episode != null)
            {
                var chapter = episode.Chapters.Where((cp) =>
                {
                    return cp.ChapterId == chapterId;
                }).FirstOrDefault();
                if (chapter != null)
                {
                    size = 0;
                    foreach (var asset in chapter.Assets)
                    {
                        string path = GameManager.ToDramaAssetPath(asset.Hash);

                        // Assets whose file is missing add nothing to the total.
                        if (File.Exists(path))
                        {
                            var info = new FileInfo(path);
                            size += info.Length;
                        }
                    }
                }
            }
        }

        private string GetKey(Command cmd)
        {
            // Types are compared exactly, so a subclass of any listed command falls through to its
            // full type name.
            if (cmd.GetType() == typeof(QuavoTo.V1.ContentCommand))
            {
                return "content";
            }
            else if (cmd.GetType() == typeof(QuavoTo.V1.ChoiceCommand))
            {
                return "choice";
            }
            else if (cmd.GetType() == typeof(QuavoTo.V1.ChoiceStartCommand))
            {
                return "choice start";
            }
            else if (cmd.GetType() == typeof(QuavoTo.V1.ChoiceEndCommand))
            {
                return "choice end";
            }
            else if (cmd.GetType() == typeof(QuavoTo.V1.CharacterCommand))
            {
                var character = (QuavoTo.V1.CharacterCommand)cmd;
                return "@" + character.Name + "\n" + character.FuncName;
            }
            else if (cmd.GetType() == typeof(QuavoTo.V1.FuncCommand))
            {
                var func = (QuavoTo.V1.FuncCommand)cmd;
                return func.Name;
            }
            else if (cmd.GetType() == typeof(QuavoTo.V1.WaitCommand))
            {
                return "wait";
            }
            else
            {
                return cmd.GetType().ToString();
            }
        }

        public void Refresh()
        {
            if(episodeId != GameManager.Instance.LoadedSaveData.EpisodeId 
                || chapterId != GameManager.Instance.LoadedSaveData.ChapterId)
            {
                StartCoroutine(CalcAssetsSize());
            }   

            details.text = string.Empty;

            float msec = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;
            // For example, a smoothed deltaTime of 0.016 gives "16.0 ms (62 fps)".
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            details.text += text + "\n"; 
            details.text += "cmd : " + CCMDID + "/" + CMDS.Count + "\n";
            details.text += "chap : " + chapterId + "/" + chapterNum + "\n";
            // Integer division by 1000, so 2,345,678 bytes shows as 2345KB.
            details.text += "Used Assets : " + size / 1000 + "KB";
        }

        void Update()
        {
            // Moves the average 10% of the way toward each new unscaled frame time, so the readout
            // ignores time scale and damps spikes.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        }

        void OnGUI()
        {
            // OnGUI can run several times per frame, and each run rebuilds the text from scratch.
            Refresh();
        }

        
    }
}
