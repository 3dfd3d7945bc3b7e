using UnityEngine.Purchasing;

namespace Garvolix
{	
	/// <summary>
	/// In app purchases - Object for initializing Unity IAP
	/// </summary>
	public struct InAppObject
	{
		/// <summary>
		/// This ID is for universal ID between store platforms, not required if you use individual IDs per store
		/// </summary>
		public string GeneralStoreID;

		/// <summary>
		/// ID On AppleAppStore
		/// </summary>
		public string AppleStoreID;

		/// <summary>
		/// ID on GooglePlay
		/// </summary>
		public string PlayStoreID;

		/// <summary>
		/// Product type for purchase, use mainly consumable (one time) and non consumable (one time non-removable content e.g. Pro version, bought shop items)
		/// </summary>
		public ProductType ProductType;

		/// <summary>
		/// GeneralStoreID is always passed to AddProduct and is the ID that GetProductWithId and
		/// PurchaseProduct look up, so it must be set.
		/// </summary>
		public InAppObject(string gID, string aID, string psID, ProductType type)
		{
			GeneralStoreID = gID;
			AppleStoreID = aID;
			PlayStoreID = psID;
			ProductType = type;
		}
	}
}
