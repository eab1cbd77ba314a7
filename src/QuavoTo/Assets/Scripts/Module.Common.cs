/*
 * Handles two script commands. "metrics" sends an analytics record tagged with the loaded save's
 * chapter and episode ids, and "survey" opens a survey dialog with its named arguments. Any other
 * name returns false.
 */
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
	public class CommonModule : ModuleBase<CommonModule>
	{
		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
		{
			if (name == "metrics")
			{
				// Without arguments or loaded save data nothing is sent, but the command still
				// counts as handled.
				if (args.Count > 0 && SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData != null) {
					// A "choice" metric is sent only while the user's choice flag is set. Sending
					// clears the flag, so a repeat sends nothing until the flag is set again.
					if (string.Equals(args[0], "choice")) {
						if (UserDataManager.Instance.UserLocal.IsChoiced) {
							UserDataManager.Instance.UserLocal.IsChoiced = false;
						} else {
							return true;
						}
					}
					AnalyticsHelper.PushData(new QuavoTo.MetricsAnalyticsData {
						chapter_id = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.ChapterId,
						episode_id = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.EpisodeId,
						key = args[0],
						value = args.Count > 1 ? args[1] : null
					}, true);
				}
				return true;
			}
			else if (name == "survey")
			{
				// Named values that are missing stay null and are passed to the survey dialog as
				// null.
				var named = NamedArgs(args, 0, "title", "description", "param");
				string title = null, desc = null, param = null;
				named.TryGetValue("title", out title);
				named.TryGetValue("description", out desc);
				named.TryGetValue("param", out param);
				ModalSurvey.Show(title, desc, param);
				return true;
			}
			else
				return false;
		}
	}
}  // namespace QuavoTo
