/*
 * Runs the gem shop flow through static methods that register callbacks on the shared GemShopProxy
 * singleton and open popup windows in response. Start shows the loading overlay, registers the
 * handlers and starts the proxy. Once initialized, the flow shows either the product list
 * (GemShop01) or, if no birth year-month is registered, the birth year-month input (GemShop04).
 * That input leads to a confirmation (GemShop05), then registration, then the product list.
 * Purchase results become alert windows, and balances go to the user proxy. Recover re-registers
 * different handlers without any shop window; it runs again each time the product list closes.
 */
using UnityEngine;
using Core;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.Scene;
using Game.View.Common;

namespace Game.View.GemShop
{
	//############################################################################################
	public class GemShop : MyMonoBehaviour
	{
		//########################################################################################
		static private Callback							s_onCampaignFinished	= null;
		/// <summary>
		/// Start sets this and Recover leaves it unchanged. ShowGemShop01 invokes it only when the
		/// built window has its GemShop01 component.
		/// </summary>
		static private Callback s_onShopOpened;

		//########################################################################################
		static public void Recover(Callback callbackOnSuccess)
		{
			s_onCampaignFinished = null; // キャンペーン終了時コールバックは指定しない

			// These handlers replace any that Start registered and open no shop window. Initialize
			// success calls callbackOnSuccess directly, and the initialize-failure handler is
			// empty. A purchase result shows the result alert with callbackOnSuccess as its close
			// callback. Among purchase failures, only CoinDepositUpdateError produces an alert.
			GemShopProxy.getInstance.SetInitializeDelegates(
				delegate()
				{
					MyMonoBehaviour.SafePerform(callbackOnSuccess);
				},
				delegate(GemShopProxy.InitializationError initializationError)
				{
				},
				delegate(int productPaidGem, int productFreeGem, int productCoin, int paidGem, int freeGem, int coin)
				{
					NowLoading.Close();
					OnGemShopPurchased(productPaidGem, productFreeGem, productCoin, paidGem, freeGem, coin, callbackOnSuccess); // 閉じた後にコールバックする
				},
				delegate(GemShopProxy.PurchaseError purchaseError, string coinDepositUpdateErrorCrode, string productId)
				{
					if(purchaseError == GemShopProxy.PurchaseError.CoinDepositUpdateError)
					{
						// 2016/06/13現在、コインの準備登録のエラーが発生すると回復は失敗になります
						// エラー発生時にNowLearningを閉じる、ショップを開くなどの対応無し
						OnGemShopPurchaseFailed(purchaseError, coinDepositUpdateErrorCrode, productId, null);
					}
				}
			);

			// 今回は初期化しないで、前回分のためのサーバー通信だけ
			GemShopProxy.getInstance.StartPurchase(true);
		}

		//########################################################################################
		static public void Start(Callback onCampaignFinished = null, Callback onShopOpened = null)
		{
			// The handlers below are static methods that cannot capture arguments, so the
			// callbacks are kept in statics for ShowGemShop01 to read later.
			s_onCampaignFinished = onCampaignFinished;
			s_onShopOpened = onShopOpened;

			// Each of the four handlers registered below closes this overlay as its first step.
			NowLoading.Open();

			GemShopProxy.getInstance.SetInitializeDelegates(
				OnPurchaseInitialized,
				OnPurchaseInitializeFailed,
				OnPurchased,
				OnPurchaseFailed
			);

			// The handlers are registered just above because the results of StartPurchase come
			// back through them. Recover passes true instead.
			GemShopProxy.getInstance.StartPurchase(false);
		}

		//########################################################################################
		static private void OnPurchaseInitialized()
		{
			NowLoading.Close();

			// For a registered user the flow goes straight to the product list. Otherwise it goes
			// GemShop04 to GemShop05 to registration, and then to the same product list.
			if(GemShopProxy.getInstance.IsBirthYearMonthRegistered())
			{
				ShowGemShop01();
			}
			else
			{
				ShowGemShop04(GemShop04.s_defaultYear, GemShop04.s_defaultMonth);
			}
		}

		//########################################################################################
		static private void OnPurchaseInitializeFailed(GemShopProxy.InitializationError initializationError)
		{
			NowLoading.Close();

			// Alerts follow the same pattern throughout: build the window, make it the running
			// popup, then configure its component only if that component is found.
			var window = GemShopAlert.Build();
			BaseScene.SetPopupRunningScene(window);

			GemShopAlert alert = window.GetComponent<GemShopAlert>();
			if(alert != null)
			{
				alert.SetInitializationError(initializationError);
			}
		}

