/*
 * Main options popup with BGM and sound-effect volume sliders shown on a 0-to-10 readout, a
 * Facebook button whose label and action follow the link state, and buttons that forward to
 * callbacks its owner sets. Facebook presses are sent by handle through Call; profile, gem and
 * other presses go to the stored callbacks. Volumes are passed to the sound manager as the sliders
 * move and saved when the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.UI.Common;

namespace Game.View.Common
{
	public class Option01 : Game.Common.BasePopup
	{
		public static readonly string SIGNIN_FACEBOOK_HANDLE = "SIGNIN_FACEBOOK_HANDLE";
		public static readonly string SIGNOUT_FACEBOOK_HANDLE = "SIGNOUT_FACEBOOK_HANDLE";

		[SerializeField] LocalizeText m_fbButtonText;
		[SerializeField] Text m_bgmVolumeText;
		[SerializeField] Text m_seVolumeText;
		[SerializeField] Slider m_bgmVolumeSlider;
		[SerializeField] Slider m_seVolumeSlider;

		Callback m_onProfile;
		Callback m_onGem;
		Callback m_onOther;

		// サウンドの設定情報を編集した場合のみセーブを行う
		bool m_soundInitialized = false;

		// 音量の値をキャッシュに保持し、値が前のフレームと違った場合のみテキストをアップデートするため（最適化のため）
		int m_bgmVolume = -1;
		/// <summary>
		/// Both start at -1, which is outside the 0 to 10 range, so the first update always writes
		/// the text.
		/// </summary>
		int m_seVolume = -1;

		/// <summary>
		/// Set through SetIsLinkFacebook; it chooses both the button label and whether OnFB signs
		/// in or out.
		/// </summary>
		bool m_isLinkFacebook = false;

		public static GameObject Build() {
			return BasePopup.Build ("Prefab/Option/NewOption_01", new BasePopup.Param (true, false, false));
		}
		public void SetOnProfile( Callback value ) {
			m_onProfile = value;
		}
		public void SetOnGem( Callback value ) {
			m_onGem = value;
		}
		public void SetOnOther( Callback value ) {
			m_onOther = value;
		}

		// ポップアップの初期化
		protected override void Initialize() {
			// 戻るボタンのイベント登録
			SetBackButton( ()=>{ 
				OnClose();
			});

			// 初期化
			UpdatefbButton(m_isLinkFacebook);
			InitSound();
		}

		public void SetIsLinkFacebook( bool value ) {
			m_isLinkFacebook = value;
			UpdatefbButton( m_isLinkFacebook );
		}
		void UpdatefbButton( bool isLoggedIn ) {
			SetText( m_fbButtonText, isLoggedIn? "COMMON_20_SAINAUTO": "COMMON_19_SAININ" );
		}
		// 音量周りの初期化
		void InitSound() {
			if( m_bgmVolumeSlider != null ) {
				// Setting a Unity slider's value fires its change event; m_soundInitialized stays
				// false until both sliders are filled, so the change handlers ignore those events.
				m_bgmVolumeSlider.value = Core.SoundManager.getInstance.GetBgmVolume();
				UpdateBgmVolumeText();
			}
			if( m_seVolumeSlider != null ) {
				m_seVolumeSlider.value = Core.SoundManager.getInstance.m_config.seVolume;
				UpdateSeVolumeText();
			}
			m_soundInitialized = true;
		}

		// 音量の表示をアップデート
		void UpdateBgmVolumeText() {
			if( m_bgmVolumeText != null ) {
				int nextBgmVolume = 0;
				if( m_bgmVolumeSlider.value > 0 ) {
					// Any value above zero maps to 1 to 10. With maxValue 1, a value of 0.5 gives
					// (int)4.5 + 1 = 5, 0.01 gives 1, and 1 gives 10; only exactly 0 shows 0.
					nextBgmVolume = (int)( m_bgmVolumeSlider.value * (9 / m_bgmVolumeSlider.maxValue) ) + 1;
				}

				if( m_bgmVolume != nextBgmVolume ) {
					m_bgmVolumeText.text = string.Format("{0}/10", nextBgmVolume );
					m_bgmVolume = nextBgmVolume;
				}
			}
		}
		void UpdateSeVolumeText() {
			if( m_seVolumeText != null ) {
				int nextSeVolume = 0;
				if( m_seVolumeSlider.value > 0 ) {
					nextSeVolume = (int)( m_seVolumeSlider.value * (9 / m_seVolumeSlider.maxValue) ) + 1;
				}

				if( m_seVolume != nextSeVolume ) {
					m_seVolumeText.text = string.Format("{0}/10", nextSeVolume );
					m_seVolume = nextSeVolume;
				}
			}
		}
		public void OnBgmVolumeChanged() {

			// 初期化が完了してない場合、データセーブが行われないようにここで処理を止める
			if( m_soundInitialized == false ) return;

			if( m_bgmVolumeSlider != null ) {
				// BGM goes through SetBgmVolume, while the sound-effect volume is written straight
				// into the config; SaveVolume in OnClose saves both.
				Core.SoundManager.getInstance.SetBgmVolume( m_bgmVolumeSlider.value );
				UpdateBgmVolumeText();
			}
		}
		public void OnSeVolumeChanged() {
			// 初期化が完了してない場合、データセーブが行われないようにここで処理を止める
			if( m_soundInitialized == false ) return;

			if( m_seVolumeSlider != null ) {
				Core.SoundManager.getInstance.m_config.seVolume = m_seVolumeSlider.value;
				UpdateSeVolumeText();
			}
		}

		public void OnProfile() {
			if(m_onProfile != null ) {
				m_onProfile();
			}
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}
		public void OnFB() {
			// When linked, the button acts as sign-out.
			if( m_isLinkFacebook ) {
				SignoutFB();
			}
			else {
				SigninFB();
			}
		}
		void SignoutFB() {
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
			Call(SIGNOUT_FACEBOOK_HANDLE);
		}
		void SigninFB() {
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
			Call(SIGNIN_FACEBOOK_HANDLE);
		}

		public void OnGem() {
			if( m_onGem != null ) {
				m_onGem();
			}
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}
		public void OnOther() {
			if( m_onOther != null ) {
				m_onOther();
			}
			Core.SoundManager.getInstance.PlaySe( Core.SoundManager.Se.Tap, null );
		}

		public void OnClose() {
            // Volumes are saved only here, on close, and not on each slider change.
            Close(true, true);

			// 設定セーブ
			Core.SoundManager.getInstance.SaveVolume();

			Core.SoundManager.getInstance.PlaySe(Core.SoundManager.Se.Cancel, null);
		}
	}
}
