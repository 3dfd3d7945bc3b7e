using System;
using System.IO;
using System.Linq;
using Garvolix.Verification;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseJobsTests
{
	/// <summary>Writes the verification server's answer for one request path into the test's own folder.</summary>
	static void Answer(string server, string path, int type, string fields)
	{
		string file = Path.Combine(server, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, "{\"Status\": " + VerificationBaseResponse.STATUS_SUCCESS + ", \"Type\": " + type + fields + "}");
	}

	[Fact]
	public void APaidAndVerifiedGemsPurchaseGivesTheGemsAndRecordsTheStoreTransaction()
	{
		string server = Path.Combine(Path.GetTempPath(), "garvolix-verification-" + Guid.NewGuid().ToString("N"));
		Answer(server, "token/generate", VerificationBaseResponse.TYPE_TOKEN_GENERATE, ", \"Token\": \"token-1\"");
		Answer(server, "validate/v3", VerificationBaseResponse.TYPE_VERIFICATION, ", \"Error\": " + VerificationPurchaseResponse.ERROR_NOERROR);
		Answer(server, "token/consume", VerificationBaseResponse.TYPE_TOKEN_CONSUME, ", \"Token\": \"token-1\"");
		GameController game = GameBoot.NewCity();
		string shippedUrl = game.Config.VerificationServerUrl;
		try {
			StandardPurchasingModule.TestStoreAnswersPaid = true;
			game.Config.VerificationServerUrl = new Uri(server + "/").AbsoluteUri;
			InAppMenu menu = ShopJobs.Open<InAppMenu>(game, hud => hud.OnGemsButtonClicked());
			int gems = game.GameState.PlayerState.Gems;
			ShopJobs.Cell<InAppMenuInAppCell>(menu, "64006").ButtonClicked_Buy();
			GameHost.RunFrames(60);

			Assert.Equal(gems + 100, game.GameState.PlayerState.Gems);
			var purchase = Assert.Single(game.GameState.UserState.Purchases);
			Assert.Equal("gems_pack_1", purchase.Value.ProductId);
			Assert.Equal(0.99f, game.GameState.UserState.TotalSpent, 3);
			// The store's receipt carries the server's token as payload, and its transaction is the one recorded.
			Product product = new Garvolix.UnityIAPManager(null, "", "", "MC").GetProductWithId("gems_pack_1");
			Assert.Equal(purchase.Key, product.transactionID);
			Assert.Contains(purchase.Key, product.receipt);
			Assert.Contains("token-1", product.receipt);
			Assert.False(PlayerPrefs.HasKey("transaction_" + purchase.Key));
			Assert.Null(game.MenuManager.TopMenu);
		} finally {
			StandardPurchasingModule.TestStoreAnswersPaid = false;
			game.Config.VerificationServerUrl = shippedUrl;
			Input.SetTouches();
			Directory.Delete(server, true);
		}
		GameHost.Stop();
	}
}
