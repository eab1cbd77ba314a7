/*
 * Displays a news page in an embedded web view, inset by an eighth of the screen width and a sixth
 * of its height, with a Mirror object kept to the same insets. Pages call back through
 * window.Unity.call, and the messages arrive in OnCall. An openNotice message shrinks the Mirror,
 * hides the web view, loads the notice page and registers an OnLoad action that grows the Mirror
 * back and shows the view again. On an error, every pending action runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
	[ExecuteInEditMode]
	public class ModalNews : GNUIModal {
		[SerializeField] WebViewObject WebView;
		[SerializeField] GameObject Mirror;

		private string Url = "http://google.co.jp/";
		int lastWidth = 0;
		/// <summary>
		/// Guards Init, which Start also calls, so the web view is set up only once.
		/// </summary>
		private bool initiated = false;

		Dictionary<string, Action> OnLoadEvents = new Dictionary<string, Action>();

		void OnEnable() {
		}
		void OnValidate() {

		}

		void Start() {
			Init();
		}

		public override void Init() {
			if (initiated) {
				return;
			}
			initiated = true;
			base.Init();
			WebView.Init (
				OnCall,
				true,
				"",
				OnError,
				OnLoad,
				false
			);
			WebView.LoadURL(Url);

			int width = Screen.width;
			int height = Screen.height;
			// On a 1920x1080 screen this gives insets of 240 on the left and right and 180 on the
			// top and bottom.
			WebView.SetMargins (width / 8, height/6, width/8, height/6);
			WebView.SetVisibility(true);
			WebView.EvaluateJS(@"
                  window.Unity = {
                    call: function(msg) {
                      window.location = 'unity:' + msg;
                    }
                  }
                ");
		}

		public static void SetRect(RectTransform trs, float left, float top, float right, float bottom) {
			trs.offsetMin = new Vector2 (left, bottom);
			// offsetMax is measured from the top-right corner, so the right and top insets are
			// negated.
			trs.offsetMax = new Vector2 (-right, -top);
		}

		public void RefreshSize() {
			int width = Screen.width;
			int height = Screen.height;
			WebView.SetMargins (width / 8, height/6, width/8, height/6);
			SetRect (Mirror.GetComponent<RectTransform>(), width / 8, height/6, width/8, height/6);
		}

		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();
			lastWidth = Screen.width;
		}

		public void OnOk(){
			Hide();
		}

		void Update() {
			// Only a width change triggers a resize; a change in height alone keeps the old
			// margins.
			if (lastWidth != Screen.width) {
				lastWidth = Screen.width;
				RefreshSize();
			}
		}

		void OnLoad(string url)
		{
			if (OnLoadEvents.ContainsKey(url)) {
				OnLoadEvents [url]();
				OnLoadEvents.Remove (url);
			}
		}

		// a page that fails to load ends its wait as a loaded one would: the mirror and the web view come back
		void OnError(string err)
		{
			foreach (var url in new List<string>(OnLoadEvents.Keys))
			{
				OnLoad(url);
			}
		}

		void OnCall(string message)
		{
			// A message such as openNotice:12 splits into openNotice and 12, and the second part
			// names the notice folder.
			string[] parts = message.Split(':');
			if (parts[0] == "openNotice") {
				WebView.SetVisibility(false);
				iTween.ScaleTo(Mirror.gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.5f, "oncomplete", (Action)(() => {
					string url = "http://localhost:8000/newscont/"+parts[1] + "/content.html";
					// Keyed by the exact url that OnLoad later receives; Dictionary.Add throws if
					// that url is already pending.
					OnLoadEvents.Add(url, () => {
						iTween.ScaleTo(Mirror.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "oncomplete", (Action)(() => {
							WebView.SetVisibility(true);
						})));
					});
					WebView.LoadURL(url);
				})));
			}
		}

		#region Public methods
		public static void Show() {
			if(GameManager.Instance.IsInGame)
				GameUIManager.ShowModal<ModalNews> (ModalName.MODAL_NEWS, null, null, true);
			else 
				UIManager.ShowModal<ModalNews>(ModalName.MODAL_NEWS, null, null, true);
		}
		#endregion
	}
}
