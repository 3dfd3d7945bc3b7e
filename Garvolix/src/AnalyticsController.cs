using UnityEngine;

/// <summary>
/// Purchase analytics: reports completed in-app purchases to the log.
/// </summary>
public static class AnalyticsController
{
	private static readonly NanoLog logger = NanoLog.CreateLogger("Analytics", new Color(0.2f, 0.6f, 0.3f));

	public static void PurchaseCompleted(InAppProfile iap, bool firstPurchase, ResourceDictionary reward, string transactionId)
	{
		logger.I("Purchase completed: product {0} ({1} USD), transaction {2}, first purchase {3}, reward {4}",
			iap.ProductId, iap.PriceInDollars, transactionId, firstPurchase, reward);
	}
}
