// Stand-in for Unity IAP (UnityEngine.Purchasing): the enums and interfaces the game's store code uses.
using System;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable = 0,
		NonConsumable = 1
	}

	/// <summary>
	/// Unity IAP also has Complete, which finishes a purchase at once; this stub declares only
	/// Pending.
	/// </summary>
	public enum PurchaseProcessingResult
	{
		Pending = 1
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined
	}

	public enum InitializationFailureReason
	{
	}

	public interface IPurchasingModule
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, Extension.IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IAppleExtensions : Extension.IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}
}

namespace UnityEngine.Purchasing.Extension
{
	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}
