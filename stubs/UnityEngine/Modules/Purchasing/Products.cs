// Stands in for Unity IAP 1.x (UnityEngine.Purchasing) product types: Product, ProductDefinition, ProductMetadata, ProductCollection, ProductType, IDs and the store names.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type) : this(id, storeSpecificId, type, true) { }
		public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled) {
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
			this.enabled = enabled;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
		public bool enabled { get; private set; }

		public override bool Equals(object obj) { ProductDefinition o = obj as ProductDefinition; return o != null && o.id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
	}

	/// <summary>What the store says about a product; no store is reached here, so the price is unknown (empty, zero).</summary>
	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice) {
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}
		public ProductMetadata() : this(string.Empty, string.Empty, string.Empty, string.Empty, 0m) { }

		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) {
			this.definition = definition;
			this.metadata = metadata;
			// Products start purchasable according to the definition's enabled flag, because no
			// store here reports which products it actually sells.
			availableToPurchase = definition.enabled;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

		public override bool Equals(object obj) { Product o = obj as Product; return o != null && o.definition.Equals(definition); }
		public override int GetHashCode() { return definition.GetHashCode(); }
	}

	public class ProductCollection
	{
		readonly Product[] m_Products;
		readonly Dictionary<string, Product> m_ById = new Dictionary<string, Product>();
		readonly Dictionary<string, Product> m_ByStoreId = new Dictionary<string, Product>();

		internal ProductCollection(Product[] products) {
			m_Products = products;
			foreach (Product p in products) {
				m_ById[p.definition.id] = p;
				m_ByStoreId[p.definition.storeSpecificId] = p;
			}
		}

		public Product[] all { get { return m_Products; } }

		public Product WithID(string id) { Product p; return id != null && m_ById.TryGetValue(id, out p) ? p : null; }
	}

	/// <summary>A product's id in each store: Add(storeSpecificId, store names...).</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> m_Dic = new Dictionary<string, string>();

		public void Add(string id, params string[] stores) {
			foreach (string store in stores) m_Dic[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_Dic.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return m_Dic.GetEnumerator(); }
	}

	public class AppleAppStore { public const string Name = "AppleAppStore"; }
	public class GooglePlay { public const string Name = "GooglePlay"; }
}
