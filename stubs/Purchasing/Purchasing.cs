// Stand-in for the Unity IAP billing SDK (UnityEngine.Purchasing): a local store that answers on a later frame, priced from StoreCatalogue.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
	public interface IStoreConfiguration { }
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	/// <summary>
	/// Only Pending exists in this stub, unlike Unity IAP, which also has Complete, so every
	/// purchase stays pending until ConfirmPendingPurchase is called.
	/// </summary>
	public enum PurchaseProcessingResult { Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { }

	public interface IAppleConfiguration : IStoreConfiguration
	{
		bool canMakePayments { get; }
	}

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
		public string localizedPriceString { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return receipt != null; } }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }

		public Product WithID(string id)
		{
			return all.FirstOrDefault(p => p.definition.id == id || p.definition.storeSpecificId == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; private set; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return s_instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> m_ids = new List<string>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			// Any T gets the one shared StoreConfiguration in this stub, whose canMakePayments and
			// public key come from StoreCatalogue rather than from the device's store.
			return (T)(object)StoreConfiguration.s_instance;
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!m_ids.Contains(id)) m_ids.Add(id);
			return this;
		}
	}

	class StoreConfiguration : IAppleConfiguration, IGooglePlayConfiguration
	{
		internal static readonly StoreConfiguration s_instance = new StoreConfiguration();
		public bool canMakePayments { get { return StoreCatalogue.CanMakePayments; } }
		public void SetPublicKey(string key) { StoreCatalogue.PublicKey = key; }
	}

	class ExtensionProvider : IExtensionProvider { }

	public static class UnityPurchasing
	{
		// Answers on a later frame; purchases left pending by an earlier run are delivered again after OnInitialized.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var ids = builder.m_ids.ToArray();
			Host.Post(() => {
				if (StoreCatalogue.NeverAnswers)
					return;
				if (StoreCatalogue.InitializeFailure != null)
				{
					listener.OnInitializeFailed(StoreCatalogue.InitializeFailure.Value);
					return;
				}
				var controller = new StoreController(listener, ids.Select(StoreCatalogue.MakeProduct).ToArray());
				listener.OnInitialized(controller, new ExtensionProvider());
				foreach (var p in controller.products.all.Where(p => p.hasReceipt))
					listener.ProcessPurchase(new PurchaseEventArgs(p));
			});
		}
	}

	class StoreController : IStoreController
	{
		readonly IStoreListener m_listener;

		internal StoreController(IStoreListener listener, Product[] products)
		{
			m_listener = listener;
			this.products = new ProductCollection { all = products };
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			Host.Post(() => {
				// With PurchaseAnswer at its default, PaymentDeclined, every purchase fails in
				// this stub; it must be set to null before a purchase can go through, and a
				// product with no price set fails as ProductUnavailable.
				if (StoreCatalogue.PurchaseAnswer != null)
					m_listener.OnPurchaseFailed(product, StoreCatalogue.PurchaseAnswer.Value);
				else if (!product.availableToPurchase)
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				else if (StoreCatalogue.s_pending.ContainsKey(product.definition.id))
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				else
				{
					// This receipt has no Payload field, unlike Unity IAP's unified receipt.
					product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.STANDIN-" + (++StoreCatalogue.s_transactions) + "\",\"ProductId\":\"" + product.definition.id + "\"}";
					StoreCatalogue.s_pending[product.definition.id] = product.receipt;
					m_listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
			StoreCatalogue.s_pending.Remove(product.definition.id);
			product.receipt = null;
		}
	}

	// Stand-in only: the store's own state, set by the host or a test.
	public static class StoreCatalogue
	{
		class Price { public decimal price; public string priceString, currency; }

		static readonly Dictionary<string, Price> s_prices = new Dictionary<string, Price>();
		internal static readonly Dictionary<string, string> s_pending = new Dictionary<string, string>();
		internal static int s_transactions;

		public static InitializationFailureReason? InitializeFailure;
		public static bool NeverAnswers;
		public static bool CanMakePayments = true;
		public static PurchaseFailureReason? PurchaseAnswer = PurchaseFailureReason.PaymentDeclined;
		public static string PublicKey { get; internal set; }

		public static void SetPrice(string productId, decimal price, string priceString, string isoCurrencyCode)
		{
			s_prices[productId] = new Price { price = price, priceString = priceString, currency = isoCurrencyCode };
		}

		// Forgets prices, pending purchases and switches.
		public static void Clear()
		{
			s_prices.Clear();
			s_pending.Clear();
			s_transactions = 0;
			InitializeFailure = null;
			NeverAnswers = false;
			CanMakePayments = true;
			PurchaseAnswer = PurchaseFailureReason.PaymentDeclined;
			PublicKey = null;
		}

		/// <summary>
		/// In this stub only ids given a price through SetPrice are available to purchase; any
		/// other id gets a zero price and empty strings.
		/// </summary>
		internal static Product MakeProduct(string id)
		{
			Price price;
			bool priced = s_prices.TryGetValue(id, out price);
			string receipt;
			s_pending.TryGetValue(id, out receipt);
			return new Product {
				definition = new ProductDefinition { id = id, storeSpecificId = id },
				metadata = priced
					? new ProductMetadata { localizedPrice = price.price, localizedPriceString = price.priceString, isoCurrencyCode = price.currency }
					: new ProductMetadata { localizedPrice = 0m, localizedPriceString = "", isoCurrencyCode = "" },
				availableToPurchase = priced,
				receipt = receipt,
			};
		}
	}
}
