// Stand-in for the store behind Unity IAP (UnityEngine.Purchasing): every product is on sale at 0.99 USD; a purchase
// answers unpaid (OnPurchaseFailed with PaymentDeclined) and never calls ProcessPurchase. Test-only switch:
// StandInStore.Paid = true makes a purchase answer paid (ProcessPurchase with a Google Play shaped receipt); only
// tests set it, the game never does. Not the real store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public class StandInStore : IStoreController, IExtensionProvider
	{
		// Test-only: false (unpaid) unless a test sets it.
		public static bool Paid;

		// Every product id a purchase was started for.
		public static readonly List<string> Purchases = new List<string>();

		private readonly IStoreListener listener;

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
		{
			this.listener = listener;
			products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata("$0.99", d.id, d.id, "USD", 0.99m))).ToArray());
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			Purchases.Add(product.definition.id);
			Debug.Log("[Unity IAP] Purchase " + product.definition.id + (Paid ? ": paid" : ": unpaid"));
			if (!Paid)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string transactionId = "GPA.standin-" + Guid.NewGuid().ToString("N");
			string json = JsonSerializer.Serialize(new Dictionary<string, object> { { "orderId", transactionId }, { "productId", product.definition.storeSpecificId } });
			string payload = JsonSerializer.Serialize(new Dictionary<string, object> { { "json", json }, { "signature", "stand-in" } });
			product.receipt = JsonSerializer.Serialize(new Dictionary<string, object> { { "Store", GooglePlay.Name }, { "TransactionID", transactionId }, { "Payload", payload } });
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}
