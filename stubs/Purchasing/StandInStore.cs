// Stand-in for the store behind Unity IAP (UnityEngine.Purchasing): every product is on sale at 0.99 USD, and a purchase
// answers unpaid (OnPurchaseFailed with PaymentDeclined), never ProcessPurchase. Answer is that answer; tests may replace it
// (a paid answer lives among the tests alone). Not the real store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public class StandInStore : IStoreController, IExtensionProvider
	{
		// How a purchase is answered: unpaid. Tests may replace it.
		public static Action<IStoreListener, Product> Answer = Unpaid;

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
			Debug.Log("[Unity IAP] Purchase " + product.definition.id);
			Answer(listener, product);
		}

		private static void Unpaid(IStoreListener listener, Product product)
		{
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}
	}
}
