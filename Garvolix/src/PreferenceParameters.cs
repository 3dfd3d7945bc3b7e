/// <summary>
/// Keys of the values NanoPrefs keeps on the device. The stored key is the value's name, so
/// renaming a value forgets what was stored under it.
/// </summary>
public enum PreferenceParameters
{
	#region Settings
	Music,
	Sound,
	Notifications,
	#endregion

	#region ELVIVEX
	ELVIVEX_UDID,
	ELVIVEX_AdID,
	ELVIVEX_CountryCode,
	ELVIVEX_LanguageCode,
	ELVIVEX_TimeZoneOffset,
	ELVIVEX_PushNotificationToken,
	ELVIVEX_LastGameVersion,
	LastUsernameReceived,
	DebugUsername,
	#endregion

	#region Popups and hints
	GameStartWarningMessageShown,
	LikeUsPopupShown,
	InsufficientResourcesShown,
	RateLastLevelShown,
	RateLastVersion,
	AirportVIPGiftViewed,
	AvatarMenu_LastPlayerLevel,
	TrainStationMenuNewTrains,
	#endregion

	#region City
	ShouldDisplayConstructionMark,
	UnlockedBuildingsCount,
	UnlockedUnanimatedBuildings,
	CapacityIncreaseUnanimatedBuildings,
	PersistentDaytimeOffset,
	#endregion

	#region Downloads
	NumberOfConcurrentDownloads,
	#endregion
}
