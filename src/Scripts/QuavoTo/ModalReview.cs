/*
 * Decides when a rating prompt may appear and handles the star rating the user picks. IsOpenPopup
 * compares the current time with LastPopupReviewAt, which Awake overwrites with the current time
 * each time this object wakes. It clears IsReviewed after more than 63 days and allows the popup
 * only when IsReviewed is unset and more than a week has passed. OnReview paints the stars, and
 * OnSubmit sends the count to analytics, then opens the store on five stars or shows a thank-you
 * confirm.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ModalReview : GNUIModal
	{
		[SerializeField]
		Button[] stars;

		[SerializeField]
		private Sprite defaultSprite;
		[SerializeField]
		private Sprite pressedSprite;

		/// <summary>
		/// Selected star count; Init resets it to 0, and it stays 0 until a star is pressed.
		/// </summary>
		int starNum;

		// 1週間単位でくるようにする
		private const double interval = 60 * 60 * 24 * 7;
        // 失敗してから６３日たったらリセット
        private const double resetInterval = 63 * 24 * 60 * 60;

		// アクティブではなくても抽選を行う前提のため、
		// Awake()で毎回、最後に起動した日付を保存する
		private void Awake () {
			SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch;
            SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
		}

		public static bool IsOpenPopup()
		{
			// The difference is in seconds; for example, 8 days is 691200, which exceeds the
			// 604800-second week, so the result is true if IsReviewed is false.
			var log_diff = TimeUtil.SecondsSinceEpoch - SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastPopupReviewAt;
			// 63日以上経っていたらリセット
			if (log_diff > resetInterval) {
				SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsReviewed = false;
				SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
			}
			return !SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsReviewed
				&& log_diff > interval;
		}

		public override void Init()
		{
			base.Init ();
            this.starNum = 0;
		}

        // NOTE: ボタンのコンポーネントで呼び出し
		public void OnReview(int star)
		{
            this.starNum = star;
			for (int i = 0; i < stars.Length; i++) {
				// Stars up to the chosen count are shown pressed; for example, star 3 with 5
				// buttons marks indices 0 to 2 pressed and 3 to 4 default.
				if (i < star) {
					stars [i].image.sprite = pressedSprite;
				} else {
					stars [i].image.sprite = defaultSprite;
				}
			}
		}

        // NOTE: ボタンのコンポーネントで呼び出し
		public void OnSubmit()
		{
			var analysisData = new ReviewAnalyticsData {star = starNum};

			AnalyticsHelper.PushData(analysisData, false);

			// Only a full 5 marks the user reviewed and opens the store; 1 to 4, or 0 when nothing
			// was selected, shows the thank-you message and leaves IsReviewed false.
			if (starNum == 5) {
				SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsReviewed = true;
				SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
				Hide ();
				DeviceUtil.OpenStoreUrl ();
			} else {
                GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("REVIEW_THANK_YOU_MESSAGE"), () => {
					Hide();
                }, true);
			}
		}

        // NOTE: ボタンのコンポーネントで呼び出し
		public void OnCancel()
		{
			Hide ();
		}
	}
}
