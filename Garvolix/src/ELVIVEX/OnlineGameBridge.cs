/*
 * Connects the game's event system to a remote server over a WebSocket. The constructor picks the
 * host and builds a ConnectionManager, which the lifecycle methods, every event handler and every
 * request method go through; Start, Update, ProcessIncomingMessages and Stop drive it.
 * GetSubscriptions maps game events to handlers, and each handler reads named values from the
 * EventData, flattens game objects into ids, parallel lists or JSON strings, and hands a Request
 * from a Request factory method to the connection manager. Request methods store a callback in
 * activeResponseHandlers under the request identifier, some wrapping it to convert the response
 * data first. Three kinds of server-pushed message are routed through passiveResponseHandlers,
 * which Start registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.adjust.sdk;

namespace ELVIVEX
{
	/// <summary>
	/// Extends GameBridge and uses its members activeResponseHandlers, passiveResponseHandlers,
	/// rejectedCount, ServerTimeReceived, BuildType, DeviceModel and OperatingSystem without
	/// declaring them here.
	/// </summary>
	public class OnlineGameBridge : GameBridge
	{
		/// <summary>
		/// Created once in the constructor and never replaced, so the same connection object is
		/// reused across Stop and Start cycles. All outgoing requests and the processing of
		/// incoming messages pass through it.
		/// </summary>
		protected ConnectionManager connectionManager;
		
		/// <summary>
		/// Resolves the host before any connection exists. A BuildType of 2 selects the first
		/// built-in address and any other value the second. A non-empty NanoConfiguration ServerUrl
		/// then replaces whichever was chosen. The socket is only constructed here; the connection
		/// is started later, when Start calls StartConnection.
		/// </summary>
		public OnlineGameBridge()
		{
			// Determine the webserivce address
			string hostAddress = BuildType == 2 ? "wss://dev-server.example/v4" : "wss://prod-server.example/v4";
			// The configuration can point it elsewhere (e.g. at this machine).
			if (!string.IsNullOrEmpty(NanoConfiguration.Instance.ServerUrl)) hostAddress = NanoConfiguration.Instance.ServerUrl;
			WebSocket ws = new WebSocket(hostAddress);
			// The manager receives this bridge as well as the socket.
			connectionManager = new ConnectionManager(this, ws);
		}
		
		/// <summary>
		/// A hard start (soft false) resets rejectedCount before connecting; a soft start keeps the
		/// count and passes the flag on to StartConnection. On every call, hard or soft, the
		/// passive handlers are registered again after the connection is started.
		/// </summary>
		public override void Start(bool soft = false)
		{
			if(!soft) rejectedCount = 0;
			connectionManager.StartConnection(soft);
			InitializeResponses();
		}

        /// <summary>
        /// Rebuilds the table of handlers for server messages that arrive without a matching
        /// request. Clearing it first means repeated Start calls leave exactly these three entries,
        /// instead of adding the same ones on top of earlier registrations.
        /// </summary>
        protected void InitializeResponses()
		{
            passiveResponseHandlers.Clear();
            passiveResponseHandlers.Add(ResponseType.RemoteContractSpeedupReceived, ContractSpedUpRemotely);
            passiveResponseHandlers.Add(ResponseType.MarketOfferBoughtOnlineReceived, MarketOfferBoughtRemotely);
            passiveResponseHandlers.Add(ResponseType.FyberWatched, FyberWatched);
		}
		
		/// <summary>
		/// Marks server time as not received and discards every callback registered for earlier
		/// requests, before the connection is ended. The passive handlers are not cleared here;
		/// they stay in place until the next Start rebuilds them.
		/// </summary>
		public override void Stop()
		{
			ServerTimeReceived = false;
			activeResponseHandlers.Clear();
			connectionManager.EndConnection();
		}

		/// <summary>
		/// The base bridge update runs first, then the connection manager's per-frame update.
		/// </summary>
		public override void Update()
		{
			base.Update();
			connectionManager.Update();
		}
		
		/// <summary>
		/// Delegates entirely to the connection manager's ProcessInQueue; the bridge holds no
		/// incoming queue of its own.
		/// </summary>
		public override void ProcessIncomingMessages()
		{
			connectionManager.ProcessInQueue();
		}
		
		/// <summary>
		/// Adds nothing to the inherited behaviour; all of its work comes from GameBridge.
		/// </summary>
		public override void ResponseReceived(WorkerResponse response)
		{
			base.ResponseReceived(response);
		}
		#region Event handling
		// Saved Game
		protected void ResetSaveGame(EventData data)
		{
            Request request = Request.CreateResetSavegameEvent();

            connectionManager.SendRequest(request);
			connectionManager.Reset();
		}
		
		/// <summary>
		/// The offset from the TimeChangeCheat event is passed to the request unchanged.
		/// </summary>
		protected void TimeChanged(EventData data)
		{
			int offset = data.Get<int>("timeOffset");
            Request request = Request.CreateTimeChangedEvent(offset);           
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The ResourceDictionary is sent as the JSON string produced by its own Encode, not as a
		/// structured value. Triggered by GiveResourcesCheat.
		/// </summary>
		protected void ResourcesGiven(EventData data)
		{
			
			ResourceDictionary toGive = data.Get<ResourceDictionary>("resources");
			JSONEncoder encoder = new JSONEncoder();
			toGive.Encode(encoder);
			string toGiveJson = encoder.GetString();
            Request request = Request.CreateResourcesGivenEvent(toGiveJson);          
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// ClearStorageCheat carries nothing the request needs, so no value is read from the event.
		/// </summary>
		protected void StorageCleared(EventData data)
		{
            Request request = Request.CreateStorageClearedEvent();
			connectionManager.QueueRequest(request);
		}
		
		// Roads
		protected void Expand(EventData data)
		{
			int id = data.Get<int>("profileId");
			bool automatic = data.Get<bool>("automatic");
            Request request = Request.CreateExpandEvent(id, automatic);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read; the StorageLevelUpgraded event is reported as it is.
		/// </summary>
		protected void StorageUpgraded(EventData data)
		{
            Request request = Request.CreateStorageUpgradedEvent();			
			connectionManager.QueueRequest(request);
		}
		
		
		/// <summary>
		/// Flattens added or changed roads into three parallel lists, where index i of roadIds, the
		/// position array and roadNeighbours all describe the same road. For two roads, the
		/// position JSON is an array of two encoded Vector2 entries, roadIds holds both ObjectIds
		/// in that order and roadNeighbours holds both neighbour bytes. Removed roads contribute
		/// only their ids. Both lists are read through Count directly, so the event has to carry
		/// both of them.
		/// </summary>
		protected void RoadsChanged(EventData data)
		{

			List<RoadState> roads = data.Get<List<RoadState>>("addedOrChangedRoads");
			int id = data.Get<int>("profileId");

			// Parse properties
			List<long> roadIds = new List<long>(); 
			List<byte> roadNeighbours = new List<byte>();
			
			// Starting from JSONObject.arr makes all positions serialize together as one JSON
			// array string, which is what the request receives.
			JSONObject pos = JSONObject.arr;
			for(int i = 0; i < roads.Count; i++)
			{
				pos.Add(JSONTemplates.FromVector2(roads[i].PositionOnGrid));
				roadIds.Add(roads[i].ObjectId);
				roadNeighbours.Add(roads[i].Neighbours);
			}
			string posJson = pos.ToString();
			
			// Only ObjectId is taken from each removed road; position and neighbours are not sent
			// for removals.
			List<RoadState> removed = data.Get<List<RoadState>>("removedRoads");
			
			List<long> removedIds = new List<long>(); 
			for(int i = 0; i < removed.Count; i++)
			{
				removedIds.Add(removed[i].ObjectId);
			}
            Request request = Request.CreateRoadsChangedEvent(roadIds, posJson, roadNeighbours, id, removedIds);          
			connectionManager.QueueRequest(request);
		}
		#region Private building handling
		/// <summary>
		/// The position is sent as an encoded Vector2 string, and the generated collectibles and
		/// resident character id go to the request unchanged. The colour table is optional and
		/// becomes a JSON object whose keys are the integer indices turned into strings: an entry
		/// {2: v} gets key "2" mapped to the encoded Vector3 v. When the event has no colours, the
		/// request receives null for them.
		/// </summary>
		protected void BuildingConstructionStarted(EventData data)
		{
			Vector2 position = data.Get<UnityEngine.Vector2>("position");
			int id = data.Get<int>("profileId");
			int rotation = data.Get<int>("rotation");
			long time = data.Get<long>("time");
			long objectId = data.Get<long>("objectId");
			string name = data.Get<string>("name");
			int residentCharacterId = data.Get<int>("residentCharacterId");
			Dictionary<int, int> generatedCollectibles = data.Get<Dictionary<int, int>>("generatedCollectibles");
			// Stays null unless colours are present, so the request can tell "no colours" apart
			// from an empty table.
			string colorsSerializedStr = null;
			Dictionary<int, Vector3> colorS = data.Get<Dictionary<int, Vector3>>("colors");
			if (colorS != null)
			{
				JSONEncoder encoder = new JSONEncoder();
				foreach (var iter in colorS)
				{
					encoder.Add(iter.Key.ToString(), iter.Value);
				}
				colorsSerializedStr = encoder.GetString();
			}
			string posJson = JSONTemplates.FromVector2(position).ToString();

            Request request = Request.CreateBuildingConstructionStartedEvent(id, objectId, posJson, rotation, time,
				name, colorsSerializedStr, generatedCollectibles, residentCharacterId);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Upgrade type and object type are sent as enum member names from Enum.GetName, which
		/// gives null for a value that is not a defined member. Colours are encoded as in
		/// BuildingConstructionStarted, and null is sent when the event has none.
		/// </summary>
		protected void BuildingUpgradeConstructionStarted(EventData data)
		{
			int id = data.Get<int>("profileId");
			long objectId = data.Get<long>("objectId");
			long time = data.Get<long>("time");
			string upgradeType = Enum.GetName(typeof(LevelObjectProfile.LevelObjectUpgrade.UpgradeType), data.
			  	Get<LevelObjectProfile.LevelObjectUpgrade.UpgradeType>("upgradeType"));
			string objectType = Enum.GetName(typeof(LevelObjectProfile.ObjectType), data.
				Get<LevelObjectProfile.ObjectType>("objectType"));
			string colorsSerializedStr = null;
			Dictionary<int, Vector3> colorS = data.Get<Dictionary<int, Vector3>>("colors");
			if (colorS != null)
			{
				JSONEncoder encoder = new JSONEncoder();
				foreach (var iter in colorS)
				{
					encoder.Add(iter.Key.ToString(), iter.Value);
				}
				colorsSerializedStr = encoder.GetString();
			}

            Request request = Request.CreateBuildingUpgradeConstructionStartedEvent(id, objectId, time,
				upgradeType, colorsSerializedStr, objectType);
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// Only the profile id, the object id and the time are sent; unlike the end-of-construction
        /// handler, no building reference is needed.
        /// </summary>
        protected void BuildingConstructionPaid(EventData data)
        {
            int id = data.Get<int>("profileId");
            long time = data.Get<long>("time");
            long objectId = data.Get<long>("objectId");

            Request request = Request.CreateBuildingConstructionPaidEvent(id, objectId, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Shared by the BuildingUpgraded and BuildingFinished subscriptions, so both produce the
        /// same request. The object id is taken from the BuildingController's state, not from a
        /// separate event value. Three collectible dictionaries pass through unchanged.
        /// </summary>
        protected void BuildingConstructionEnded(EventData data)
		{
			BuildingController building = data.Get<BuildingController>("building");
			long objectId = building.State.ObjectId;
			long time = data.Get<long>("time");
			int fromStorage = data.Get<int>("fromStorage");
			Dictionary<int, int> generatedCollectibles = data.Get<Dictionary<int, int>>("generatedCollectibles");
			Dictionary<int, int> generatedCollectiblesPlacement = data.Get<Dictionary<int, int>>("generatedCollectiblesForPlacement");
			Dictionary<int, Dictionary<int, int>> generatedUpgrade = data.Get<Dictionary<int, Dictionary<int, int>>>("generatedUpgrade");
					
			// Buffs default to an empty list, so an event without them sends an empty id list
			// instead of failing in Select. For example, two buffs send their two profile ids in
			// list order.
			List<BusinessBuff> buffs = data.Get<List<BusinessBuff>>("buffs", new List<BusinessBuff>());
			List<int> ids = new List<int>(buffs.Select(x => x.Profile.ProfileId));

            Request request = Request.CreateBuildingConstructionEndedEvent(objectId, time, fromStorage,
				generatedCollectibles, generatedUpgrade, generatedCollectiblesPlacement, ids);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the object id, the time and the object type as its enum member name.
		/// </summary>
		protected void BuildingRewardCollected(EventData data)
		{
			long time = data.Get<long>("time");
			long objectId = data.Get<long>("objectId");
			string objectType = Enum.GetName(typeof(LevelObjectProfile.ObjectType), data.
				Get<LevelObjectProfile.ObjectType>("objectType"));

            Request request = Request.CreateBuildingRewardCollectedEvent(objectId, time, objectType);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Same shape as BuildingRewardCollected: the object id, the time and the object type name,
		/// sent through the construction speedup factory.
		/// </summary>
		protected void BuildingConstructionSpeedup(EventData data)
		{
			long objectId = data.Get<long>("objectId");
			long time = data.Get<long>("time");
			string objectType = Enum.GetName(typeof(LevelObjectProfile.ObjectType), data.
				Get<LevelObjectProfile.ObjectType>("objectType"));

            Request request = Request.CreateBuildingConstructionSpeedupEvent(objectId, time, objectType);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Position and rotation come from the building's state at the moment the handler runs, not
		/// from event values, so they reflect where the building sits after the move.
		/// </summary>
		protected void BuildingMoved(EventData data)
		{
			BuildingController building = data.Get<BuildingController>("building");
			long objectId = building.State.ObjectId; 
			Vector2 position = building.State.PositionOnGrid;
			int rotation = building.State.Rotation;
			string posJson = JSONTemplates.FromVector2(position).ToString();
			
            Request request = Request.CreateBuildingMovedEvent(objectId, posJson, rotation);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The BuildingController is needed only to find the object id; time is the only value read
		/// from the event itself.
		/// </summary>
		protected void BuildingRemoved(EventData data)
		{
			BuildingController building = data.Get<BuildingController>("building");
			long objectId = building.State.ObjectId;
			long time = data.Get<long>("time");

            Request request = Request.CreateBuildingRemovedEvent(objectId, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Same inputs as BuildingRemoved but builds the sold request; the two are subscribed to
		/// different events.
		/// </summary>
		protected void BuildingSold(EventData data)
		{
			BuildingController building = data.Get<BuildingController>("building");
			long objectId = building.State.ObjectId;
			long time = data.Get<long>("time");
            Request request = Request.CreateBuildingSoldEvent(objectId, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Reads a single BusinessBuff under the key "buffs", the same key BuffsRefreshed reads as
		/// a list. The building state supplies the object id.
		/// </summary>
		protected void BuffRenewed(EventData data)
		{
			BusinessBuff buff = data.Get<BusinessBuff>("buffs");
			BuildingState state = data.Get<BuildingState>("buildingState");
			long time = data.Get<long>("time");
            Request request = Request.CreateBuffRenewedEvent(buff.Profile.ProfileId, time, state.ObjectId);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Mirrors BuffRenewed, sending the buff profile id, the time and the building's object id
		/// to the expiry factory.
		/// </summary>
		protected void BuffExpired(EventData data)
		{
			BusinessBuff buff = data.Get<BusinessBuff>("buffs");
			BuildingState state = data.Get<BuildingState>("buildingState");
			long time = data.Get<long>("time");
            Request request = Request.CreateBuffExpiredEvent(buff.Profile.ProfileId, time, state.ObjectId);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the profile ids of all buffs on the building in one request, in list order; an
		/// empty buff list gives an empty id list.
		/// </summary>
		protected void BuffsRefreshed(EventData data)
		{
			List<BusinessBuff> buffs = data.Get<List<BusinessBuff>>("buffs");
			BuildingState state = data.Get<BuildingState>("buildingState");
			long time = data.Get<long>("time");
			List<int> ids = new List<int>(buffs.Select(x => x.Profile.ProfileId));
            Request request = Request.CreateBuffsRefreshedEvent(ids, time, state.ObjectId);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The factory takes slot before time, which differs from the order in which the values are
		/// read here. The uniqueId from the event is passed along unchanged.
		/// </summary>
		protected void ContractStarted(EventData data)
		{
			long objectId = data.Get<long>("objectId");
			int profileId = data.Get<int>("profileId");
			long time = data.Get<long>("time");
			int slot = data.Get<int>("slot");
			string uniqueId = data.Get<string>("uniqueId");
            Request request = Request.CreateContractStartedEvent(objectId, profileId, slot, time, uniqueId);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// A contract is identified by the object id plus the slot; the factory takes slot before
		/// time.
		/// </summary>
		protected void ContractSpeedup(EventData data)
		{
			long objectId = data.Get<long>("objectId");
			long time = data.Get<long>("time");
			int slot = data.Get<int>("slot");
			
            Request request = Request.CreateContractSpeedupEvent(objectId, slot, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Uses the same object, slot and time identification as ContractSpeedup, with the slot
		/// collection factory.
		/// </summary>
		protected void ContractSlotCollected(EventData data)
		{
			long objectId = data.Get<long>("objectId");
			int slot = data.Get<int>("slot");
			long time = data.Get<long>("time");
			
            Request request = Request.CreateContractSlotCollectedEvent(objectId, slot, time);			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// Reads slot as a long, whereas the other contract handlers read it as an int, and sends
        /// no time.
        /// </summary>
        protected void ContractLeftoversCollected(EventData data)
        {
            long objectId = data.Get<long>("objectId");
            long slot = data.Get<long>("slot");

            Request request = Request.CreateContractLeftoversCollectedEvent(objectId, slot);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Sends the object id, slot and time to the finished factory in that order.
        /// </summary>
        protected void ContractFinished(EventData data)
		{
			long objectId = data.Get<long>("objectId");
			long time = data.Get<long>("time");
			int slot = data.Get<int>("slot");			
            Request request = Request.CreateContractFinishedEvent(objectId, slot, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the object id is sent; no slot index is part of this request.
		/// </summary>
		protected void ContractSlotUnlocked(EventData data)
		{
			long objectId = data.Get<long>("objectId");
            Request request = Request.CreateContractSlotUnlockedEvent(objectId);			
			connectionManager.QueueRequest(request);
		}
		#endregion
		
		/// <summary>
		/// CharacterLook encodes itself, and the request carries the resulting JSON string.
		/// </summary>
		protected void AvatarLookChanged(EventData data)
		{
			CharacterLook look = data.Get<CharacterLook>("look");
			JSONEncoder encoder = new JSONEncoder();
			look.Encode(encoder);
			string lookJson = encoder.GetString();
			
            Request request = Request.CreateAvatarLookChangedEvent(lookJson);
			
			connectionManager.QueueRequest(request);
		}

		/// <summary>
		/// The new name goes to the request exactly as the event holds it.
		/// </summary>
		protected void CityNameChanged(EventData data)
		{
			string name = data.Get<string>("name");
			Request request = Request.CreateCityNameChangedEvent(name);
			connectionManager.QueueRequest(request);
		}

		/// <summary>
		/// Both inputs are optional. A null clothes list sends an empty id list, and a null outfit
		/// sends 0 as the outfit id. Three clothes items send their three profile ids in list
		/// order.
		/// </summary>
		protected void AvatarClothesBought(EventData data)
		{
			List<ClothesProfile> clothes = data.Get<List<ClothesProfile>>("clothes");
			OutfitProfile outfit = data.Get<OutfitProfile>("outfit");
			
			List<int> ids = new List<int>();
			
			if(clothes != null) {
				foreach(ClothesProfile clothe in clothes)
					ids.Add(clothe.ProfileId);
			}
			
			int oId = 0;
			if(outfit != null) oId = outfit.ProfileId;
			
            Request request = Request.CreateAvatarClothesBoughtEvent(ids, oId);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The amount is read under the key "tax" and sent with the time.
		/// </summary>
		protected void TouristTaxGenerated(EventData data)
		{
			int amount = data.Get<int>("tax");
			long time = data.Get<long>("time");
			Request request = Request.CreateTouristTaxGeneratedEvent(amount, time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the collection time is sent.
		/// </summary>
		protected void TouristsTaxCollected(EventData data)
		{
			long time = data.Get<long>("time");
			Request request = Request.CreateTouristsTaxCollectedEvent(time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the collection time is sent, as for the tourist tax.
		/// </summary>
		protected void ResidentsTaxCollected(EventData data)
		{
			long time = data.Get<long>("time");
			Request request = Request.CreateResidentsTaxCollectedEvent(time);
			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// Cost and reward are each encoded with a fresh JSONEncoder, so the two JSON strings stay
        /// separate. The destination comes from the order object; index, the gold and token order
        /// counters and the profile id come from the event.
        /// </summary>
        protected void PortOrderStarted(EventData data)
        {
            PortOrderData order = data.Get<PortOrderData>("order");
            long time = data.Get<long>("time");
            int toGold = data.Get<int>("ordersToGold");
            int toToken = data.Get<int>("ordersToToken");
            int index = data.Get<int>("index");
            int id = data.Get<int>("profileId");

            JSONEncoder encoder = new JSONEncoder();
            order.Cost.Encode(encoder);
            string costJson = encoder.GetString();

            JSONEncoder encoder2 = new JSONEncoder();
            order.Reward.Encode(encoder2);
            string rewardJson = encoder2.GetString();

            Request request = Request.CreatePortOrderStartedEvent(costJson, rewardJson,
				order.Destination, time, index, toGold, toToken, id);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Here the destination is read from the event as a string, not from an order object.
        /// </summary>
        protected void PortOrderCompleted(EventData data)
        {
            long time = data.Get<long>("time");
            int index = data.Get<int>("index");
            string destination = data.Get<string>("destination");

            Request request = Request.CreatePortOrderCompletedEvent(index, destination, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Private, unlike most handlers; it can still serve as a subscription callback because
        /// GetSubscriptions is in the same class. No values are read from the event.
        /// </summary>
        private void PortOrderCollected(EventData data)
        {
            Request request = Request.CreatePortOrderCollectedEvent();
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Sends oldDestination from the event next to the order's Destination and ShuffleEndTime.
        /// Cost and reward are encoded into separate JSON strings, and the counters and profile id
        /// come from the event.
        /// </summary>
        private void PortOrderShuffled(EventData data)
        {
            PortOrderData order = data.Get<PortOrderData>("order");
            int index = data.Get<int>("index");
            string oldDestination = data.Get<string>("oldDestination");
            int toGold = data.Get<int>("ordersToGold");
            int toToken = data.Get<int>("ordersToToken");
            int id = data.Get<int>("profileId");

            JSONEncoder encoder = new JSONEncoder();
            order.Cost.Encode(encoder);
            string costJson = encoder.GetString();

            JSONEncoder encoder2 = new JSONEncoder();
            order.Reward.Encode(encoder2);
            string rewardJson = encoder2.GetString();

            Request request = Request.CreatePortOrderShuffleEvent(order.ShuffleEndTime, oldDestination, 
                order.Destination, index, toGold, toToken, costJson, rewardJson, id);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// The destination is taken from the order object stored in the event, not from a string
        /// value.
        /// </summary>
        private void PortOrderShuffleSpedUp(EventData data)
        {
            long time = data.Get<long>("time");
            int index = data.Get<int>("index");
            string destination = data.Get<PortOrderData>("order").Destination;

            Request request = Request.CreatePortOrderShuffleSpeedupEvent(time, index, destination);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Only the start time is sent.
        /// </summary>
        private void TrainStationConstructionStart(EventData data)
        {
            long time = data.Get<long>("time");

            Request request = Request.CreateTrainStationConstructionStartEvent(time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Wired to TrainStationConstructionSpeedup in GetSubscriptions; sends the profile id and
        /// the time.
        /// </summary>
        private void TrainStationonstructionSpeedup(EventData data)
        {
            long time = data.Get<long>("time");
            int id = data.Get<int>("profileId");

            Request request = Request.CreateTrainStationConstructionSpeedupEvent(id, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Public, and subscribed to TrainStationConstructionFinished; it builds the
        /// construction-open request from the profile id and time.
        /// </summary>
        public void TrainStationPortConstructionOpen(EventData data)
        {
            long time = data.Get<long>("time");
            int id = data.Get<int>("profileId");

            Request request = Request.CreateTrainStationConstructionOpenEvent(id, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Splits the steps into two parallel lists, the collectible id and the required amount at
        /// the same index. For example, steps (5, 10) and (7, 3) send resources [5, 7] and amounts
        /// [10, 3]. The city name and time go along unchanged.
        /// </summary>
        protected void TrainOrderStarted(EventData data)
        {
            List<TrainStep> steps = data.Get<List<TrainStep>>("steps");
            long time = data.Get<long>("time");
            int id = data.Get<int>("profileId");
            string city = data.Get<string>("city");

            List<int> resources = new List<int>(), amounts = new List<int>();
            
            foreach (TrainStep step in steps)
            {
                resources.Add(step.Collectible);
                amounts.Add(step.Requirement);
            }
            Request request = Request.CreateTrainOrderStartedEvent(resources, amounts, id, city, time);
            connectionManager.QueueRequest(request);
        }


        /// <summary>
        /// Reports only the first collectible of each step's reward. TryGetValue leaves amount at 0
        /// when that id is not in Collectibles, so the step still adds an entry and both lists keep
        /// the same length. A reward of {4: 20} adds 4 to resources and 20 to amounts.
        /// </summary>
        protected void TrainOrderRewardGenerated(EventData data)
        {
            List<TrainStep> steps = data.Get<List<TrainStep>>("steps");
            long time = data.Get<long>("time");
            int id = data.Get<int>("profileId");

            List<int> resources = new List<int>(), amounts = new List<int>();

            foreach (TrainStep step in steps)
            {
                resources.Add(step.Reward.GetFirstCollectible());
                int amount;
                step.Reward.Collectibles.TryGetValue(step.Reward.GetFirstCollectible(), out amount);
                amounts.Add(amount);
            }
            Request request = Request.CreateTrainOrderRewardGeneratedEvent(resources, amounts, id, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// The step index is read under the key "step", not "index".
        /// </summary>
        protected void TrainOrderStepPacked(EventData data)
        {
            long time = data.Get<long>("time");
            int index = data.Get<int>("step");
            int id = data.Get<int>("profileId");

            Request request = Request.CreateTrainOrderStepPackedEvent(id, index, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Reads the same step, profile and time values as TrainOrderStepPacked for the collection
        /// request.
        /// </summary>
        protected void TrainOrderStepCollected(EventData data)
        {
            long time = data.Get<long>("time");
            int index = data.Get<int>("step");
            int id = data.Get<int>("profileId");

            Request request = Request.CreateTrainOrderStepCollectedEvent(id, index, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Public; sends the profile id and the time.
        /// </summary>
        public void TrainOrderSpeedup(EventData data)
        {
            long time = data.Get<long>("time");
            int id = data.Get<int>("profileId");

            Request request = Request.CreateTrainOrderSpeedupEvent(id, time);
            connectionManager.QueueRequest(request);
        }
        
		/// <summary>
		/// Quest unlocks carry a time, whereas start, skip, step skip and finish send only the
		/// profile id.
		/// </summary>
		protected void QuestUnlocked(EventData data)
		{
			int id = data.Get<int>("profileId");
			long time = data.Get<long>("time");
			
			Request request = Request.CreateQuestUnlockedEvent(id, time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the profile id is sent.
		/// </summary>
		protected void QuestStarted(EventData data)
		{
			
			int id = data.Get<int>("profileId");
			
			Request request = Request.CreateQuestStartedEvent(id);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the profile id is sent.
		/// </summary>
		protected void QuestSkipped(EventData data)
		{
			int id = data.Get<int>("profileId");
			
			Request request = Request.CreateQuestSkippedEvent(id);
			
			connectionManager.QueueRequest(request);
		}

		/// <summary>
		/// Only the profile id is sent; it is subscribed to QuestStepSkipped.
		/// </summary>
		protected void QuestStepSkipped(EventData data)
		{
			int id = data.Get<int>("profileId");
			
			Request request = Request.CreateQuestStepSkippedEvent(id);
			
			connectionManager.QueueRequest(request);
		}
		
	
		/// <summary>
		/// Timed quests report abandonment with the profile id and time.
		/// </summary>
		protected void QuestTimedAbandoned(EventData data)
		{
			
			int id = data.Get<int>("profileId");
			long time = data.Get<long>("time");
			
			Request request = Request.CreateQuestTimedAbandonedEvent(id, time);
			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// Renewal of a timed quest is reported the same way as abandonment, with the profile id
        /// and time.
        /// </summary>
        protected void QuestTimedRenewed(EventData data)
        {

            int id = data.Get<int>("profileId");
            long time = data.Get<long>("time");

            Request request = Request.CreateQuestTimedRenewedEvent(id, time);

            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Only the profile id is sent.
        /// </summary>
        protected void QuestFinished(EventData data)
		{
			int id = data.Get<int>("profileId");
			
			Request request = Request.CreateQuestFinishedEvent(id);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The linked building's type is sent as its enum member name, along with the quest profile
		/// id and the object id.
		/// </summary>
		protected void QuestBuildingLinked(EventData data)
		{
			int id = data.Get<int>("profileId");
			long objectId = data.Get<long>("objectId");
			string objectType = Enum.GetName(typeof(LevelObjectProfile.ObjectType), data.
				Get<LevelObjectProfile.ObjectType>("objectType"));

            Request request = Request.CreateQuestBuildingLinkedEvent(id, objectId, objectType);
			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// Sends the generated reward dictionary together with the level it was generated for.
        /// </summary>
        protected void LevelUpRewardGenerated(EventData data)
        {
            Dictionary<int, int> collectibles = data.Get<Dictionary<int, int>>("collectibles");
            int level = data.Get<int>("level");
            Request request = Request.CreateLevelUpRewardGeneratedEvent(collectibles, level);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// No values are read from the event.
        /// </summary>
        protected void LevelUpRewardCollected(EventData data)
        {
            Request request = Request.CreateLevelUpRewardCollectedEvent();
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// The missing resources are sent as JSON from ResourceDictionary.Encode, together with the
        /// purpose string read from the event.
        /// </summary>
        protected void MissingResourcesBought(EventData data)
		{
			ResourceDictionary missing = data.Get<ResourceDictionary>("missing");
			string purpose = data.Get<string>("purpose");
			JSONEncoder encoder = new JSONEncoder();
			missing.Encode(encoder);
			string missingJson = encoder.GetString();
            Request request = Request.CreateMissingResourcesBoughtEvent(missingJson, purpose);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the achievement profile id is sent.
		/// </summary>
		protected void AchievementCollected(EventData data)
		{
			int id = data.Get<int>("profileId");
            Request request = Request.CreateAchievementCollectedEvent(id);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the tutorial name is sent.
		/// </summary>
		protected void TutorialStarted(EventData data)
		{
			string name = data.Get<string>("name");
            Request request = Request.CreateTutorialStartedEvent(name);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The factory takes checkpointId between name and description, which is not the order in
		/// which they are read.
		/// </summary>
		protected void TutorialCheckpointReached(EventData data)
		{
			string name = data.Get<string>("name");
			string description = data.Get<string>("description");
			int checkpointId = data.Get<int>("checkpointId");
			
            Request request = Request.CreateTutorialCheckpointReachedEvent(name, checkpointId, description);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void TutorialFinished(EventData data)
		{
			Request request = Request.CreateTutorialFinishedEvent();
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The demand tweet is sent whole, as JSON, whereas the completed and collected handlers
		/// refer to tweets only by TweetId.
		/// </summary>
		protected void TweetDemandReceived(EventData data)
		{
			BaseTweet demandTweet = data.Get<BaseTweet>("demandTweet");
			long time = data.Get<long>("time");
			
			JSONEncoder encoder = new JSONEncoder();
			demandTweet.Encode(encoder);
			string demandTweetJson = encoder.GetString();
			
            Request request = Request.CreateTweetDemandReceivedEvent(demandTweetJson, time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Identifies the demand by its TweetId and sends the response tweet whole, as JSON.
		/// </summary>
		protected void TweetDemandCompleted(EventData data)
		{
			BaseTweet demandTweet = data.Get<BaseTweet>("demandTweet");
			BaseTweet responseTweet = data.Get<BaseTweet>("responseTweet");
			long time = data.Get<long>("time");
			
			JSONEncoder encoder = new JSONEncoder();
			responseTweet.Encode(encoder);
			string responseTweetJson = encoder.GetString();
		
            Request request = Request.CreateTweetDemandCompletedEvent(demandTweet.TweetId, responseTweetJson, time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the response tweet's TweetId and the time are sent.
		/// </summary>
		protected void TweetDemandCollected(EventData data)
		{
			BaseTweet responseTweet = data.Get<BaseTweet>("responseTweet");
			long time = data.Get<long>("time");
			
            Request request = Request.CreateTweetDemandCollectedEvent(responseTweet.TweetId, time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Flattens buildings grouped by upgradeable type into three parallel lists with one entry
		/// per building: its type, its object id and its per-id upgrade cost table. For example,
		/// two buildings of one type and one of another give three entries, with the first type
		/// repeated twice in objecTypes. Each outer cost dictionary is newly built, but the inner
		/// dictionaries it holds are the same objects as in GeneratedUpgradeCosts.
		/// </summary>
		protected void UpgradeablesAdded(EventData data)
		{
			Dictionary<LevelState.UpgradeableType, List<ResidentialBuildingState>> buildings 
                    = data.Get<Dictionary<LevelState.UpgradeableType, List<ResidentialBuildingState>>>("buildings");
			
			List<int> objecTypes = new List<int>();
			List<long> objectIds = new List<long>();
			List<Dictionary<int, Dictionary<int, int>>> costs = new List<Dictionary<int, Dictionary<int, int>>>();
			
			foreach(KeyValuePair<LevelState.UpgradeableType, List<ResidentialBuildingState>> entry in buildings)
			{
				for(int i = 0; i < entry.Value.Count; i++)
				{
					// Casting the key to int sends the enum's numeric value, not its name as
					// several other handlers do.
					objecTypes.Add((int)entry.Key); 
					objectIds.Add(entry.Value[i].ObjectId); 
					Dictionary <int, Dictionary<int, int>> costDict = new Dictionary<int, Dictionary<int, int>>();
					foreach(KeyValuePair<int, Dictionary<int, int>> cost in entry.Value[i].GeneratedUpgradeCosts.ResourcesPerId)
					{
						costDict.Add(cost.Key, cost.Value);
					}
					costs.Add(costDict);
				}
			}
			
            Request request = Request.CreateUpgradeablesAddedEvent(objecTypes, objectIds, costs);			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// Only the collection time is sent.
        /// </summary>
        protected void DailyRewardCollected(EventData data)
        {
            long time = data.Get<long>("time");

            Request request = Request.CreateDailyRewardCollectedEvent(time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Sends one collectible dictionary per daily reward, in list order, with no conversion.
        /// </summary>
        protected void DailyRewardsGenerated(EventData data)
        {
            List<Dictionary<int, int>> rewards = data.Get<List<Dictionary<int, int>>>("collectibles");
            Request request = Request.CreateDailyRewardsGeneratedEvent(rewards);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// The feature goes to the request as its ToString name, with the new lock status.
        /// </summary>
        protected void FeatureLockChanged(EventData data)
		{
			Feature feature = data.Get<Feature>("feature");
			bool status = data.Get<bool>("status");
		
            Request request = Request.CreateFeatureLockChangedEvent(feature.ToString(), status);
			connectionManager.QueueRequest(request);
		}
		#region In-App
		/// <summary>
		/// Only the bought cash package's profile id is sent.
		/// </summary>
		protected void CashBought(EventData data)
		{
			int id = data.Get<int>("profileId");
			
            Request request = Request.CreateCashBoughtEvent(id);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Start, success and fail all send the product id and the time. Only success adds a
		/// transaction id, and only fail adds a failure reason and whether the transaction was
		/// finished.
		/// </summary>
		protected void InAppStarted(EventData data)
		{
			string productId = data.Get<string>("productId");
			long time = data.Get<long>("time");
			
            Request request = Request.CreateInAppStartedEvent(productId, time);
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// The transaction id is sent between the product id and the time.
        /// </summary>
        protected void InAppSuccess(EventData data)
		{
			string productId = data.Get<string>("productId");
            string transactionId = data.Get<string>("transactionId");
			long time = data.Get<long>("time");
			
            Request request = Request.CreateInAppSuccessEvent(productId, transactionId, time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The factory takes the failure reason before the time, with the transactionFinished flag
		/// last.
		/// </summary>
		protected void InAppFail(EventData data)
		{
			string productId = data.Get<string>("productId");
			long time = data.Get<long>("time");
			string failureReason = data.Get<string>("failureReason");
			bool transactionFinished = data.Get<bool>("transactionFinished");
			
            Request request = Request.CreateInAppFailEvent(productId, failureReason, time, transactionFinished);
			connectionManager.QueueRequest(request);
		}
		#endregion
		
		/// <summary>
		/// Only the sampling time is sent.
		/// </summary>
		protected void PopulationSampled(EventData data)
		{
			long time = data.Get<long>("time");
		
            Request request = Request.CreatePopulationSampledEvent(time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the time is sent.
		/// </summary>
		protected void IntroAnimationStarted(EventData data)
		{
			long time = data.Get<long>("time");
			
            Request request = Request.CreateIntroAnimationStartedEvent(time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the player's id and the list of friend ids exactly as read from the event.
		/// </summary>
		protected void FacebookConnected(EventData data)
		{
			string facebookId = data.Get<string>("facebookId");
			List<string> facebookFriendsIds = data.Get<List<string>>("friendFacebookIds");
			
            Request request = Request.CreateFacebookConnectedEvent(facebookId, facebookFriendsIds);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the friend id list is sent.
		/// </summary>
		protected void FacebookInvite(EventData data)
		{
			List<string> facebookFriendsIds = data.Get<List<string>>("friendFacebookIds");
			
            Request request = Request.CreateFacebookInviteEvent(facebookFriendsIds);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void FacebookInviteRewardCollected(EventData data)
		{
            Request request = Request.CreateFacebookInviteRewardCollectedEvent();			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the building's upgrade cost table as the building state holds it when the handler
		/// runs, as a nested dictionary rather than as JSON.
		/// </summary>
		protected void ResidentialCostShuffled(EventData data)
		{
			ResidentialBuildingState building = data.Get<ResidentialBuildingState>("buildingState");
			long time = data.Get<long>("time");
			
            Request request = Request.CreateResidentialCostShuffledEvent(building.ObjectId, building.GeneratedUpgradeCosts.ResourcesPerId, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the object id and the time.
		/// </summary>
		protected void ResidentialCostShuffleSpedUp(EventData data)
		{
			long time = data.Get<long>("time");
			long objectId = data.Get<long>("objectId");
			
            Request request = Request.CreateResidentialCostShuffleSpedUpEvent(objectId, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Uses the same factory as SendCityLike, passing the other city's name read under "name".
		/// </summary>
		protected void CityLiked(EventData data)
		{
			string otherCityName = data.Get<string>("name");
            Request request = Request.CreateCityLikeRequest(otherCityName);			
			connectionManager.QueueRequest(request);
		}
		#region Market
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void MarketBuySlotBought(EventData data)
		{
            Request request = Request.CreateMarketBuySlotBoughtEvent();			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void MarketSellSlotBought(EventData data)
		{
            Request request = Request.CreateMarketSellSlotBoughtEvent();			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Flattens offers into three parallel lists: UniqueID, first collectible id, and that
		/// collectible's amount. The amount is read through the dictionary indexer, so the first
		/// collectible has to be present in Collectibles. Offers of {3: 15} and {8: 2} send both
		/// ids in order, resources [3, 8] and amounts [15, 2]. Modifiers pass through unchanged,
		/// next to the time, the sped-up flag and the fyberTransactionId.
		/// </summary>
		protected void MarketRefreshed(EventData data)
		{
			
			List<IMarketOffer> offers = data.Get<List<IMarketOffer>>("offers");
			
			List<float> modifiers = data.Get<List<float>>("modifiers");
			
			long time = data.Get<long>("time");
			
			string fyberId = data.Get<string>("fyberTransactionId");
			bool isSpedUp = data.Get<bool>("isSpedUp");

            List<string> uniqueIds = new List<string>();
            List<int> resources = new List<int> ();
			List<int> amounts = new List<int>();
            foreach (var offer in offers)
            {
                int resourceId = offer.Resource.GetFirstCollectible();
                uniqueIds.Add(offer.UniqueID);
                resources.Add(resourceId);
                amounts.Add(offer.Resource.Collectibles[resourceId]);
            }
			
            Request request = Request.CreateMarketRefreshedEvent(uniqueIds, resources, amounts, modifiers, time, isSpedUp, fyberId);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The offer is identified only by its UniqueID.
		/// </summary>
		protected void MarketOfferBought(EventData data)
		{
			IMarketOffer offer = data.Get<IMarketOffer>("offer");
            Request request = Request.CreateMarketOfferBoughtEvent(offer.UniqueID);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the offer's unique id and the name read under the key "username".
		/// </summary>
		protected void MarketOfferBoughtOnline(EventData data)
		{
			string id = data.Get<string>("uniqueId");
			string name = data.Get<string>("username");
			
            Request request = Request.CreateMarketOfferBoughtOnlineEvent(id, name);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the offer's UniqueID and the time to the quick-sale factory.
		/// </summary>
		protected void MarketOfferQuickSell(EventData data)
		{
			IMarketOffer offer = data.Get<IMarketOffer>("offer");
			long time = data.Get<long>("time");
			
            Request request = Request.CreateMarketOfferQuickSaleEvent(offer.UniqueID, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the offer's UniqueID and the time.
		/// </summary>
		protected void MarketOfferCollected(EventData data)
		{
			IMarketOffer offer = data.Get<IMarketOffer>("offer");
			long time = data.Get<long>("time");

            Request request = Request.CreateMarketOfferCollectedEvent(offer.UniqueID, time);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Describes the offer by its first collectible and that collectible's amount, the cash
		/// cost, duration, slot, unique id, time and modifier. No other collectibles in the offer's
		/// resource are sent.
		/// </summary>
		protected void MarketOfferSetForSale(EventData data)
		{
			IMarketOffer offer = data.Get<IMarketOffer>("offer");
			float modifier = data.Get<float>("modifier");
			long time = data.Get<long>("time");
			int slot = data.Get<int>("slot");
			long duration = data.Get<long>("duration");
			
			int resource = offer.Resource.GetFirstCollectible();
			int resourceAmount = offer.Resource.Collectibles[resource];
			int cost = offer.Cost.Cash;
			string uniqueId = offer.UniqueID;
            Request request = Request.CreateMarketOfferSetForSaleEvent(resource, resourceAmount, cost, duration, slot, uniqueId, time, modifier);			
			connectionManager.QueueRequest(request);
		}

		#endregion
		
		/// <summary>
		/// Sends the time and the object id, in that order.
		/// </summary>
		protected void DailyTouristsCollected(EventData data)
		{
			long time = data.Get<long>("time");
            long objectId = data.Get<long>("objectId");
            Request request = Request.CreateDailyTouristsCollectedEvent(time, objectId);			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Attribution fields from the Adjust SDK stay null when getAttribution returns none. The
		/// value from getAdid is sent whether or not attribution exists. DeviceModel and
		/// OperatingSystem come from the base bridge.
		/// </summary>
		protected void GameStarted(EventData data)
		{
			long time = data.Get<long>("time");

			string campaign = null;
			string adgroup = null;
			string creative = null;
			string network = null;
            AdjustAttribution attribution = Adjust.getAttribution();
            if (attribution != null)
			{				
				campaign = attribution.campaign;
				adgroup = attribution.adgroup;
				creative = attribution.creative;
				network = attribution.network;
			}

			var adid = Adjust.getAdid ();
			Request request = Request.CreateGameStartedEvent(time, DeviceModel, OperatingSystem,
				adid, campaign, adgroup, creative, network);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the end time is sent.
		/// </summary>
		protected void GameEnded(EventData data)
		{
			long time = data.Get<long>("time");
			Request request = Request.CreateGameEndedEvent(time);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void FacebookConnectRewardCollected(EventData data)
		{
			Request request = Request.CreateFacebookConnectRewardCollectedEvent();			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void PlayerVisited(EventData data)
		{
			Request request = Request.CreatePlayerVisitedEvent();			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void CityHallVisited(EventData data)
		{
			Request request = Request.CreateCityHallVisitedEvent();			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The offer type is sent by its ToString name, with the time, the profile id and the list
		/// of reward building ids.
		/// </summary>
		protected void FlowOfferStarted(EventData data)
		{
			long time = data.Get<long>("time");
			int profileId = data.Get<int>("profileId");
			FlowOfferType type = data.Get<FlowOfferType>("type");
			List<int> rewardBuildings = data.Get<List<int>>("rewardBuildings");
			Request request = Request.CreateFlowOfferStartedEvent(type.ToString(), time, profileId, rewardBuildings);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the offer type name and the time.
		/// </summary>
		protected void FlowOfferSessionStarted(EventData data)
		{
		    long time = data.Get<long>("time");
			FlowOfferType type = data.Get<FlowOfferType>("type");
			Request request = Request.CreateFlowOfferSessionStartedEvent(type.ToString(), time);
			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// The nested cost and reward collectible dictionaries pass through to the request
        /// unchanged.
        /// </summary>
        protected void CityEventStarted(EventData data)
        {
            long time = data.Get<long>("time");
            int profileId = data.Get<int>("profileId");
            Dictionary<int, Dictionary<int, int>> costCollectibles = data.Get<Dictionary<int, Dictionary<int, int>>>("costCollectibles");
            Dictionary<int, Dictionary<int, int>> rewardCollectibles = data.Get<Dictionary<int, Dictionary<int, int>>>("rewardCollectibles");

            Request request = Request.CreateCityEventStartedEvent(profileId, time, costCollectibles, rewardCollectibles);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Subscribed to CityEventFinished; sends the profile id and the branch.
        /// </summary>
        protected void CityEventCompleted(EventData data)
        {
            int profileId = data.Get<int>("profileId");
            int branch = data.Get<int>("branch");
            Request request = Request.CreateCityEventCompletedEvent(profileId, branch);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Only the profile id is sent.
        /// </summary>
        protected void CityEventCollected(EventData data)
        {
            int profileId = data.Get<int>("profileId");
            Request request = Request.CreateCityEventCollectedEvent(profileId);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Subscribed to CityEventCanceled; sends the profile id and the time.
        /// </summary>
        protected void CityEventTimeout(EventData data)
        {
            int profileId = data.Get<int>("profileId");
            long time = data.Get<long>("time");
            Request request = Request.CreateCityEventTimeoutEvent(profileId, time);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Only the bundle version string is sent.
        /// </summary>
        protected void RateRewardCollected(EventData data)
        {
            string bundleVersion = data.Get<string>("bundleVersion");
            Request request = Request.CreateRateRewardCollectedEvent(bundleVersion);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Reports a speedup sent to another player: the object id, the name read under "name", the
        /// time, the uniqueId and the collectibles dictionary.
        /// </summary>
        protected void RemoteContractSpeedupSent(EventData data)
        {
            long time = data.Get<long>("time");
            string username = data.Get<string>("name");
            long objectId = data.Get<long>("objectId");
            string uniqueId = data.Get<string>("uniqueId");
            Dictionary<int, int> collectibles = data.Get<Dictionary<int, int>>("collectibles");

            Request request = Request.CreateRemoteContractSpeedupSent(objectId, username, time, uniqueId, collectibles);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// The SpeedupType is passed to the factory as the enum value itself, not converted to a
        /// string.
        /// </summary>
        protected void FreeSpeedupsChanged(EventData data)
        {
            SpeedupType type = data.Get<SpeedupType>("type");
            int amount = data.Get<int>("amount");
            Request request = Request.CreateFreeSpeedupChanged(type, amount);
            connectionManager.QueueRequest(request);
        }
        
		/// <summary>
		/// The menu type is sent by its ToString name.
		/// </summary>
		protected void InAppMenuOpened(EventData data)
		{
			InAppType type = data.Get<InAppType>("type");
			Request request = Request.CreateInAppMenuOpenedEvent(type.ToString());
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the object id and the time.
		/// </summary>
		protected void PeriodicRewardCollected(EventData data) {
			long time = data.Get<long>("time");
			long objectId = data.Get<long>("objectId");
			Request request = Request.CreatePeriodicRewardCollectedEvent(objectId, time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the object id, profile id, time and removedId, in the factory's order.
		/// </summary>
		protected void MoodletAdded(EventData data) {
			long time = data.Get<long>("time");
			long objectId = data.Get<long>("objectId");
			int profileId = data.Get<int>("profileId");
			long removedId = data.Get<long>("removedId");
			
			Request request = Request.CreateMoodletAddedEvent(objectId, profileId, time, removedId);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The factory takes collectibles before randomFactor, the reverse of the order in which
		/// they are read.
		/// </summary>
		protected void MoodletSatisfied(EventData data) {

			long objectId = data.Get<long>("objectId");
			int randomFactor = data.Get<int>("randomFactor");
			Dictionary<int, int> collectibles = data.Get<Dictionary<int, int>>("collectibles");
			
			Request request = Request.CreateMoodletSatisfiedEvent(objectId, collectibles, randomFactor);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the object id is sent.
		/// </summary>
		protected void MoodletRewardCollected(EventData data) {

			long id = data.Get<long>("objectId");
			Request request = Request.CreateMoodletRewardCollectedEvent(id);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// The transaction id is read under the key "transId".
		/// </summary>
		protected void FyberGemsRewardConsumed(EventData data)
		{
			string transactionId = data.Get<string>("transId");
			Request request = Request.CreateFyberGemsRewardConsumedEvent(transactionId);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the time is sent.
		/// </summary>
		protected void DailyInAppRewardCollected(EventData data)
		{
			long time = data.Get<long>("time");
			Request request = Request.CreateDailyInAppRewardCollectedEvent(time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the time is sent.
		/// </summary>
		protected void AirportConstructionFinished(EventData data) 
		{
			long time = data.Get<long>("time");
			Request request = Request.CreateAirportConstructionFinishedEvent(time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Like PortOrderStarted, it encodes cost and reward into separate JSON strings. It also
		/// sends the order's shuffle end and order end times.
		/// </summary>
		protected void AirportOrderStarted(EventData data)
		{
			AirportOrderData order = data.Get<AirportOrderData>("order");
            long time = data.Get<long>("time");
            int index = data.Get<int>("index");
            int id = data.Get<int>("profileId");

            JSONEncoder encoder = new JSONEncoder();
            order.Cost.Encode(encoder);
            string costJson = encoder.GetString();

            JSONEncoder encoder2 = new JSONEncoder();
            order.Reward.Encode(encoder2);
            string rewardJson = encoder2.GetString();

			long shuffleEnd = order.ShuffleEndTime;
			long orderEnd = order.OrderEndTime;

			Request request = Request.CreateAirportOrderStartedEvent(costJson, rewardJson, time, index, id, shuffleEnd, orderEnd);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the order index and the time.
		/// </summary>
		protected void AirportOrderCompleted(EventData data)
		{
			long time = data.Get<long>("time");
            int index = data.Get<int>("index");
			Request request = Request.CreateAirportOrderCompletedEvent(index, time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Only the time is sent.
		/// </summary>
		protected void AirportOrderCollected(EventData data)
		{
			long time = data.Get<long>("time");
			Request request = Request.CreateAirportOrderCollectedEvent(time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Encodes cost and reward the same way as AirportOrderStarted and takes both end times
		/// from the order, but the factory takes index and time before the profile id.
		/// </summary>
		protected void AirportOrderShuffled(EventData data)
		{
			AirportOrderData order = data.Get<AirportOrderData>("order");
            int index = data.Get<int>("index");
            int id = data.Get<int>("profileId");
            
            JSONEncoder encoder = new JSONEncoder();
            order.Cost.Encode(encoder);
            string costJson = encoder.GetString();

            JSONEncoder encoder2 = new JSONEncoder();
            order.Reward.Encode(encoder2);
            string rewardJson = encoder2.GetString();

			long time = data.Get<long>("time");

			long shuffleEnd = order.ShuffleEndTime;
			long orderEnd = order.OrderEndTime;
			
			Request request = Request.CreateAirportOrderShuffledEvent(costJson, rewardJson, index, time, id, shuffleEnd, orderEnd);
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the order index and the time.
		/// </summary>
		protected void AirportOrderShuffleSpedUp(EventData data)
		{
			int index = data.Get<int>("index");
			long time = data.Get<long>("time");
			Request request = Request.CreateAirportOrderShuffleSpedUpEvent(index, time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Sends the object id and the time.
		/// </summary>
		protected void CelebrityVenueRewardCollected(EventData data)
		{
			long time = data.Get<long>("time");
			long objectId = data.Get<long>("objectId");
			Request request = Request.CreateCelebrityVenueRewardCollectedEvent(objectId, time);
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// No values are read from the event.
		/// </summary>
		protected void FyberInterstitialAdWatched(EventData data)
		{
			Request request = Request.CreateFyberInterstitialAdWatchedEvent();
			
			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Always sends true; this class builds no request for a false consent value.
		/// </summary>
		protected void GdprConsentGiven(EventData data)
		{
			Request request = Request.CreateGdprConsentGiven(true);

			connectionManager.QueueRequest(request);
		}
		
		/// <summary>
		/// Each value has a default, so missing entries send an empty reason, a profile id of 0 and
		/// a time of 0 instead of failing.
		/// </summary>
		protected void CollectibleUsed(EventData data)
		{
			string reason = data.Get<string>("reason", string.Empty);
			int profileId = data.Get<int>("profileId", 0);
			long time = data.Get<long>("time", 0);
			
			Request request = Request.CreateCollectibleUsed(profileId, reason, time);
			
			connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// The reward is encoded without a null check, so this event has to carry one; the
        /// transaction id is read under "transId".
        /// </summary>
        protected void BillboardVideoRewardConsume(EventData data)
        {
            long time = data.Get<long>("time");
            string transactionId = data.Get<string>("transId");
            ResourceDictionary reward = data.Get<ResourceDictionary>("reward");
            JSONEncoder encoder = new JSONEncoder();

            reward.Encode(encoder);
            string rewardJson = encoder.GetString();

            Request request = Request.CreateBillboardVideoRewardConsumeEvent(time, transactionId, rewardJson);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Same sequence as BillboardVideoRewardConsume, with the zeppelin factory.
        /// </summary>
        protected void ZeppelinVideoRewardConsume(EventData data)
        {
            long time = data.Get<long>("time");
            string transactionId = data.Get<string>("transId");
            ResourceDictionary reward = data.Get<ResourceDictionary>("reward");
            JSONEncoder encoder = new JSONEncoder();

            reward.Encode(encoder);
            string rewardJson = encoder.GetString();

            Request request = Request.CreateZeppelinVideoRewardConsumeEvent(time, transactionId, rewardJson);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Same sequence as BillboardVideoRewardConsume, with the IAP menu factory.
        /// </summary>
        protected void IAPMenuVideoRewardConsume(EventData data)
        {
            long time = data.Get<long>("time");
            string transactionId = data.Get<string>("transId");
            ResourceDictionary reward = data.Get<ResourceDictionary>("reward");
            JSONEncoder encoder = new JSONEncoder();

            reward.Encode(encoder);
            string rewardJson = encoder.GetString();

            Request request = Request.CreateIapMenuVideoRewardConsumeEvent(time, transactionId, rewardJson);
            connectionManager.QueueRequest(request);
        }

        /// <summary>
        /// Subscribed to AOBPresentationComplete. Unlike the other video reward handlers, the
        /// reward is optional: without one, rewardJson stays null and the two flags are still sent.
        /// </summary>
        protected void AppOnBoardRewardConsume(EventData data)
        {
            long time = data.Get<long>("time");
            ResourceDictionary reward = data.Get<ResourceDictionary>("reward");
			string rewardJson = null;

            if(reward != null)
            {
                JSONEncoder encoder = new JSONEncoder();
                reward.Encode(encoder);
                rewardJson = encoder.GetString();
            }
            bool reachedEnd = data.Get<bool>("reachedEnd");
            bool visitedStore = data.Get<bool>("visitedStore");

            Request request = Request.CreateAppOnBoardRewardConsumeEvent(time, reachedEnd, visitedStore, rewardJson);
            connectionManager.QueueRequest(request);
        }
		#endregion
		
		#region Requests
		/// <summary>
		/// Registers the callback under the request identifier before sending, so the entry already
		/// exists when a response is matched. Uses SendRequest and returns no identifier to the
		/// caller.
		/// </summary>
		public override void GetServerTime(Action<WorkerResponse> callback)
		{
            Request request = Request.CreateGetServerTimeRequest();
			
			activeResponseHandlers.Add(request.Identifier, callback);
			connectionManager.SendRequest(request);
		}
		
		/// <summary>
		/// Wraps the caller's callback. On OK, the compressed savegame bytes in the response data
		/// are replaced with the decoded JSON string before the callback runs; any other status
		/// passes through untouched. The request is sent with retry, and its identifier is returned
		/// to the caller.
		/// </summary>
		public override string GetVisitSaveGame(string username, Action<WorkerResponse> callback)
		{
            Request request = Request.CreateVisitSaveGameRequest(username);
			activeResponseHandlers.Add(request.Identifier, delegate(WorkerResponse response) {
				if(response.Status == WorkerResponse.WorkerResponseStatus.OK)
				{
					byte[] saveGameEncoded = (byte[])response.Data["savegame"];
					
					string jsonData = ELVIVEXUtility.DecompressAndDecode(saveGameEncoded);
					
					response.Data["savegame"] = jsonData;
					
				}
				callback(response);
			});

			connectionManager.SendRequestWithRetry(request);
            return request.Identifier;
		}

        /// <summary>
        /// The wrapper turns the leaderboard payload into a List&lt;LeaderboardItem&gt; before the
        /// caller's callback sees it. The request is sent with retry, and its identifier is
        /// returned.
        /// </summary>
        public override string GetGlobalLeaderboard(LeaderboardType type, Action<WorkerResponse> Callback)
        {
            Request request = Request.CreateGlobalLeaderboardRequest(type.ToString());

            activeResponseHandlers.Add(request.Identifier, delegate (WorkerResponse response)
            {
                ProcessLeaderboard(response);
                Callback(response);
            });
            connectionManager.SendRequestWithRetry(request);
            return request.Identifier;
        }

        /// <summary>
        /// Same as GetGlobalLeaderboard, but built by the local leaderboard factory.
        /// </summary>
        public override string GetLocalLeaderboard(LeaderboardType type, Action<WorkerResponse> Callback)
        {
            Request request = Request.CreateLocalLeaderboardRequest(type.ToString());

            activeResponseHandlers.Add(request.Identifier, delegate (WorkerResponse response)
            {
                ProcessLeaderboard(response);
                Callback(response);
            });
            connectionManager.SendRequestWithRetry(request);
            return request.Identifier;
        }

        /// <summary>
        /// No conversion is done: the callback is registered directly and receives the raw
        /// response.
        /// </summary>
        public override string GetLeaderboardRank(LeaderboardType type, Action<WorkerResponse> Callback)
        {
            Request request = Request.CreateLeaderboardRankRequest(type.ToString());
            activeResponseHandlers.Add(request.Identifier, Callback);
            connectionManager.SendRequestWithRetry(request);
            return request.Identifier;
        }

        /// <summary>
        /// Queued with no callback registered, so any reply is not routed back to the caller.
        /// </summary>
        public override void SendFriendRequest(string username)
        {
            connectionManager.QueueRequest(Request.CreateSendFriendRequestRequest(username));
        }

        /// <summary>
        /// Like SendFriendRequest, queued without a callback.
        /// </summary>
        public override void RemoveFriend(string username)
        {
            connectionManager.QueueRequest(Request.CreateRemoveFriendRequest(username));
        }

        /// <summary>
        /// The wrapper converts the friendships payload into a List&lt;PlayerSocial&gt; before the
        /// callback runs; isLocal only selects the request variant.
        /// </summary>
        public override string GetFriends(Action<WorkerResponse> Callback, bool isLocal)
        {
            Request request = Request.CreateGetFriendsRequest(isLocal);

            activeResponseHandlers.Add(request.Identifier, delegate (WorkerResponse response)
            {
                ProcessFriends(response);
                Callback(response);
            });
            connectionManager.SendRequestWithRetry(request);
            return request.Identifier;
        }

        /// <summary>
        /// Uses the same factory as the CityLiked handler, queued without a callback.
        /// </summary>
        public override void SendCityLike (string username)
		{
			connectionManager.QueueRequest(Request.CreateCityLikeRequest(username));
		}


		/// <summary>
		/// Decodes the savegame through ProcessSaveGame, the same conversion GetVisitSaveGame does
		/// inline. The request is queued rather than sent with retry, and no identifier is
		/// returned.
		/// </summary>
		public override void GetSaveGame(string uuid, Action<WorkerResponse> Callback)
		{
            Request request = Request.CreateGetSaveGameRequest(uuid);

            activeResponseHandlers.Add(request.Identifier, delegate (WorkerResponse response)
            {
                ProcessSaveGame(response);
                Callback(response);
            });
            connectionManager.QueueRequest(request);
		}

        /// <summary>
        /// On OK, replaces the JSON string under "leaderboard" with a list decoded entry by entry,
        /// so afterwards that key holds a List&lt;LeaderboardItem&gt; instead of a string. Other
        /// statuses leave the data as it was.
        /// </summary>
        private void ProcessLeaderboard(WorkerResponse response)
        {
            if (response.Status == WorkerResponse.WorkerResponseStatus.OK)
            {
                string leaderboard = (string)response.Data["leaderboard"];

                JSONDecoder decoder = new JSONDecoder(leaderboard);
                List<LeaderboardItem> Items = new List<LeaderboardItem>();

                for (int i = 0; i < decoder.Count; i++)
                {
                    LeaderboardItem profile = new LeaderboardItem();
                    decoder.Get(i, ref profile);
                    Items.Add(profile);
                }
                response.Data["leaderboard"] = Items;
            }
        }

        /// <summary>
        /// Same conversion as ProcessLeaderboard for the "friendships" key, producing PlayerSocial
        /// entries in array order.
        /// </summary>
        private void ProcessFriends(WorkerResponse response)
        {
            if (response.Status == WorkerResponse.WorkerResponseStatus.OK)
            {
                string friends = (string)response.Data["friendships"];

                JSONDecoder decoder = new JSONDecoder(friends);
                List<PlayerSocial> Items = new List<PlayerSocial>();

                for (int i = 0; i < decoder.Count; i++)
                {
                    PlayerSocial profile = new PlayerSocial();
                    decoder.Get(i, ref profile);
                    Items.Add(profile);
                }
                response.Data["friendships"] = Items;
            }
        }

        /// <summary>
        /// Only an OK response is converted; the key then holds the decoded JSON string instead of
        /// the byte array.
        /// </summary>
        private void ProcessSaveGame(WorkerResponse response)
        {
            if (response.Status == WorkerResponse.WorkerResponseStatus.OK)
            {
                byte[] saveGameEncoded = (byte[])response.Data["savegame"];

                string jsonData = ELVIVEXUtility.DecompressAndDecode(saveGameEncoded);

                response.Data["savegame"] = jsonData;
            }
        }
        #region Passive response handlers
        /// <summary>
        /// Raises ContractSpeedupRemoteReceived only for an OK response with a positive objectId, a
        /// time of at least 0 and a non-empty uniqueId. The defaults of -1 and empty string make
        /// any missing field fail these checks. For example, an objectId of 0 or a missing time
        /// ends the handler after the warning log, with no event.
        /// </summary>
        protected void ContractSpedUpRemotely(WorkerResponse response)
        {
            Debug.LogWarningFormat("Contract speedup response received: {0}", response.Status);
            if(response.Status == WorkerResponse.WorkerResponseStatus.OK)
            {
                long objectId = response.GetOrDefault("objectId", -1);
                double time = response.GetOrDefault("time", -1);
                string uniqueId = response.GetOrDefault("uniqueId", string.Empty);

                if(objectId > 0 && time > -1 && uniqueId.Length > 0)
                {
                    EventData reply = EventData.Create(GameEvent.ContractSpeedupRemoteReceived, StateManager.Instance).Add("objectId", objectId)
                    .Add("time", time).Add("uniqueId", uniqueId);
                    EventManager.Instance.CallEvent(reply);
                }                
            }
        }

        /// <summary>
        /// Fires MarketOfferBoughtOnlineReceived only when the offer id is non-empty and
        /// MarkOnlineMarketOfferBought returns true; a false result sends no event.
        /// </summary>
        protected void MarketOfferBoughtRemotely(WorkerResponse response)
        {
            Debug.LogWarningFormat("Market offer bought remotely: {0}", response.Status);
            if (response.Status == WorkerResponse.WorkerResponseStatus.OK)
            {
                string offerId = response.GetOrDefault("offerId", string.Empty);

                if(!string.IsNullOrEmpty(offerId))
                {
                    if(StateManager.Instance.MarkOnlineMarketOfferBought(offerId))
                    {
                        EventData reply = EventData.Create(GameEvent.MarketOfferBoughtOnlineReceived, StateManager.Instance).Add("uniqueId", offerId);
                        EventManager.Instance.CallEvent(reply);
                    }
                }
            }
        }

        /// <summary>
        /// transId is read straight from Data and cast, so it has to be present. pub0 and pub1
        /// default to null and the amount to 0 before all four values go to FyberController.
        /// </summary>
        protected void FyberWatched(WorkerResponse response)
        {
            Debug.LogWarningFormat("Fyber watch response received: {0}", response.Status);
            if (response.Status == WorkerResponse.WorkerResponseStatus.OK)
            {
                string pub0 = response.GetOrDefault<string>("pub0", null);
                string pub1 = response.GetOrDefault<string>("pub1", null);
                string transId = (string)response.Data["transId"];
                int currencyAmount = response.GetOrDefault("amount", 0);

                FyberController.Instance.ProcessFyberCallback(transId, pub0, pub1, currencyAmount);
            }
        }

        #endregion
        #endregion

        #region Subscriptions
        /// <summary>
        /// Builds a new list on every call. The first group is registered without extra arguments;
        /// every later entry passes -1 and the StateManager instance. Some events go to handlers
        /// with other names: BuildingUpgraded and BuildingFinished both go to
        /// BuildingConstructionEnded, CityEventFinished to CityEventCompleted, CityEventCanceled to
        /// CityEventTimeout and AOBPresentationComplete to AppOnBoardRewardConsume.
        /// </summary>
        public override List<EventSubscription> GetSubscriptions()
		{
			List<EventSubscription> subscriptions = new List<EventSubscription>();
			// Non-state change
			subscriptions.Add(EventSubscription.Create(GameEvent.SaveGameReset, ResetSaveGame));
			subscriptions.Add(EventSubscription.Create(GameEvent.FacebookConnected, FacebookConnected));
			subscriptions.Add(EventSubscription.Create(GameEvent.FacebookInvite, FacebookInvite));
			subscriptions.Add(EventSubscription.Create(GameEvent.PlayerVisited, PlayerVisited));
			subscriptions.Add(EventSubscription.Create(GameEvent.InAppMenuOpened, InAppMenuOpened));
            subscriptions.Add(EventSubscription.Create(GameEvent.FyberInterstitialAdFinished, FyberInterstitialAdWatched));

            // State changes that are fired by the client							
            StateManager state = StateManager.Instance;
			// Every subscription from here to the end passes -1 and the same state instance as its
			// last two arguments.
			subscriptions.Add(EventSubscription.Create(GameEvent.TimeChangeCheat, TimeChanged, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.Expand, Expand, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.StorageLevelUpgraded, StorageUpgraded, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.RoadsChanged, RoadsChanged, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingConstructionStarted, BuildingConstructionStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingUpgradeStarted, BuildingUpgradeConstructionStarted, -1, state));
			// BuildingUpgraded and BuildingFinished, two lines below, share one handler, so both
			// send the same kind of request.
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingUpgraded, BuildingConstructionEnded, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.BuildingConstructionPaid, BuildingConstructionPaid, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.BuildingFinished, BuildingConstructionEnded, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingRewardCollected, BuildingRewardCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingConstructionSpeedup, BuildingConstructionSpeedup, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingMoved, BuildingMoved, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.BuildingRemoved, BuildingRemoved, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuildingSold, BuildingSold, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuffRenewed, BuffRenewed, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.BuffExpired, BuffExpired, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.RefreshBuffsOnBuilding, BuffsRefreshed, -1, state));
			
			subscriptions.Add(EventSubscription.Create(GameEvent.ContractSpeedup, ContractSpeedup, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.ContractSlotCollected, ContractSlotCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.ContractLeftoversCollected, ContractLeftoversCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.ContractFinished, ContractFinished, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.ContractSlotUnlocked, ContractSlotUnlocked, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.ContractStarted, ContractStarted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.AvatarLookChanged, AvatarLookChanged, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.CityNameChanged, CityNameChanged, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AvatarClothesBought, AvatarClothesBought, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TouristTaxGenerated, TouristTaxGenerated, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TouristTaxCollected, TouristsTaxCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.ResidentsTaxCollected, ResidentsTaxCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.PortOrderStarted, PortOrderStarted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.PortOrderCompleted, PortOrderCompleted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.PortOrderCollected, PortOrderCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.PortOrderShuffled, PortOrderShuffled, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.PortOrderShuffleSpedUp, PortOrderShuffleSpedUp, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainStationConstructionStarted, TrainStationConstructionStart, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainStationConstructionSpeedup, TrainStationonstructionSpeedup, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainStationConstructionFinished, TrainStationPortConstructionOpen, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderStarted, TrainOrderStarted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderRewardGenerated, TrainOrderRewardGenerated, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderStepPacked, TrainOrderStepPacked, -1, state));            
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderStepCollected, TrainOrderStepCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.TrainOrderSpeedup, TrainOrderSpeedup, -1, state));            
            subscriptions.Add(EventSubscription.Create(GameEvent.QuestStarted, QuestStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.QuestUnlocked, QuestUnlocked, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.QuestSkipped, QuestSkipped, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.QuestTimedAbandoned, QuestTimedAbandoned, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.QuestTimedRenewed, QuestTimedRenewed, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.QuestFinished, QuestFinished, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.QuestBuildingLinked, QuestBuildingLinked, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.LevelUpRewardGenerated, LevelUpRewardGenerated, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.LevelUpRewardCollected, LevelUpRewardCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MissingResourcesBought, MissingResourcesBought, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AchievementCollected, AchievementCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TutorialStarted, TutorialStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TutorialCheckpointReached, TutorialCheckpointReached, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TutorialFinished, TutorialFinished, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TweetDemandReceived, TweetDemandReceived, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TweetDemandCompleted, TweetDemandCompleted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.TweetDemandCollected, TweetDemandCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.UpgradeablesAdded, UpgradeablesAdded, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.DailyRewardCollected, DailyRewardCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.DailyRewardsGenerated, DailyRewardsGenerated, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, FeatureLockChanged, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.InAppStarted, InAppStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.InAppSuccess, InAppSuccess, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.InAppFail, InAppFail, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.CashBought, CashBought, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.PopulationSampled, PopulationSampled, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.IntroAnimationStarted, IntroAnimationStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.FacebookInviteRewardCollected, FacebookInviteRewardCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.ResidentialCostShuffled, ResidentialCostShuffled, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.ResidentialCostShuffleSpedUp, ResidentialCostShuffleSpedUp, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.CityLiked, CityLiked, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MarketBuySlotBought, MarketBuySlotBought, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MarketOfferBought, MarketOfferBought, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.MarketOfferBoughtOnline, MarketOfferBoughtOnline, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.MarketOfferQuickSell, MarketOfferQuickSell, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MarketOfferCollected, MarketOfferCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MarketRefreshed, MarketRefreshed, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MarketSellSlotBought, MarketSellSlotBought, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.MarketOfferSetForSale, MarketOfferSetForSale, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.DailyTouristsCollected, DailyTouristsCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.GameStarted, GameStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.GameEnded, GameEnded, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.FacebookConnectRewardCollected, FacebookConnectRewardCollected, -1, state));
			// The GiveResourcesCheat and ClearStorageCheat events are registered in the same state
			// group as regular gameplay events.
			subscriptions.Add(EventSubscription.Create(GameEvent.GiveResourcesCheat, ResourcesGiven, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.ClearStorageCheat, StorageCleared, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.CityHallVisited, CityHallVisited, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.FlowOfferStarted, FlowOfferStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.FlowOfferSessionStarted, FlowOfferSessionStarted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.CityEventStarted, CityEventStarted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.CityEventFinished, CityEventCompleted, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.CityEventCollected, CityEventCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.CityEventCanceled, CityEventTimeout, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.ContractSpeedupRemoteSent, RemoteContractSpeedupSent, -1, state));		
			subscriptions.Add(EventSubscription.Create(GameEvent.FreeSpeedupsChanged, FreeSpeedupsChanged, -1, state));	
            subscriptions.Add(EventSubscription.Create(GameEvent.QuestStepSkipped, QuestStepSkipped, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.PeriodicRewardCollected, PeriodicRewardCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.RateRewardCollected, RateRewardCollected, -1, state));	
			subscriptions.Add(EventSubscription.Create(GameEvent.MoodletAdded, MoodletAdded, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.MoodletSatisfied, MoodletSatisfied, -1, state));	
			subscriptions.Add(EventSubscription.Create(GameEvent.MoodletRewardCollected, MoodletRewardCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.FyberGemsRewardConsumed, FyberGemsRewardConsumed, -1, state));	
			subscriptions.Add(EventSubscription.Create(GameEvent.DailyInAppRewardCollected, DailyInAppRewardCollected, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.AirportConstructionFinished, AirportConstructionFinished, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AirportOrderStarted, AirportOrderStarted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AirportOrderCompleted, AirportOrderCompleted, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AirportOrderCollected, AirportOrderCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AirportOrderShuffled, AirportOrderShuffled, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.AirportOrderShuffleSpedUp, AirportOrderShuffleSpedUp, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.CelebrityVenueRewardCollected, CelebrityVenueRewardCollected, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.GdprConsentGiven, GdprConsentGiven, -1, state));
			subscriptions.Add(EventSubscription.Create(GameEvent.CollectibleUsed, CollectibleUsed, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.ZeppelinVideoRewardConsume, ZeppelinVideoRewardConsume, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.BillboardVideoRewardConsume, BillboardVideoRewardConsume, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.IapVideoRewardConsume, IAPMenuVideoRewardConsume, -1, state));
            subscriptions.Add(EventSubscription.Create(GameEvent.AOBPresentationComplete, AppOnBoardRewardConsume, -1, state));
			
			// The caller receives the whole list; nothing here subscribes it to the event system.
			return subscriptions;
		}
		#endregion
	}
}
