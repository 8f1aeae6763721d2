using UnityEngine;
using Game.Common;
using Game.Scene;

namespace Game.View.Common
{
	/// <summary>
	/// A notice over the running scene; with no message it shows its prefab's own text.
	/// </summary>
	public class CommonAlertWindow : BasePopup
	{
		[SerializeField] private LocalizeText m_message;

		private string m_text;

		public static GameObject Build (string message)
		{
			GameObject go = Build ("Prefab/Common/CommonAlertWindow", new Param (true, false, false));
			CommonAlertWindow window = GetComponent<CommonAlertWindow> (go);
			if (window != null) {
				window.m_text = message;
			}
			return go;
		}

		public void Open ()
		{
			if (!string.IsNullOrEmpty (m_text)) {
				SetText (m_message, m_text);
			}
			BaseScene.SetPopupRunningScene (gameObject);
		}

		protected override void Initialize ()
		{
			SetBackButton (OnClose);
		}

		public void OnClose ()
		{
			Close ();
		}
	}
}
