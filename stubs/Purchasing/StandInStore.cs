// Stand-in for the app store behind Unity IAP: answers on a later frame, unavailable (unpaid) unless a test sets StandInStore.Paid.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
	public static class StandInStore
	{
		// Stand-in-only switch: only a test sets it. False: initialization and purchases fail as PurchasingUnavailable.
		public static bool Paid;

		private const decimal Price = 0.99m;
		private const string PriceString = "$0.99";
		private const string Currency = "USD";

		private static readonly JsonSerializerOptions plainJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		private static readonly List<Action> pending = new List<Action>();
		private static Runner runner;

		internal static string StoreName
		{
			get
			{
				return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer
					? AppleAppStore.Name : GooglePlay.Name;
			}
		}

		internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<ProductDefinition> definitions = new List<ProductDefinition>(builder.products);
			Later(() =>
			{
				if (!Paid)
				{
					listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
					return;
				}
				if (definitions.Count == 0)
				{
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
					return;
				}
				List<Product> products = new List<Product>();
				foreach (ProductDefinition definition in definitions)
				{
					products.Add(new Product(definition, new ProductMetadata(PriceString, Price, Currency)) { availableToPurchase = true });
				}
				Controller controller = new Controller(listener, new ProductCollection(products));
				listener.OnInitialized(controller, controller);
			});
		}

		private static string IssueReceipt(Product product, string transactionId)
		{
			string json = JsonSerializer.Serialize(new Dictionary<string, object>
			{
				{ "orderId", transactionId },
				{ "packageName", Application.bundleIdentifier },
				{ "productId", product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "purchaseToken", transactionId }
			}, plainJson);
			byte[] key = StoreName == AppleAppStore.Name ? AppleTangle.Data() : GooglePlayTangle.Data();
			string payload = JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "json", json },
				{ "signature", Convert.ToBase64String(CrossPlatformValidator.Sign(key, json)) }
			}, plainJson);
			return JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "Store", StoreName },
				{ "TransactionID", transactionId },
				{ "Payload", payload }
			}, plainJson);
		}

		private static void Later(Action action)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("StandInStore");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			pending.Add(action);
		}

		private class Runner : MonoBehaviour
		{
			private void Update()
			{
				if (pending.Count == 0)
				{
					return;
				}
				List<Action> due = new List<Action>(pending);
				pending.Clear();
				foreach (Action action in due)
				{
					action();
				}
			}
		}

		private class Controller : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener listener;

			public ProductCollection products { get; private set; }

			public Controller(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				Later(() =>
				{
					if (!Paid || product == null || !product.availableToPurchase)
					{
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
						return;
					}
					string transactionId = Guid.NewGuid().ToString("N");
					product.transactionID = transactionId;
					product.receipt = IssueReceipt(product, transactionId);
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}

			public void ConfirmPendingPurchase(Product product)
			{
			}
		}
	}
}
