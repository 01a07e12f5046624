// Stand-in for Unity's in-app purchasing store (a billing service, not rebuilt): only what IAPManager.cs uses.
// Like the real store it answers on the next frame (GameObject.RunFrame), never inside the call.
// It answers unpaid: only a test's own call may set UnityPurchasing.TakesPayment.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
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

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public enum ProductType
	{
		Consumable,
		NonConsumable,
	}

	public enum InitializationFailureReason
	{
	}

	public enum PurchaseProcessingResult
	{
		Complete,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
	}

	public class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	// A product's id in each store, by store name.
	public class IDs : Dictionary<string, string>
	{
		public new void Add(string id, string store)
		{
			this[store] = id;
		}
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal ProductCollection products = new ProductCollection();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.all.Add(new Product(id, type, storeIDs));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id;
		public string storeSpecificId;
	}

	public class Product
	{
		public ProductDefinition definition = new ProductDefinition();
		/// <summary>
		/// Every product is available to purchase in this stub, whereas the real store sets this
		/// from what the store returns.
		/// </summary>
		public bool availableToPurchase = true;
		internal ProductType type;

		internal Product(string id, ProductType type, IDs storeIDs)
		{
			// The id in the platform's store, else the product's own id.
			string store = Application.platform switch
			{
				RuntimePlatform.IPhonePlayer or RuntimePlatform.OSXPlayer => AppleAppStore.Name,
				RuntimePlatform.Android => GooglePlay.Name,
				_ => string.Empty,
			};
			definition.id = id;
			definition.storeSpecificId = storeIDs.GetValueOrDefault(store, id);
			this.type = type;
		}
	}

	public class ProductCollection
	{
		internal List<Product> all = new List<Product>();

		public Product WithID(string id)
		{
			return all.Find(product => product.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public static class UnityPurchasing
	{
		public static bool TakesPayment { get; internal set; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, builder.products);
			// Initialization always succeeds a frame later in this stub, whereas the real service
			// can call OnInitializeFailed instead.
			GameObject.handed.Add(() => listener.OnInitialized(store, store));
		}
	}

	internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private IStoreListener listener;
		private HashSet<Product> boughtNonConsumables = new HashSet<Product>();

		public ProductCollection products { get; }

		public Store(IStoreListener listener, ProductCollection products)
		{
			this.listener = listener;
			this.products = products;
		}

		public void InitiatePurchase(Product product)
		{
			GameObject.handed.Add(() =>
			{
				if (!UnityPurchasing.TakesPayment)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				if (product.type == ProductType.NonConsumable)
					boughtNonConsumables.Add(product);
				// The result of ProcessPurchase is ignored here, whereas the real store keeps a
				// Pending purchase open until it is confirmed.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}

		public T GetExtension<T>()
		{
			return (T)(object)this;
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			GameObject.handed.Add(() =>
			{
				foreach (Product product in boughtNonConsumables)
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				// Restore always reports success here, unlike the real store, which can report
				// failure.
				callback(true);
			});
		}
	}
}
