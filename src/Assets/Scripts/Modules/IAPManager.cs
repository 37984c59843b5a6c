/*
 * Runs in-app purchases through Unity IAP. It registers every inventory package that has a store
 * id, checks each store receipt locally, optionally verifies it with PlayFab's Google Play
 * validation, then grants the packages and reports analytics. A purchase that passes the local
 * check goes into a receipt-keyed pending dictionary before it is granted. It leaves the
 * dictionary on success or on a non-retriable failure, and the save state stores the dictionary so
 * retriable purchases survive restarts, while Update retries them every 15 seconds. Results reach
 * listeners through OnIAPTransactionStarted/Finished and InventoryManager's purchase callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

using PlayFab.ClientModels;

using IdleEngine.Models;

namespace IdleEngine.Modules
{
	/// <summary>
	/// Implements IStoreListener so Unity IAP reports initialization, purchases and purchase
	/// failures back to this instance.
	/// </summary>
	public class IAPManager : Singleton<IAPManager>, IStoreListener
	{

		/// <summary>
		/// Reason strings handed to ProcessFailedPackagePurchase and on to
		/// InventoryManager.OnPackagePurchaseFailed; IsErrorRetriable treats only
		/// FAILURE_UNABLE_TO_REACH_PLAYFAB and FAILURE_NOT_LOGGED_IN as retriable.
		/// </summary>
		public const string FAILURE_PRODUCT_MISMATCH = "product_mismatch";
		public const string FAILURE_UNRECOGNIZED = "unrecognized_product";
		public const string FAILURE_NO_PRODUCTS_FOUND = "no_products_found";
		public const string FAILURE_INVALID_RECEIPT = "invalid_receipt";
		public const string FAILURE_NOT_LOGGED_IN = "not_logged_into_playfab";
		public const string FAILURE_PLAYFAB_VALIDATION_FAILED = "playfab_validation_failed";
		public const string FAILURE_UNABLE_TO_REACH_PLAYFAB = "unable_to_reach_playfab";

		/// <summary>
		/// Time.time of the last UnityPurchasing.Initialize request; InitializePurchasing returns
		/// early until INIT_ATTEMPT_COOLDOWN seconds have passed since this value.
		/// </summary>
		private float lastInitializationAttempt = 0f;
		private const float INIT_ATTEMPT_COOLDOWN = 10f;

		// Cached Unity IAP objects
		private IStoreController storeController;
		private IExtensionProvider storeExtensionProvider;

		/// <summary>
		/// While true, ProcessPurchase completes transactions without validating or granting them.
		/// RestorePurchases sets it on Apple platforms; MarkRestorePurchaseComplete, BuyProductID
		/// and the end of ProcessPurchase clear it.
		/// </summary>
		private bool isRestoringPurchases = false;

		public Action OnIAPInitialized;
		public Action OnIAPTransactionStarted;
		/// <summary>
		/// Receives true after a successful grant and false after a processing failure; from
		/// OnPurchaseFailed it receives true only when the user cancelled.
		/// </summary>
		public Action<bool> OnIAPTransactionFinished;

		// IAP and PlayFab validation
		public Dictionary<string, DelayedIAPPurchase> pendingIAPPurchases = new Dictionary<string, DelayedIAPPurchase>();
		/// <summary>
		/// Read from ConfigManager in Start. When true, a purchase needs a PlayFab login to start
		/// and must pass PlayFab validation before it is granted.
		/// </summary>
		public bool VerifyReceiptsWithPlayfab
		{
			get;
			protected set;
		}
		/// <summary>
		/// Set once a store purchase is started; both the success and failure handlers reset it.
		/// </summary>
		public bool InIAPProcess = false;
		/// <summary>
		/// The pending purchase currently being settled. ProcessFailedPackagePurchase uses its
		/// receipt to choose which pending entry to drop, and both result handlers reset it to
		/// null.
		/// </summary>
		public DelayedIAPPurchase _processingPurchase;

		/// <summary>
		/// Seconds between retries of pending purchases, also used as the length of the Apple
		/// restore window.
		/// </summary>
		private const float retryInterval = 15f;
		private float retryWait = 0;

		// Use this for initialization
		void Start () {
			// Initialize IAP
			if(storeController == null)
			{
				InitializePurchasing();
			}
			VerifyReceiptsWithPlayfab = Singleton<ConfigManager>.instance.CheckinWithPlayfab;
		}

		/// <summary>
		/// Adds up frame time; once it passes 15 seconds the timer resets and, if anything is
		/// pending, every pending purchase is sent for validation again.
		/// </summary>
		void Update () {
			this.retryWait += Time.deltaTime;
			if (this.retryWait > retryInterval)
			{
				this.retryWait = 0f;
				if (pendingIAPPurchases.Count > 0)
				{
					AttemptToValidatePendingIAP();
				}
			}
		}

		// Get latest information about IAP product (e.g. localized price)
		public string PriceForPackage(Package pack)
		{
			Product productInfo = GetProductInfo(pack.Identifier);
			if (productInfo == null)
			{
				// GetProductInfo returns null both before the store is initialized and for unknown
				// ids, so the UI shows this placeholder in either case.
				return "N/A";
			}
			return productInfo.metadata.localizedPriceString;
		}

		// Prepare save listeners
		public void AttachSaveListeners()
		{
			// Pending purchases are read back on the late-load pass and written at the start of
			// every save, so retriable purchases outlive the session.
			Singleton<SaveManager>.instance.OnSaveStateLoadLateLoad += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		// Load saved state
		public void LoadFromSaveState(ISaveState saveState)
		{
			// Each entry is one DelayedIAPPurchase as a JSON string in the "general" section.
			// Entries that fail to parse are skipped, and entries are keyed by receipt, so a
			// duplicate receipt keeps the last one loaded.
			List<string> pendingIAPPurchaseStrings = saveState.ValueOrDefault<List<string>>("pending_iap_purchases", null, "general");
			if (pendingIAPPurchaseStrings != null)
			{
				for (int i=0;i< pendingIAPPurchaseStrings.Count;i++)
				{
					object data = null;
					if (PlayFab.Json.PlayFabSimpleJson.TryDeserializeObject(pendingIAPPurchaseStrings[i], out data))
					{
						DelayedIAPPurchase purch = new DelayedIAPPurchase(data);
						pendingIAPPurchases[purch.receipt] = purch;
					}
				}
			}
		}

		// Save current state
		public void SaveToSaveState(ISaveState saveState)
		{
			// Serializes every pending purchase and overwrites the whole saved list, so an empty
			// dictionary saves an empty list.
			List<string> pendingIAPPurchaseStrings = new List<string>();
			foreach (var pendingIAPPurchase in pendingIAPPurchases.Values)
			{
				pendingIAPPurchaseStrings.Add(pendingIAPPurchase.ToJSON());
			}
			saveState.SetValue("pending_iap_purchases", pendingIAPPurchaseStrings, "general");
		}

		// Actions

		// Initialization procedure
		public void InitializePurchasing ()
		{
			// Do not redundantly re-initialize
			if (IsInitialized() || Time.time - lastInitializationAttempt < INIT_ATTEMPT_COOLDOWN)
			{
				// Either already initialized or a request went out less than 10 s ago; e.g. an
				// attempt at Time.time 3 makes every call before 13 return here.
				return;
			}

			// Create a builder, first passing in a suite of Unity provided stores.
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

			// Only packages with at least one store id are registered. Any duplicate id throws
			// before UnityPurchasing.Initialize is reached, so no catalog is sent.
			List<Package> packageList = InventoryManager.instance.packageList;
			HashSet<string> iosIAPIdentifiers = new HashSet<string>();
			HashSet<string> gpIAPIdentifiers = new HashSet<string>();
			for (int i=0;i<packageList.Count;i++)
			{
				Package package = packageList[i];
				if (string.IsNullOrEmpty(package.iosIAPIdentifier) && string.IsNullOrEmpty(package.gpIAPIdentifier))
				{
					continue;
				}

				// Null or empty ids go into the sets like any other value, so two packages that
				// both lack the same store's id also count as duplicates.
				if (iosIAPIdentifiers.Contains(package.iosIAPIdentifier))
				{
					throw new Exception("IAPIdentifier already exsits: " + package.iosIAPIdentifier);
				}
				iosIAPIdentifiers.Add(package.iosIAPIdentifier);

				if (gpIAPIdentifiers.Contains(package.gpIAPIdentifier))
				{
					throw new Exception("IAPIdentifier already exists: " + package.gpIAPIdentifier);
				}
				gpIAPIdentifiers.Add(package.gpIAPIdentifier);

				// The package Identifier becomes the product's general id, and the Nonconsumable
				// flag picks the product type; later lookups by WithID use this id.
				builder.AddProduct(
					package.Identifier,
					package.Nonconsumable ? ProductType.NonConsumable : ProductType.Consumable, new IDs() {
					{ package.iosIAPIdentifier, AppleAppStore.Name },
					{ package.gpIAPIdentifier, GooglePlay.Name }
				}); //Each product type must contain product ID, optional store-specific IDs, and one or more store names.
			}
			
			// Kick off the remainder of the set-up with an asynchrounous call, passing this configuration and this store object
			UnityPurchasing.Initialize (this, builder);
			// Initialization finishes asynchronously in OnInitialized or OnInitializeFailed; the
			// cooldown counts from here either way.
			this.lastInitializationAttempt = Time.time;
		}
		
		/// <summary>
		/// IsInitialized turns true only once both objects are cached here. On Android,
		/// RestorePurchases runs immediately and grants any nonconsumable package that has a
		/// receipt but that the inventory reports as unowned.
		/// </summary>
		public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
		{
			UnityEngine.Debug.Log ("OnInitialized: PASS");

			// Cache the controller and extensions provider
			this.storeController = controller;
			this.storeExtensionProvider = extensions;

			// Restore purchases:
			// https://docs.unity3d.com/Manual/UnityIAPValidatingReceipts.html
			if (Application.platform == RuntimePlatform.Android) {
				this.RestorePurchases ();
			}
			
			if (OnIAPInitialized != null)
			{
				OnIAPInitialized();
			}
		}
		
		
		/// <summary>
		/// Only logs; the controller stays null, so a later InitializePurchasing call past the
		/// cooldown can try again.
		/// </summary>
		public void OnInitializeFailed (InitializationFailureReason error)
		{
			Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error);
		}
		
		
		public bool IsInitialized ()
		{
			return storeController != null && storeExtensionProvider != null;
		}

		/// <summary>
		/// Looks products up by general id (package Identifier) and returns null when the store is
		/// not initialized.
		/// </summary>
		public Product GetProductInfo (string productId)
		{
			if (IsInitialized())
			{
				Product product = storeController.products.WithID(productId);
				if (product == null)
				{
					Debug.Log("Product missing: " + productId);
				}
				return product;
			}
			return null;
		}
		
		
		/// <summary>
		/// Returns true only when a purchase was started; the result arrives later through
		/// ProcessPurchase or OnPurchaseFailed.
		/// </summary>
		public bool BuyProductID (string productId)
		{
			// Buy the product using its general identifier. Expect a response either 
			// through ProcessPurchase or OnPurchaseFailed asynchronously.
			if (IsInitialized())
			{
				// Clears the restore flag so the upcoming ProcessPurchase validates and grants
				// rather than completing silently.
				isRestoringPurchases = false;
				Product product = storeController.products.WithID(productId);
				// A PlayFab login is required only when receipts are verified with PlayFab.
				bool canPurchase = !VerifyReceiptsWithPlayfab || Singleton<BackendManager>.instance.loggedIn;
				if (product != null && product.availableToPurchase && canPurchase)
				{
					Debug.Log ("Purchasing product asychronously: " + product.definition.id);

					storeController.InitiatePurchase(product);

					if (OnIAPTransactionStarted != null)
					{
						OnIAPTransactionStarted.Invoke();
					}
					InIAPProcess = true;

					return true;
				}
				else 
				{
					Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}
			}
			// Otherwise ...
			else 
			{
				// ... report the unavailability
				Debug.Log ("BuyProductID FAIL. Not initialized.");
			}
			return false;
		}

		/// <summary>
		/// Started by name from RestorePurchases. After retryInterval (15 s) it clears the restore
		/// flag, so store callbacks in that window are completed without granting.
		/// </summary>
		public IEnumerator MarkRestorePurchaseComplete ()
		{
			yield return new WaitForSeconds (retryInterval);
			this.isRestoringPurchases = false;
			yield return null;
		}
		
		/// <summary>
		/// Apple platforms hand restoring to DeviceBridge with the restore flag set. Every other
		/// platform checks receipts locally and grants missing nonconsumables directly.
		/// </summary>
		public void RestorePurchases ()
		{
			// If Purchasing has not yet been set up ...
			if (!IsInitialized())
			{
				// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
				Debug.Log ("RestorePurchases FAIL. Not initialized.");
				return;
			}
			
			// If we are running on an Apple device ... 
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
			{
				// ... begin restoring purchases
				Debug.Log ("RestorePurchases started ...");

				// Flag will be triggered when first time initialize, if already initialized, call this function directly
				isRestoringPurchases = true;
				DeviceBridge.RestorePurchases();
				StartCoroutine("MarkRestorePurchaseComplete");
			}
			else
			{
				// Grants use GrantPackageYield directly, so restored packages get no analytics,
				// pending entry or purchase callbacks.
				List<Package> ownedNonconsumablePackages = InventoryManager.instance.nonconsumablePackageList;
				List<Package> ownedButNotRecordedPackages = new List<Package>();
				var validator = new CrossPlatformValidator(
					GooglePlayTangle.Data(),
					AppleTangle.Data(),
					Application.bundleIdentifier);
				for (int i=0;i<ownedNonconsumablePackages.Count;i++)
				{
					Package package = ownedNonconsumablePackages[i];
					Product product = storeController.products.WithID(package.Identifier);
					// The && order means receipt validation only runs for packages that have a
					// receipt and that the inventory reports as unowned.
					if (product.hasReceipt && InventoryManager.instance.NonconsumablePackageIsUnowned(package)
						&& ReceiptContainsProduct(validator, product.receipt, product.definition.storeSpecificId))
					{
						ownedButNotRecordedPackages.Add(package);
					}
				}

				if (ownedButNotRecordedPackages.Count > 0)
				{
					for (int i=0;i<ownedButNotRecordedPackages.Count;i++)
					{
						InventoryManager.instance.GrantPackageYield(ownedButNotRecordedPackages[i], 1);
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true when any entry in the validated receipt has the given store-specific id. A
		/// receipt that throws, for security or any other reason, is logged and counts as not
		/// containing it.
		/// </summary>
		private bool ReceiptContainsProduct(CrossPlatformValidator validator, string receipt, string storeProductId)
		{
			try
			{
				IPurchaseReceipt[] result = validator.Validate(receipt);
				for (int i=0;i<result.Length;i++)
				{
					if (result[i].productID == storeProductId)
					{
						return true;
					}
				}
			}
			catch (IAPSecurityException)
			{
				Debug.Log("RestorePurchases: Invalid receipt for " + storeProductId + ", not unlocking content");
			}
			catch (Exception e)
			{
				Debug.Log("RestorePurchases: Receipt check failed for " + storeProductId + ": " + e.GetType().ToString());
			}
			return false;
		}

		/// <summary>
		/// Validates locally, collects the matching packages, then either grants them, sends them
		/// to PlayFab first, or reports a failure. It always returns Complete, so the store
		/// transaction closes now while PlayFab verification may still be running.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args)
		{
			if (isRestoringPurchases)
			{
				// don't validate, just return. We will handle the pending purchases later along with the non-IAP
				return PurchaseProcessingResult.Complete;
			}

			// Granting goes ahead unless validation throws or no receipt entry matches a package;
			// mismatched or unrecognized entries alongside a match are only logged.
			bool shouldGrantPackages = true;
			string failureReason = string.Empty;
			List<Package> packagesToGrant = new List<Package>();

			var validator = new CrossPlatformValidator(
				GooglePlayTangle.Data(),
				AppleTangle.Data(),
				Application.bundleIdentifier);
			try
			{
				// Receipt will be null if invoked with RestorePurchases(). We may not care anyway. 
				var result = validator.Validate(args.purchasedProduct.receipt);
				
				// Otherwise, the valid transaction indicates the user is entitled to the product. Unlock content!
				Debug.Log("Receipt is valid. Contents:");
				// Each receipt entry maps back to a product by store-specific id, and then to an
				// inventory package by that product's general id.
				for (int i=0;i<result.Length;i++)
				{
					IPurchaseReceipt productReceipt = result[i];
					Package package = null;
					Product purchasedProduct = storeController.products.WithStoreSpecificID(productReceipt.productID);
					InventoryManager.instance.packages.TryGetValue(purchasedProduct.definition.id, out package);

					Debug.LogFormat ("RECEIPT #{0}: ID = {1}\nDate = {2}\nTxID={3}", i, productReceipt.productID, productReceipt.purchaseDate, productReceipt.transactionID);
					Debug.LogFormat ("PRODUCT #{0}: ID = {1}\nTxID={2}\nNonCONSUMABLE={3}\nHasReceipt = {4}", i, purchasedProduct.definition.id, purchasedProduct.transactionID, (purchasedProduct.definition.type == ProductType.NonConsumable) ? "TRUE" : "FALSE", purchasedProduct.hasReceipt ? "TRUE" : "FALSE");

					if(package != null)
					{
						string checkId;
						// Only IPhonePlayer compares against the iOS id; every other platform
						// compares the Google Play id. E.g. a receipt product id equal to
						// package.gpIAPIdentifier on Android adds the package and confirms it.
						if (Application.platform == RuntimePlatform.IPhonePlayer) {
							checkId = package.iosIAPIdentifier;
						} else {
							checkId = package.gpIAPIdentifier;
						}

						// IAP packages will have their productIDs checked against the appID + packageID.
						if(checkId.Equals(productReceipt.productID))
						{	
							packagesToGrant.Add (package);
							Debug.Log("ProcessPurchase: SUCCESS. Product: " + purchasedProduct.definition.id);
							storeController.ConfirmPendingPurchase(purchasedProduct);
						}
						else
						{
							Debug.LogFormat("Product mismatch: {0} was purchased on {1}. Expected: {2}", productReceipt.productID, productReceipt.purchaseDate, checkId);
							failureReason = FAILURE_PRODUCT_MISMATCH;
						}

					}
					else
					{
						Debug.Log("ProcessPurchase: FAIL. Unrecognized product: " + args.purchasedProduct.definition.id);
						failureReason = FAILURE_UNRECOGNIZED;
					}	
				}
				// When nothing matched, FAILURE_NO_PRODUCTS_FOUND replaces any mismatch or
				// unrecognized reason set in the loop.
				if (packagesToGrant.Count == 0)
				{
					shouldGrantPackages = false;
					failureReason = FAILURE_NO_PRODUCTS_FOUND;
				}
			}
			// Invalid receipt, don't unlock the content!
			catch (IAPSecurityException)
			{
				Debug.Log("ProcessPurchase: FAIL. Invalid receipt, not unlocking content");
				failureReason = FAILURE_INVALID_RECEIPT;
				shouldGrantPackages = false;
			}
			catch (Exception e)
			{
				// The reason carries only the exception type name, which IsErrorRetriable never
				// treats as retriable.
				failureReason = "Exception: " + e.GetType().ToString();
				shouldGrantPackages = false;
			}
			
			if (shouldGrantPackages)
			{
				// The entry is recorded before verification, so a retriable failure leaves it in
				// place for the save and the Update retry.
				_processingPurchase = new DelayedIAPPurchase(args.purchasedProduct.receipt, packagesToGrant);
				pendingIAPPurchases[_processingPurchase.receipt] = _processingPurchase;
				if (VerifyReceiptsWithPlayfab)
				{
					if (!Singleton<BackendManager>.instance.loggedIn)
					{
						// Not being logged in is retriable, so the failure handler keeps this
						// pending entry and saves.
						failureReason = FAILURE_NOT_LOGGED_IN;
						ProcessFailedPackagePurchase(args, failureReason);
					}
					else
					{
						// The store receipt's "Payload" field is itself a JSON string whose "json"
						// and "signature" values are what PlayFab's Google Play validation takes.
						string rawReceipt = args.purchasedProduct.receipt;
						string signature = string.Empty;
						var dict = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(rawReceipt) as PlayFab.Json.JsonObject;
						var dictPayload = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(dict["Payload"] as string) as PlayFab.Json.JsonObject;
						signature = dictPayload["signature"] as string;
						string receiptJson = dictPayload["json"] as string;

						// The price is cut to an int, e.g. 4.99 becomes 4, and then becomes a uint
						// in the request.
						VerifyAndroidPurchaseWithPlayfab(signature, receiptJson, args.purchasedProduct.metadata.isoCurrencyCode, (int)args.purchasedProduct.metadata.localizedPrice, delegate(bool success, string error) {
							if (success)
							{
								ProcessSuccessfulPackagePurchases(args, packagesToGrant);
							}
							else
							{
								ProcessFailedPackagePurchase(args, error);
							}
						});
					}
				}
				else
				{
					ProcessSuccessfulPackagePurchases(args, packagesToGrant);
				}
			}
			else
			{
				ProcessFailedPackagePurchase(args, failureReason);
			}

			// Clears the restore flag again so the next purchase is validated normally.
			isRestoringPurchases = false;
			return PurchaseProcessingResult.Complete;
		}

		/// <summary>
		/// For each package it grants, tracks the purchase and sends AppsFlyer receipt validation,
		/// then records the receipt in PlayFab user data. It then removes the pending entry,
		/// force-saves so the save no longer holds the purchase, and signals success.
		/// </summary>
		public void ProcessSuccessfulPackagePurchases(List<Package> packagesToGrant, string receipt)
		{
			for (int i=0;i<packagesToGrant.Count;i++)
			{
				Package purchasedPackage = packagesToGrant[i];
				Product product = storeController.products.WithID(purchasedPackage.Identifier);
				GrantPurchasedPackage(purchasedPackage, product.transactionID, receipt);
				var dict = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(receipt) as PlayFab.Json.JsonObject;
				var dictPayload = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(dict["Payload"] as string) as PlayFab.Json.JsonObject;

				// Missing price or currency strings are sent as "none".
				AppsFlyer.validateReceipt(System.Text.Encoding.UTF8.GetString(GooglePlayTangle.Data()), dictPayload["json"] as string, dictPayload["signature"] as string, product.metadata.localizedPriceString ?? "none", product.metadata.isoCurrencyCode ?? "none", new Dictionary<string, string>());
			}

			if (Singleton<BackendManager>.instance.loggedIn)
			{
				// Uploads the latest five success receipts as one JSON string; upload errors are
				// only logged.
				UpdateUserDataRequest request = new UpdateUserDataRequest
				{
					Data = new Dictionary<string,string> {
						{ "receipts_success", PushNewReceiptIntoPlayerData(receipt, true) }
					}
				};
				PlayFab.PlayFabClientAPI.UpdateUserData(request, result => {
				}, error => {
					Debug.Log("ERROR saving purchase info:");
					Debug.Log(error.ErrorMessage);
				});
			}

			// Removed before the forced save so the saved pending list no longer includes this
			// purchase.
			if (pendingIAPPurchases.ContainsKey(receipt))
			{
				pendingIAPPurchases.Remove(receipt);
			}
			_processingPurchase = null;
			// force save to record state now the processing is complete
			Singleton<SaveManager>.instance.Save(true);
			
			if (OnIAPTransactionFinished != null)
			{
				OnIAPTransactionFinished(true);
			}
			InIAPProcess = false;
		}

		// Give the player what he actually paid for
		public void ProcessSuccessfulPackagePurchases(PurchaseEventArgs args, List<Package> packagesToGrant)
		{
			// Unwraps the store event so the receipt string becomes the pending-dictionary key.
			ProcessSuccessfulPackagePurchases(packagesToGrant, args.purchasedProduct.receipt);
		}

		/// <summary>
		/// With a null package only the finished event fires and InIAPProcess resets; the pending
		/// entries stay. Otherwise the failure is tagged and uploaded. A non-retriable reason drops
		/// _processingPurchase's entry, while a retriable one keeps it and saves.
		/// </summary>
		private void ProcessFailedPackagePurchase(string failureReason, Package attemptedPackage)
		{
			if (attemptedPackage != null)
			{
				Singleton<AnalyticsManager>.instance.TagEvent("Pack Purchase Failed", new Dictionary<string, object> {
					{ "Identifier", attemptedPackage.Identifier },
					{ "Reason", failureReason }
				}, 0L);

				if (Singleton<BackendManager>.instance.loggedIn)
				{
					// Uploads this product's receipt, or "no_receipt" when it has none, into the
					// last five failure records.
					Product product = storeController.products.WithID(attemptedPackage.Identifier);
					UpdateUserDataRequest request = new UpdateUserDataRequest
					{
						Data = new Dictionary<string,string> {
							{ "receipts_failure", PushNewReceiptIntoPlayerData(product.receipt ?? "no_receipt", false) }
						}
					};
					PlayFab.PlayFabClientAPI.UpdateUserData(request, result => {
					}, error => {
						Debug.Log("ERROR saving purchase info:");
						Debug.Log(error.ErrorMessage);
					});
				}

				Debug.Log("REASON FOR FAILURE: " + failureReason);
				bool retriable = IsErrorRetriable(failureReason);
				if (!retriable && _processingPurchase != null && pendingIAPPurchases.ContainsKey(_processingPurchase.receipt))
				{
					pendingIAPPurchases.Remove(_processingPurchase.receipt);
				}
				else if (retriable)
				{
					// There are packages waiting to be processed. Save so they will be loaded after guest login / startup
					Singleton<SaveManager>.instance.Save(false);
				}
				// Cleared on both retriable and non-retriable paths; the retry loop sets it again
				// before each callback.
				_processingPurchase = null;

				if (InventoryManager.instance.OnPackagePurchaseFailed != null) {
					InventoryManager.instance.OnPackagePurchaseFailed(attemptedPackage, false, failureReason);
				}
			}
			
			if (OnIAPTransactionFinished != null)
			{
				OnIAPTransactionFinished(false);
			}
			InIAPProcess = false;
		}

		/// <summary>
		/// Maps the store product's general id to an inventory package; an unknown id passes null,
		/// which skips everything but the finished event and the InIAPProcess reset.
		/// </summary>
		private void ProcessFailedPackagePurchase(PurchaseEventArgs args, string failureReason)
		{
			Package attemptedPackage = null;
			InventoryManager.instance.packages.TryGetValue(args.purchasedProduct.definition.id, out attemptedPackage);
			ProcessFailedPackagePurchase(failureReason, attemptedPackage);
		}

		/// <summary>
		/// Calls back (true, null) on success. On error, rejected-data codes give
		/// FAILURE_PLAYFAB_VALIDATION_FAILED, which is final, and any other error gives
		/// FAILURE_UNABLE_TO_REACH_PLAYFAB, which is retriable.
		/// </summary>
		protected void VerifyiOSPurchaseWithPlayfab(string receiptData, string currencyCode, int revenue, Action<bool, string> callback)
		{
			PlayFab.PlayFabClientAPI.ValidateIOSReceipt(new ValidateIOSReceiptRequest() {
				CurrencyCode = currencyCode,
				ReceiptData = receiptData,
				PurchasePrice = revenue
			}, result => {
				if (callback != null) {
					callback(true, null);
				}
			}, error => {
				bool dataProblem = error.Error == PlayFab.PlayFabErrorCode.InvalidReceipt 
				|| error.Error == PlayFab.PlayFabErrorCode.ReceiptAlreadyUsed 
				|| error.Error == PlayFab.PlayFabErrorCode.StatisticVersionClosedForWrites 
				|| error.Error == PlayFab.PlayFabErrorCode.StatisticNotFound;
				string failureReason;
				if (dataProblem) {
					failureReason = FAILURE_PLAYFAB_VALIDATION_FAILED;
				} else {
					failureReason = FAILURE_UNABLE_TO_REACH_PLAYFAB;
				}
				Debug.LogFormat("Playfab Verify Error Failed: {0} - {1}", error.Error, error.ErrorMessage);
				if (callback != null) {
					callback(false, failureReason);
				}
			});
		}

		/// <summary>
		/// Same result handling as the iOS check, for a Google Play signature and receipt JSON;
		/// revenue goes to the request as a uint.
		/// </summary>
		protected void VerifyAndroidPurchaseWithPlayfab(string signature, string receiptJSON, string currencyCode, int revenue, Action<bool, string> callback)
		{
			PlayFab.PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest() {
				Signature = signature,
				ReceiptJson = receiptJSON,
				CurrencyCode = currencyCode,
				PurchasePrice = (uint)revenue
			}, result => {
				if (callback != null) {
					callback(true, null);
				}
			}, error => {
				bool dataProblem = error.Error == PlayFab.PlayFabErrorCode.InvalidReceipt 
				|| error.Error == PlayFab.PlayFabErrorCode.ReceiptAlreadyUsed 
				|| error.Error == PlayFab.PlayFabErrorCode.StatisticVersionClosedForWrites 
				|| error.Error == PlayFab.PlayFabErrorCode.StatisticNotFound;
				string failureReason;
				if (dataProblem) {
					failureReason = FAILURE_PLAYFAB_VALIDATION_FAILED;
				} else {
					failureReason = FAILURE_UNABLE_TO_REACH_PLAYFAB;
				}
				Debug.LogFormat("Playfab Verify Error Failed: {0} - {1}", error.Error, error.ErrorMessage);
				if (callback != null) {
					callback(false, failureReason);
				}
			});
		}

		/// <summary>
		/// Adds one yield of the package, sends attribution and analytics events, and adds the
		/// package revenue to the lifetime_spent record.
		/// </summary>
		protected void GrantPurchasedPackage(Package purchasedPackage, string transID=null, string receipt=null)
		{
			InventoryManager.instance.GrantPackageYield(purchasedPackage, 1);

			string eventIdentifier = string.Empty;
			LiveEvent relevantLiveEvent = Singleton<LiveEventsManager>.instance.MostRelevantEvent();
			// An event id is attached only for event_pack or event_bundle subcategories while a
			// relevant live event exists; otherwise it stays empty.
			if (purchasedPackage.Subcategory == "event_pack" || purchasedPackage.Subcategory == "event_bundle")
			{
				if (relevantLiveEvent != null)
				{
					eventIdentifier = relevantLiveEvent.eventIdentifier;
				}
			}

			// IAP packages report store price and currency as af_purchase; all others report their
			// cost as af_spent_credits.
			if (purchasedPackage.IsIAP())
			{
				Product product = storeController.products.WithID(purchasedPackage.Identifier);
				Singleton<AppsFlyerManager>.instance.TrackEvent ("af_purchase", new Dictionary<string, string> {
					{ "af_content_type", purchasedPackage.Category },
					{ "af_content_id", purchasedPackage.Identifier },
					{ "af_revenue", product.metadata.localizedPrice.ToString() },
					{ "af_currency", product.metadata.isoCurrencyCode },
					{ "af_order_id", transID },
					{ "af_param_1", receipt }
				});
			}
			else
			{
				Singleton<AppsFlyerManager>.instance.TrackEvent ("af_spent_credits", new Dictionary<string, string> {
					{ "af_price", purchasedPackage.CostAmount.ToString() },
					{ "af_content_type", purchasedPackage.Category },
					{ "af_content_id", purchasedPackage.Identifier }
				});
			}

			Singleton<AnalyticsManager>.instance.TagEvent("Pack Purchased", new Dictionary<string, object> {
				{ "Identifier", purchasedPackage.Identifier },
				{ "Event ID", eventIdentifier },
				{ "Gold Delta", (purchasedPackage.Yield.ContainsKey("gold") ? purchasedPackage.Yield["gold"] : 0).ToString() }
			}, purchasedPackage.Revenue);

			// The purchase record is updated only when someone listens for OnPackagePurchased.
			if (InventoryManager.instance.OnPackagePurchased != null)
			{
				InventoryManager.instance.UpdatePackageRecord(purchasedPackage, 1);
				InventoryManager.instance.OnPackagePurchased(purchasedPackage, 1);
			}

			// Update amount spent
			Singleton<AchievementManager>.instance.UpdateRecord("lifetime_spent", purchasedPackage.Revenue);
		}
		
		/// <summary>
		/// Handles failures reported by the store itself. It tags and uploads the failure for known
		/// packages but leaves the pending dictionary and _processingPurchase untouched.
		/// </summary>
		public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
		{
			Package attemptedPackage = null;
			InventoryManager.instance.packages.TryGetValue(product.definition.id, out attemptedPackage);
			if (attemptedPackage != null) {
				AnalyticsManager.instance.TagEvent("Pack Purchase Failed", new Dictionary<string, object> {
					{ "Identifier", attemptedPackage.Identifier },
					{ "Reason", failureReason.ToString() }
				}, 0L);

				if (Singleton<BackendManager>.instance.loggedIn)
				{
					UpdateUserDataRequest request = new UpdateUserDataRequest
					{
						Data = new Dictionary<string,string> {
							{ "receipts_failure", PushNewReceiptIntoPlayerData("Product: " + product.definition.storeSpecificId + " PurchaseFailureReason: " + failureReason, false) }
						}
					};
					PlayFab.PlayFabClientAPI.UpdateUserData(request, result => {
					}, error => {
						Debug.Log("ERROR saving purchase info:");
						Debug.Log(error.ErrorMessage);
					});
				}

				if (InventoryManager.instance.OnPackagePurchaseFailed != null) {
					// The cancelled flag lets listeners tell a user cancellation apart from other
					// store failures.
					InventoryManager.instance.OnPackagePurchaseFailed(attemptedPackage, failureReason == PurchaseFailureReason.UserCancelled, failureReason.ToString());
				}
			}
			
			if (OnIAPTransactionFinished != null)
			{
				OnIAPTransactionFinished(failureReason == PurchaseFailureReason.UserCancelled);
			}
			InIAPProcess = false;

			Debug.Log("OnPurchaseFailed: FAIL. Product: " + product.definition.storeSpecificId + " PurchaseFailureReason: " + failureReason);
		}

		// IAP receipt tracking
		public List<string> LoadReceiptsFromPlayerData(bool successful=true)
		{
			// Reads the JSON array under "receipts_success" or "receipts_failure"; a missing key
			// gives an empty list, and non-string entries come back as null.
			List<string> results = new List<string>();
			if (PlayerPrefs.GetString("receipts_" + (successful ? "success" : "failure")) != string.Empty)
			{
				string receits = PlayerPrefs.GetString("receipts_" + (successful ? "success" : "failure"));

				IList<object> allReceipts;
				if (!string.IsNullOrEmpty(receits))
				{
					var receitsTemp = PlayFab.Json.JsonWrapper.DeserializeObject(receits);
					allReceipts = receitsTemp as IList<object>;
				}
				else
				{
					allReceipts = new List<object>();
				}
				
				for (int i=0;i<allReceipts.Count;i++)
				{
					results.Add(allReceipts[i] as string);
				}
			}
			return results;
		}
		
		/// <summary>
		/// Appends and drops one oldest entry when the list exceeds numToKeep. E.g. with five
		/// stored and numToKeep 5, the sixth makes 6 &gt; 5, so index 0 is removed, leaving five.
		/// Returns the stored JSON for upload.
		/// </summary>
		public string PushNewReceiptIntoPlayerData(string receiptData, bool successful=true, int numToKeep=5)
		{
			List<string> allReceipts = LoadReceiptsFromPlayerData(successful);
			allReceipts.Add(receiptData);
			if (allReceipts.Count > numToKeep)
			{
				allReceipts.RemoveAt(0);
			}
			string newGlob = PlayFab.Json.JsonWrapper.SerializeObject(allReceipts);
			PlayerPrefs.SetString("receipts_" + (successful ? "success" : "failure"), newGlob);
			return newGlob;
		}

		/// <summary>
		/// Only unreachable-PlayFab and not-logged-in failures may be retried; all other reasons
		/// end the purchase.
		/// </summary>
		public bool IsErrorRetriable(string failureReason)
		{
			return failureReason.Equals(IAPManager.FAILURE_UNABLE_TO_REACH_PLAYFAB) || failureReason.Equals(IAPManager.FAILURE_NOT_LOGGED_IN);
		}

		// Retry any loaded pending IAPs
		public void AttemptToValidatePendingIAP()
		{
			// Keys are copied first so the dictionary can change while the loop runs; unusable
			// entries are removed only after it finishes.
			List<string> itemsToRemove = null;

			// Loop through all of the pending items looking for valid results.
			List<string> pendingReceipts = new List<string>(pendingIAPPurchases.Keys);
			for (int i=0;i<pendingReceipts.Count;i++)
			{
				string receiptStr = pendingReceipts[i];
				DelayedIAPPurchase purchInfo = pendingIAPPurchases[receiptStr];

				// Sanity check the data structure integrity ...
				object data;	
				// The key is the raw store receipt, and an entry whose receipt no longer parses as
				// JSON is discarded.
				if (!PlayFab.Json.PlayFabSimpleJson.TryDeserializeObject(receiptStr, out data))
				{
					EditorLog.Log("Cannot parse receipt");
					// Remove the pending purchase
					if (itemsToRemove == null)
					{
						itemsToRemove = new List<string>();
					}
					itemsToRemove.Add(receiptStr);
					continue;
				}

				// Sanity check the package integrity...
				List<Package> packagesToGrant = purchInfo.GetPendingPackages();
				// A purchase with no packages has nothing to grant, so it is discarded.
				if (packagesToGrant == null || packagesToGrant.Count == 0)
				{
					EditorLog.Log("Cannot find package");
					// Remove the pending purchase
					if (itemsToRemove == null)
					{
						itemsToRemove = new List<string>();
					}
					itemsToRemove.Add(receiptStr);
					continue;
				}

				PlayFab.Json.JsonObject jsonData = data as PlayFab.Json.JsonObject;
				// Currency and price come from the first package's product, and the request always
				// goes to Google Play validation.
				Product product = storeController.products.WithID(packagesToGrant[0].Identifier);

				var payload = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(jsonData["Payload"] as string) as PlayFab.Json.JsonObject;
				// Each callback captures this iteration's own locals. Success grants and removes
				// the entry, and a non-retriable failure drops it through
				// ProcessFailedPackagePurchase. A retriable failure leaves it for the next
				// 15-second retry.
				VerifyAndroidPurchaseWithPlayfab(payload["signature"] as string, payload["json"] as string, product.metadata.isoCurrencyCode, (int)product.metadata.localizedPrice, delegate(bool success, string error) {
					if (success)
					{
						_processingPurchase = purchInfo;
						ProcessSuccessfulPackagePurchases(packagesToGrant, receiptStr);
					}
					else
					{
						_processingPurchase = purchInfo;
						if (!IsErrorRetriable(error))
						{
							ProcessFailedPackagePurchase(error, packagesToGrant[0]);
						}
					}
				});
			}

			if (itemsToRemove != null && itemsToRemove.Count > 0)
			{
				for (int i=0;i<itemsToRemove.Count;i++)
				{
					pendingIAPPurchases.Remove(itemsToRemove[i]);
				}
			}
		}
	}
}
