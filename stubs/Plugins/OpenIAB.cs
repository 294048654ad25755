// Stand-in for the OpenIAB in-app billing plug-in (OnePF.* and OpenIABEventManager).
// No store is reached: billing is supported, the inventory is empty, and a purchase is not paid
// (purchaseFailedEvent) unless a test has called OpenIAB.SetNextPurchasePaidForTest() just before.
using System;
using System.Collections.Generic;
using UnityEngine;

// 失敗の知らせはここでは起きない
#pragma warning disable 0067

namespace OnePF {
	public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

	public class Options {
		public int checkInventoryTimeoutMs;
		public int discoveryTimeoutMs;
		public bool checkInventory;
		public Dictionary<string, string> storeKeys;
		public SearchStrategy storeSearchStrategy;
	}

	public class OpenIAB_Android {
		public const string STORE_GOOGLE = "com.google.play";
	}

	public class OpenIAB_iOS {
		public const string STORE = "appstore";
	}

	public class Purchase {
		public string Sku { get; private set; }

		public Purchase(string sku) {
			Sku = sku;
		}

		public override string ToString() {
			return "Purchase(" + Sku + ")";
		}
	}

	// 購入済みのまま残っている商品はない
	public class Inventory {
		public bool HasPurchase(string sku) { return false; }
		public Purchase GetPurchase(string sku) { return null; }

		public override string ToString() {
			return "Inventory(empty)";
		}
	}

	public class OpenIAB {
		public const int PURCHASE_UNPAID_CODE = -1005;
		public const string PURCHASE_UNPAID_MESSAGE = "The purchase was not paid.";

		private static bool nextPurchasePaid;

		// テスト専用: 次の 1 回の購入を支払い済みにする
		public static void SetNextPurchasePaidForTest() {
			nextPurchasePaid = true;
		}

		/// <summary>
		/// This stub only logs the mapping and keeps nothing, unlike the real plug-in, which
		/// records the store SKU to use in purchases.
		/// </summary>
		public static void mapSku(string sku, string storeName, string storeSku) {
			Debug.Log("[OpenIAB] mapSku " + sku + " " + storeName + " " + storeSku);
		}

		/// <summary>
		/// Options are ignored, and billingSupportedEvent fires before init returns. The real
		/// plug-in reports back later, after contacting the store.
		/// </summary>
		public static void init(Options options) {
			Debug.Log("[OpenIAB] init: billing supported");
			OpenIABEventManager.RaiseBillingSupported();
		}

		public static void queryInventory(string[] skus) {
			Debug.Log("[OpenIAB] queryInventory " + string.Join("|", skus));
			OpenIABEventManager.RaiseQueryInventorySucceeded(new Inventory());
		}

		public static void purchaseProduct(string sku) {
			bool paid = nextPurchasePaid;
			nextPurchasePaid = false;
			Debug.Log("[OpenIAB] purchaseProduct " + sku + (paid ? ": paid" : ": not paid"));
			if(paid) {
				OpenIABEventManager.RaisePurchaseSucceeded(new Purchase(sku));
			} else {
				OpenIABEventManager.RaisePurchaseFailed(PURCHASE_UNPAID_CODE, PURCHASE_UNPAID_MESSAGE);
			}
		}

		/// <summary>
		/// Consumption always succeeds here without checking that the purchase exists, whereas the
		/// real plug-in asks the store and can raise consumePurchaseFailedEvent.
		/// </summary>
		public static void consumeProduct(Purchase purchase) {
			Debug.Log("[OpenIAB] consumeProduct " + purchase.Sku);
			OpenIABEventManager.RaiseConsumePurchaseSucceeded(purchase);
		}
	}
}

public class OpenIABEventManager : MonoBehaviour {
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<OnePF.Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<OnePF.Purchase> purchaseSucceededEvent;
	public static event Action<int, string> purchaseFailedEvent;
	public static event Action<OnePF.Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingSupported() {
		if(billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void RaiseQueryInventorySucceeded(OnePF.Inventory inventory) {
		if(queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory);
	}

	internal static void RaisePurchaseSucceeded(OnePF.Purchase purchase) {
		if(purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
	}

	internal static void RaisePurchaseFailed(int errorCode, string errorMessage) {
		if(purchaseFailedEvent != null) purchaseFailedEvent(errorCode, errorMessage);
	}

	internal static void RaiseConsumePurchaseSucceeded(OnePF.Purchase purchase) {
		if(consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}
}