		//########################################################################################
		static private void OnPurchased
		(
			int productPaidGem, 
			int productFreeGem, 
			int productCoin,
			int paidGem, 
			int freeGem,
			int coin
		)
		{
			NowLoading.Close();
			// A null close callback means dismissing the result alert triggers nothing more.
			OnGemShopPurchased(productPaidGem, productFreeGem, productCoin, paidGem, freeGem, coin, null);
		}

		//########################################################################################
		static private void OnPurchaseFailed(GemShopProxy.PurchaseError purchaseError, string coinDepositUpdateErrorCrode, string productId)
		{
			NowLoading.Close();

			// CoinDepositAlreadyUpdated reopens the product list instead of showing an error
			// alert.
			if(purchaseError == GemShopProxy.PurchaseError.CoinDepositAlreadyUpdated)
			{
				ShowGemShop01(); // もう一度ショップウィンドウを開きなおす
			}
			else
			{
				OnGemShopPurchaseFailed(purchaseError, coinDepositUpdateErrorCrode, productId, null);
			}
		}

		//########################################################################################
		static private void ShowGemShop01()
		{
			var window = GemShop01.Build();
			BaseScene.SetPopupRunningScene(window);

			GemShop01 shop01 = window.GetComponent<GemShop01>();
			if(shop01 != null)
			{
				// These wire the list window back into this class, so its purchase results and
				// sub-screens go through OnGemShopPurchased, OnGemShopPurchaseFailed, OnGemShop02
				// and OnGemShop03.
				shop01.SetOnClearCampaign(s_onCampaignFinished);
				shop01.SetOnGemShop02(OnGemShop02);
				shop01.SetOnGemShop03(OnGemShop03);
				shop01.SetOnPurchased(OnGemShopPurchased);
				shop01.SetOnPurchaseFailed(OnGemShopPurchaseFailed);
				shop01.SetOnClose(
					delegate()
					{
						GemShopProxy.getInstance.RequestCampaignInfo(null, null); // ショップを閉じるときに,これを呼んでwebviewのcloseボタンを押して「キャンペーン終わってました」を回避する
						// Recover replaces the handlers set by Start, so later proxy results no
						// longer open shop windows.
						Recover(null); // 内容をより最新の状態にするために
					}
				);

				MyMonoBehaviour.SafePerform(s_onShopOpened);
			}
		}
		//########################################################################################
		static private void OnGemShop02()
		{
			// The page URL is built from the current resource version string. If the window lacks
			// a WebViewWindow component, nothing is opened.
			WebViewWindow webViewWindow = GetComponent<WebViewWindow>(WebViewWindow.Build(), true);
			if(webViewWindow == null)
			{
				return;
			}

			webViewWindow.Open(GameUrls.GetFundSettlementLawUrl(DownloadProxy.GetResourceVersionToString()));

			var window = webViewWindow.gameObject;
			BaseScene.SetPopupRunningScene(window);
		}

		//########################################################################################
		static private void OnGemShop03()
		{
			NowLoading.Open();

			// The info window is built only after the bridge user data arrives. On error an alert
			// is shown instead, and the overlay is closed on both paths.
			GemShopProxy.getInstance.GetBridgeUser(
				delegate(int birthYear, int birthMonth, int chargeMoneyThisMonth)
				{
					NowLoading.Close();

					var window03 = GemShop03.Build();
					BaseScene.SetPopupRunningScene(window03);

					GemShop03 shop03 = window03.GetComponent<GemShop03>();
					if(shop03 != null)
					{
						shop03.SetBirthYear(birthYear);
						shop03.SetBirthMonth(birthMonth);
						shop03.SetChargeMoneyThisMonth(chargeMoneyThisMonth);
					}
				},
				delegate(GemShopProxy.BridgeUserError error)
				{
					NowLoading.Close();

					var window = GemShopAlert.Build();
					BaseScene.SetPopupRunningScene(window);

					GemShopAlert alert = window.GetComponent<GemShopAlert>();
					if(alert != null)
					{
						alert.SetBridgeUserError(error);
					}
				}
			);
		}

