// Stand-in for Unity IAP (UnityEngine.Purchasing): a store where nothing is ever paid. Only a
// test's own call (CompleteTestPurchase) makes a purchase go through.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		// Product ids the game confirmed with ConfirmPendingPurchase, in order.
		public static readonly List<string> ConfirmedPurchases = new List<string>();

		static IStoreListener listener;

		// Reports the store ready at once, with every product the builder added.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			UnityPurchasing.listener = listener;
			Store store = new Store(new ProductCollection(builder.ids.ConvertAll(id => new Product(id, null)).ToArray()));
			listener.OnInitialized(store, store);
		}

		// Test hook: the store reports productId bought, with receipt as its receipt text (the Google
		// Play form the game reads), and returns what the game answered.
		public static PurchaseProcessingResult CompleteTestPurchase(string productId, string receipt)
		{
			if (listener == null)
				throw new InvalidOperationException("UnityPurchasing.Initialize has not run.");
			return listener.ProcessPurchase(new PurchaseEventArgs(new Product(productId, receipt)));
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			public ProductCollection products { get; private set; }

			public Store(ProductCollection products) { this.products = products; }

			// The store answers once its payment sheet is closed, never within this call: a frame
			// later here (on the listener's object, the game's store script).
			public void InitiatePurchase(Product product)
			{
				((MonoBehaviour)listener).StartCoroutine(Decline(product));
			}

			IEnumerator Decline(Product product)
			{
				yield return null;
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}

			public void ConfirmPendingPurchase(Product product)
			{
				ConfirmedPurchases.Add(product.definition.id);
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T extension ? extension : default(T);
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				callback(false);
			}
		}
	}
}
