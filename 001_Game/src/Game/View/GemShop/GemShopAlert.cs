/*
 * A popup with one text, set by whichever setter the caller uses: a shop-opening error, a bridge
 * or register error, a purchase error with its detail, or the amounts of a finished purchase.
 * Opening and purchase errors map enum value to message by array index. Bridge and register errors
 * only tell a network failure apart from any other failure. Closing, by button or back key, passes
 * the stored callback to Close and plays the tap sound.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Game.Common;
using Game.Model;

namespace Game.View.GemShop
{
	//########################################################################################
	/// <summary>
	/// The shop's message: an error of opening, registering or buying, or the amounts bought.
	/// </summary>
	public class GemShopAlert : BasePopup
	{
		//########################################################################################
		[SerializeField] private Text	m_messageText;
		private Callback				m_onClosed;

		// In the order of GemShopProxy's enums.
		static private readonly string[] s_initializationErrors = {
			"通信に失敗しました。電波の良い所で再度お試しください。",
			"商品情報が更新されました。アプリを再起動してください。",
			"この端末では購入できません。",
			"購入できる商品がありません。",
			"ストアに接続できませんでした。",
			"ストアの準備に失敗しました。",
		};
		/// <summary>
		/// Indexed directly by the PurchaseError value, so this list must keep that enum's order
		/// and length; a value with no entry throws IndexOutOfRangeException.
		/// </summary>
		static private readonly string[] s_purchaseErrors = {
			"ストアの準備ができていません。",
			"通信に失敗しました。電波の良い所で再度お試しください。",
			"所持数の上限を超えるため購入できません。",
			"キャンペーンは終了しました。",
			"年齢による購入上限を超えています。",
			"購入の受付に失敗しました。",
			"購入は反映済みです。",
			"購入の反映に失敗しました。通信の良い所でショップを開き直してください。",
			"購入の反映に失敗しました。",
			"ストアの応答がありませんでした。",
			"この端末では購入できません。",
			"前回の購入が処理中です。",
			"この商品は購入できません。",
			"購入情報が正しくありません。",
			"購入をキャンセルしました。",
			"お支払いが承認されませんでした。",
			"購入に失敗しました。",
		};
		/// <summary>
		/// Reuses the first opening error, so a network failure reads the same from every setter.
		/// </summary>
		static private readonly string s_networkError = s_initializationErrors[0];
		static private readonly string s_unknownError = "通信エラーが発生しました。";
		static private readonly string s_purchasedFormat = "購入が完了しました。\n有償ジェム：{0}個\n無償ジェム：{1}個\nコイン：{2}枚";

		//########################################################################################
		public static GameObject Build()
		{
			return Build("Prefab/GemShop/GemShopAlert", new Param(true, false, false));
		}

		//########################################################################################
		protected override void Initialize()
		{
			SetBackButton(OnClose);
		}

		//########################################################################################
		public void SetInitializationError(GemShopProxy.InitializationError error)
		{
			// The cast is the index, with no range check; an enum value past the last entry
			// throws.
			SetText(m_messageText, s_initializationErrors[(int)error]);
		}

		//########################################################################################
		public void SetBridgeUserError(GemShopProxy.BridgeUserError error)
		{
			// Every value other than NetworkNotReachable gets the generic message.
			SetText(m_messageText, (error == GemShopProxy.BridgeUserError.NetworkNotReachable) ? s_networkError : s_unknownError);
		}

		//########################################################################################
		public void SetRegisterError(GemShopProxy.RegisterError error)
		{
			SetText(m_messageText, (error == GemShopProxy.RegisterError.NetworkNotReachable) ? s_networkError : s_unknownError);
		}

		//########################################################################################
		public void SetPurchaseError(GemShopProxy.PurchaseError error, string bridgeErrorCode, string productId)
		{
			// The server's code and the product are shown for the support.
			string detail = (bridgeErrorCode + " " + productId).Trim();
			// Null parts concatenate as empty, so with no code and no product, detail is " "
			// trimmed to "" and no detail line is added. With code "E1" and product "gem001", the
			// message gets "\n(E1 gem001)" appended.
			SetText(m_messageText, s_purchaseErrors[(int)error] + ((detail.Length > 0) ? "\n(" + detail + ")" : string.Empty));
		}

		//########################################################################################
		public void SetMessage(int productPaidGem, int productFreeGem, int productCoin)
		{
			// The placeholders are filled in order: paid gems, free gems, coins.
			SetText(m_messageText, string.Format(s_purchasedFormat, productPaidGem, productFreeGem, productCoin));
		}

		//########################################################################################
		public void SetOnClosed(Callback onClosed)
		{
			m_onClosed = onClosed;
		}

		//########################################################################################
		public void OnClose()
		{
			Close(m_onClosed);
			SoundManager.getInstance.PlaySe(SoundManager.Se.Tap);
		}
	}
}
