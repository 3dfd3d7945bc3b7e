namespace Garvolix
{
	/// <summary>
	/// What UnityIAPManager tells the game about the store (InAppPurchaseManager).
	/// </summary>
	public interface IUnityIAPResponder
	{
		void PurchasingInitialized();

		/// <summary>
		/// True when the purchase was granted, so the store transaction can be finished.
		/// </summary>
		bool ProcessPurchase(string productId, string transactionId);

		void OnPurchaseFailed(string productId, string failureReason, bool transactionFinished);
	}
}
