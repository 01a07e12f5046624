using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;

public class IAPManager : IStoreListener
{
	public enum ProductIds
	{
		None = 0,
		LivesPack1,
		LivesPack2,
		LivesPack3,
		WildcardsPack1,
		WildcardsPack2,
		WildcardsPack3,
		Unlock,
		RemoveAds,
	}
	/// <summary>
	/// DoesPurchaseRemoveAds returns true only for ids listed here.
	/// </summary>
	public static ProductIds[] purchasesThatRemoveAds = new ProductIds[] {
		ProductIds.Unlock,
	};

	private static Dictionary<ProductIds, string> defaultProductPrices = new Dictionary<ProductIds, string>
	{
		{ ProductIds.LivesPack1, "$0.99" },
		{ ProductIds.LivesPack2, "$1.99" },
		{ ProductIds.LivesPack3, "$3.99" },
		{ ProductIds.WildcardsPack1, "$0.99" },
		{ ProductIds.WildcardsPack2, "$1.99" },
		{ ProductIds.WildcardsPack3, "$3.99" },
		{ ProductIds.Unlock, "$7.99" },
		{ ProductIds.RemoveAds, "$0.99" },
	};

	
	private bool requestProductsAtInit = true;

	/// <summary>
	/// Amount granted per purchase; for example, one LivesPack2 purchase gives 250.
	/// </summary>
	private Dictionary<ProductIds, int> quantitiesForProducts = new Dictionary<ProductIds, int>
	{
        {ProductIds.LivesPack1, 100},
        {ProductIds.LivesPack2, 250},
        {ProductIds.LivesPack3, 600},
        {ProductIds.WildcardsPack1, 5},
        {ProductIds.WildcardsPack2, 12},
        {ProductIds.WildcardsPack3, 30},
        {ProductIds.Unlock, 0},
        {ProductIds.RemoveAds, 0},
	};

	private Dictionary<ProductIds, string> productIdsApple = new Dictionary<ProductIds, string>
	{
		{ ProductIds.LivesPack1, "GyroSphere_Spheres_Pack_1" },
		{ ProductIds.LivesPack2, "GyroSphere_Spheres_Pack_2" },
		{ ProductIds.LivesPack3, "GyroSphere_Spheres_Pack_3" },
		{ ProductIds.WildcardsPack1, "GyroSphere_Wildcards_Pack_1" },
		{ ProductIds.WildcardsPack2, "GyroSphere_Wildcards_Pack_2" },
		{ ProductIds.WildcardsPack3, "GyroSphere_Wildcards_Pack_3" },
		{ ProductIds.Unlock, "GyroSphere_Unlock_All_Levels" },
		{ ProductIds.RemoveAds, "GyroSphere_Remove_Ads" },
	};

	private Dictionary<ProductIds, string> productIdsGoogle = new Dictionary<ProductIds, string>
	{
		{ ProductIds.LivesPack1, "gyrosphere_spheres_pack_1" },
		{ ProductIds.LivesPack2, "gyrosphere_spheres_pack_2" },
		{ ProductIds.LivesPack3, "gyrosphere_spheres_pack_3" },
		{ ProductIds.WildcardsPack1, "gyrosphere_wildcards_pack_1" },
		{ ProductIds.WildcardsPack2, "gyrosphere_wildcards_pack_2" },
		{ ProductIds.WildcardsPack3, "gyrosphere_wildcards_pack_3" },
		{ ProductIds.Unlock, "gyrosphere_unlock_all_levels" },
		{ ProductIds.RemoveAds, "gyrosphere_remove_ads" },
	};

	/// <summary>
	/// Store initialization starts as soon as an instance is constructed.
	/// </summary>
	public IAPManager()
	{
		InitializePurchasing();
	}

	public delegate void PurchaseSuccessEventHandler(ProductIds productId);
	public event PurchaseSuccessEventHandler PurchaseSuccessEvent;

	public delegate void PurchaseFailedEventHandler();
	public event PurchaseFailedEventHandler PurchaseFailedEvent;

	public delegate void ProductListReceivedEventHandler();
	public event ProductListReceivedEventHandler ProductListReceivedEvent;

	public delegate void RestorePurchaseFinishedEventHandler(bool success);
	public event RestorePurchaseFinishedEventHandler RestorePurchaseFinishedEvent;


