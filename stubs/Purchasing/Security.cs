// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): only receipts signed by StandInStore are valid.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
		DateTime purchaseDate { get; }
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return Encoding.UTF8.GetBytes("StandInStore GooglePlay public key");
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return Encoding.UTF8.GetBytes("StandInStore AppleAppStore root certificate");
		}
	}

	public class CrossPlatformValidator
	{
		private readonly byte[] googlePublicKey;
		private readonly byte[] appleRootCert;
		private readonly string appBundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			this.googlePublicKey = googlePublicKey;
			this.appleRootCert = appleRootCert;
			this.appBundleId = appBundleId;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if (string.IsNullOrEmpty(unityIAPReceipt))
			{
				throw new IAPSecurityException("Receipt is empty");
			}
			try
			{
				using (JsonDocument receipt = JsonDocument.Parse(unityIAPReceipt))
				{
					string store = receipt.RootElement.GetProperty("Store").GetString();
					byte[] key = store == GooglePlay.Name ? googlePublicKey : store == AppleAppStore.Name ? appleRootCert : null;
					using (JsonDocument payload = JsonDocument.Parse(receipt.RootElement.GetProperty("Payload").GetString()))
					{
						string json = payload.RootElement.GetProperty("json").GetString();
						byte[] signature = Convert.FromBase64String(payload.RootElement.GetProperty("signature").GetString());
						if (key == null || !CryptographicOperations.FixedTimeEquals(signature, Sign(key, json)))
						{
							throw new IAPSecurityException("Receipt signature is not valid");
						}
						using (JsonDocument purchase = JsonDocument.Parse(json))
						{
							JsonElement root = purchase.RootElement;
							if (root.GetProperty("packageName").GetString() != appBundleId)
							{
								throw new IAPSecurityException("Receipt belongs to another application");
							}
							return new IPurchaseReceipt[]
							{
								new Receipt(
									root.GetProperty("orderId").GetString(),
									root.GetProperty("productId").GetString(),
									DateTimeOffset.FromUnixTimeMilliseconds(root.GetProperty("purchaseTime").GetInt64()).UtcDateTime)
							};
						}
					}
				}
			}
			catch (IAPSecurityException)
			{
				throw;
			}
			catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException || e is System.Collections.Generic.KeyNotFoundException)
			{
				throw new IAPSecurityException("Receipt is malformed");
			}
		}

		internal static byte[] Sign(byte[] key, string json)
		{
			using (HMACSHA256 hmac = new HMACSHA256(key))
			{
				return hmac.ComputeHash(Encoding.UTF8.GetBytes(json));
			}
		}

		private class Receipt : IPurchaseReceipt
		{
			public string transactionID { get; private set; }
			public string productID { get; private set; }
			public DateTime purchaseDate { get; private set; }

			public Receipt(string transactionID, string productID, DateTime purchaseDate)
			{
				this.transactionID = transactionID;
				this.productID = productID;
				this.purchaseDate = purchaseDate;
			}
		}
	}
}
