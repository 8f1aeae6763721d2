using UnityEngine;
using UnityEngine.UI;
using Game.Scene;

namespace Game.Common
{
	/// <summary>
	/// A message with OK (and, to ask, Cancel), over the running scene.
	/// </summary>
	public class AlertBox : BasePopup
	{
		public enum ALERTBOX_TYPE
		{
			OK,
			OFFLINE,
			YESNO,
		}

		[SerializeField] private LocalizeText m_title;
		[SerializeField] private LocalizeText m_message;
		[SerializeField] private GameObject m_cancelButton;

		private Callback m_onOk;
		private Callback m_onCancel;

		public static AlertBox Create (ALERTBOX_TYPE type, string message)
		{
			return Create (type, message, null, null);
		}

		/// <summary>
		/// message is a localization key, or a text shown as it is.
		/// </summary>
		public static AlertBox Create (ALERTBOX_TYPE type, string message, Callback onOk, Callback onCancel)
		{
			GameObject go = Build ("Prefab/Common/AlertBox", new Param (true, false, false));
			AlertBox alert = GetComponent<AlertBox> (go, true);
			if (alert == null) {
				return null;
			}
			alert.m_onOk = onOk;
			alert.m_onCancel = onCancel;
			SetText (alert.m_title, (type == ALERTBOX_TYPE.OFFLINE) ? "COMMON_OFFLINE" : string.Empty);
			SetText (alert.m_message, message);
			SetActive (alert.m_cancelButton, type == ALERTBOX_TYPE.YESNO);
			BaseScene.SetPopupRunningScene (go);
			return alert;
		}

		protected override void Initialize ()
		{
			// With no cancel button, the back key does what the only button does.
			SetBackButton (m_cancelButton.activeSelf ? (Callback)OnCancel : OnOk);
		}

		public void OnOk ()
		{
			Close (m_onOk);
		}

		public void OnCancel ()
		{
			Close (m_onCancel);
		}
	}
}