	public static bool DoesPurchaseRemoveAds(ProductIds pType)
	{
		for (int i = 0; i < purchasesThatRemoveAds.Length; i++)
		{
			if (purchasesThatRemoveAds[i] == pType)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Fallback price text for display when store prices are not available. Returns an empty string
	/// for ids without an entry, such as None.
	/// </summary>
	public static string GetDefaultFormattedPrice(ProductIds pType)
	{
		if (defaultProductPrices.ContainsKey(pType))
			return defaultProductPrices[pType];
		return string.Empty;
	}

	/// <summary>
	/// Returns -1 for ids without an entry, such as None, and 0 for Unlock and RemoveAds, which
	/// grant no count.
	/// </summary>
	public int GetQuantityForProductId(ProductIds pType)
	{
		if (!quantitiesForProducts.ContainsKey(pType))
			return -1;
		return quantitiesForProducts[pType];
	}

	/// <summary>
	/// These are static, so every IAPManager shares them; once one instance is initialized,
	/// IsInitialized is true for all of them.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;


	public void InitializePurchasing()
	{
		// A later instance returns here, so it is never passed to UnityPurchasing.Initialize as a
		// listener and its own OnInitialized never runs.
		if (this.IsInitialized())
		{
			return;
		}

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// The generic id is the enum name. CanPurchase, Purchase and ProcessPurchase all look
		// products up by that name. Every product added here needs an entry in both
		// productIdsApple and productIdsGoogle, or the indexer throws KeyNotFoundException.
		builder.AddProduct(ProductIds.LivesPack1.ToString(), 
			ProductType.Consumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.LivesPack1], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.LivesPack1], GooglePlay.Name }
			}
		);

		builder.AddProduct(ProductIds.LivesPack2.ToString(), 
			ProductType.Consumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.LivesPack2], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.LivesPack2], GooglePlay.Name }
			}
		);

		builder.AddProduct(ProductIds.LivesPack3.ToString(), 
			ProductType.Consumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.LivesPack3], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.LivesPack3], GooglePlay.Name }
			}
		);

		builder.AddProduct(ProductIds.WildcardsPack1.ToString(), 
			ProductType.Consumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.WildcardsPack1], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.WildcardsPack1], GooglePlay.Name }
			}
		);

		builder.AddProduct(ProductIds.WildcardsPack2.ToString(), 
			ProductType.Consumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.WildcardsPack2], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.WildcardsPack2], GooglePlay.Name }
			}
		);

		builder.AddProduct(ProductIds.WildcardsPack3.ToString(), 
			ProductType.Consumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.WildcardsPack3], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.WildcardsPack3], GooglePlay.Name }
			}
		);

		// Non-consumable products stay owned after purchase and can be restored, unlike the
		// consumable packs above.
		builder.AddProduct(ProductIds.RemoveAds.ToString(), 
			ProductType.NonConsumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.RemoveAds], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.RemoveAds], GooglePlay.Name }
			}
		);

		builder.AddProduct(ProductIds.Unlock.ToString(), 
			ProductType.NonConsumable,            
			new IDs()
			{
				{ productIdsApple[ProductIds.Unlock], AppleAppStore.Name },
				{ productIdsGoogle[ProductIds.Unlock], GooglePlay.Name }
			}
		);

		// Initialization completes asynchronously in OnInitialized or OnInitializeFailed. Until
		// then IsInitialized is false.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public bool CanPurchase(ProductIds productId)
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... bail out.
			Debug.Log("IAPManager -> CanPurchase FALSE. Not initialized.");
			return false;
		}

		// WithID returns null when no product was registered under this generic id.
		Product product = m_StoreController.products.WithID(productId.ToString());

		if (product == null)
		{
			Debug.Log("IAPManager -> CanPurchase FALSE. No product found for this id (" + productId.ToString() + ")");
			return false;
		}

		if (!product.availableToPurchase)
		{
			Debug.Log("IAPManager -> CanPurchase FALSE. Product not available for purchase (" + productId.ToString() + ")");
			return false;
		}

		return true;
	}

	public void Purchase(ProductIds productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = m_StoreController.products.WithID(productId.ToString());

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("IAPManager -> Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
				m_StoreController.InitiatePurchase(product);
			}
			// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log("IAPManager -> Purchase: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
			// retrying initialization.
			Debug.Log("IAPManager -> Purchase FAIL. Not initialized.");
		}
	}

	/// <summary>
	/// Only Apple platforms run a real restore. Elsewhere RestorePurchaseFinishedEvent is raised
	/// with true straight away.
	/// </summary>
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("IAPManager -> RestorePurchases FAIL. Not initialized.");
			// This returns without raising RestorePurchaseFinishedEvent, so a caller waiting on
			// that event gets no answer.
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("IAPManager -> RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				Debug.Log("IAPManager -> RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				if (RestorePurchaseFinishedEvent != null)
					RestorePurchaseFinishedEvent(result);
			});
		}
		// Otherwise ...
		else
		{
			// ... We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("IAPManager -> RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);

			if (RestorePurchaseFinishedEvent != null)
				RestorePurchaseFinishedEvent(true);
		}
	}

	// IStoreListener methods

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("IAPManager -> OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		// This is raised only after the controller is stored, so handlers can already call
		// CanPurchase and Purchase.
		if (ProductListReceivedEvent != null)
			ProductListReceivedEvent();
	}

	/// <summary>
	/// This only logs. The controller stays null, so CanPurchase returns false, and Purchase and
	/// RestorePurchases just log and return.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("IAPManager -> OnInitializeFailed InitializationFailureReason:" + error);
	}


	/// <summary>
	/// Called for new purchases and for purchases restored on Apple platforms; in both cases
	/// subscribers hear of them through PurchaseSuccessEvent.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		ProductIds pType = ProductIds.None;
		try
		{
			// This works because InitializePurchasing registers each product under its enum name.
			// Enum.Parse throws on an unknown name, and the catch maps that to None.
			pType = (ProductIds)Enum.Parse(typeof(ProductIds), args.purchasedProduct.definition.id);
		}
		catch (Exception)
		{
			pType = ProductIds.None;
		}
		// Both branches return Complete, so an unrecognized product is also marked as finished and
		// will not be delivered again.
		if (pType != ProductIds.None)
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			if (PurchaseSuccessEvent != null)
				PurchaseSuccessEvent(pType);
		}
		else
		{
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));

			if (PurchaseFailedEvent != null)
				PurchaseFailedEvent();
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		if (PurchaseFailedEvent != null)
			PurchaseFailedEvent();
	}


}
