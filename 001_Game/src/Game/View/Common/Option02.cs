using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.UI.Common;

namespace Game.View.Common
{
	public class Option02 : Game.Common.BasePopup
	{
		CallbackWithString m_onWebView;
		Callback m_onSupport;

		/// <summary>
		/// All four URLs start empty, so a press before SetUrls passes an empty string.
		/// </summary>
		string m_termsUrl = string.Empty;
		string m_supportUrl = string.Empty;
		string m_creditsUrl = string.Empty;
		string m_copyRights = string.Empty;

		public static GameObject Build() {
			return BasePopup.Build ("Prefab/Option/NewOption_02", new BasePopup.Param (true, false, false));
		}
		public void SetOnWebView( CallbackWithString value ) {
			m_onWebView = value;
		}
		public void SetOnSupport( Callback v ) {
			m_onSupport = v;
		}

		// ポップアップの初期化
		protected override void Initialize() {
			// 戻るボタンのイベント登録
			SetBackButton( ()=>{ 
				OnClose();
			});
		}
		public void SetUrls( string terms, string support, string credits, string copyRights ) {
			m_termsUrl = terms;
			m_supportUrl = support;
			m_creditsUrl = credits;
			m_copyRights = copyRights;
		}

		public void OnUserPolicy() {
			if( m_onWebView != null ) {
				m_onWebView(m_termsUrl);
			}
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}
		public void OnCopyright() {
			if( m_onWebView != null ) {
				m_onWebView(m_copyRights);
			}
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}
		public void OnCredit() {
			if( m_onWebView != null ) {
				m_onWebView(m_creditsUrl);
			}
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}
		public void OnHelp() {
			SafePerform( m_onSupport );
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}

		public void OnClose() {
            Close(true, true);

			Core.SoundManager.getInstance.PlaySe(Core.SoundManager.Se.Cancel, null);
		}
	}
}
