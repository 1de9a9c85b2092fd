// Stand-in for the device's in-app billing store (no network, no account, no key): it answers unpaid; only a test's own PayForTest(true) makes a purchase go through.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Billing
{
	public enum PurchaseResult
	{
		Purchased,
		Cancelled,
		Failed,
	}

	/// <summary>A paid purchase: the store's receipt and its signature.</summary>
	public class StorePurchase
	{
		public string ProductId;
		public string PurchaseData;
		public string Signature;
	}

	public static class Store
	{
		static bool paying;
		static int orderNumber;
		static readonly HashSet<string> products = new HashSet<string>();
		static readonly List<StorePurchase> owned = new List<StorePurchase>();

		/// <summary>Tests only: true makes Purchase pay; false (the default) also forgets every purchase not yet consumed.</summary>
		public static void PayForTest(bool pay)
		{
			paying = pay;
			if (!pay) owned.Clear();
		}

		/// <summary>Looks the products up; false (rejected) when none is given.</summary>
		public static bool Initialize(string[] productIds, out string message)
		{
			products.Clear();
			if (productIds == null || productIds.Length == 0)
			{
				message = "billing: no products to query";
				return false;
			}
			products.UnionWith(productIds);
			message = "billing: products " + string.Join(",", productIds);
			return true;
		}

		/// <summary>Unpaid, the payment sheet is closed without paying (Cancelled) and nothing is bought.</summary>
		public static PurchaseResult Purchase(string productId, out StorePurchase purchase, out string message)
		{
			purchase = null;
			if (productId == null || !products.Contains(productId))
			{
				message = "billing: unknown product " + productId;
				return PurchaseResult.Failed;
			}
			if (!paying)
			{
				message = "billing: payment cancelled for " + productId;
				return PurchaseResult.Cancelled;
			}

			orderNumber++;
			string data = string.Format("{{\"orderId\":\"TEST.{0}\",\"productId\":\"{1}\",\"purchaseTime\":{2},\"purchaseState\":0}}",
				orderNumber, productId, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			// A plain digest of the receipt (no key): the server stand-in does not verify it.
			purchase = new StorePurchase
			{
				ProductId = productId,
				PurchaseData = data,
				Signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(data))),
			};
			owned.Add(purchase);
			message = "billing: purchased " + productId;
			return PurchaseResult.Purchased;
		}

		/// <summary>Paid purchases not yet consumed (none unless a test paid).</summary>
		public static StorePurchase[] Restore()
		{
			return owned.ToArray();
		}

		/// <summary>Marks the product's purchases as delivered, so Restore no longer returns them.</summary>
		public static void Consume(string productId)
		{
			owned.RemoveAll(p => p.ProductId == productId);
		}
	}
}
