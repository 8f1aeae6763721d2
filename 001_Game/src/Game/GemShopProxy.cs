/*
 * Wraps Unity IAP for a gem shop and pairs each store purchase with server-side deposit records.
 * StartPurchase decides whether to initialize the store, resume an unfinished deposit update, or
 * fetch birth-month and campaign data before reporting readiness through the delegates given to
 * SetInitializeDelegates. A purchase goes from BuyProduct to a create request, whose returned
 * transaction id is saved in PlayerPrefs under the product's store id. It then goes to the store
 * purchase and to ProcessPurchase, which keeps the product pending until the update request
 * settles, and ConfirmPendingPurchase closes it. The initialize and purchase steps share one
 * timeout coroutine field, and the delegates must be set before StartPurchase or BuyProduct
 * because they are invoked directly.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using LitJson;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
	namespace Model
	{
		public class GemShopProxy : MonoBehaviour, IStoreListener
		{
			/// <summary>
			/// Reported through the initialize-failed delegate; ProductsUpdated means the master
			/// data no longer matches the snapshot taken at initialization, and NetworkNotReachable
			/// also covers the 30-second initialize timeout.
			/// </summary>
			public enum InitializationError
			{
				NetworkNotReachable,
				ProductsUpdated,
				PurchasingUnavailable,
				NoProductsAvailable,
				AppNotKnown,
				Unknown,
			}

			public enum BridgeUserError
			{
				NetworkNotReachable,
				Unknown,
			}

			public enum RegisterError
			{
				NetworkNotReachable,
				Unknown,
			}

			/// <summary>
			/// CoinDeposit values come from the server create and update requests, TimeOut from the
			/// 30-second purchase timer, and the remaining values mirror the store's
			/// PurchaseFailureReason.
			/// </summary>
			public enum PurchaseError
			{
				NotInitialized,
				NetworkNotReachable,
				CoinDepositCreateResourceOverflow,
				CoinDepositCreateOfferExpired,
				CoinDepositCreateAgeLimitOver,
				CoinDepositCreateError,
				CoinDepositAlreadyUpdated,
				CoinDepositUpdateRetry,
				CoinDepositUpdateError,
				TimeOut,
				PurchasingUnavailable,     // Product billing system is unavailable because the app is in an Unknown state.
				ExistingPurchasePending,   // Purchase was not attempted because an existing purchase is still pending.
				ProductUnavailable,        // Purchase failure because the item did not exist, or was configured incorrectly.
				SignatureInvalid,          // Enigma: Google Play receipt was rejected by the Enigma server for being invalid.
				UserCancelled,             // User pressed Cancel, or Google Play returned a different user cancelled result.
				PaymentDeclined,           //  Google Play returned a purchase failure because payment was declined.
				Unknown,                   // Some other problem, including the network being down and Google Play timing out.
			}

			/// <summary>
			/// Stored in PlayerPrefs as its int value; Unknown is 0, which is also what a missing
			/// key reads back as, so a fresh install asks the server.
			/// </summary>
			public enum BirthYearMonthStatus
			{
				Unknown,
				NotRegistered,
				Registered,
			}

			public delegate void Callback();
			public delegate void CallbackOnInitialized();
			public delegate void CallbackOnInitializeFailed(InitializationError initializationError);
			public delegate void CallbackOnGetBridgeUser(int birthYear, int birthMonth, int chargeMoneyThisMonth);
			public delegate void CallbackOnGetBridgeUserFailed(BridgeUserError bridgeUserError);
			public delegate void CallbackOnRegisterFailed(RegisterError registerError);
			public delegate void CallbackOnPurchased(int productPaidGem, int productFreeGem, int productCoin, int paidGem, int freeGem, int coin);
			/// <summary>
			/// The string argument carries the five-character code parsed by GetBridgeErrorCode or
			/// an empty string; the product id is filled only by update failures.
			/// </summary>
			public delegate void CallbackOnPurchaseFailed(PurchaseError purchaseError, string coinDepositUpdateErrorCrode, string productId);

			private static readonly string s_birthYearMonthStatusKey = "BirthYearMonthStatus";

			private static readonly string s_getBridgeUserUrl = "/api/users/bridge_user";
			private static readonly string s_registerBirthYearMonthUrl = "/api/users/register_birth_month";
			private static readonly string s_getCampaignInfoUrl = "/api/campaigns/info";
			private static readonly string s_createCoinDepositUrl = "/api/stores/deposit_create";
			private static readonly string s_updateCoinDepositUrl = "/api/stores/deposit_update";

			private static readonly VO.StoreMasterVO.StoreType s_storeType = VO.StoreMasterVO.StoreType.Android;
			private static readonly VO.StoreMasterVO.ClientType s_clientType = VO.StoreMasterVO.ClientType.Japan;
			private static readonly string s_licenseKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

			/// <summary>
			/// Value written back once a product's deposit is closed; any other stored value marks
			/// a product whose server deposit was created but not yet confirmed.
			/// </summary>
			private static int s_bridgeTransIdDefault = 0;
			/// <summary>
			/// Returned by GetBridgeUser when the server reply has no seven-character birth year
			/// and month.
			/// </summary>
			public static int s_initialBirthYear = 0;
			public static int s_initialBirthMonth = 0;

			protected static GemShopProxy s_instance = null;
			protected static GameObject s_parent = null;

			/// <summary>
			/// Snapshot of every store master row matching s_storeType and s_clientType, available
			/// or not, in master order; CheckProducts compares against it.
			/// </summary>
			private List<VO.StoreMasterVO> m_storeMasters = null;
			/// <summary>
			/// Products offered for sale; SetProducts fills it from available masters and
			/// OnInitialized drops those without a localized price string.
			/// </summary>
			private List<VO.ProductVO> m_products = null;
			/// <summary>
			/// Product chosen by BuyProduct, used by the create request and the store purchase.
			/// </summary>
			private Product m_purchasingProduct = null;
			/// <summary>
			/// Store-delivered product whose deposit update is not yet confirmed; while non-null,
			/// StartPurchase and BuyProduct resume the update instead of starting anything new.
			/// </summary>
			private Product m_purchasedProduct = null;
			private BirthYearMonthStatus m_birthYearMonthStatus = BirthYearMonthStatus.Unknown;
			/// <summary>
			/// When true, Initialized reports success at once without the birth-month or campaign
			/// requests.
			/// </summary>
			private bool m_recovery = false;
			/// <summary>
			/// Keeps Initialize from starting a second UnityPurchasing.Initialize while one is
			/// pending.
			/// </summary>
			private bool m_initializing = false;
			/// <summary>
			/// True from sending an update request until its success or failure handler runs.
			/// </summary>
			private bool m_coinDepositUpdating = false;

			private IStoreController m_storeController = null;
			private IExtensionProvider m_extensionProvider = null;
			/// <summary>
			/// Holds whichever timeout coroutine is running, initialize or purchase, so
			/// StopTimeOutMeasurement can cancel it.
			/// </summary>
			private IEnumerator m_measureTimeOutEnumerator;

			private CallbackOnInitialized m_onInitialized = null;
			private CallbackOnInitializeFailed m_onInitializeFailed = null;
			private CallbackOnPurchased m_onPurchased = null;
			private CallbackOnPurchaseFailed m_onPurchaseFailed = null;

			private VO.CampaignVO m_campaign = null;

			/// <summary>
			/// Lazily creates a GameObject kept across scene loads and adds the component to it, so
			/// one instance and its state persist.
			/// </summary>
			public static GemShopProxy getInstance {
				get {
					if (s_instance == null) {
						s_parent = new GameObject("GemShopProxy");
						GameObject.DontDestroyOnLoad (s_parent);
						s_instance = s_parent.AddComponent<GemShopProxy> ();
					}
					return s_instance;
				}
			}

			/// <summary>
			/// Refreshes each product's campaign store before returning; this reads m_campaign, so
			/// a campaign must already be set.
			/// </summary>
			public List<VO.ProductVO> GetProducts()
			{
				UpdateProductsCampaign();
				return m_products;
			}

			public VO.CampaignMasterVO GetCampaignMaster()
			{
				if (m_campaign == null)
				{
					return null;
				}
				return m_campaign.GetCampaignMaster();
			}

			public bool IsBirthYearMonthRegistered()
			{
				return (m_birthYearMonthStatus == BirthYearMonthStatus.Registered);
			}

			/// <summary>
			/// Does nothing when no timer is running, so both store callbacks can call it freely.
			/// </summary>
			private void StopTimeOutMeasurement()
			{
				if (m_measureTimeOutEnumerator == null)
				{
					return;
				}

				StopCoroutine(m_measureTimeOutEnumerator);
				m_measureTimeOutEnumerator = null;
			}

			/// <summary>
			/// Call before StartPurchase, since initialize and purchase outcomes go straight to
			/// these delegates.
			/// </summary>
			public void SetInitializeDelegates(
				CallbackOnInitialized onInitialized,
				CallbackOnInitializeFailed onInitializeFailed,
				CallbackOnPurchased onPurchased,
				CallbackOnPurchaseFailed onPurchaseFailed)
			{
				m_onInitialized = onInitialized;
				m_onInitializeFailed = onInitializeFailed;
				m_onPurchased = onPurchased;
				m_onPurchaseFailed = onPurchaseFailed;
			}

			public void SetPurchaseDelegates(
				CallbackOnPurchased onPurchased,
				CallbackOnPurchaseFailed onPurchaseFailed)
			{
				m_onPurchased = onPurchased;
				m_onPurchaseFailed = onPurchaseFailed;
			}

			/// <summary>
			/// Casts the stored int back to the enum; with no saved key the default 0 gives
			/// Unknown.
			/// </summary>
			private BirthYearMonthStatus GetBirthYearMonthStatus()
			{
				int value = PlayerPrefs.GetInt(s_birthYearMonthStatusKey, 0);
				return (BirthYearMonthStatus)value;
			}

			private void SetBirthYearMonthStatus(bool registered)
			{
				BirthYearMonthStatus status = registered ? BirthYearMonthStatus.Registered : BirthYearMonthStatus.NotRegistered;
				PlayerPrefs.SetInt(s_birthYearMonthStatusKey, (int)status);
			}

			/// <summary>
			/// Keyed by the store-specific product id, so one open transaction id is tracked per
			/// product.
			/// </summary>
			private int GetBridgeTransId(Product product)
			{
				int id = PlayerPrefs.GetInt(product.definition.storeSpecificId, s_bridgeTransIdDefault);
				return id;
			}

			private void SetBridgeTransId(Product product, int bridgeTransId)
			{
				PlayerPrefs.SetInt(product.definition.storeSpecificId, bridgeTransId);
			}

			/// <summary>
			/// Clears the updating flag so a later BuyProduct or StartPurchase retries the update
			/// for a product still held in m_purchasedProduct.
			/// </summary>
			public void Init()
			{
				m_coinDepositUpdating = false;
			}

			private bool IsInitialized()
			{
				return (m_storeController != null) && (m_extensionProvider != null);
			}

			/// <summary>
			/// Entry point before showing the shop. When the store is already initialized, it
			/// resumes a held purchase, or fails if no products remain or the masters changed, or
			/// else proceeds to Initialized. Otherwise it checks reachability and starts
			/// Initialize. The canMakePayments check is skipped for recovery and while a purchase
			/// is held.
			/// </summary>
			public void StartPurchase(bool recovery = false)
			{
				if (!recovery && (m_purchasedProduct == null))
				{
					var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
					var appleConfig = builder.Configure<IAppleConfiguration>();
					if (!appleConfig.canMakePayments)
					{
						m_onInitializeFailed(InitializationError.PurchasingUnavailable);
						return;
					}
				}
				m_recovery = recovery;
				if (IsInitialized())
				{
					if (m_purchasedProduct != null)
					{
						// An update already in flight owns the held product, so startup just
						// proceeds.
						if (m_coinDepositUpdating)
						{
							Initialized();
						}
						else
						{
							UpdateCoinDeposit();
						}
					}
					else if (m_products.Count == 0)
					{
						m_onInitializeFailed(InitializationError.NoProductsAvailable);
					}
					else if (!CheckProducts())
					{
						m_onInitializeFailed(InitializationError.ProductsUpdated);
					}
					else
					{
						Initialized();
					}
					return;
				}
				// Reachability is checked only when initialization is needed; an initialized store
				// proceeds offline.
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					m_onInitializeFailed(InitializationError.NetworkNotReachable);
					return;
				}
				Initialize();
			}

			/// <summary>
			/// Builds the product list and registers each product as consumable before starting
			/// Unity IAP; the result arrives in OnInitialized or OnInitializeFailed, racing the
			/// 30-second timer started here.
			/// </summary>
			private void Initialize()
			{
				if (m_initializing)
				{
					return;
				}

				m_initializing = true;

				SetProducts();

				var module = StandardPurchasingModule.Instance();
				var builder = ConfigurationBuilder.Instance(module);
				var googleConfig = builder.Configure<IGooglePlayConfiguration>();
				googleConfig.SetPublicKey(s_licenseKey);

				foreach (var product in m_products)
				{
					builder.AddProduct(product.GetProductId(), UnityEngine.Purchasing.ProductType.Consumable);
				}

				UnityPurchasing.Initialize(this, builder);

				m_measureTimeOutEnumerator = MeasureInitializeTimeOut();
				StartCoroutine(m_measureTimeOutEnumerator);
			}

			/// <summary>
			/// Reports NetworkNotReachable after 30 seconds unless a store callback stops it first;
			/// clearing m_initializing lets a later StartPurchase try again.
			/// </summary>
			private IEnumerator MeasureInitializeTimeOut()
			{
				yield return new WaitForSeconds(30.0f);

				m_onInitializeFailed(InitializationError.NetworkNotReachable);
				m_measureTimeOutEnumerator = null;
				m_initializing = false;
			}

			/// <summary>
			/// Unavailable rows stay in m_storeMasters but get no product, so CheckProducts still
			/// notices when availability changes.
			/// </summary>
			private void SetProducts()
			{
				m_storeMasters = new List<VO.StoreMasterVO>();
				m_products = new List<VO.ProductVO>();

				MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy();
				List<VO.StoreMasterVO> storeMasters = masterProxy.GetStoreMasters();
				foreach (var storeMaster in storeMasters)
				{
					if (storeMaster.GetStoreType() != s_storeType)
					{
						continue;
					}

					if (storeMaster.GetClientType() != s_clientType)
					{
						continue;
					}

					m_storeMasters.Add(storeMaster);

					if (!storeMaster.IsAvailable())
					{
						continue;
					}

					var product = new VO.ProductVO(storeMaster);
					m_products.Add(product);
				}
			}

			/// <summary>
			/// Walks the current masters with the same filters and compares them position by
			/// position with the snapshot. Example: with a 3-row snapshot and 4 matching rows now,
			/// the fourth row sees index 3 &gt;= 3 and returns false; with 2 rows the loop ends at
			/// index 2 &lt; 3 and returns false.
			/// </summary>
			private bool CheckProducts()
			{
				int index = 0;
				MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy();
				List<VO.StoreMasterVO> storeMasters = masterProxy.GetStoreMasters();
				foreach (var storeMaster in storeMasters)
				{
					if (storeMaster.GetStoreType() != s_storeType)
					{
						continue;
					}

					if (storeMaster.GetClientType() != s_clientType)
					{
						continue;
					}

					if (index >= m_storeMasters.Count)
					{
						return false;
					}

					VO.StoreMasterVO masterOld = m_storeMasters[index];

					// A change in code, product id, gem or coin amounts, or availability counts as
					// changed masters.
					if ((storeMaster.GetCode() != masterOld.GetCode()) ||
					    (storeMaster.GetProductId() != masterOld.GetProductId()) ||
					    (storeMaster.GetPaidGem() != masterOld.GetPaidGem()) ||
					    (storeMaster.GetFreeGem() != masterOld.GetFreeGem()) ||
					    (storeMaster.GetCoin() != masterOld.GetCoin()) ||
					    (storeMaster.IsAvailable() != masterOld.IsAvailable())
					)
					{
						return false;
					}

					index++;
				}

				if (index < m_storeMasters.Count)
				{
					return false;
				}

				return true;
			}

			private void UpdateProductsCampaign()
			{
				foreach (var product in m_products)
				{
					product.SetCampainStore(m_campaign.GetCampaignStore(product.GetCode()));
				}
			}

			/// <summary>
			/// Store callback. Copies prices into m_products and notes whether any product still
			/// has a receipt together with a stored transaction id. In that case success is not
			/// reported here, leaving the flow to ProcessPurchase, which Unity IAP calls for
			/// unfinished purchases and which resumes the deposit update.
			/// </summary>
			public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
			{
				m_storeController = controller;
				m_extensionProvider = extensions;

				StopTimeOutMeasurement();
				m_initializing = false;

				m_birthYearMonthStatus = GetBirthYearMonthStatus();

				bool recovered = false;

				foreach (var product in controller.products.all)
				{
					if (product.hasReceipt)
					{
						if (GetBridgeTransId(product) != s_bridgeTransIdDefault)
						{
							recovered = true;
						}
					}

					// Only products the store can sell receive their currency code and prices.
					if (product.availableToPurchase)
					{
						var infoProduct = m_products.Find(p => (p.GetProductId() == product.definition.storeSpecificId));
						if (infoProduct != null)
						{
							infoProduct.SetIsoCurrencyCode(product.metadata.isoCurrencyCode);
							infoProduct.SetLocalizedPrice(product.metadata.localizedPrice);
							infoProduct.SetLocalizedPriceString(product.metadata.localizedPriceString);
						}
					}
				}

				// Drops products given no localized price string, walking backward so removals
				// don't shift unvisited entries.
				for (int i = m_products.Count - 1; i >= 0; i--)
				{
					if (string.IsNullOrEmpty(m_products[i].GetLocalizedPriceString()))
					{
						m_products.Remove(m_products[i]);
					}
				}

				if (m_products.Count == 0)
				{
					m_onInitializeFailed(InitializationError.NoProductsAvailable);
				}
				else if (!recovered)
				{
					Initialized();
				}
			}

			/// <summary>
			/// Maps the store's failure reason to InitializationError, with any unlisted reason
			/// becoming Unknown.
			/// </summary>
			public void OnInitializeFailed(InitializationFailureReason failureReason)
			{
				StopTimeOutMeasurement();
				m_initializing = false;

				InitializationError initializationError;
				switch (failureReason)
				{
				case InitializationFailureReason.PurchasingUnavailable:
					initializationError = InitializationError.PurchasingUnavailable;
					break;
				case InitializationFailureReason.NoProductsAvailable:
					initializationError = InitializationError.NoProductsAvailable;
					break;
				case InitializationFailureReason.AppNotKnown:
					initializationError = InitializationError.AppNotKnown;
					break;
				default:
					initializationError = InitializationError.Unknown;
					break;
				}

				m_onInitializeFailed(initializationError);
			}

			/// <summary>
			/// Final startup step. Recovery goes straight to the success delegate; otherwise the
			/// birth-month status is fetched only while still Unknown, then campaign info is
			/// requested, which ends in the initialize delegates.
			/// </summary>
			private void Initialized()
			{
				if (m_recovery)
				{
					m_onInitialized();
				}
				else if (m_birthYearMonthStatus == BirthYearMonthStatus.Unknown)
				{
					// The birth values are ignored here; the call matters because it stores the
					// registration status.
					GetBridgeUser(
						(int birthYear, int birthMonth, int chargeMoneyThisMonth) =>
						{
							GetCampaignInfo();
						},
						(BridgeUserError error) =>
						{
							m_onInitializeFailed(InitializationError.Unknown);
						}
					);
				}
				else
				{
					GetCampaignInfo();
				}
			}

			public VO.CampaignVO GetCampaign()
			{
				return m_campaign;
			}

			/// <summary>
			/// Creates the campaign on first use, updates it, and attaches its master; campaign
			/// stores are built and set only when the data carries a store list.
			/// </summary>
			public void SetCampain(VO.CampaignVO.Data data)
			{
				if (m_campaign == null)
				{
					m_campaign = new VO.CampaignVO(data);
				}

				m_campaign.Update(data);
				MasterProxy masterProxy = RootProxy.GetInstance.GetMasterProxy();
				m_campaign.SetCampaignMaster(masterProxy.GetCampaignMaster(m_campaign.GetCode()));

				if (data.campaign_stores == null)
				{
					return;
				}

				List<VO.CampaignStoreVO> campaignStores = new List<VO.CampaignStoreVO>();

				foreach (var campaignStoreData in data.campaign_stores)
				{
					var campaignStore = new VO.CampaignStoreVO(campaignStoreData);
					campaignStore.SetCampaignStoreMaster(masterProxy.GetCampaignStoreMaster(campaignStore.GetCode()));
					campaignStores.Add(campaignStore);
				}

				m_campaign.SetCampaignStores(campaignStores);
			}

			private void GetCampaignInfo()
			{
				RequestCampaignInfo(m_onInitialized, m_onInitializeFailed);
			}

			/// <summary>
			/// On success parses and stores the campaign, then calls complete. On failure it stores
			/// an empty campaign so m_campaign is not null for UpdateProductsCampaign, then reports
			/// NetworkNotReachable when no request object came back and Unknown otherwise.
			/// </summary>
			public void RequestCampaignInfo(CallbackOnInitialized complete, CallbackOnInitializeFailed error)
			{
				ApiLoader.GetInstance().Load(s_getCampaignInfoUrl, (byte[] bytes) =>
				{
					VO.CoinDepositVO.GetCampaignInfoResponse response = BaseProxy.ParseVO<VO.CoinDepositVO.GetCampaignInfoResponse>(bytes, false);
					SetCampain(response.campaign);

					if (complete != null)
					{
						complete.Invoke();
					}
				}, (UnityEngine.Networking.UnityWebRequest www) =>
				{
					VO.CampaignVO.Data data = new VO.CampaignVO.Data();
					SetCampain(data);

					if (error != null)
					{
						error((www == null) ? InitializationError.NetworkNotReachable : InitializationError.Unknown);
					}
				}, 0L);
			}


			/// <summary>
			/// Reads birth_year_month as four year digits, one separator and two month digits; for
			/// example 1990-07 gives 1990 and 7 and marks Registered. Any other length returns the
			/// initial year and month and marks NotRegistered. PlayerPrefs is written only when the
			/// status changes.
			/// </summary>
			public void GetBridgeUser(CallbackOnGetBridgeUser onGetBridgeUser, CallbackOnGetBridgeUserFailed onGetBridgeUserFailed)
			{
				ApiLoader.GetInstance().Load(s_getBridgeUserUrl, (byte[] bytes) =>
				{
					VO.CoinDepositVO.GetBridgeUserResponse response = BaseProxy.ParseVO<VO.CoinDepositVO.GetBridgeUserResponse>(bytes, false);
					int birtYear = s_initialBirthYear;
					int birthMonth = s_initialBirthMonth;
					if (response.birth_year_month.Length == 7)
					{
						birtYear = int.Parse(response.birth_year_month.Substring(0, 4));
						birthMonth = int.Parse(response.birth_year_month.Substring(5, 2));
						if (m_birthYearMonthStatus != BirthYearMonthStatus.Registered)
						{
							m_birthYearMonthStatus = BirthYearMonthStatus.Registered;
							SetBirthYearMonthStatus(true);
						}
					}
					else
					{
						if (m_birthYearMonthStatus != BirthYearMonthStatus.NotRegistered)
						{
							m_birthYearMonthStatus = BirthYearMonthStatus.NotRegistered;
							SetBirthYearMonthStatus(false);
						}
					}

					onGetBridgeUser(birtYear, birthMonth, response.charge_money_this_month);

				}, (UnityEngine.Networking.UnityWebRequest www) =>
				{
					onGetBridgeUserFailed((www == null) ? BridgeUserError.NetworkNotReachable : BridgeUserError.Unknown);
				}, 0L);
			}

			/// <summary>
			/// Registration counts only when the reply holds a seven-character birth_year_month,
			/// which also stores the Registered status; any other reply fails with Unknown.
			/// </summary>
			public void RegisterBirthYearMonth(int birthYear, int birthMonth, Callback onRegistered, CallbackOnRegisterFailed onRegisterFailed)
			{
				Hashtable parameters = new Hashtable();
				parameters.Add("year", birthYear);
				parameters.Add("month", birthMonth);

				ApiLoader.GetInstance().Load(s_registerBirthYearMonthUrl, parameters, (byte[] bytes) =>
				{
					VO.CoinDepositVO.BirthYearMonthResponse response = BaseProxy.ParseVO<VO.CoinDepositVO.BirthYearMonthResponse>(bytes, false);
					if (response.birth_year_month.Length == 7)
					{
						m_birthYearMonthStatus = BirthYearMonthStatus.Registered;
						SetBirthYearMonthStatus(true);

						onRegistered();
					}
					else
					{
						onRegisterFailed(RegisterError.Unknown);
					}
				}, (UnityEngine.Networking.UnityWebRequest www) =>
				{
					onRegisterFailed((www == null) ? RegisterError.NetworkNotReachable : RegisterError.Unknown);
				}, 0L, false);
			}

			/// <summary>
			/// index is a position in m_products as returned by GetProducts. A held purchase is
			/// resumed instead of starting a new one, and an update already in flight is reported
			/// as UserCancelled.
			/// </summary>
			public void BuyProduct(int index, bool isCampaign)
			{
				if (!IsInitialized())
				{
					m_onPurchaseFailed(PurchaseError.NotInitialized, string.Empty, string.Empty);
					return;
				}
				if (m_purchasedProduct != null)
				{
					if (m_coinDepositUpdating)
					{
						m_onPurchaseFailed(PurchaseError.UserCancelled, string.Empty, string.Empty);
					}
					else
					{
						UpdateCoinDeposit();
					}
					return;
				}

				m_purchasingProduct = m_storeController.products.WithID(m_products[index].GetProductId());

				if (m_purchasingProduct == null || !m_purchasingProduct.availableToPurchase)
				{
					m_onPurchaseFailed(PurchaseError.ProductUnavailable, string.Empty, string.Empty);
					return;
				}

				CreateCoinDeposit(isCampaign);
			}

			/// <summary>
			/// Opens a server deposit before any store purchase, sending the product id, the
			/// campaign code or 0, and the localized price and currency as JSON under the data key.
			/// </summary>
			private void CreateCoinDeposit(bool isCampaign)
			{
				VO.CoinDepositVO.CreateRequest dataVO = new VO.CoinDepositVO.CreateRequest();
				dataVO.product_id = m_purchasingProduct.definition.id;
				dataVO.campaign_code = 0;
				if (isCampaign && (m_campaign != null))
				{
					dataVO.campaign_code = m_campaign.GetCode();
				}
				dataVO.price = m_purchasingProduct.metadata.localizedPrice;
				dataVO.price_locale = m_purchasingProduct.metadata.isoCurrencyCode;

				Hashtable parameters = new Hashtable();
				parameters["data"] = JsonMapper.ToJson(dataVO);

				ApiLoader.GetInstance().Load(s_createCoinDepositUrl, parameters, OnCoinDepositCreated, OnCoinDepositCreateFailed, 0L, false);
			}

			/// <summary>
			/// The transaction id must parse as an int; it is saved before the store purchase
			/// starts, so OnInitialized can see a purchase interrupted by a restart.
			/// </summary>
			private void OnCoinDepositCreated(byte[] bytes)
			{
				VO.CoinDepositVO.CreateResponse response = BaseProxy.ParseVO<VO.CoinDepositVO.CreateResponse>(bytes, false);

				int bridgeTransId;
				if (int.TryParse(response.bridgeTransId, out bridgeTransId))
				{
					SetBridgeTransId(m_purchasingProduct, bridgeTransId);
					InitiatePurchase();
				}
				else
				{
					m_onPurchaseFailed(PurchaseError.Unknown, string.Empty, string.Empty);
				}
			}

			/// <summary>
			/// A null request means no response and stays NetworkNotReachable; otherwise the server
			/// error code selects the create error and the bracketed body code is passed along.
			/// </summary>
			private void OnCoinDepositCreateFailed(UnityEngine.Networking.UnityWebRequest www)
			{
				PurchaseError purchaseError = PurchaseError.NetworkNotReachable;
				string bridgeErrorCode = string.Empty;

				if (www != null)
				{
					bridgeErrorCode = GetBridgeErrorCode(www.downloadHandler.data);
					switch (ApiLoader.GetErrorCode(www))
					{
					case ErrorCode.DALTALOR_CESAAgeError:
						purchaseError = PurchaseError.CoinDepositCreateAgeLimitOver;
						break;
					case ErrorCode.Play_ExpiredCampaignError:
						purchaseError = PurchaseError.CoinDepositCreateOfferExpired;
						break;
					case ErrorCode.User_ResourceOverflowError:
						purchaseError = PurchaseError.CoinDepositCreateResourceOverflow;
						break;
					default:
						purchaseError = PurchaseError.CoinDepositCreateError;
						break;
					}
				}

				m_onPurchaseFailed(purchaseError, bridgeErrorCode, string.Empty);
			}

			private void InitiatePurchase()
			{
				m_storeController.InitiatePurchase(m_purchasingProduct);

				m_measureTimeOutEnumerator = MeasurePurchaseTimeOut();
				StartCoroutine(m_measureTimeOutEnumerator);
			}

			/// <summary>
			/// Unlike the initialize timer it resets no other state, so a late ProcessPurchase can
			/// still arrive and complete the deposit.
			/// </summary>
			private IEnumerator MeasurePurchaseTimeOut()
			{
				yield return new WaitForSeconds(30.0f);

				m_onPurchaseFailed(PurchaseError.TimeOut, string.Empty, string.Empty);
				m_measureTimeOutEnumerator = null;
			}

			/// <summary>
			/// Returning Pending keeps the store transaction open until ConfirmPendingPurchase runs
			/// after the server update.
			/// </summary>
			public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
			{
				StopTimeOutMeasurement();

				m_purchasedProduct = args.purchasedProduct;
				UpdateCoinDeposit();

				return PurchaseProcessingResult.Pending;
			}

			/// <summary>
			/// ExistingPurchasePending confirms the product the store names, clearing its stored
			/// id, before the error is reported.
			/// </summary>
			public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
			{
				StopTimeOutMeasurement();

				PurchaseError purchaseError;
				switch (failureReason)
				{
				case PurchaseFailureReason.PurchasingUnavailable:
					purchaseError = PurchaseError.PurchasingUnavailable;
					break;
				case PurchaseFailureReason.ExistingPurchasePending:
					m_purchasedProduct = product;
					ConfirmPendingPurchase();
					purchaseError = PurchaseError.ExistingPurchasePending;
					break;
				case PurchaseFailureReason.ProductUnavailable:
					purchaseError = PurchaseError.ProductUnavailable;
					break;
				case PurchaseFailureReason.SignatureInvalid:
					purchaseError = PurchaseError.SignatureInvalid;
					break;
				case PurchaseFailureReason.UserCancelled:
					purchaseError = PurchaseError.UserCancelled;
					break;
				case PurchaseFailureReason.PaymentDeclined:
					purchaseError = PurchaseError.PaymentDeclined;
					break;
				case PurchaseFailureReason.Unknown:
					purchaseError = PurchaseError.Unknown;
					break;
				default:
					purchaseError = PurchaseError.Unknown;
					break;
				}

				m_onPurchaseFailed(purchaseError, string.Empty, string.Empty);
			}

			/// <summary>
			/// Sends the product id, stored transaction id and store receipt; m_purchasedProduct
			/// must be set before calling.
			/// </summary>
			private void UpdateCoinDeposit()
			{
				m_coinDepositUpdating = true;

				VO.CoinDepositVO.UpdateRequest dataVO = new VO.CoinDepositVO.UpdateRequest();
				dataVO.product_id = m_purchasedProduct.definition.id;
				dataVO.bridge_trans_id = GetBridgeTransId(m_purchasedProduct);
				dataVO.receipt = m_purchasedProduct.receipt;

				Hashtable parameters = new Hashtable();
				parameters["data"] = JsonMapper.ToJson(dataVO);

				ApiLoader.GetInstance().Load(s_updateCoinDepositUrl, parameters, OnCoinDepositUpdated, OnCoinDepositUpdateFailed, 0L, false);
			}

			/// <summary>
			/// Tracks and confirms the purchase before parsing the reply, decrements the product's
			/// expire count, then passes the product's and the user's gem and coin values to the
			/// delegate.
			/// </summary>
			private void OnCoinDepositUpdated(byte[] bytes)
			{
				m_coinDepositUpdating = false;

				string productID = m_purchasedProduct.definition.storeSpecificId;
				double price = (double)m_purchasedProduct.metadata.localizedPrice;
				string priceLocale = m_purchasedProduct.metadata.isoCurrencyCode;
				string receipt = m_purchasedProduct.receipt;
				AdProxy.TrackEventPurchase(price, priceLocale, receipt);

				ConfirmPendingPurchase();

				VO.CoinDepositVO.UpdateResponse response = BaseProxy.ParseVO<VO.CoinDepositVO.UpdateResponse>(bytes, false);

				VO.ProductVO product = m_products.Find(a => (a.GetProductId() == productID));
				if (product != null)
				{
					product.AddExpireCount(-1);
				}
				m_onPurchased(response.product.paid_gem, response.product.free_gem, response.product.coin, response.user.paid_gem, response.user.free_gem, response.user.coin);
			}

			/// <summary>
			/// Decides whether the held purchase stays pending for a retry. Being offline, an
			/// unfinished request, or a maintenance or timeout code keeps it held with
			/// CoinDepositUpdateRetry. Any other server code confirms it, giving
			/// CoinDepositAlreadyUpdated for E3103 and CoinDepositUpdateError otherwise. A null
			/// request while online gives NetworkNotReachable and keeps it held.
			/// </summary>
			private void OnCoinDepositUpdateFailed(UnityEngine.Networking.UnityWebRequest www)
			{
				m_coinDepositUpdating = false;

				PurchaseError purchaseError = PurchaseError.NetworkNotReachable;
				string bridgeErrorCode = string.Empty;
				string productId = m_purchasedProduct.definition.storeSpecificId;

				if (!Core.UnityUtils.IsOnline())
				{
					purchaseError = PurchaseError.CoinDepositUpdateRetry;
				}
				else if (www != null)
				{
					if (www.isDone)
					{
						bridgeErrorCode = GetBridgeErrorCode(www.downloadHandler.data);
						ErrorCode error = ApiLoader.GetErrorCode(www);
						switch (error)
						{
						case ErrorCode.Request_MaintenanceMode:
						case ErrorCode.Request_ForceMaintenanceMode:
						case ErrorCode.DALTALOR_MaintenanceError:
						case ErrorCode.DALTALOR_TimeoutError:
						case ErrorCode.DALTALOR_DepositAppleStoreServerError:
							purchaseError = PurchaseError.CoinDepositUpdateRetry;
							break;
						default:
							ConfirmPendingPurchase();
							if (bridgeErrorCode == "E3103")
							{
								purchaseError = PurchaseError.CoinDepositAlreadyUpdated;
							}
							else
							{
								purchaseError = PurchaseError.CoinDepositUpdateError;
							}
							break;
						}
					}
					else
					{
						purchaseError = PurchaseError.CoinDepositUpdateRetry;
					}
				}

				m_onPurchaseFailed(purchaseError, bridgeErrorCode, productId);
			}

			/// <summary>
			/// Builds a one-line summary of a request's status fields, or an empty string for null.
			/// </summary>
			private string GetWebRequestContents(UnityEngine.Networking.UnityWebRequest www)
			{
				string contents = string.Empty;
				if (www != null)
				{
					contents = contents + "(";
					contents = contents + "www.error=" + www.error + ",";
					contents = contents + "www.isDone=" + www.isDone + ",";
					contents = contents + "www.isError=" + www.isError + ",";
					contents = contents + "www.responseCode=" + www.responseCode + ",";
					contents = contents + "www.uploadProgress" + www.uploadProgress + ",";
					contents = contents + "www.uploadedBytes" + www.uploadedBytes + ",";
					contents = contents + "www.downloadProgress" + www.downloadProgress + ",";
					contents = contents + "www.downloadedBytes" + www.downloadedBytes + ",";
					contents = contents + ")";
				}
				return contents;
			}

			/// <summary>
			/// The first two steps read m_purchasedProduct, so it is cleared last; a confirmed
			/// product no longer counts as recovered in OnInitialized.
			/// </summary>
			private void ConfirmPendingPurchase()
			{
				SetBridgeTransId(m_purchasedProduct, s_bridgeTransIdDefault);
				m_storeController.ConfirmPendingPurchase(m_purchasedProduct);
				m_purchasedProduct = null;
			}

			/// <summary>
			/// Returns the five characters inside the first square brackets, but only when exactly
			/// five sit between them. Example: '[' at index 10 and ']' at 16 = 10 + 6 gives
			/// characters 11 to 15; four characters, or no '[', gives an empty string.
			/// </summary>
			private string GetBridgeErrorCode(byte[] bytes)
			{
				string bridgeErrorCode = string.Empty;

				if (bytes != null)
				{
					var text = Game.Lib.GameUtils.ToString(bytes);

					int startIdx = text.IndexOf('[', 0);
					if (startIdx >= 0)
					{
						int endIdx = text.IndexOf(']', startIdx);
						if (endIdx == startIdx + 6)
						{
							bridgeErrorCode = text.Substring(startIdx + 1, 5);
						}
					}
				}

				return bridgeErrorCode;
			}
		}
	}
}
