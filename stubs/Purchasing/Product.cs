// Stand-in for Unity IAP (UnityEngine.Purchasing): products as the store reports them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id { get; private set; }

		internal ProductDefinition(string id) { this.id = id; }
	}

	// No store here gives a localized price.
	public class ProductMetadata
	{
		public string localizedPriceString { get { return ""; } }
		public decimal localizedPrice { get { return 0m; } }
		public string isoCurrencyCode { get { return ""; } }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true here; Unity IAP gives false when the store does not offer the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; private set; }

		internal Product(string id, string receipt)
		{
			definition = new ProductDefinition(id);
			metadata = new ProductMetadata();
			this.receipt = receipt;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] all) { this.all = all; }

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> ids = new List<string>();

		public static ConfigurationBuilder Instance(IPurchasingModule first)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// The type is dropped here; Unity IAP keeps it in the product's definition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!ids.Contains(id))
				ids.Add(id);
			return this;
		}
	}
}
