using UnityEngine;
using UnityEngine.UI;
using Game.Common;

namespace Game.View.Common
{
	/// <summary>
	/// Shows a web page; the page is handed to the device's web view through Application.OpenURL.
	/// </summary>
	public class WebViewWindow : BasePopup
	{
		[SerializeField] private Text m_url;

		private Callback m_onClose;

		public static GameObject Build ()
		{
			return Build ("Prefab/Common/WebViewWindow", new Param (true, false, false));
		}

		protected override void Initialize ()
		{
			SetBackButton (OnClose);
		}

		public void Open (string url)
		{
			SetText (m_url, url);
			Application.OpenURL (url);
		}

		public void SetOnClose (Callback onClose)
		{
			m_onClose = onClose;
		}

		public void OnClose ()
		{
			Close (m_onClose);
		}
	}
}
