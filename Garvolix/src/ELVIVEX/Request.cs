/*
 * Builds the request objects that the client sends to its server, one static factory per request
 * type. Each public factory calls the private CreateRequest, which sets the RequestType, an
 * identifier and a timestamp, and then adds named entries to that instance's Data map before
 * returning it. Nothing here sends or serializes anything. The caller passes the returned object
 * on, and the MessagePackMember attributes decide how it is packed. No factory shares state with
 * another, but the list and dictionary arguments go into Data as the same objects the caller
 * passed.
 */
namespace  ELVIVEX
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using MsgPack.Serialization;
	
	/// <summary>
	/// Message body sent to the server: a request type, an identifier, a timestamp and a free-form
	/// Data map. Each static factory below fills Data with string keys that the receiving side
	/// reads by name, so renaming a key changes the wire format even though nothing fails to
	/// compile.
	/// </summary>
	public class Request : IMessageData
	{ 
		/// <summary>
		/// The MessagePackMember ids 0 to 3 and their names fix the serialized layout; changing or
		/// reordering them changes what gets written for every request type.
		/// </summary>
		[MessagePackMember( 0, Name = "requestType")]
		public RequestType      RequestType { get; set; }

		/// <summary>
		/// CreateRequest fills this. Every factory except the session-end one gets its value from a
		/// separate call to ELVIVEXUtility.GenerateRequestIdentifier.
		/// </summary>
		[MessagePackMember( 1, Name = "requestId")]
		public string       	Identifier { get; set; }

		/// <summary>
		/// No factory in this class passes the timestamp argument, so this is always
		/// Time.CurrentTimeServer read when the request is built. It is a double, while the time
		/// entries placed in Data are longs, and nothing here converts between the two.
		/// </summary>
		[MessagePackMember( 2, Name = "timestamp")]
		public double       	Timestamp { get; set; }

		/// <summary>
		/// Values placed here are typed object, so whatever is stored must be something the MsgPack
		/// serializer can pack at runtime. Ints, longs, strings, bools, floats, lists and nested
		/// dictionaries are what the factories below put in.
		/// </summary>
		[MessagePackMember( 3, Name = "data")]
		public Dictionary<string, object> Data = new Dictionary<string, object>();

		/***************************************************/

		private static Request CreateRequest(RequestType rType, string identifier = null, double? timestamp = null)
		{
			// Both optional arguments fall back through the null checks: a null identifier becomes
			// a generated one, and a missing timestamp becomes the current server time. Data is
			// not touched here. It starts as the empty dictionary from the field initializer, so a
			// factory that adds nothing sends an empty map rather than null.
			return new Request
			{ 
				RequestType = rType, 
				Identifier 	= identifier ?? ELVIVEXUtility.GenerateRequestIdentifier(), 
				Timestamp 	= timestamp.HasValue ? timestamp.Value : Time.CurrentTimeServer,
			};
		}


		/// <summary>
		/// Debug text only; Data is rendered through ELVIVEXUtility.GetString because the
		/// dictionary's own ToString would not show its contents.
		/// </summary>
		public override string ToString()
		{
			// string.Format is called without a culture, so Timestamp is printed with the device's
			// current culture, and the decimal separator can differ from one device to another.
			return string.Format("[Request: RequestType={0}, Identifier={1}, Timestamp={2}, Data={3}]", RequestType, Identifier, Timestamp, ELVIVEXUtility.GetString(Data));
		}


        /***************************************************/

        public static Request CreateSessionInitRequest()
        {
            // This request has no Data entries. Only the type, a generated identifier and the
            // current server time go out.
            return CreateRequest(RequestType.SessionInit);
        }

        /// <summary>
        /// Each platform id is added only when non-empty, so an absent key and an empty string mean
        /// the same thing to the receiver. The hashes entry is always written, including when
        /// profileHashes is null.
        /// </summary>
        public static Request CreateFirstCommunicationRequest(string gamecenterId, string facebookId, string googleplayId, Dictionary<string, string> profileHashes)
        {
            // The type is FirstCommunication. The identifier and timestamp come from the shared
            // defaults, like every other factory except the session-end one.
            var request = CreateRequest(RequestType.FirstCommunication);

            // IsNullOrEmpty treats null and an empty string alike. For example, gamecenterId set
            // to empty and googleplayId set to "abc" leave only the googleplayId key in Data.
            if (!String.IsNullOrEmpty(gamecenterId))
                request.Data["gamecenterId"] = gamecenterId;

            // This is checked before facebookId even though facebookId is the earlier parameter.
            // Data is keyed by name, so the order of these three checks does not change which keys
            // end up present.
            if (!String.IsNullOrEmpty(googleplayId))
                request.Data["googleplayId"] = googleplayId;

            // This follows the same rule as the two ids above: a null or empty value writes no key
            // at all.
            if (!String.IsNullOrEmpty(facebookId))
                request.Data["facebookId"] = facebookId;

            // Unlike the ids above, this entry is written unconditionally.
            request.Data["hashes"] = profileHashes;

            // With all three ids empty, Data holds only the hashes entry, which may itself be
            // null.
            return request;
        }

		/// <summary>
		/// The advertisingId argument is accepted but never written into Data; only newUdid is
		/// sent.
		/// </summary>
		public static Request CreateChangeUdidRequest(string  newUdid, string  advertisingId)
		{
			// The type is UpdateUDID, and the payload is the new value alone.
			Request request = CreateRequest(RequestType.UpdateUDID);
			// newUdid is stored without any emptiness check, so a null argument becomes a null
			// entry. The ids in the first-communication request are dropped instead.
			request.Data["newUdid"] = newUdid;
			return request;
		}

		public static Request CreateChangeAdvertisingIdRequest(string newAdvertisingId)
		{
			// The type is UpdateAdID.
			Request request = CreateRequest(RequestType.UpdateAdID);
			// The value is stored exactly as given. There is no null or empty check, so an empty
			// string still writes the key.
			request.Data["newAdvertisingId"] = newAdvertisingId;
			return request;
		}

		public static Request CreateChangeCountryCodeRequest(string newCountryCode)
		{
			// The type is UpdateCountryCode.
			Request request = CreateRequest(RequestType.UpdateCountryCode);
			// This is the only place the new country code goes into a request. The leaderboard
			// factories below read GameBridge.CountryCode themselves.
			request.Data["newCountryCode"] = newCountryCode;
			return request;
		}

		public static Request CreateChangeLanguageCodeRequest(string newLanguageCode)
		{
			// The type is UpdateLanguageCode.
			Request request = CreateRequest(RequestType.UpdateLanguageCode);
			// The value is stored as given, null included, under the single key newLanguageCode.
			request.Data["newLanguageCode"] = newLanguageCode;
			return request;
		}

		/// <summary>
		/// The offset is sent exactly as given, with no unit conversion or range check.
		/// </summary>
		public static Request CreateChangeTimeZoneOffsetRequest(int newOffset)
		{
			// The type is UpdateTimeZoneOffset. This is separate from the TimeChanged request,
			// which uses the key timeOffset.
			Request request = CreateRequest(RequestType.UpdateTimeZoneOffset);
			// The value is boxed as an int in the object-typed map, so it is packed as an integer,
			// not as text.
			request.Data["newTimeZoneOffset"] = newOffset;
			return request;
		}


		/// <summary>
		/// This is the only factory that passes a caller-supplied identifier. That lets the caller
		/// give the session-end message a known id instead of a generated one. A null
		/// sessionEndIdentifier falls back to a generated id like every other request.
		/// </summary>
		public static Request CreateSessionEndRequest(string sessionEndIdentifier)
		{
			// Only the identifier can be set by the caller here. The timestamp still comes from
			// Time.CurrentTimeServer.
			return CreateRequest(RequestType.SessionEnd, sessionEndIdentifier);
		}


        public static Request CreatePushTokenRequest(string token)
        {
            // The type is PushNotificationToken.
            var request = CreateRequest(RequestType.PushNotificationToken);
            // The token is written even when it is null or empty, unlike the platform ids in the
            // first-communication request.
            request.Data["token"] = token;
            return request;
        }


		/***************************************************/

		public static Request CreateResetSavegameEvent()
		{
			// ResetSave carries no Data entries, so the server receives only the type, identifier
			// and timestamp.
			var request = CreateRequest(RequestType.ResetSave);

			return request;
		}

		
		public static Request CreateGetServerTimeRequest()
		{
			// This request has no payload. Its Timestamp is the server time when the object was
			// built, which is earlier than the moment it is sent if the two differ.
			var request = CreateRequest(RequestType.GetServerTime);

			return request;
		}

		public static Request CreateExpandEvent(int profileId, bool isAuto)
		{
			// The type is Expand.
			var request = CreateRequest(RequestType.Expand);
			request.Data["profileId"] = profileId;
			// The isAuto parameter is written under the key automatic. The receiver sees
			// automatic, never isAuto.
			request.Data["automatic"] = isAuto;
			
			return request;
		}

		public static Request CreateStorageUpgradedEvent()
		{
			// StorageUpgrade carries no Data entries.
			var request = CreateRequest(RequestType.StorageUpgrade);

			return request;
		}

		/// <summary>
		/// The two id lists and the neighbours list are stored by reference, not copied. If the
		/// caller changes them before the request is serialized, the changed contents are what get
		/// sent.
		/// </summary>
		public static Request CreateRoadsChangedEvent(List<long> addedOrChangedObjectIds, string positionsJson, List<byte> neighbours, int profileId, List<long> removedObjectIds)
		{
			// The type is RoadsChanged. Added or changed ids and removed ids travel as two
			// separate lists in the same request.
			var request = CreateRequest(RequestType.RoadsChanged);
			request.Data["addedOrChangedObjectIds"] = addedOrChangedObjectIds;
			// The positions arrive already encoded as a JSON string. They are stored as a string,
			// so they are packed as text, not as a nested map.
			request.Data["positionsJson"]			= positionsJson;
			// Each element is a byte, so every neighbour value is limited to the range 0 to 255 by
			// the parameter type.
			request.Data["neighbours"] 				= neighbours;
			// profileId is a single int for the whole request, not one per object id.
			request.Data["profileId"]				= profileId;
			// Removed ids are sent under their own key, so one request can report additions and
			// removals together.
			request.Data["removedObjectIds"]		= removedObjectIds;

			return request;
		}

		/// <summary>
		/// The objectId parameter comes second in the signature but is written after time. The key
		/// order in Data does not follow the parameter order here or in most factories, and the
		/// dictionary is keyed by name.
		/// </summary>
		public static Request CreateBuildingConstructionStartedEvent(int profileId, long objectId, string positionJson, int rotation, long time, string givenName, string colorsJson, Dictionary<int, int> generatedCollectibles, int residentCharId)
		{
			// The type is BuildingConstructionStarted. This factory has the largest payload of the
			// building requests, with nine keys.
			var request = CreateRequest(RequestType.BuildingConstructionStarted);
			request.Data["profileId"] 				= profileId;
			// The position goes out as a JSON string, not as separate coordinates.
			request.Data["positionJson"]			= positionJson;
			request.Data["rotation"] 				= rotation;
			// time is the caller's long value. It is separate from the request's double Timestamp.
			request.Data["time"]					= time;
			request.Data["objectId"] 				= objectId;
			request.Data["givenName"]				= givenName;
			request.Data["colorsJson"]				= colorsJson;
			// This map has int keys, while Data itself is keyed by string, so the packed payload
			// mixes both key types.
			request.Data["generatedCollectibles"]	= generatedCollectibles;
			// residentCharId is a plain int, written even when the caller passes 0.
			request.Data["residentCharId"]			= residentCharId;

			return request;
		}

		public static Request CreateBuildingUpgradeConstructionStartedEvent(int profileId, long objectId, long time, string upgradeType, string colorsJson, string objectType)
		{
			// The type is BuildingUpgradeConstructionStarted.
			var request = CreateRequest(RequestType.BuildingUpgradeConstructionStarted);
			request.Data["profileId"] 		= profileId;
			request.Data["objectId"] 		= objectId;
			request.Data["time"]			= time;
			// upgradeType is free text. Whatever string the caller passes is sent unchanged, with
			// no validation here.
			request.Data["upgradeType"]		= upgradeType;
			request.Data["colorsJson"]		= colorsJson;
			// objectType is a string here and in the reward, speedup and quest-link requests, so
			// all four carry the type as text.
			request.Data["objectType"]		= objectType;

			return request;
		}

		public static Request CreateBuildingConstructionPaidEvent(int profileId, long objectId, long time)
		{
			// The type is BuildingConstructionPaid. It uses the same profileId, time and objectId
			// keys as the started request, but without the position and appearance data.
			var request = CreateRequest(RequestType.BuildingConstructionPaid);
			request.Data["profileId"] 				= profileId;
			request.Data["time"]					= time;
			request.Data["objectId"] 				= objectId;

			return request;
		}

		/// <summary>
		/// The collectiblesForPlacement parameter is sent under the key
		/// generatedCollectiblesForPlacement, and profileIds under businessBuffProfileIds.
		/// Parameter names and wire keys differ here.
		/// </summary>
		public static Request CreateBuildingConstructionEndedEvent(long objectId, long time, int fromStorage, Dictionary<int, int> generatedCollectibles, Dictionary<int, Dictionary<int, int>> generatedUpgrade, Dictionary<int, int> collectiblesForPlacement, List<int> profileIds)
		{
			// The type is BuildingConstructionEnded. Unlike the started request, it carries no
			// profileId key.
			var request = CreateRequest(RequestType.BuildingConstructionEnded);
			request.Data["objectId"] 						= objectId;
			request.Data["time"]							= time;
			// fromStorage is an int, not a bool, so it is packed as a number. This code gives no
			// meaning to any particular value.
			request.Data["fromStorage"]						= fromStorage;
			request.Data["generatedCollectibles"]			= generatedCollectibles;
			request.Data["generatedCollectiblesForPlacement"] = collectiblesForPlacement;
			// This is a map of maps with int keys at both levels, stored by reference like the
			// other collection arguments.
			request.Data["generatedUpgrade"]				= generatedUpgrade;
			request.Data["businessBuffProfileIds"]			= profileIds;

			return request;
		}

		public static Request CreateBuildingRewardCollectedEvent(long objectId, long time, string objectType)
		{
			// The type is BuildingRewardCollected. Its key set matches the speedup request below,
			// so only the RequestType tells the two apart.
			var request = CreateRequest(RequestType.BuildingRewardCollected);
			request.Data["objectId"] 		= objectId;
			request.Data["time"]			= time;
			request.Data["objectType"]		= objectType;

			return request;
		}

		public static Request CreateBuildingConstructionSpeedupEvent(long objectId, long time, string objectType)
		{
			// The type is BuildingConstructionSpeedup, with the same three keys as the
			// reward-collected request.
			var request = CreateRequest(RequestType.BuildingConstructionSpeedup);
			request.Data["objectId"] 		= objectId;
			request.Data["time"]			= time;
			request.Data["objectType"]		= objectType;

			return request;
		}

		public static Request CreateBuildingMovedEvent(long objectId, string positionJson, int rotation)
		{
			// The type is BuildingMoved. It has no time key, so only the Timestamp records when
			// the move was built into a request.
			var request = CreateRequest(RequestType.BuildingMoved);
			request.Data["objectId"] 		= objectId;
			request.Data["positionJson"]	= positionJson;
			// rotation is an int, as in the construction-started request.
			request.Data["rotation"]		= rotation;

			return request;
		}

		public static Request CreateBuildingRemovedEvent(long objectId, long time)
		{
			// The type is BuildingRemoved. Its payload of objectId and time is identical to the
			// sold request below.
			var request = CreateRequest(RequestType.BuildingRemoved);
			request.Data["objectId"] 		= objectId;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateBuildingSoldEvent(long objectId, long time)
		{
			// The type is BuildingSold. Only the type separates it from the removed request.
			var request = CreateRequest(RequestType.BuildingSold);
			request.Data["objectId"] 		= objectId;
			request.Data["time"]			= time;

			return request;
		}

		/// <summary>
		/// profileId is sent as buffProfileId in this factory and the next one, not as the
		/// profileId key that the building requests use.
		/// </summary>
		public static Request CreateBuffRenewedEvent(int profileId, long time, long objectId)
		{
			// The type is BuffRenewed. Its payload matches the expired request key for key.
			var request = CreateRequest(RequestType.BuffRenewed);
			request.Data["buffProfileId"] 	= profileId;
			request.Data["time"]			= time;
			request.Data["objectId"] 		= objectId;

			return request;
		}
		
		public static Request CreateBuffExpiredEvent(int profileId, long time, long objectId)
		{
			// The type is BuffExpired.
			var request = CreateRequest(RequestType.BuffExpired);
			request.Data["buffProfileId"] 	= profileId;
			request.Data["time"]			= time;
			request.Data["objectId"] 		= objectId;

			return request;
		}
		
		/// <summary>
		/// This takes a list of buff ids rather than one id.
		/// </summary>
		public static Request CreateBuffsRefreshedEvent(List<int> buffProfileIds, long time, long objectId)
		{
			var request = CreateRequest(RequestType.BuffsRefreshed);
			// The list goes under the plural key buffProfileIds, next to the singular
			// buffProfileId used by the renewed and expired requests.
			request.Data["buffProfileIds"] 	= buffProfileIds;
			request.Data["time"]			= time;
			request.Data["objectId"] 		= objectId;

			return request;
		}

		public static Request CreateContractStartedEvent(long objectId, int profileId, int slot, long time, string uniqueId)
		{
			// The type is ContractStarted. Of the contract requests, only this one carries
			// profileId and uniqueId.
			var request = CreateRequest(RequestType.ContractStarted);
			request.Data["objectId"] 	= objectId;
			request.Data["profileId"] 	= profileId;
			// slot selects which contract slot on the object is meant. The speedup, slot-collected
			// and finished requests use the same key.
			request.Data["slot"] 		= slot;
			request.Data["time"]		= time;
			// uniqueId is a caller string that is independent of the request Identifier. Nothing
			// here links the two.
			request.Data["uniqueId"]	= uniqueId;

			return request;
		}
		
		public static Request CreateContractSpeedupEvent(long objectId, int slot, long time)
		{
			// The type is ContractSpeedup. It has the same objectId, slot and time keys as the
			// slot-collected and finished requests.
			var request = CreateRequest(RequestType.ContractSpeedup);
			request.Data["objectId"] 	= objectId;
			request.Data["slot"] 		= slot;
			request.Data["time"]		= time;

			return request;
		}
		
		public static Request CreateContractSlotCollectedEvent(long objectId, int slot, long time)
		{
			// The type is ContractSlotCollected, with a payload identical to the speedup request.
			var request = CreateRequest(RequestType.ContractSlotCollected);
			request.Data["objectId"] 	= objectId;
			request.Data["slot"] 		= slot;
			request.Data["time"]		= time;

			return request;
		}
		
		public static Request CreateContractLeftoversCollectedEvent(long objectId, long time)
		{
			// The type is ContractLeftoversCollected. It has no slot key, so the whole object is
			// meant rather than one slot.
			var request = CreateRequest(RequestType.ContractLeftoversCollected);
			request.Data["objectId"] 	= objectId;
			request.Data["time"]		= time;

			return request;
		}
		
		public static Request CreateContractFinishedEvent(long objectId, int slot, long time)
		{
			// The type is ContractFinished, with the same three keys as the speedup and
			// slot-collected requests.
			var request = CreateRequest(RequestType.ContractFinished);
			request.Data["objectId"] 	= objectId;
			request.Data["slot"] 		= slot;
			request.Data["time"]		= time;

			return request;
		}
		
		public static Request CreateContractSlotUnlockedEvent(long objectId)
		{
			// The type is ContractSlotUnlocked. Only objectId is sent, so the slot being unlocked
			// is not named in the payload.
			var request = CreateRequest(RequestType.ContractSlotUnlocked);
			request.Data["objectId"] 	= objectId;

			return request;
		}

		public static Request CreateAvatarLookChangedEvent(string lookJson)
		{
			// The avatar look arrives as a JSON string and is sent as text under lookJson.
			var request = CreateRequest(RequestType.AvatarLookChanged);
			request.Data["lookJson"] 		= lookJson;

			return request;
		}

		public static Request CreateCityNameChangedEvent(string name)
		{
			// The type is CityNameChanged. The name is stored as given, with no length or empty
			// check.
			var request = CreateRequest(RequestType.CityNameChanged);
			request.Data["name"] = name;

			return request;
		}

		/// <summary>
		/// Both fields are optional on the wire. clothes is omitted when the list is empty and
		/// outfitId when it is 0 or negative, so a request may carry neither. A null clothes list
		/// throws on the Count check rather than being skipped.
		/// </summary>
		public static Request CreateAvatarClothesBoughtEvent(List<int> clothes, int outfitId)
		{
			// The type is AvatarClothesBought.
			var request = CreateRequest(RequestType.AvatarClothesBought);
			if (clothes.Count > 0)
			{
				request.Data["clothes"] = clothes;
			}

			// For example, outfitId 0 with clothes [3, 7] writes only clothes, while outfitId 5
			// with an empty list writes only outfitId.
			if (outfitId > 0)
			{
				request.Data["outfitId"] = outfitId;
			}

			return request;
		}

		public static Request CreateTouristTaxGeneratedEvent(int tax, long time)
		{
			// The type is TouristsTaxGenerated. The factory name uses the singular "Tourist", but
			// the type uses the plural.
			var request = CreateRequest(RequestType.TouristsTaxGenerated);
			// tax is an int amount and is sent as given.
			request.Data["tax"] 		= tax;
			request.Data["time"] 		= time;

			return request;
		}

		public static Request CreateTouristsTaxCollectedEvent(long time)
		{
			// The type is TouristsTaxCollected. Only time is sent, not the amount collected.
			var request = CreateRequest(RequestType.TouristsTaxCollected);
			request.Data["time"] 		= time;
			
			return request;
		}

		
		public static Request CreateResidentsTaxCollectedEvent(long time)
		{
			// The type is ResidentsTaxCollected, with a time-only payload like the tourist
			// collection request.
			var request = CreateRequest(RequestType.ResidentsTaxCollected);
			request.Data["time"] 		= time;
			
			return request;
		}

		/// <summary>
		/// costJson and rewardJson go out under the shorter keys cost and reward, as in the shuffle
		/// request below.
		/// </summary>
		public static Request CreatePortOrderStartedEvent(string costJson, string rewardJson, string destination, long time, int index, int ordersToGold, int ordersToToken, int profileId)
		{
			// The type is PortOrderStarted.
			var request = CreateRequest(RequestType.PortOrderStarted);
			request.Data["destination"] 	= destination;
			request.Data["reward"] 			= rewardJson;
			request.Data["cost"] 			= costJson;
			request.Data["time"]			= time;
			// ordersToGold and ordersToToken are two separate int counters that are sent as given.
			// The shuffle request repeats both keys.
			request.Data["ordersToGold"]	= ordersToGold;
			request.Data["ordersToToken"]	= ordersToToken;
			request.Data["index"]			= index;
			// profileId is sent here and in the shuffle request, but not in the completed or
			// speedup requests.
			request.Data["profileId"]			= profileId;

			return request;
		}

		/// <summary>
		/// The completion request uses orderIndex while the start request uses index for what the
		/// parameter names present as the same position. The two keys are not interchangeable.
		/// </summary>
		public static Request CreatePortOrderCompletedEvent(int orderIndex, string destination, long time)
		{
			// The type is PortOrderCompleted, with three keys: time, orderIndex and destination.
			var request = CreateRequest(RequestType.PortOrderCompleted);
			request.Data["time"] 			= time;
			request.Data["orderIndex"] 		= orderIndex;
			request.Data["destination"] 	= destination;

			return request;
		}

		
		public static Request CreatePortOrderCollectedEvent()
		{
			// PortOrderCollected carries no Data entries, so no order index or destination is
			// sent.
			var request = CreateRequest(RequestType.PortOrderCollected);

			return request;
		}

		/// <summary>
		/// The order position is sent as orderIndex here, matching the completed and speedup
		/// requests but not the started request.
		/// </summary>
		public static Request CreatePortOrderShuffleEvent(long endTime, string oldDestination, string destination, int orderIndex, int ordersToGold, int ordersToToken, string costJson, string rewardJson, int profileId)
		{
			// The type is PortOrderShuffle.
			var request = CreateRequest(RequestType.PortOrderShuffle);
			// This request carries endTime and no time key, while the other port order requests
			// send time.
			request.Data["endTime"] 		= endTime;
			// Both the old and the new destination are sent, so the payload records what the order
			// changed from.
			request.Data["oldDestination"] 	= oldDestination;
			request.Data["destination"] 	= destination;
			request.Data["orderIndex"] 		= orderIndex;
			request.Data["cost"]			= costJson;
			request.Data["reward"]			= rewardJson;
			request.Data["ordersToGold"]	= ordersToGold;
			request.Data["ordersToToken"]	= ordersToToken;
			request.Data["profileId"]		= profileId;

			return request;
		}

		public static Request CreatePortOrderShuffleSpeedupEvent(long time, int orderIndex, string destination)
		{
			// The type is PortOrderShuffleSpeedup. It uses time, orderIndex and destination, the
			// same key set as the completed request.
			var request = CreateRequest(RequestType.PortOrderShuffleSpeedup);
			request.Data["time"] 			= time;
			request.Data["orderIndex"] 		= orderIndex;
			request.Data["destination"] 	= destination;
			
			return request;
		}

		public static Request CreateTrainStationConstructionStartEvent(long time)
		{
			// The type is TrainStationConstructionStarted. Unlike the speedup and finished
			// requests, it has no profileId key.
			var request = CreateRequest(RequestType.TrainStationConstructionStarted);
			request.Data["time"] 			= time;

			return request;
		}

		public static Request CreateTrainStationConstructionSpeedupEvent(int profileId, long time)
		{
			// The type is TrainStationConstructionSpeedup.
			var request = CreateRequest(RequestType.TrainStationConstructionSpeedup);
			request.Data["time"] 			= time;
			request.Data["profileId"] 		= profileId;

			return request;
		}

		/// <summary>
		/// Although named "Open", this factory produces the TrainStationConstructionFinished
		/// request type.
		/// </summary>
		public static Request CreateTrainStationConstructionOpenEvent(int profileId, long time)
		{
			// The keys time and profileId are the same as in the speedup request, so only the
			// RequestType separates them.
			var request = CreateRequest(RequestType.TrainStationConstructionFinished);
			request.Data["time"] 			= time;
			request.Data["profileId"] 		= profileId;
			
			return request;
		}

		public static Request CreateTrainOrderStartedEvent(List<int> collectibles, List<int> requirements, int train, string city, long time)
		{
			// The type is TrainOrderStarted.
			var request = CreateRequest(RequestType.TrainOrderStarted);
			// collectibles and requirements are two separate int lists, stored by reference. Their
			// lengths are not compared here.
			request.Data["collectibles"] 	= collectibles;
			request.Data["requirements"] 	= requirements;
			request.Data["time"] 			= time;
			// The int train parameter is stored under the key train. The step and speedup requests
			// use that key too, even where their parameter is called trainId.
			request.Data["train"] 			= train;
			request.Data["city"] 			= city;
				
			return request;
		}

		/// <summary>
		/// reward and amounts are parallel lists sent separately as reward and rewardAmounts.
		/// Nothing here checks that their lengths match.
		/// </summary>
		public static Request CreateTrainOrderRewardGeneratedEvent(List<int> reward, List<int> amounts, int train, long time)
		{
			// The type is TrainOrderRewardGenerated.
			var request = CreateRequest(RequestType.TrainOrderRewardGenerated);
			request.Data["reward"] 			= reward;
			request.Data["rewardAmounts"]	= amounts;
			request.Data["time"] 			= time;
			request.Data["train"] 			= train;
				
			return request;
		}

		public static Request CreateTrainOrderStepPackedEvent(int trainId, int step, long time)
		{
			// The type is TrainOrderStepPacked. trainId goes under the key train, as in the other
			// train requests.
			var request = CreateRequest(RequestType.TrainOrderStepPacked);
			request.Data["time"] 			= time;
			request.Data["step"] 			= step;
			request.Data["train"] 			= trainId;

			return request;
		}

		public static Request CreateTrainOrderStepCollectedEvent(int trainId, int step, long time)
		{
			// The type is TrainOrderStepCollected. Its payload is identical to the step-packed
			// request.
			var request = CreateRequest(RequestType.TrainOrderStepCollected);
			request.Data["time"] 			= time;
			request.Data["step"] 			= step;
			request.Data["train"] 			= trainId;
			
			return request;
		}

		public static Request CreateTrainOrderSpeedupEvent(int train, long time)
		{
			// The type is TrainOrderSpeedup. It has no step key, so it applies to the train as a
			// whole.
			var request = CreateRequest(RequestType.TrainOrderSpeedup);
			request.Data["time"] 			= time;
			request.Data["train"] 			= train;
			
			return request;
		}

		public static Request CreateQuestUnlockedEvent(int profileId, long time)
		{
			// The type is QuestUnlocked. Along with the timed abandoned and renewed requests, it
			// is one of the quest requests that carry time.
			var request = CreateRequest(RequestType.QuestUnlocked);
			request.Data["profileId"] 	= profileId;
			request.Data["time"] 		= time;
			
			return request;
		}

		public static Request CreateQuestStartedEvent(int profileId)
		{
			// The type is QuestStarted. Only profileId is sent.
			var request = CreateRequest(RequestType.QuestStarted);
			request.Data["profileId"] 	= profileId;
			
			return request;
		}

		public static Request CreateQuestSkippedEvent(int profileId)
		{
			// The type is QuestSkipped. Its payload is identical to the started request.
			var request = CreateRequest(RequestType.QuestSkipped);
			request.Data["profileId"] 	= profileId;
			
			return request;
		}

		public static Request CreateQuestStepSkippedEvent(int profileId)
		{
			// The type is QuestStepSkipped. No step number is sent, only the quest's profileId.
			var request = CreateRequest(RequestType.QuestStepSkipped);
			request.Data["profileId"] 	= profileId;
			
			return request;
		}

		public static Request CreateQuestTimedAbandonedEvent(int profileId, long time)
		{
			// The type is QuestTimedAbandoned, with profileId and time.
			var request = CreateRequest(RequestType.QuestTimedAbandoned);
			request.Data["profileId"] 	= profileId;
			request.Data["time"] 		= time;
			
			return request;
		}

		public static Request CreateQuestTimedRenewedEvent(int profileId, long time)
		{
			// The type is QuestTimedRenewed, with the same two keys as the abandoned request.
			var request = CreateRequest(RequestType.QuestTimedRenewed);
			request.Data["profileId"] 	= profileId;
			request.Data["time"] 		= time;
			
			return request;
		}

		public static Request CreateQuestFinishedEvent(int profileId)
		{
			// The type is QuestFinished, with profileId only.
			var request = CreateRequest(RequestType.QuestFinished);
			request.Data["profileId"] 	= profileId;
			
			return request;
		}

		public static Request CreateQuestBuildingLinkedEvent(int profileId, long objectId, string objectType)
		{
			// The type is QuestBuildingLinked. It ties a quest profileId to one objectId and its
			// objectType string.
			var request = CreateRequest(RequestType.QuestBuildingLinked);
			request.Data["profileId"] 	= profileId;
			request.Data["objectId"]	= objectId;
			request.Data["objectType"]	= objectType;
			
			return request;
		}

		public static Request CreateLevelUpRewardGeneratedEvent(Dictionary<int, int> collectibles, int level)
		{
			// The type is LevelUpRewardGenerated. It pairs the collectible map with the level it
			// belongs to.
			var request = CreateRequest(RequestType.LevelUpRewardGenerated);
			request.Data["collectibles"]	= collectibles;
			request.Data["level"]			= level;

			return request;
		}

		public static Request CreateLevelUpRewardCollectedEvent()
		{
			// LevelUpRewardCollected carries no Data entries, so neither the level nor the
			// collectibles are repeated.
			var request = CreateRequest(RequestType.LevelUpRewardCollected);

			return request;
		}

		public static Request CreateMissingResourcesBoughtEvent(string missingJson, string purpose)
		{
			// The type is MissingResourcesBought. Both values are strings: the resources as JSON
			// text and purpose as a free label.
			var request = CreateRequest(RequestType.MissingResourcesBought);
			request.Data["missingJson"]		= missingJson;
			request.Data["purpose"]			= purpose;

			return request;
		}

		public static Request CreateAchievementCollectedEvent(int profileId)
		{
			// The type is AchievementCollected, with profileId only.
			var request = CreateRequest(RequestType.AchievementCollected);
			request.Data["profileId"]	= profileId;

			return request;
		}

		public static Request CreateTutorialStartedEvent(string name)
		{
			// The type is TutorialStarted. The tutorial is named by string, not by id.
			var request = CreateRequest(RequestType.TutorialStarted);
			request.Data["name"]		= name;
			
			return request;
		}

		public static Request CreateTutorialCheckpointReachedEvent(string name, int checkpointId, string description)
		{
			var request = CreateRequest(RequestType.TutorialCheckpointReached);
			request.Data["name"]		= name;
			request.Data["description"]	= description;
			// The checkpoint is sent both as an int id and with a description string. Only
			// checkpointId is numeric.
			request.Data["checkpointId"]= checkpointId;
			
			return request;
		}

		public static Request CreateTutorialFinishedEvent()
		{
			// TutorialFinished carries no Data entries, so no tutorial name is sent.
			var request = CreateRequest(RequestType.TutorialFinished);

			return request;
		}

		public static Request CreateTweetDemandReceivedEvent(string demandTweetJson, long time)
		{
			// The type is TweetDemandReceived. The whole demand goes out as a JSON string.
			var request = CreateRequest(RequestType.TweetDemandReceived);
			request.Data["demandTweetJson"]	= demandTweetJson;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateTweetDemandCompletedEvent(long demandTweetId, string responseTweetJson, long time)
		{
			var request = CreateRequest(RequestType.TweetDemandCompleted);
			// The completed request refers to the demand by a long id, not by its JSON, and adds
			// the response as JSON.
			request.Data["demandTweetId"]	= demandTweetId;
			request.Data["responseTweetJson"]= responseTweetJson;
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateTweetDemandCollectedEvent(long responseTweetId, long time)
		{
			var request = CreateRequest(RequestType.TweetDemandCollected);
			// The collected request refers to the response by its own long id, a different key
			// from demandTweetId.
			request.Data["responseTweetId"]	= responseTweetId;
			request.Data["time"]			= time;
			
			return request;
		}

		/// <summary>
		/// Three parallel lists describe the added upgradeables, one entry per object. Their
		/// lengths are not checked against each other here.
		/// </summary>
		public static Request CreateUpgradeablesAddedEvent(List<int> upgradeableTypes, List<long> objectIds, List<Dictionary<int, Dictionary<int, int>>> generatedUpgradeCosts)
		{
			// The type is UpgradeablesAdded.
			var request = CreateRequest(RequestType.UpgradeablesAdded);
			request.Data["upgradeableTypes"]	= upgradeableTypes;
			request.Data["objectIds"]			= objectIds;
			// Here upgradeCosts holds a list with one nested map per object.
			// CreateResidentialCostShuffledEvent uses the same key for a single nested map.
			request.Data["upgradeCosts"]		= generatedUpgradeCosts;

			return request;
		}

		public static Request CreateDailyRewardCollectedEvent(long time)
		{
			// The type is DailyRewardCollected, with only time in the payload.
			var request = CreateRequest(RequestType.DailyRewardCollected);
			request.Data["time"]			= time;

			return request;
		}


		public static Request CreateDailyRewardsGeneratedEvent(List<Dictionary<int, int>> collectibles)
		{
			var request = CreateRequest(RequestType.DailyRewardsGenerated);
			// This is a list of int-to-int maps, stored by reference under collectibles.
			request.Data["collectibles"]	= collectibles;

			return request;
		}

		public static Request CreateFeatureLockChangedEvent(string feature, bool unlocked)
		{
			// The type is FeatureLockChanged. The same request reports both locking and unlocking,
			// and the bool tells which one.
			var request = CreateRequest(RequestType.FeatureLockChanged);
			request.Data["feature"]			= feature;
			request.Data["unlocked"]		= unlocked;

			return request;
		}

		public static Request CreateCashBoughtEvent(int profileId)
		{
			// The type is CashBought. Only a profileId is sent; no amount or price goes out with
			// it.
			var request = CreateRequest(RequestType.CashBought);
			request.Data["profileId"]		= profileId;

			return request;
		}

		public static Request CreateInAppStartedEvent(string productId, long time)
		{
			// The type is InAppStarted. The in-app requests share the productId and time keys.
			var request = CreateRequest(RequestType.InAppStarted);
			request.Data["productId"]		= productId;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateInAppSuccessEvent(string productId, string transactionId, long time)
		{
			var request = CreateRequest(RequestType.InAppSuccess);
			request.Data["productId"]		= productId;
			// The transaction id is written even when it is null. Only the success request carries
			// it.
			request.Data["transactionId"]			= transactionId;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateInAppFailEvent(string productId, string failureReason, long time, bool transactionFinished)
		{
			var request = CreateRequest(RequestType.InAppFail);
			request.Data["productId"]		= productId;
			request.Data["failureReason"]	= failureReason;
			request.Data["time"]			= time;
			// transactionFinished is always written on failure, whether it is true or false.
			request.Data["transactionFinished"]			= transactionFinished;

			return request;
		}

		public static Request CreatePopulationSampledEvent(long time)
		{
			// The type is PopulationSampled. Only time is sent, not a population figure.
			var request = CreateRequest(RequestType.PopulationSampled);
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateIntroAnimationStartedEvent(long time)
		{
			// The type is IntroAnimationStarted, with time only.
			var request = CreateRequest(RequestType.IntroAnimationStarted);
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateFacebookConnectedEvent(string facebookId, List<string> friendFacebookIds)
		{
			// The type is FacebookConnect. The caller's list of friend ids is stored by reference
			// alongside the player's own id.
			var request = CreateRequest(RequestType.FacebookConnect);
			request.Data["facebookId"]			= facebookId;
			request.Data["friendFacebookIds"]	= friendFacebookIds;
			
			return request;
		}

		public static Request CreateFacebookInviteEvent(List<string> friendFacebookIds)
		{
			var request = CreateRequest(RequestType.FacebookInvite);
			// The invite request sends only the friend id list, under the same key as the connect
			// request.
			request.Data["friendFacebookIds"]	= friendFacebookIds;
			
			return request;
		}

		public static Request CreateFacebookInviteRewardCollectedEvent()
		{
			// FacebookInviteRewardCollected carries no Data entries.
			var request = CreateRequest(RequestType.FacebookInviteRewardCollected);
			
			return request;
		}

		public static Request CreateResidentialCostShuffledEvent(long objectId, Dictionary<int, Dictionary<int, int>> generatedUpgradeCosts, long time)
		{
			// The type is ResidentialCostShuffled. The generated costs are a single nested map for
			// one object.
			var request = CreateRequest(RequestType.ResidentialCostShuffled);
			request.Data["objectId"]			= objectId;
			request.Data["upgradeCosts"]		= generatedUpgradeCosts;
			request.Data["time"]				= time;
			
			return request;
		}

		public static Request CreateResidentialCostShuffleSpedUpEvent(long objectId, long time)
		{
			// The type is ResidentialCostShuffleSpeedup, with objectId and time only.
			var request = CreateRequest(RequestType.ResidentialCostShuffleSpeedup);
			request.Data["objectId"]			= objectId;
			request.Data["time"]				= time;
			
			return request;
		}

		public static Request CreateTimeChangedEvent(int timeOffset)
		{
			// The type is TimeChanged. The int offset is sent as given under timeOffset.
			var request = CreateRequest(RequestType.TimeChanged);
			request.Data["timeOffset"]			= timeOffset;
			
			return request;
		}

		public static Request CreateResourcesGivenEvent(string resourceDictionaryJson)
		{
			// The type is ResourcesGiven. The resources arrive as a JSON string and are sent as
			// text.
			var request = CreateRequest(RequestType.ResourcesGiven);
			request.Data["resourceDictionaryJson"]			= resourceDictionaryJson;
			
			return request;
		}

		public static Request CreateStorageClearedEvent()
		{
			// ClearStorage carries no Data entries. The factory is named StorageCleared, but the
			// type is ClearStorage.
			var request = CreateRequest(RequestType.ClearStorage);
			
			return request;
		}

		public static Request CreateMarketBuySlotBoughtEvent()
		{
			// MarketBuySlotBought carries no Data entries, so the slot bought is not named in the
			// payload.
			var request = CreateRequest(RequestType.MarketBuySlotBought);
			
			return request;
		}

		public static Request CreateMarketSellSlotBoughtEvent()
		{
			// MarketSellSlotBought carries no Data entries.
			var request = CreateRequest(RequestType.MarketSellSlotBought);
			
			return request;
		}

		/// <summary>
		/// ids, collectibles, amounts and modifiers are sent as separate parallel lists without a
		/// length check. fyberTransactionId is omitted only when null; an empty string is still
		/// sent.
		/// </summary>
		public static Request CreateMarketRefreshedEvent(List<string> ids, List<int> collectibles, List<int> amounts, List<float> modifiers, long time, bool isSpedUp, string fyberTransactionId)
		{
			// The type is MarketRefreshed.
			var request = CreateRequest(RequestType.MarketRefreshed);
			request.Data["ids"]				= ids;
			request.Data["collectibles"]	= collectibles;
			request.Data["amounts"]			= amounts;
			request.Data["modifiers"]		= modifiers;
			request.Data["time"]			= time;
			// isSpedUp is always written, false included, unlike the optional transaction id
			// below.
			request.Data["isSpedUp"]		= isSpedUp;

			if (fyberTransactionId != null)
			{
				request.Data["fyberTransactionId"]		= fyberTransactionId;
			}
			
			return request;
		}
		
		public static Request CreateMarketOfferBoughtEvent(string id)
		{
			var request = CreateRequest(RequestType.MarketOfferBought);
			// The type is MarketOfferBought. The offer is named by its string id.
			request.Data["id"]				= id;
			
			return request;
		}

		public static Request CreateMarketOfferBoughtOnlineEvent(string id, string username)
		{
			var request = CreateRequest(RequestType.MarketOfferBoughtOnline);
			// The online variant adds username next to the same id key.
			request.Data["id"]				= id;
			request.Data["username"]		= username;
			
			return request;
		}

		public static Request CreateMarketOfferQuickSaleEvent(string id, long time)
		{
			// The factory is named QuickSale, but the type it sets is MarketOfferQuickSell.
			var request = CreateRequest(RequestType.MarketOfferQuickSell);
			request.Data["id"]				= id;
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateMarketOfferCollectedEvent(string id, long time)
		{
			// The type is MarketOfferCollected. Its payload matches the quick-sell request.
			var request = CreateRequest(RequestType.MarketOfferCollected);
			request.Data["id"]				= id;
			request.Data["time"]			= time;
			
			return request;
		}

		/// <summary>
		/// duration and time are both longs, but only time is named like the timestamp fields
		/// elsewhere. The two are sent as given, with no conversion between them.
		/// </summary>
		public static Request CreateMarketOfferSetForSaleEvent(int collectibleId, int amount, int cash, long duration, int slot, string id, long time, float modifier)
		{
			// The type is MarketOfferSetForSale.
			var request = CreateRequest(RequestType.MarketOfferSetForSale);
			request.Data["collectibleId"]	= collectibleId;
			request.Data["amount"]			= amount;
			request.Data["cash"]			= cash;
			request.Data["duration"]		= duration;
			request.Data["slot"]			= slot;
			// id is the offer's string id. The bought, quick-sell and collected requests use the
			// same key.
			request.Data["id"]				= id;
			request.Data["time"]			= time;
			// modifier is a float, matching the float element type of the modifiers list in the
			// refreshed request.
			request.Data["modifier"]		= modifier;
			
			return request;
		}

		public static Request CreateDailyTouristsCollectedEvent(long time, long objectId)
		{
			// The type is DailyTouristsCollected, with time and objectId.
			var request = CreateRequest(RequestType.DailyTouristsCollected);
			request.Data["time"]			= time;
			request.Data["objectId"]			= objectId;
			
			return request;
		}

		/// <summary>
		/// The five attribution values are nested in their own string map under the adjust key
		/// rather than placed at the top level of Data. Null arguments are stored as null entries
		/// in that map, not dropped.
		/// </summary>
		public static Request CreateGameStartedEvent(long time, string deviceModel, string operatingSystem, string adid, string campaign, string adgroup, string creative, string network)
		{
			// The type is GameStarted.
			var request = CreateRequest(RequestType.GameStarted);
			request.Data["time"]			= time;
			request.Data["deviceModel"]		= deviceModel;
			request.Data["operatingSystem"]	= operatingSystem;
			// A new map is built on every call, so each GameStarted request owns its nested map.
			// All five keys are always present.
			var adjustParams = new Dictionary<string, string>();
			adjustParams["campaign"] = campaign;
			adjustParams["adid"] = adid;
			adjustParams["adgroup"] = adgroup;
			adjustParams["creative"] = creative;
			adjustParams["network"] = network;
			request.Data["adjust"] 			= adjustParams;
			
			return request;
		}

		public static Request CreateGameEndedEvent(long time)
		{
			// The type is GameEnded, with time only.
			var request = CreateRequest(RequestType.GameEnded);
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateFacebookConnectRewardCollectedEvent()
		{
			// FacebookConnectRewardCollected carries no Data entries.
			var request = CreateRequest(RequestType.FacebookConnectRewardCollected);

			return request;
		}
		
		public static Request CreatePlayerVisitedEvent()
		{
			// PlayerVisited carries no Data entries. Unlike the social requests below, no username
			// is sent.
			var request = CreateRequest(RequestType.PlayerVisited);
			
			return request;
		}

		public static Request CreateCityHallVisitedEvent()
		{
			// CityHallVisited carries no Data entries.
			var request = CreateRequest(RequestType.CityHallVisited);
			
			return request;
		}

		public static Request CreateFlowOfferStartedEvent(string type, long time, int profileId, List<int> rewardBuildings)
		{
			// The type is FlowOfferStarted. The type string and the rewardBuildings list are sent
			// as given.
			var request = CreateRequest(RequestType.FlowOfferStarted);
			request.Data["time"]			= time;
			request.Data["profileId"]		= profileId;
			request.Data["type"]			= type;
			request.Data["rewardBuildings"]	= rewardBuildings;
			
			return request;
		}

		public static Request CreateFlowOfferSessionStartedEvent(string type, long time)
		{
			// The session-started request shares the type and time keys, without profileId or
			// rewardBuildings.
			var request = CreateRequest(RequestType.FlowOfferSessionStarted);
			request.Data["time"]			= time;
			request.Data["type"]			= type;
			
			return request;
		}

		public static Request CreateCityEventStartedEvent(int profileId, long time, Dictionary<int,Dictionary<int,int>> costCollectibles, Dictionary<int,Dictionary<int,int>> rewardCollectibles)
		{
			// The type is CityEventStarted. The cost and reward maps are two levels deep, with int
			// keys at each level.
			var request = CreateRequest(RequestType.CityEventStarted);
			request.Data["time"]			= time;
			request.Data["profileId"]		= profileId;
			request.Data["costCollectibles"]= costCollectibles;
			request.Data["rewardCollectibles"]= rewardCollectibles;

			return request;
		}
		
		public static Request CreateCityEventCompletedEvent(int profileId, int branch)
		{
			var request = CreateRequest(RequestType.CityEventCompleted);
			// The type is CityEventCompleted. The branch int is sent as given, with no range check
			// here.
			request.Data["profileId"]		= profileId;
			request.Data["branch"]		= branch;

			return request;
		}
		
		public static Request CreateCityEventCollectedEvent(int profileId)
		{
			// The type is CityEventCollected, with profileId only.
			var request = CreateRequest(RequestType.CityEventCollected);
			request.Data["profileId"]		= profileId;
			
			return request;
		}
		
		public static Request CreateCityEventTimeoutEvent(int profileId, long time)
		{
			// The type is CityEventTimeout, with profileId and time.
			var request = CreateRequest(RequestType.CityEventTimeout);
			request.Data["profileId"]		= profileId;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateRateRewardCollectedEvent(string bundleVersion)
		{
			// The type is RateRewardCollected. The bundle version string is sent exactly as the
			// caller provides it.
			var request = CreateRequest(RequestType.RateRewardCollected);
			request.Data["bundleVersion"]			= bundleVersion;
			
			return request;
		}

		public static Request CreateRemoteContractSpeedupSent(long objectId, string name, long time, string uniqueId, Dictionary<int, int> generatedCollectibles)
		{
			// The type is RemoteContractSpeedupSent.
			var request = CreateRequest(RequestType.RemoteContractSpeedupSent);
			request.Data["time"]			= time;
			request.Data["name"]			= name;
			request.Data["objectId"]		= objectId;
			request.Data["uniqueId"]		= uniqueId;
			// generatedCollectibles is stored under the shorter key collectibles.
			request.Data["collectibles"]	= generatedCollectibles;
			
			return request;
		}

		/// <summary>
		/// The speedup type is sent as its enum name string, not its numeric value. Renaming a
		/// SpeedupType member therefore changes what the server receives.
		/// </summary>
		public static Request CreateFreeSpeedupChanged(SpeedupType type, int amount)
		{
			// The type is FreeSpeedupsChanged.
			var request = CreateRequest(RequestType.FreeSpeedupsChanged);
			request.Data["type"]			= type.ToString();
			// amount is sent as given. Nothing here indicates whether it is a new total or a
			// change.
			request.Data["amount"]			= amount;
			
			return request;
		}

		public static Request CreateInAppMenuOpenedEvent(string type)
		{
			// The type is InAppMenuOpened. The menu type is a free string.
			var request = CreateRequest(RequestType.InAppMenuOpened);
			request.Data["type"]			= type;

			return request;
		}

		public static Request CreatePeriodicRewardCollectedEvent(long objectId, long time)
		{
			// The type is PeriodicRewardCollected, with time and objectId.
			var request = CreateRequest(RequestType.PeriodicRewardCollected);
			request.Data["time"]			= time;
			request.Data["objectId"]		= objectId;
			
			return request;
		}

		public static Request CreateMoodletAddedEvent(long objectId, int profileId, long time, long removedId)
		{
			// The type is MoodletAdded.
			var request = CreateRequest(RequestType.MoodletAdded);
			request.Data["time"]			= time;
			request.Data["objectId"]		= objectId;
			request.Data["profileId"]		= profileId;
			// removedId is a long that is always written, so the key is present even when the
			// caller has nothing to report as removed.
			request.Data["removedId"]		= removedId;

			return request;
		}

		/// <summary>
		/// randomFactor is sent alongside the generated collectibles as a plain int; nothing here
		/// derives or limits it.
		/// </summary>
		public static Request CreateMoodletSatisfiedEvent(long objectId, Dictionary<int, int> collectibles, int randomFactor)
		{
			// The type is MoodletSatisfied.
			var request = CreateRequest(RequestType.MoodletSatisfied);
			request.Data["objectId"]		= objectId;
			request.Data["randomFactor"]	= randomFactor;
			request.Data["collectibles"]	= collectibles;
			
			return request;
		}

		public static Request CreateMoodletRewardCollectedEvent(long objectId)
		{
			// The type is MoodletRewardCollected, with objectId only.
			var request = CreateRequest(RequestType.MoodletRewardCollected);
			request.Data["objectId"]		= objectId;

			return request;
		}

		public static Request CreateFyberGemsRewardConsumedEvent(string transId)
		{
			// The transaction id goes under transId, a shorter key than the fyberTransactionId
			// used by the market and video requests.
			var request = CreateRequest(RequestType.FyberGemsRewardConsume);
			request.Data["transId"]			= transId;
			
			return request;
		}

		public static Request CreateDailyInAppRewardCollectedEvent(long time)
		{
			// The type is DailyInAppRewardCollected, with time only.
			var request = CreateRequest(RequestType.DailyInAppRewardCollected);
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateAirportConstructionFinishedEvent(long time)
		{
			// The type is AirportConstructionFinished, with time only and no profileId.
			var request = CreateRequest(RequestType.AirportConstructionFinished);
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateAirportOrderStartedEvent(string cost, string reward, long time, int index, int profileId, long shuffleEndTime, long orderEndTime)
		{
			// The type is AirportOrderStarted. cost and reward are strings passed straight
			// through, with no Json suffix on the parameter names.
			var request = CreateRequest(RequestType.AirportOrderStarted);
			request.Data["reward"]			= reward;
			request.Data["cost"]			= cost;
			request.Data["time"]			= time;
			// The airport requests use index for the order position throughout, while the port
			// requests switch to orderIndex after the start request.
			request.Data["index"]			= index;
			request.Data["profileId"]		= profileId;
			// shuffleEndTime and orderEndTime are two separate longs written next to time.
			request.Data["shuffleEndTime"]	= shuffleEndTime;
			request.Data["orderEndTime"]	= orderEndTime;
			
			return request;
		}

		public static Request CreateAirportOrderCompletedEvent(int index, long time)
		{
			// The type is AirportOrderCompleted, with index and time.
			var request = CreateRequest(RequestType.AirportOrderCompleted);
			request.Data["index"]			= index;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateAirportOrderCollectedEvent(long time)
		{
			// The type is AirportOrderCollected. Only time is sent, not the order index.
			var request = CreateRequest(RequestType.AirportOrderCollected);
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateAirportOrderShuffledEvent(string cost, string reward, int index, long time, int profileId, long shuffleEndTime, long orderEndTime)
		{
			// The shuffled request writes the same seven keys as the started request. Only the
			// RequestType tells them apart.
			var request = CreateRequest(RequestType.AirportOrderShuffled);
			request.Data["cost"]			= cost;
			request.Data["reward"]			= reward;
			request.Data["index"]			= index;
			request.Data["time"]			= time;
			request.Data["profileId"]		= profileId;
			request.Data["shuffleEndTime"]	= shuffleEndTime;
			request.Data["orderEndTime"]	= orderEndTime;
			
			return request;
		}

		public static Request CreateAirportOrderShuffleSpedUpEvent(int index, long time)
		{
			// The type is AirportOrderShuffleSpedUp, with index and time.
			var request = CreateRequest(RequestType.AirportOrderShuffleSpedUp);
			request.Data["index"]			= index;
			request.Data["time"]			= time;
			
			return request;
		}

		public static Request CreateCelebrityVenueRewardCollectedEvent(long objectId, long time)
		{
			// The type is CelebrityVenueRewardCollected, with time and objectId.
			var request = CreateRequest(RequestType.CelebrityVenueRewardCollected);
			request.Data["time"]			= time;
			request.Data["objectId"]		= objectId;
			
			return request;
		}

		public static Request CreateFyberInterstitialAdWatchedEvent()
		{
			// This factory returns CreateRequest's result directly. The request carries no Data
			// entries.
			return CreateRequest(RequestType.FyberInterstitialAdWatched);
		}

		public static Request CreateGdprConsentGiven(bool consentGiven)
		{
			var request = CreateRequest(RequestType.GdprConsentGiven);
			// The bool is written whether consent is true or false, so the key is always present.
			request.Data["consentGiven"]	= consentGiven;

			return request;
		}

		public static Request CreateCollectibleUsed(int profileId, string reason, long time)
		{
			// The type is CollectibleUsed. reason is a free string that is sent unchanged.
			var request = CreateRequest(RequestType.CollectibleUsed);
			request.Data["profileId"]		= profileId;
			request.Data["reason"]			= reason;
			request.Data["time"]			= time;

			return request;
		}

		public static Request CreateBillboardVideoRewardConsumeEvent(long time, string fyberTransactionId, string rewardJson)
		{
			// The type is BillboardVideoRewardConsume. This request and the two below write the
			// same three keys.
			var request = CreateRequest(RequestType.BillboardVideoRewardConsume);
			request.Data["time"]			= time;
			// The transaction id is written even when it is null, unlike the refreshed market
			// request, which omits a null id.
			request.Data["fyberTransactionId"]= fyberTransactionId;
			request.Data["reward"]			= rewardJson;
			
			return request;
		}

		public static Request CreateZeppelinVideoRewardConsumeEvent(long time, string fyberTransactionId, string rewardJson)
		{
			// The type is ZeppelinVideoRewardConsume, with the same payload as the billboard
			// request.
			var request = CreateRequest(RequestType.ZeppelinVideoRewardConsume);
			request.Data["time"]			= time;
			request.Data["fyberTransactionId"]= fyberTransactionId;
			request.Data["reward"]			= rewardJson;
			
			return request;
		}

		public static Request CreateIapMenuVideoRewardConsumeEvent(long time, string fyberTransactionId, string rewardJson)
		{
			// The type is IapVideoRewardConsume. The factory says IapMenu, but the type does not.
			var request = CreateRequest(RequestType.IapVideoRewardConsume);
			request.Data["time"]			= time;
			request.Data["fyberTransactionId"]= fyberTransactionId;
			request.Data["reward"]			= rewardJson;
			
			return request;
		}

		/// <summary>
		/// The reward entry is omitted when rewardJson is null or empty, while reachedEnd and
		/// visitedStore are always sent.
		/// </summary>
		public static Request CreateAppOnBoardRewardConsumeEvent(long time, bool reachedEnd, bool visitedStore, string rewardJson)
		{
			var request = CreateRequest(RequestType.AppOnBoardRewardConsume);
			request.Data["time"]			= time;
			// For example, an empty rewardJson with reachedEnd true writes only time, reachedEnd
			// and visitedStore.
			if (!string.IsNullOrEmpty(rewardJson))
			{
				request.Data["reward"]			= rewardJson;
			}
			request.Data["reachedEnd"]		= reachedEnd;
			request.Data["visitedStore"]	= visitedStore;
			
			return request;
		}

		public static Request CreateVisitSaveGameRequest(string username)
		{
			// The type is GetVisitSaveGame. It looks up another player by username.
			var request = CreateRequest(RequestType.GetVisitSaveGame);
			request.Data["username"]	= username;
			
			return request;
		}

		/// <summary>
		/// The global and local leaderboard requests share the SocialGetLeaderboard type. They
		/// differ only in that the local one adds countryCode.
		/// </summary>
		public static Request CreateGlobalLeaderboardRequest(string leaderboardType)
		{
			var request = CreateRequest(RequestType.SocialGetLeaderboard);
			request.Data["type"]	= leaderboardType;
			
			return request;
		}

		public static Request CreateLocalLeaderboardRequest(string leaderboardType)
		{
			var request = CreateRequest(RequestType.SocialGetLeaderboard);
			request.Data["type"]	= leaderboardType;
			// The country code is read from GameBridge at the moment the request is built, not
			// passed in. A later country change does not alter requests already created.
			request.Data["countryCode"]= GameBridge.CountryCode;
			
			return request;
		}

		/// <summary>
		/// The rank request always includes the current country code, the same way the local
		/// leaderboard request does.
		/// </summary>
		public static Request CreateLeaderboardRankRequest(string leaderboardType)
		{
			var request = CreateRequest(RequestType.SocialGetRank);
			request.Data["type"]	= leaderboardType;
			// The country code is read from GameBridge.CountryCode when the request is built, as
			// the local leaderboard request does.
			request.Data["countryCode"]= GameBridge.CountryCode;
			
			return request;
		}

		public static Request CreateSendFriendRequestRequest(string username)
		{
			// The type is RequestFriend. The target is named by username, as in the remove and
			// like requests.
			var request = CreateRequest(RequestType.RequestFriend);
			request.Data["username"]	= username;
			
			return request;
		}

		public static Request CreateRemoveFriendRequest(string username)
		{
			// The type is RemoveFriend, with username only.
			var request = CreateRequest(RequestType.RemoveFriend);
			request.Data["username"]	= username;
			
			return request;
		}

		public static Request CreateCityLikeRequest(string username)
		{
			// The type is CityLike. The liked city is identified by its owner's username.
			var request = CreateRequest(RequestType.CityLike);
			request.Data["username"]	= username;
			
			return request;
		}

		/// <summary>
		/// isLocal is sent only when true. A false value leaves the key absent instead of sending
		/// false, so the receiver has to treat a missing key as false.
		/// </summary>
		public static Request CreateGetFriendsRequest(bool isLocal)
		{
			var request = CreateRequest(RequestType.GetFriends);
			if (isLocal)
				request.Data["isLocal"]	= true;
			
			return request;
		}

		public static Request CreateGetSaveGameRequest(string uuid)
		{
			var request = CreateRequest(RequestType.GetSaveGame);
			// The type is GetSaveGame. The save is looked up by uuid, not by username as in the
			// visit request.
			request.Data["uuid"]	= uuid;
			
			return request;
		}
	}
}
