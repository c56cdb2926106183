// Stand-in for Unity's in-app purchasing (UnityEngine.Purchasing) and the app store behind it. It answers
// unpaid: a purchase fails and a restore brings nothing back. Only a test's own call to Store.Approve
// makes a purchase go through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		PaymentDeclined
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	/// <summary>A product's id in each store.</summary>
	public class IDs : IEnumerable
	{
		internal readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, string store)
		{
			ids[store] = id;
		}

		public IEnumerator GetEnumerator() => ids.GetEnumerator();
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// Unlike Unity, which gets prices and availability from the store, this stub takes the
			// price from Store.Prices (empty if absent), marks each product available, and picks
			// the Apple or Google id by Application.platform, falling back to the generic id.
			var store = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ? AppleAppStore.Name : GooglePlay.Name;
			products.Add(new Product
			{
				definition = new ProductDefinition { id = id, storeSpecificId = storeIDs.ids.GetValueOrDefault(store, id) },
				metadata = new ProductMetadata { localizedPriceString = Store.Prices.GetValueOrDefault(id, "") },
				availableToPurchase = true
			});
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id;
		public string storeSpecificId;
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase;
	}

	public class ProductCollection
	{
		internal List<Product> all;

		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store.listener = listener;
			var store = new Store { products = new ProductCollection { all = builder.products } };
			Console.WriteLine("[store] initialised with " + string.Join(", ", builder.products.Select(p => p.definition.id + " " + p.metadata.localizedPriceString)));
			// Called before Initialize returns; in Unity initialisation is asynchronous and
			// OnInitialized comes later.
			listener.OnInitialized(store, store);
		}
	}

	/// <summary>The app store: the host sets each product's price.</summary>
	public class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
		internal static IStoreListener listener;
		static Store current;

		public ProductCollection products { get; internal set; }

		internal Store()
		{
			current = this;
		}

		public void InitiatePurchase(Product product)
		{
			Console.WriteLine("[store] purchase of " + product.definition.id + " not paid");
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

		public void RestoreTransactions(Action<bool> callback)
		{
			Console.WriteLine("[store] restore: nothing bought");
			callback(true);
		}

		/// <summary>For a test's own call only: the store reports the product as paid.</summary>
		public static void Approve(string productId)
		{
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = current.products.WithID(productId) });
		}
	}
}
