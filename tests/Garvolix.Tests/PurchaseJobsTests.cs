/*
 * Plays in-app purchases end to end: the store module is made to answer paid, and the verification
 * server's replies come from JSON files in a fresh temporary folder that the game's configured URL
 * points at. BuyPaid writes the three replies a purchase reads (token generation, validation and
 * token consumption), runs the buy action for 60 frames, and restores the store flag, the URL and
 * the touches even when the action throws. The tests then check gems, recorded transactions and
 * special-offer state after a verified purchase and after a refused token.
 */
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
	static void Answer(string server, string path, int type, string fields, int status = VerificationBaseResponse.STATUS_SUCCESS)
	{
		string file = Path.Combine(server, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		// fields must start with a comma. For example, fields ", \"Token\": \"token-1\"" with
		// status S and type T writes {"Status": S, "Type": T, "Token": "token-1"}.
		File.WriteAllText(file, "{\"Status\": " + status + ", \"Type\": " + type + fields + "}");
	}

	/// <summary>Taps buy with the store stand-in answering paid and the test's own folder answering as the verification server.</summary>
	static void BuyPaid(GameController game, Action buy, int tokenStatus = VerificationBaseResponse.STATUS_SUCCESS)
	{
		// A new Guid per call keeps each purchase's replies in its own folder.
		string server = Path.Combine(Path.GetTempPath(), "garvolix-verification-" + Guid.NewGuid().ToString("N"));
		// Only the token reply takes the caller's status, so a failed status refuses the purchase
		// before validation.
		Answer(server, "token/generate", VerificationBaseResponse.TYPE_TOKEN_GENERATE, ", \"Token\": \"token-1\"", tokenStatus);
		Answer(server, "validate/v3", VerificationBaseResponse.TYPE_VERIFICATION, ", \"Error\": " + VerificationPurchaseResponse.ERROR_NOERROR);
		Answer(server, "token/consume", VerificationBaseResponse.TYPE_TOKEN_CONSUME, ", \"Token\": \"token-1\"");
		string shippedUrl = game.Config.VerificationServerUrl;
		try {
			StandardPurchasingModule.TestStoreAnswersPaid = true;
			// The folder's file URI ends with a slash, so request paths such as "token/generate"
			// resolve inside the folder and do not replace its last segment.
			game.Config.VerificationServerUrl = new Uri(server + "/").AbsoluteUri;
			buy();
			GameHost.RunFrames(60);
		} finally {
			StandardPurchasingModule.TestStoreAnswersPaid = false;
			game.Config.VerificationServerUrl = shippedUrl;
			// Clears any touches, including one a test put on the screen before buying.
			Input.SetTouches();
			Directory.Delete(server, true);
		}
	}

	[Fact]
	public void APaidAndVerifiedGemsPurchaseGivesTheGemsAndRecordsTheStoreTransaction()
	{
		GameController game = GameBoot.NewCity();
		InAppMenu menu = ShopJobs.Open<InAppMenu>(game, hud => hud.OnGemsButtonClicked());
		int gems = game.GameState.PlayerState.Gems;
		BuyPaid(game, ShopJobs.Cell<InAppMenuInAppCell>(menu, "64006").ButtonClicked_Buy);

		Assert.Equal(gems + 100, game.GameState.PlayerState.Gems);
		var purchase = Assert.Single(game.GameState.UserState.Purchases);
		Assert.Equal("gems_pack_1", purchase.Value.ProductId);
		Assert.Equal(0.99f, game.GameState.UserState.TotalSpent, 3);
		// The store's receipt carries the server's token as payload, and its transaction is the one recorded.
		Product product = new Garvolix.UnityIAPManager(null, "", "", "MC").GetProductWithId("gems_pack_1");
		// The recorded purchase's key is the store product's transaction ID, and its receipt
		// carries both that ID and the server's token.
		Assert.Equal(purchase.Key, product.transactionID);
		Assert.Contains(purchase.Key, product.receipt);
		Assert.Contains("token-1", product.receipt);
		Assert.False(PlayerPrefs.HasKey("transaction_" + purchase.Key));
		Assert.Null(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	/// <summary>Starts the special offer of the landmark 912011 and opens it from the HUD.</summary>
	static SpecialOfferPopup OpenSpecialOffer(GameController game)
	{
		game.StateManager.StartNewFlowOffer(FlowOfferType.Flow, 916101, NanoTime.CurrentTime, new System.Collections.Generic.List<int> { 912011 });
		return ShopJobs.Open<SpecialOfferPopup>(game, hud => hud.OnSpecialOfferButtonClicked());
	}

	[Fact]
	public void APaidSpecialOfferGivesItsBuildingOnceAndEnds()
	{
		GameController game = GameBoot.NewCity();
		SpecialOfferPopup offer = OpenSpecialOffer(game);
		BuyPaid(game, offer.BuyButtonClicked);

		// The bought landmark goes into storage and not onto the map.
		Assert.Equal(912011, game.GameState.LevelState.GetAllBuildingsWithObjectTypeFromStorage(LevelObjectProfile.ObjectType.Landmark).Single().ProfileId);
		Assert.Equal(FlowOfferStatus.Bought, game.GameState.UserState.GetFlowOffer(FlowOfferType.Flow).Status);
		Assert.False(game.GameState.UserState.GetFlowOffer(FlowOfferType.Flow).IsActive(NanoTime.CurrentTime));
		((HudMainMenu)game.MenuManager.HudMenu).OnSpecialOfferButtonClicked();
		GameHost.RunFrames(2);
		// Once the offer is bought, the HUD button opens no menu.
		Assert.Null(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	[Fact]
	public void ARefusedTokenPutsTheSpecialOfferBackOnSaleAndTheNextPurchaseStarts()
	{
		GameController game = GameBoot.NewCity();
		SpecialOfferPopup offer = OpenSpecialOffer(game);
		BuyPaid(game, offer.BuyButtonClicked, VerificationBaseResponse.STATUS_FAILED);

		FlowOfferState state = game.GameState.UserState.GetFlowOffer(FlowOfferType.Flow);
		// After a refused token the offer is still on sale and the blocking layer is hidden, so
		// the player can try again.
		Assert.Equal(FlowOfferStatus.NotBought, state.Status);
		Assert.True(state.IsActive(NanoTime.CurrentTime));
		Assert.False(game.MenuManager.MenuBlockingLayer.activeSelf);
		Input.SetTouches(new Touch());
		BuyPaid(game, offer.BuyButtonClicked);
		Assert.Equal(FlowOfferStatus.Bought, state.Status);
		GameHost.Stop();
	}
}
