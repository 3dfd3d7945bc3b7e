namespace ELVIVEX
{
	/// <summary>
	/// Kind of a server reply (ResponseHeader.ResponseType). ConnectionManager and the game bridges
	/// switch on it; packed by name.
	/// </summary>
	public enum ResponseType
	{
		SessionInit,
		SessionStart,
		SessionEnd,
		SessionEndAccepted,
		FirstCommunicationEnd,
		UserLogin,
		SaveGame,
		Profiles,
		EventsAdded,
		OtherDevice,
		ConnectionFailed,
		Rejected,
		WSPong,
		UDIDUpdated,
		AdIdUpdated,
		CountryCodeUpdated,
		LanguageCodeUpdated,
		TimeZoneOffsetUpdated,
		VisitSaveGame,
		RemoteContractSpeedupReceived,
		MarketOfferBoughtOnlineReceived,
		FyberWatched
	}
}
