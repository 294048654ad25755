/*
 * Handles consumable in-app purchases through OpenIAB and credits chips through ServerManager.
 * Once the server is ready, Init reads product ids, chip amounts and the store key from server
 * binds and starts OpenIAB; billingSupportedEvent then marks the manager ready and queries the
 * inventory. A purchase shows the busy indicator, and its success or failure hides it; a
 * successful purchase is consumed at once, and chips are granted only when the consume succeeds.
 * Products already owned when the inventory arrives take the same consume path.
 */
using UnityEngine;

public class InAppBillingManager : MonoBehaviour {
	public static InAppBillingManager instance = null;

	public string publicKey = string.Empty;
	private string _label = string.Empty;

	/// <summary>
	/// skuID and getChip are parallel arrays: the chips for skuID[i] are getChip[i].
	/// </summary>
	public string[] skuID;
	public int[] getChip;

	bool _isInitialized;
	OnePF.Inventory _inventory;

	ServerManager SM;

	public void OnBuy(int id = 0) {
		Debug.Log("OnBuy:" + id);
		// Does nothing until billingSupportedEvent has set _isInitialized, or when id is past the
		// end of skuID.
		if(!_isInitialized)return;
		if(skuID.Length <= id) {
			return;
		}

		AdManager.ins.DeactiveInterstitial(100);
		// The indicator stays up until purchaseSucceededEvent or purchaseFailedEvent calls Hide
		// with this same object.
		IndicatorManager.instance.Show(this.gameObject);
		OnePF.OpenIAB.purchaseProduct(skuID[id]);
	}

	private void Start() {
		if(instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		StartCoroutine(_Init());
		gameObject.name = GetType().ToString();
	}
	/// <summary>
	/// Subscriptions are paired with OnDisable, so a disabled or destroyed instance stops receiving
	/// store events.
	/// </summary>
	private void OnEnable() {
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}

	private void OnDisable() {
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	private System.Collections.IEnumerator _Init() {
		SM = ServerManager.instance;
		while(!SM.isServerInited)yield return new WaitForSeconds(0.1f);
		Init();
	}

	private void Init() {
		publicKey = VelriNex.Server.GetBind("iab_public_key");
		string strSkuID = VelriNex.Server.GetBind("iab_sku_id");
		// Without product ids or chip amounts, Init returns before OpenIAB.init, so no billing
		// event arrives and OnBuy stays inactive.
		if(strSkuID == string.Empty) {
			return;
		}
		string strGetChip = VelriNex.Server.GetBind("iab_get_chip");
		if(strGetChip == string.Empty) {
			return;
		}
		// Both binds are '|'-separated, e.g. "a|b" and "100|500" give 500 chips for product b; an
		// entry that does not parse becomes 0.
		string[] arrGetChip = strGetChip.Split(new char[] { '|' });
		getChip = new int[arrGetChip.Length];
		for(int i = 0 ; i < arrGetChip.Length ; ++i) {
			int.TryParse(arrGetChip[i], out getChip[i]);
		}
		skuID = strSkuID.Split(new char[] { '|' });
		for(int i = 0 ; i < skuID.Length ; i++) {
			// Each product id is mapped to itself for both the Android STORE_GOOGLE key and the
			// iOS store.
			OnePF.OpenIAB.mapSku(skuID[i], OnePF.OpenIAB_Android.STORE_GOOGLE, skuID[i]);
			OnePF.OpenIAB.mapSku(skuID[i], OnePF.OpenIAB_iOS.STORE, skuID[i]);
		}
		OnePF.Options options = new OnePF.Options();
		options.checkInventoryTimeoutMs = 20 * 1000;
		options.discoveryTimeoutMs = 10 * 1000;
		// The inventory is not checked during init; billingSupportedEvent queries it explicitly
		// instead.
		options.checkInventory = false;
		options.storeKeys = new System.Collections.Generic.Dictionary<string, string>{
			{OnePF.OpenIAB_Android.STORE_GOOGLE,publicKey}
		};
		options.storeSearchStrategy = OnePF.SearchStrategy.INSTALLER_THEN_BEST_FIT;
		OnePF.OpenIAB.init(options);
	}

	private void billingSupportedEvent() {
		_isInitialized = true;
		Debug.Log("billingSupportedEvent");
		OnePF.OpenIAB.queryInventory(skuID);
	}
	private void billingNotSupportedEvent(string error) {
		Debug.Log("billingNotSupportedEvent: " + error);
	}

	private void queryInventorySucceededEvent(OnePF.Inventory inventory) {
		Debug.Log("queryInventorySucceededEvent: " + inventory);
		if(inventory != null) {
			_label = inventory.ToString();
			_inventory = inventory;

			if(_inventory != null) {
				for(int i = 0 ; i < skuID.Length ; ++i) {
					if(_inventory.HasPurchase(skuID[i])) {
						// Consuming owned products here credits purchases that were bought but not
						// yet consumed, via consumePurchaseSucceededEvent.
						OnePF.OpenIAB.consumeProduct(_inventory.GetPurchase(skuID[i]));
					}
				}
			}
		}
	}
	private void queryInventoryFailedEvent(string error) {
		Debug.Log("queryInventoryFailedEvent: " + error);
		_label = error;
	}

	private void purchaseSucceededEvent(OnePF.Purchase purchase) {
		AdManager.ins.DeactiveInterstitial(1);
		IndicatorManager.instance.Hide(this.gameObject);
		Debug.Log("purchaseSucceededEvent: " + purchase);
		_label = "PURCHASED:" + purchase.ToString();
		// Chips are not granted here; they follow from the consume callback.
		OnePF.OpenIAB.consumeProduct(purchase);
	}
	private void purchaseFailedEvent(int errorCode, string errorMessage) {
		AdManager.ins.DeactiveInterstitial(1);
		IndicatorManager.instance.Hide(this.gameObject);
		Debug.Log("purchaseFailedEvent: " + errorMessage);
		_label = "Purchase Failed: " + errorMessage;
	}

	private void consumePurchaseSucceededEvent(OnePF.Purchase purchase) {
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
		_label = "CONSUMED: " + purchase.ToString();
		int idx = 0;
		// Linear search for the product's index; idx ends equal to skuID.Length when no id
		// matches.
		for(idx = 0 ; idx < skuID.Length ; ++idx) {
			if(purchase.Sku == skuID[idx]) {
				break;
			}
		}
		if(idx == skuID.Length) {
			Debug.Log("NotFound:" + purchase.Sku);
			return;
		}

		// Sends the chip amount at the matched index with the tag "iab"; the callback ignores the
		// result.
		ServerManager.instance.ChipAPI("iab", getChip[idx], (bool res) => {
		});

		IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix.buy(purchase.Sku);

	}

	private void consumePurchaseFailedEvent(string error) {
		Debug.Log("consumePurchaseFailedEvent: " + error);
		_label = "Consume Failed: " + error;
	}

	private string GetTransactionID(string receipt) {
		string reformat = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(receipt)).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("=", ":").Replace(";", ",").Replace(",}", "}");
		var recptoJson = MiniJSON.Json.Deserialize(reformat) as System.Collections.Generic.Dictionary<string, object>;
		string reformat2 = recptoJson["purchase-info"].ToString().Replace(":", "=");
		string purchase = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(reformat2)).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("=", ":").Replace(";", ",").Replace(",}", "}");
		var valuesjson = MiniJSON.Json.Deserialize(purchase) as System.Collections.Generic.Dictionary<string, object>;
		return valuesjson["transaction-id"].ToString();
	}

}
