using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// First instance keeps Instance; store references are static, so the Start check blocks a second
/// initialisation once the store is ready.
/// </summary>
public class ShopManager : MonoBehaviour, IStoreListener {
	public static ShopManager Instance;

	public List<MyProduct> ConsumableProducts = new List<MyProduct>();
	public List<MyProduct> NonConsumableProducts = new List<MyProduct>();

	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	// Use this for initialization
	void Awake () {
		if(Instance == null) {
			Instance = this;
		}
		DontDestroyOnLoad(this);

	}

	void Start() {
		if (m_StoreController == null) {
			// Begin to configure our connection to Purchasing
			InitializePurchasing();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void InitializePurchasing() {
		MyDebug.Instance().Log("ShopManager InitializePurchasing called!!");
		if (IsInitialized()) {
			// ... we are already initialized.
			return;
		}

		// Products must be listed in the inspector before Start; an empty list registers nothing
		// and every Buy reports not found.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Add consumables
		foreach (MyProduct product in ConsumableProducts) {
			builder.AddProduct(product.name, ProductType.Consumable, new IDs {
				{ product.iosName, AppleAppStore.Name},
				{ product.androidName, GooglePlay.Name },
			});
		}
		
		// Add nonconsumables
		foreach (MyProduct product in NonConsumableProducts) {
			builder.AddProduct(product.name, ProductType.NonConsumable, new IDs {
				{ product.iosName, AppleAppStore.Name},
				{ product.androidName, GooglePlay.Name },
			});
		}

		UnityPurchasing.Initialize(this, builder);
	}
	
	private bool IsInitialized() {
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// With duplicate names the last match wins; returns null when none matches.
	/// </summary>
	public MyProduct GetConsumableProductByName(string name) {
		MyProduct r = null;
		foreach (MyProduct product in ConsumableProducts) {
			if(product.name == name) {
				r = product;
			}
		}
		return r;
	}

	public MyProduct GetNonConsumableProductByName(string name) {
		MyProduct r = null;
		foreach (MyProduct product in NonConsumableProducts) {
			if(product.name == name) {
				r = product;
			}
		}
		return r;
	}

	/// <summary>
	/// name is the store-independent ID registered in InitializePurchasing, such as high_score.
	/// </summary>
	public void Buy (string name) {
		BuyProductID(name);
	}

	/// <summary>
	/// Failures are only logged, never rethrown; a started purchase completes later in
	/// ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	void BuyProductID(string productId) {
		// If Purchasing has been initialized ...
		try {
			if (IsInitialized()) {
				// ... look up the Product reference with the general product identifier and the Purchasing 
				// system's products collection.
				Product product = m_StoreController.products.WithID(productId);
				
				// If the look up found a product for this device's store and that product is ready to be sold ... 
				if (product != null && product.availableToPurchase) {
					MyDebug.Instance().Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
					m_StoreController.InitiatePurchase(product);
				}else {
					MyDebug.Instance().Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}
			}else {
				// ... report the product look-up failure situation  
				MyDebug.Instance().Log("BuyProductID FAIL. Not initialized.");
			}
		}catch(Exception e) {
			MyDebug.Instance().Log("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}

	public void RestorePurchases() {
		// If Purchasing has not yet been set up ...
		if (!IsInitialized()) {
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			MyDebug.Instance().Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer) {
			// ... begin restoring purchases
			MyDebug.Instance().Log("RestorePurchases started ...");
			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				MyDebug.Instance().Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		} else {
			// We are not running on an Apple device. No work is necessary to restore purchases.
			MyDebug.Instance().Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	#region IStoreListener

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		MyDebug.Instance().Log("OnInitialized: PASS");
		
		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;
		// Requires a product with ID high_score among those registered; otherwise WithID returns
		// null and this line throws.
		GameManager.Instance().localizedPriceString = m_StoreController.products.WithID("high_score").metadata.localizedPriceString;
	}
	
	
	public void OnInitializeFailed(InitializationFailureReason error) {
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		MyDebug.Instance().Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	/// <summary>
	/// Settings are saved before the menu is told, so the unlock is stored even if the UI call
	/// fails. Restored purchases also arrive here.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		if (String.Equals(args.purchasedProduct.definition.id, "high_score", StringComparison.Ordinal)) {
			MyDebug.Instance().Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			GameManager.Instance().highScoreEnabled = true;
			GameManager.Instance().savePlayerSettings();
			MainMenu.Instance.HighScoreFeatureBought();
		}else {
			MyDebug.Instance().Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}
		
		// Complete for every product, unrecognised ones included, so the store will not redeliver
		// them.
		return PurchaseProcessingResult.Complete;
	}
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user.
		MyDebug.Instance().Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
	#endregion
}
