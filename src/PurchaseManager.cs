/*
 * Runs the game's in-app store through Unity IAP: one persistent instance registers the product
 * IDs, waits for the store to initialize, starts purchases, runs restores on Apple platforms, and
 * fills shop prices once products load. Each purchase the store reports is left pending while a
 * coroutine posts its receipt data to a remote validator and compares the returned HMAC with one
 * computed locally. Only when every check passes does OnReceiptValidated grant coins, cash or fuel
 * through ObscuredPrefs and FuelManager and then confirm the purchase. Invalid receipts are
 * confirmed with no grant, and network or parse failures leave the purchase pending. Static state
 * (controller, extension provider, isRestoring) and Invoke timers called by name drive the popup
 * and restore feedback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Implements IStoreListener, so Unity IAP calls OnInitialized, OnInitializeFailed, ProcessPurchase
/// and OnPurchaseFailed on this instance.
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener
{
	[HideInInspector]
	public static PurchaseManager Instance = null;
	/// <summary>
	/// Static, so it lasts across scene loads; any later PurchaseManager destroys its own
	/// GameObject in Awake, and Instance keeps pointing at the first one.
	/// </summary>
	private static bool _instantiated = false;

	[Header("Product lists")]
	public GUIShopEntry[] productList;

	/// <summary>
	/// Set only in OnInitialized; IsInitialized needs both this and extensionProvider to be
	/// non-null before purchases or price lookups go ahead.
	/// </summary>
	private static IStoreController storeController;
	private static IExtensionProvider extensionProvider;
	private static ConfigurationBuilder builder;
	/// <summary>
	/// True from a successful RestoreTransactions callback until a receipt handler or
	/// RestoreTimeout clears it; while set, the handlers show restore texts instead of purchase
	/// texts.
	/// </summary>
	private static bool isRestoring = false;
	private static Dictionary<string, int> ie;

	/// <summary>
	/// Full store IDs registered with the builder. StartPurchase adds the shared prefix to short
	/// ids, RetrievePrices strips it, and OnReceiptValidated matches the literal IDs, so all three
	/// places must change together.
	/// </summary>
	private ObscuredString productCoin1 = "it.mitenor.pocketrush.coin_1";
	private ObscuredString productCoin2 = "it.mitenor.pocketrush.coin_2";
	private ObscuredString productCoin3 = "it.mitenor.pocketrush.coin_3";
	private ObscuredString productCoin4 = "it.mitenor.pocketrush.coin_4";
	private ObscuredString productCoin5 = "it.mitenor.pocketrush.coin_5";
	private ObscuredString productCoin6 = "it.mitenor.pocketrush.coin_6";
	private ObscuredString productBuck1 = "it.mitenor.pocketrush.buck_1";
	private ObscuredString productBuck2 = "it.mitenor.pocketrush.buck_2";
	private ObscuredString productBuck3 = "it.mitenor.pocketrush.buck_3";
	private ObscuredString productBuck4 = "it.mitenor.pocketrush.buck_4";
	private ObscuredString productBuck5 = "it.mitenor.pocketrush.buck_5";
	private ObscuredString productBuck6 = "it.mitenor.pocketrush.buck_6";
	private ObscuredString productFuel1 = "it.mitenor.pocketrush.fuel_1";
	/// <summary>
	/// The Fuel2, Fuel3 and Fuel4 fields hold the fuel_6, fuel_7 and fuel_5 IDs, and
	/// OnReceiptValidated maps those same IDs to GetFuel types 2, 3 and 4.
	/// </summary>
	private ObscuredString productFuel2 = "it.mitenor.pocketrush.fuel_6";
	private ObscuredString productFuel3 = "it.mitenor.pocketrush.fuel_7";
	private ObscuredString productFuel4 = "it.mitenor.pocketrush.fuel_5";

	void Awake ()
	{
		if (_instantiated) {
			Destroy (gameObject);
			return;
		}
		_instantiated = true;
		Instance = this;
		
		// Initialization waits one second through Invoke, which finds the method by its string
		// name, so renaming InitPurchasing would stop initialization without any compile error.
		if (storeController == null) {
			// Initialize in-app purchases.
			Invoke ("InitPurchasing", 1f);
		}
	}

	void InitPurchasing ()
	{
		if (IsInitialized ()) {
			GameManager.Instance.LogShop ("In-app purchase system already initialized.");
			return;
		}

		GameManager.Instance.LogShop ("Initializing in-app purchase system...");
		
		builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
		
		// Coin, buck and fuel_1 products are consumable and can be bought again; the other three
		// fuel products are non-consumable, which the store treats as one-time purchases that can
		// be restored.
		builder.AddProduct (productCoin1, ProductType.Consumable);
		builder.AddProduct (productCoin2, ProductType.Consumable);
		builder.AddProduct (productCoin3, ProductType.Consumable);
		builder.AddProduct (productCoin4, ProductType.Consumable);
		builder.AddProduct (productCoin5, ProductType.Consumable);
		builder.AddProduct (productCoin6, ProductType.Consumable);
		builder.AddProduct (productBuck1, ProductType.Consumable);
		builder.AddProduct (productBuck2, ProductType.Consumable);
		builder.AddProduct (productBuck3, ProductType.Consumable);
		builder.AddProduct (productBuck4, ProductType.Consumable);
		builder.AddProduct (productBuck5, ProductType.Consumable);
		builder.AddProduct (productBuck6, ProductType.Consumable);
		builder.AddProduct (productFuel1, ProductType.Consumable);
		builder.AddProduct (productFuel2, ProductType.NonConsumable);
		builder.AddProduct (productFuel3, ProductType.NonConsumable);
		builder.AddProduct (productFuel4, ProductType.NonConsumable);

		// Initialize returns at once; the store answers later through OnInitialized or
		// OnInitializeFailed on this listener.
		UnityPurchasing.Initialize (this, builder);
	}

	private bool IsInitialized ()
	{
		if (storeController != null && extensionProvider != null)
			return true;
		return false;
	}

	/// <summary>
	/// id is the short suffix such as coin_3; the shared prefix is added before the store lookup.
	/// </summary>
	public void StartPurchase (string id)
	{
		try {
			if (IsInitialized ()) {
				Product productToBuy = storeController.products.WithID ("it.mitenor.pocketrush." + id);

				if (productToBuy != null && productToBuy.availableToPurchase) {

					GameManager.Instance.LogShop ("Attempting to purchase product id '" + id + "'...");
					// InitiatePurchase returns right away; the result arrives in ProcessPurchase
					// or OnPurchaseFailed, and both cancel the 15-second PopupTimeout started
					// below.
					storeController.InitiatePurchase (productToBuy);
					GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_label_pleasewait"), false);
					Invoke ("PopupTimeout", 15f);

				} else {
					// could not initialize the product, with the specified id
					GameManager.Instance.guiElements.customPopup.Init (string.Format (LanguageManager.Instance.GetLocalizedString ("pr_shop_error_1p"), "product not available"), true);
					GameManager.Instance.LogShop ("Product id '" + id + "' not available, or not ready for purchase.");
				}
			} else {
				GameManager.Instance.guiElements.customPopup.Init (string.Format (LanguageManager.Instance.GetLocalizedString ("pr_shop_error_1p"), "shop not yet initialized"), true);
				GameManager.Instance.LogShop ("Cannot purchase product id '" + id + "', in-app purchase system is not yet initialized.");
			}
		} catch (Exception e) {
			// Any exception is shown as a generic server error popup and logged, so it never
			// reaches the UI caller.
			GameManager.Instance.guiElements.customPopup.Init (string.Format (LanguageManager.Instance.GetLocalizedString ("pr_shop_error_1p"), "server error"), true);
			GameManager.Instance.LogShop ("Error when purchasing product id '" + id + "'. Log: " + e.ToString () + "");
		}
	}
	
	public void RestorePurchases ()
	{
		if (!IsInitialized ()) {
			GameManager.Instance.LogShop ("Cannot restore purchases now, in-app purchase system is not yet initialized.");
		}
		
		// Restores run only on Apple platforms; anywhere else this method only logs.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
			try {
				GameManager.Instance.LogShop ("Restoring purchases...");
				// If the store never initialized, extensionProvider is null here, so the catch
				// below shows the restore-failed popup.
				var apple = extensionProvider.GetExtension<IAppleExtensions> ();
				// The callback reports only whether the restore started; each restored product
				// then comes through ProcessPurchase. The 10-second RestoreTimeout shows a
				// nothing-to-restore message if no receipt handler cancels it first.
				apple.RestoreTransactions ((result) => {
					if (result) {
						GameManager.Instance.LogShop ("Restore purchase started. Further messages will be logged in case there are restored products.");
						GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_settings_restore_progress"), false);
						Invoke ("RestoreTimeout", 10f);
						isRestoring = true;
					} else {
						GameManager.Instance.LogShop ("Could not start purchase restoring process.");
						GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_settings_restore_failed"), true);
						CancelInvoke ("RestoreTimeout");
						isRestoring = false;
					}
				});
				
			} catch {
				GameManager.Instance.LogShop ("Error in restoring purchases.");
				GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_settings_restore_failed"), true);
			}
			
		} else {
			GameManager.Instance.LogShop ("Restore purchase is not supported on this platform.");
		}
	}
	
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
		extensionProvider = extensions;
		GameManager.Instance.LogShop ("Successfully initialized in-app purchase system.");
		// Prices are read only after both fields are stored, because RetrievePrices checks
		// IsInitialized.
		RetrievePrices ();
	}
	
	public void OnInitializeFailed (InitializationFailureReason error)
	{
		GameManager.Instance.LogShop ("Initialization of in-app purchase system has failed and will retry in 30 seconds. Error: " + error.ToString () + "");
	}

	/// <summary>
	/// Returning Pending keeps the transaction open with the store until a handler calls
	/// ConfirmPendingPurchase; a purchase never confirmed is delivered to ProcessPurchase again
	/// later.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args)
	{
		// CHECK FOR RECEIPT VALIDITY
		CancelInvoke ("PopupTimeout");

		if (isRestoring) {
			GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_settings_restore_progress"), false);
		} else {
			GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_shop_processing"), false); 
		}

		GameManager.Instance.LogShop ("Purchase confirmed for product '" + args.purchasedProduct.definition.id + "'. Now checking if receipt is valid... [Click to view receipt]\n\n" + args.purchasedProduct.receipt);
		
		// The receipt is unwrapped twice: the outer receipt JSON holds a Payload string, and once
		// URL-unescaped that string is JSON holding the purchase data under json and its signature
		// under signature.
		Hashtable receipt1 = (Hashtable)JSON.JsonDecode (args.purchasedProduct.receipt);
		string payload = WWW.UnEscapeURL ((string)receipt1 ["Payload"]);
		Hashtable receipt2 = (Hashtable)JSON.JsonDecode (payload);
		
		// Validation runs as a coroutine so the network wait does not block; this method returns
		// before any result is known.
		StartCoroutine (ValidateAndroidReceipt ((string)receipt2 ["json"], (string)receipt2 ["signature"], args.purchasedProduct));

		return PurchaseProcessingResult.Pending;
	}

	/// <summary>
	/// Accepts a receipt only when the response status is 0 and its hmac field equals the HMAC-SHA1
	/// of transactionID, a pipe and the timestamp sent; for example, transaction T1 at timestamp 42
	/// is checked against the hash of T1|42, which ties the answer to this request.
	/// </summary>
	IEnumerator ValidateiOSReceipt (string receipt, string transactionID, Product product)
	{
		GameManager.Instance.LogShop ("Attempting to send iOS validation request to symeFen server. [Click to read data]\n\nReceipt: " + receipt + "\nTransaction ID: " + transactionID + "\nProduct ID: " + product.definition.id);

		string timestamp = TimeManager.Instance.GetTimestamp ().ToString ();
		
		Hashtable dataTable = new Hashtable ();
		dataTable.Add ("receipt-data", receipt);
		dataTable.Add ("debug", false);
		dataTable.Add ("n", "PCKRSH");
		dataTable.Add ("t", timestamp);
		dataTable.Add ("product_id", product.definition.id);
		dataTable.Add ("transaction_id", transactionID);
		
		string sendJSON = JSON.JsonEncode (dataTable);

		WWW request = new WWW ("http://validation.example/product/IAP/validator.php", new System.Text.UTF8Encoding ().GetBytes (sendJSON));
		// A separate coroutine on BackendManager gets the request and a 30-second limit while this
		// one waits on it.
		BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_Timeout (request, 30f));
		yield return request;
		
		// An exception while reading error is logged as a timeout and routed to
		// OnReceiptWillResume, which leaves the purchase unconfirmed.
		try {
			string err = request.error;
		} catch {
			GameManager.Instance.LogShop ("Will resume receipt: validation request timeout.");
			OnReceiptWillResume ();
			yield break;
		}
		
		if (String.IsNullOrEmpty (request.error)) {	// no server errors
			GameManager.Instance.LogShop ("Successfully sent validation request. [Click to view JSONs]\n\nSENT JSON:\n" + sendJSON + "\n\nRECEIVED JSON:\n" + request.text + "");

			// compute check string
			string check = GameManager.Instance.GenerateHMACSHA1 (transactionID + "|" + timestamp, "YOUR_IOS_VALIDATION_HMAC_KEY", true);
			GameManager.Instance.LogShop ("Check string is: " + check);

			// check it's not null or empty
			if (String.IsNullOrEmpty (check)) {
				GameManager.Instance.LogShop ("Invalid receipt: check string is null or empty.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			Hashtable response = new Hashtable ();
			
			// extract response JSON
			try {
				response = (Hashtable)JSON.JsonDecode (request.text);
			} catch {
				GameManager.Instance.LogShop ("Will resume receipt: could not read JSON response of verification server.");
				OnReceiptWillResume ();
				yield break;
			}
			
			// read hmac string
			string hmac = "";
			
			try {
				hmac = (string)response ["hmac"];
			} catch {
				GameManager.Instance.LogShop ("Invalid receipt: could not read 'hmac' field from JSON response of verification server.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			// read status value
			string status = "";
			
			try {
				status = response ["status"].ToString ();
			} catch {
				GameManager.Instance.LogShop ("Invalid receipt: could not read 'status' field from JSON response of verification server.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			// Content failures go to OnReceiptInvalid, which confirms with no grant; transport and
			// parse failures go to OnReceiptWillResume, which keeps the purchase pending for a
			// later try.
			if (String.IsNullOrEmpty (hmac)) {	// hmac field is empty
				GameManager.Instance.LogShop ("Invalid receipt: field 'hmac' is null or empty.");
				OnReceiptInvalid (product);
				yield break;
			}

			if (status != "0") {	// validation process is not OK
				GameManager.Instance.LogShop ("Invalid receipt: field 'status' is not 0 (value: " + status + ").");
				OnReceiptInvalid (product);
				yield break;
			}
			
			if (hmac != check) { // hmac and check string aren't the same
				GameManager.Instance.LogShop ("Invalid receipt: field 'hmac' is different from check string.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			OnReceiptValidated (product);
		} else {
			GameManager.Instance.LogShop ("Will resume receipt: " + request.error);
			OnReceiptWillResume ();
		}
		
	}

	/// <summary>
	/// Unlike the iOS path, the local check here is HMAC-SHA1 over the whole response body and the
	/// server value comes from the HMAC response header, so any change to the body text, even
	/// whitespace, makes them differ.
	/// </summary>
	IEnumerator ValidateAndroidReceipt (string googleJson, string signature, Product product)
	{
		GameManager.Instance.LogShop ("Attempting to send Android validation request to symeFen server. [Click to read data]\n\nGoogle JSON: " + googleJson + "\nSignature: " + signature + "\nProduct ID: " + product.definition.id);
		
		string timestamp = TimeManager.Instance.GetTimestamp ().ToString ();
		
		Hashtable dataTable = new Hashtable ();
		dataTable.Add ("receipt", googleJson);
		// URL unescaping turns plus signs into spaces, so they are put back before the base64
		// signature is sent.
		dataTable.Add ("signature", signature.Replace (" ", "+"));
		dataTable.Add ("c", "PCKRSH");
		dataTable.Add ("t", timestamp);
		
		string json = JSON.JsonEncode (dataTable);
		
		WWW request = new WWW ("http://validation.example/product/IAP/validator_google_test.php", new System.Text.UTF8Encoding ().GetBytes (json));
		BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_Timeout (request, 30f));
		yield return request;
		
		try {
			string err = request.error;
		} catch {
			GameManager.Instance.LogShop ("Will resume receipt: validation request timeout.");
			OnReceiptWillResume ();
			yield break;
		}
		
		if (String.IsNullOrEmpty (request.error)) {	// no server errors
			GameManager.Instance.LogShop ("Successfully sent validation request. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text + "");
			
			// compute check string
			string check = GameManager.Instance.GenerateHMACSHA1 (request.text, "YOUR_ANDROID_VALIDATION_HMAC_KEY", false);
			GameManager.Instance.LogShop ("Check string is: " + check);
			
			// check it's not null or empty
			if (String.IsNullOrEmpty (check)) {
				GameManager.Instance.LogShop ("Invalid receipt: check string is null or empty.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			Dictionary<string, string> headers = new Dictionary<string, string> ();
			
			// extract response headers
			try {
				headers = request.responseHeaders;
			} catch {
				GameManager.Instance.LogShop ("Will resume receipt: could not read response headers of verification server.");
				OnReceiptWillResume ();
				yield break;
			}
			
			// read hmac string
			string hmac = "";
			
			try {
				// A missing header makes the dictionary indexer throw, which counts as an invalid
				// receipt, not a retry.
				hmac = headers ["HMAC"];
			} catch {
				GameManager.Instance.LogShop ("Invalid receipt: could not read 'HMAC' field from header response of verification server.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			// extract response JSON for status
			Hashtable response = new Hashtable ();
			try {
				response = (Hashtable)JSON.JsonDecode (request.text);
			} catch {
				GameManager.Instance.LogShop ("Will resume receipt: could not read JSON response of verification server.");
				OnReceiptWillResume ();
				yield break;
			}
			
			// read status value
			string status = "";
			
			try {
				// The Hashtable returns null for a missing key, so ToString throws and the receipt
				// is treated as invalid; present values of any JSON type compare as text.
				status = response ["status"].ToString ();
			} catch {
				GameManager.Instance.LogShop ("Invalid receipt: could not read 'status' field from JSON response of verification server.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			if (String.IsNullOrEmpty (hmac)) {	// hmac field is empty
				GameManager.Instance.LogShop ("Invalid receipt: field 'hmac' is null or empty.");
				OnReceiptInvalid (product);
				yield break;
			}

			GameManager.Instance.LogShop ("HMAC field: " + hmac);

			// Android success is the text OK, while the iOS path expects 0.
			if (status != "OK") {	// validation process is not OK
				GameManager.Instance.LogShop ("Invalid receipt: field 'status' is not OK (value: " + status + ").");
				OnReceiptInvalid (product);
				yield break;
			}
			
			if (hmac != check) { // hmac and check string aren't the same
				GameManager.Instance.LogShop ("Invalid receipt: field 'hmac' is different from check string.");
				OnReceiptInvalid (product);
				yield break;
			}
			
			OnReceiptValidated (product);
		} else {
			GameManager.Instance.LogShop ("Will resume receipt: " + request.error);
			OnReceiptWillResume ();
		}
	}

	/// <summary>
	/// Confirms the purchase so the store stops delivering it, with nothing granted; during a
	/// restore the popup only fades and the restore state is cleared.
	/// </summary>
	void OnReceiptInvalid (Product product)
	{
		if (isRestoring) {
			GameManager.Instance.guiElements.customPopup.FadeOut ();
			CancelInvoke ("RestoreTimeout");
			isRestoring = false;
		} else {
			GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_shop_invalid"), true);
		}

		storeController.ConfirmPendingPurchase (product);
	}
	
	/// <summary>
	/// Deliberately does not confirm, so the transaction stays pending and the store hands it to
	/// ProcessPurchase again, giving validation another attempt.
	/// </summary>
	void OnReceiptWillResume ()
	{
		if (isRestoring) {
			GameManager.Instance.guiElements.customPopup.FadeOut ();
			CancelInvoke ("RestoreTimeout");
			isRestoring = false;
		} else {
			GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_shop_willresume"), true);
		}
	}

	void OnReceiptValidated (Product product)
	{
		GameManager.Instance.LogShop ("Successfully validated product " + product.definition.id + ".");
		// Records the verified purchase with the product ID and the player's level as labels.
		GoogleAnalyticsV4.instance.LogEvent ("IAP verificato", product.definition.id, GameManager.Instance.GetPlayerLevel ().ToString (), 0L);
		
		// An ID with no case grants nothing but is still confirmed below.
		switch (product.definition.id) {
		case "it.mitenor.pocketrush.coin_1":
			GetCoin (12000);
			break;
		case "it.mitenor.pocketrush.coin_2":
			GetCoin (37000);
			break;
		case "it.mitenor.pocketrush.coin_3":
			GetCoin (70000);
			break;
		case "it.mitenor.pocketrush.coin_4":
			GetCoin (160000);
			break;
		case "it.mitenor.pocketrush.coin_5":
			GetCoin (510000);
			break;
		case "it.mitenor.pocketrush.coin_6":
			GetCoin (1300000);
			break;
		case "it.mitenor.pocketrush.buck_1":
			GetCash (100);
			break;
		case "it.mitenor.pocketrush.buck_2":
			GetCash (300);
			break;
		case "it.mitenor.pocketrush.buck_3":
			GetCash (700);
			break;
		case "it.mitenor.pocketrush.buck_4":
			GetCash (1500);
			break;
		case "it.mitenor.pocketrush.buck_5":
			GetCash (5800);
			break;
		case "it.mitenor.pocketrush.buck_6":
			GetCash (16000);
			break;
		case "it.mitenor.pocketrush.fuel_1":
			GetFuel (1);
			break;
		case "it.mitenor.pocketrush.fuel_6":
			GetFuel (2);
			break;
		case "it.mitenor.pocketrush.fuel_7":
			GetFuel (3);
			break;
		case "it.mitenor.pocketrush.fuel_5":
			GetFuel (4);
			break;
		}
		
		// Confirmation comes after the grant, so the purchase stays pending until the reward has
		// been written to prefs.
		storeController.ConfirmPendingPurchase (product);
		
		if (isRestoring) {
			GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_settings_restore_success"), true);
			CancelInvoke ("RestoreTimeout");
			isRestoring = false;
		} else {
			
			// Revenue is reported only in production builds and never for restores, using the
			// store's localized price and currency code.
			if (GameManager.Instance.productionBuild) {
				//analytics
				FacebookManager.Instance.LogPurchase (product.definition.id, (float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
			}

			// On success the wait popup fades after half a second instead of showing a message.
			GameManager.Instance.guiElements.customPopup.Invoke ("FadeOut", .5f);
		}
	}

	/// <summary>
	/// Runs 10 seconds after a restore starts unless a receipt handler cancels it; reaching here
	/// means no restored product finished validation in time.
	/// </summary>
	void RestoreTimeout ()
	{
		GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_settings_restore_nothing"), true);
		isRestoring = false;
	}

	/// <summary>
	/// Hides the wait popup 15 seconds after a purchase starts if neither ProcessPurchase nor
	/// OnPurchaseFailed has cancelled it.
	/// </summary>
	void PopupTimeout ()
	{
		GameManager.Instance.guiElements.customPopup.FadeOut ();
	}

	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
	{
		CancelInvoke ("PopupTimeout");
		
		// The failure reason enum name is put into the localized message's single placeholder.
		GameManager.Instance.guiElements.customPopup.Init (string.Format (LanguageManager.Instance.GetLocalizedString ("pr_shop_failed_1p"), failureReason.ToString ()), true);
		GameManager.Instance.LogShop ("Purchase failed. " + failureReason.ToString ());
	}
	
	/// <summary>
	/// Matches each store product against every GUIShopEntry whose id equals the store ID minus the
	/// prefix, such as coin_2. Entries with no match keep their current price, and the logged count
	/// is of matched entries, so duplicate ids are counted more than once.
	/// </summary>
	private void RetrievePrices ()
	{
		if (!IsInitialized ()) {
			GameManager.Instance.LogShop ("Cannot retrieve product prices, in-app purchase system is not yet initialized.");
			return;
		}

		int products = 0;
		foreach (Product t in storeController.products.all) {
			foreach (GUIShopEntry prod in productList) {
				if (prod.id == t.definition.id.Replace ("it.mitenor.pocketrush.", string.Empty)) {
					// A product with unreadable metadata is skipped so that the remaining prices
					// still load.
					try {
						prod.price = t.metadata.localizedPriceString;
						GameManager.Instance.LogShop ("Product " + prod.id + " has price of " + prod.price);
						products++;
					} catch {
						// product is not available, assume default values
					}
				}
			}
		}

		GameManager.Instance.LogShop ("Successfully retrieved price for " + products + " products out of " + storeController.products.all.Length + ".");
	}

	private void GetCoin (int quantity)
	{
		// Each grant raises the balance and two running totals by the same amount; for example,
		// coin_3 adds 70000 to all three keys.
		ObscuredPrefs.SetInt ("user_coins", ObscuredPrefs.GetInt ("user_coins") + quantity);
		ObscuredPrefs.SetInt ("log_shopBuyCoin", ObscuredPrefs.GetInt ("log_shopBuyCoin") + quantity);
		ObscuredPrefs.SetInt ("log_coinsAbsolute", ObscuredPrefs.GetInt ("log_coinsAbsolute") + quantity);
		// UpdateCoin runs one second later by string name to show the coin bar and refresh the top
		// bar.
		Invoke ("UpdateCoin", 1f);
	}
	
	private void GetCash (int quantity)
	{
		ObscuredPrefs.SetInt ("user_cash", ObscuredPrefs.GetInt ("user_cash") + quantity);
		ObscuredPrefs.SetInt ("log_shopBuyCash", ObscuredPrefs.GetInt ("log_shopBuyCash") + quantity);
		ObscuredPrefs.SetInt ("log_cashAbsolute", ObscuredPrefs.GetInt ("log_cashAbsolute") + quantity);
		
		// Cash grants, unlike coin grants, also record a local transaction of the same amount with
		// BackendManager.
		BackendManager.Instance.GenerateLocalTransaction (quantity);
		Invoke ("UpdateCash", 1f);
	}

	/// <summary>
	/// 1: 2h refill
	/// 2: XL refill
	/// 3: half refill time
	/// 4: unlimited refills
	/// </summary>
	private void GetFuel (int type)
	{
		// Only type 1, which buys 7200 seconds of free play, increments its counter, since it can
		// be bought again; types 2 to 4 set their flag to 1. An unknown type grants nothing but
		// still refreshes fuel availability and the bar.
		switch (type) {
		case 1:
			FuelManager.Instance.ActivateFreePlay (7200);
			ObscuredPrefs.SetInt ("log_fuel2h", ObscuredPrefs.GetInt ("log_fuel2h") + 1);
			break;
		case 2:
			FuelManager.Instance.BuyXL ();
			ObscuredPrefs.SetInt ("log_fuelXL", 1);
			break;
		case 3:
			FuelManager.Instance.BuyHalfTime ();
			ObscuredPrefs.SetInt ("log_fuelFast", 1);
			break;
		case 4:
			FuelManager.Instance.BuyFreePlay ();
			// Unlimited refills also switch the shop back to its main view.
			GameManager.Instance.guiElements.shopView.SelectMainShop ();
			ObscuredPrefs.SetInt ("log_fuelUnl", 1);
			break;
		}

		// Availability is checked at once, while the fuel bar animation waits one second.
		GameManager.Instance.guiElements.shopView.CheckFuelAvailability ();
		Invoke ("UpdateFuel", 1f);
	}
	
	private void UpdateCoin ()
	{
		GameManager.Instance.guiElements.shopView.ActivateBar (GameManager.Instance.guiElements.shopView.coinBar);
		// The top bar coin count refreshes half a second after the bar appears; this method and
		// the others below run only through Invoke by string name.
		GameManager.Instance.guiElements.topBar.Invoke ("RefreshCoins", 0.5f);
		AkSoundEngine.PostEvent ("cash_register_play", GameManager.Instance.gameObject);
	}
	
	private void UpdateCash ()
	{
		GameManager.Instance.guiElements.shopView.ActivateBar (GameManager.Instance.guiElements.shopView.cashBar);
		// Same sequence as UpdateCoin, but for the cash bar and the cash counter.
		GameManager.Instance.guiElements.topBar.Invoke ("RefreshCash", 0.5f);
		AkSoundEngine.PostEvent ("cash_register_play", GameManager.Instance.gameObject);
	}
	
	private void UpdateFuel ()
	{
		GameManager.Instance.guiElements.shopView.ActivateBar (GameManager.Instance.guiElements.shopView.fuelBar);
		AkSoundEngine.PostEvent ("cash_register_play", GameManager.Instance.gameObject);
		// The fuel sound plays half a second after the register sound, through SoundFuel.
		Invoke ("SoundFuel", 0.5f);
	}

	private void SoundFuel ()
	{
		AkSoundEngine.PostEvent ("fuel_play", GameManager.Instance.gameObject);
	}
}