		//########################################################################################
		static private void ShowGemShop04(int birthYear, int birthMonth)
		{
			var window04 = GemShop04.Build();
			BaseScene.SetPopupRunningScene(window04);

			GemShop04 shop04 = window04.GetComponent<GemShop04>();
			if(shop04 != null)
			{
				// The values prefill the dropdowns. GemShop04 blanks any value outside its
				// accepted range.
				shop04.SetBirthYearMonth(birthYear, birthMonth);
				shop04.SetOnRegister(
					delegate(int inputBirthYear, int inputBirthMonth)
					{
						// The input window is destroyed before the confirmation is built, so only
						// one of the two exists at a time.
						GameObject.Destroy(window04);
						ShowGemShop05(inputBirthYear, inputBirthMonth);
					}
				);
			}
		}

		//########################################################################################
		static private void ShowGemShop05(int birthYear, int birthMonth)
		{
			var window05 = GemShop05.Build();
			BaseScene.SetPopupRunningScene(window05);

			GemShop05 shop05 = window05.GetComponent<GemShop05>();
			if(shop05 != null)
			{
				shop05.SetBirthYearMonth(birthYear, birthMonth);
				shop05.SetOnRegister(
					delegate()
					{
						NowLoading.Open();

						// The year and month are the values chosen in GemShop04, captured from
						// this method's parameters.
						GemShopProxy.getInstance.RegisterBirthYearMonth(
							birthYear, birthMonth,
							delegate()
							{
								NowLoading.Close();
								GameObject.Destroy(window05);

								// A successful registration lands on the same product list that
								// registered users see first.
								ShowGemShop01();
							},
							delegate(GemShopProxy.RegisterError error)
							{
								NowLoading.Close();

								var window = GemShopAlert.Build();
								BaseScene.SetPopupRunningScene(window);

								GemShopAlert alert = window.GetComponent<GemShopAlert>();
								if(alert != null)
								{
									alert.SetRegisterError(error);
								}
							}
						);
					}
				);
				shop05.SetOnClose(
					delegate()
					{
						GameObject.Destroy(window05);

						// Going back rebuilds the input window prefilled with the values just
						// entered.
						ShowGemShop04(birthYear, birthMonth);
					}
				);
			}
		}

		//########################################################################################
		static private void OnGemShopPurchased(
			int productPaidGem,
			int productFreeGem,
			int productCoin,
			int paidGem, 
			int freeGem, 
			int coin,
			Callback onClosed
		)
		{
			UserProxy userProxy = RootProxy.GetInstance.GetUserProxy();

			var window = GemShopAlert.Build();
			BaseScene.SetPopupRunningScene(window);

			GemShopAlert alert = window.GetComponent<GemShopAlert>();
			if(alert != null)
			{
				alert.SetOnClosed(onClosed);
				// The alert shows only the product amounts. The three remaining values are written
				// to the user proxy below. UpdateGemNum takes the free count before the paid
				// count.
				alert.SetMessage(productPaidGem, productFreeGem, productCoin);
			}

			userProxy.UpdateGemNum(freeGem, paidGem);
			userProxy.UpdateCoinNum(coin);
		}

		//########################################################################################
		static private void OnGemShopPurchaseFailed(
			GemShopProxy.PurchaseError purchaseError, 
			string coinDepositUpdateErrorCrode, 
			string productId,
			Callback onClosed
		)
		{
			// An age-limit error opens the age alert, and closing it runs OnGemShop03 to show the
			// registered birth data and this month's charge. The onClosed argument is not used on
			// that branch.
			if (purchaseError == GemShopProxy.PurchaseError.CoinDepositCreateAgeLimitOver)
			{
				var window = GemShopAgeAlert.Build();
				BaseScene.SetPopupRunningScene(window);

				GemShopAgeAlert alert = window.GetComponent<GemShopAgeAlert>();
				if (alert != null)
				{
					alert.SetOnClosed(OnGemShop03);
				}
			}
			else
			{
				var window = GemShopAlert.Build();
				BaseScene.SetPopupRunningScene(window);

				GemShopAlert alert = window.GetComponent<GemShopAlert>();
				if (alert != null)
				{
					alert.SetOnClosed(onClosed);
					alert.SetPurchaseError(purchaseError, coinDepositUpdateErrorCrode, productId);
				}
			}
		}
	}
}
