/*
 * Runs simulated vehicle traffic on a level grid. It indexes traffic-endpoint buildings by traffic
 * type, spawns parked vehicles at homes, and plans trips through RouteManager. It also keeps
 * parking-space claims and per-building vehicle lists consistent as vehicles travel, transfer or
 * are destroyed. Load rebuilds everything from the grid and subscribes to game events; road,
 * building and edit-mode events then refresh passages and endpoints incrementally. Vehicles call
 * back through the VehicleDelegate methods CanStartTrip, StartNewTrip, StartHomeTrip, EndTrip and
 * DestroyVehicle, and vehicle-count targets derive from total home parking spaces.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficManager : VehicleDelegate, IEventListener {
	private readonly LevelController levelController;
	private readonly RouteManager routeManager;
	private readonly System.Random random;

	/// <summary>
	/// Vehicle profiles grouped by their vehicle type, filled in the constructor from GameProfile
	/// and used to pick random models.
	/// </summary>
	private Dictionary<VehicleTypeProfile, List<VehicleProfile>> vehicleProfiles;

	/// <summary>
	/// Endpoints whose traffic type lists spawn vehicle types, grouped by traffic type; these are
	/// the only places vehicles are spawned, and they feed numberOfHomes and
	/// totalNumberOfHomeParkingSpaces.
	/// </summary>
	private Dictionary<TrafficTypeProfile, List<ITrafficEndpoint>> homeBuildings;
	/// <summary>
	/// Every loaded endpoint that is not a spawn point, grouped by traffic type, as candidates for
	/// trip destinations.
	/// </summary>
	private Dictionary<TrafficTypeProfile, List<ITrafficEndpoint>> destinationBuildings;

	/// <summary>
	/// Vehicles spawned for each traffic type; its count decides how many more SpawnVehicles
	/// creates for that type.
	/// </summary>
	private Dictionary<TrafficTypeProfile, List<VehicleController>> vehiclesForTrafficType;
	/// <summary>
	/// Vehicles owned by each home building; every spawned vehicle is added here.
	/// </summary>
	private Dictionary<ITrafficEndpoint, List<VehicleController>> vehiclesForHome;
	/// <summary>
	/// Vehicles heading to or parked at a building other than their home; together with
	/// vehiclesForHome this fills a building's slots in CanClaimEndpoint.
	/// </summary>
	private Dictionary<ITrafficEndpoint, List<VehicleController>> vehiclesForDestination;

	private List<ITrafficEndpoint> spawnPoints;
	private List<ITrafficEndpoint> exitPoints;

	private List<ITrafficPassage> trafficPassages;

	/// <summary>
	/// Target vehicle total, a third of all home parking spaces with integer division.
	/// </summary>
	private int recommendedNumberOfVehicles = 0;
	/// <summary>
	/// Vehicles currently travelling: incremented when a trip gets a non-empty path, decremented by
	/// EndTrip.
	/// </summary>
	private int numberOfVehiclesOnRoad = 0;
	/// <summary>
	/// Vehicles in existence: incremented on spawn, decremented in DestroyVehicle.
	/// </summary>
	private int numberOfVehicles = 0;

	private int numberOfHomes = 0;
	private int totalNumberOfHomeParkingSpaces = 0;

	public TrafficManager(LevelController lc) {
		levelController = lc;
		routeManager = new RouteManager(lc);
		random = new System.Random();

		vehicleProfiles = new Dictionary<VehicleTypeProfile, List<VehicleProfile>>();
		homeBuildings = new Dictionary<TrafficTypeProfile, List<ITrafficEndpoint>>();
		destinationBuildings = new Dictionary<TrafficTypeProfile, List<ITrafficEndpoint>>();
		vehiclesForTrafficType = new Dictionary<TrafficTypeProfile, List<VehicleController>>();
		vehiclesForHome = new Dictionary<ITrafficEndpoint, List<VehicleController>>();
		vehiclesForDestination = new Dictionary<ITrafficEndpoint, List<VehicleController>>();
		spawnPoints = new List<ITrafficEndpoint>();
		exitPoints = new List<ITrafficEndpoint>();
		trafficPassages = new List<ITrafficPassage>();

		LoadVehicleProfiles();
	}

	/// <summary>
	/// Resolves through the GameController singleton, so it works only once GameController has
	/// created this manager.
	/// </summary>
	public static TrafficManager Instance {
		get {
			return GameController.Instance.TrafficManager;
		}
	}

	/// <summary>
	/// Road changes rebuild the route graph, building removal drops the endpoint, building
	/// lifecycle and connection changes reload it, and edit mode despawns or respawns vehicles.
	/// </summary>
	public List<global::EventSubscription> GetSubscriptions () {
		var label = new List<global::EventSubscription> {
			global::EventSubscription.Create (GameEvent.RoadsChangedTraffic, TrafficPassagesChanged),
			global::EventSubscription.Create (GameEvent.BuildingRemoved, TrafficEndpointRemoved),
			global::EventSubscription.Create (GameEvent.BuildingFinished, TrafficEndpointRefresh),
			global::EventSubscription.Create (GameEvent.BuildingUpgradeStarted, TrafficEndpointRefresh),
			global::EventSubscription.Create (GameEvent.BuildingConnectionChange, TrafficEndpointRefresh),
			global::EventSubscription.Create (GameEvent.BuildingUpgraded, TrafficEndpointRefresh),
			global::EventSubscription.Create (GameEvent.EditModeChange, EditModeChanged)
		};
		return label;
	}

	/// <summary>
	/// Order matters: the route graph is built from the passages LoadLevel collects, and the
	/// recommendation needs the parking totals counted while loading buildings. Subscribing last
	/// means events are handled only after state is built.
	/// </summary>
	public void Load() {
		Clear();

		LoadLevel();
		LoadRouteManager();

		ShuffleBuildings();

		CalculateRecommendedNumberOfVehicles();

		EventManager.Instance.Subscribe(this);
	}

	public void Clear() {
		// Vehicles are removed while the lists they are registered in still exist.
		RemoveAllVehicles();

		homeBuildings.Clear();
		destinationBuildings.Clear();
		vehiclesForHome.Clear();
		vehiclesForDestination.Clear();
		trafficPassages.Clear();
		spawnPoints.Clear();
		exitPoints.Clear();

		numberOfHomes = 0;
		totalNumberOfHomeParkingSpaces = 0;

		EventManager.Instance.Unsubscribe(this);
	}

	private void TrafficPassagesChanged(EventData data) {
		LoadPassages();
		LoadRouteManager();
	}

	/// <summary>
	/// Entering edit mode destroys every vehicle; leaving it respawns up to the recommended count.
	/// </summary>
	private void EditModeChanged(EventData data) {
		if (data.Get<bool>("edit")) {
			RemoveAllVehicles();
		} else {
			SpawnVehicles();
		}
	}

	/// <summary>
	/// Removes the building from every index, destroying its vehicles, and re-adds it only if it is
	/// still active. This way an upgraded or reconnected building is indexed with its current
	/// traffic type and parking count.
	/// </summary>
	private void TrafficEndpointRefresh(EventData data) {
		var building = data.Get<ITrafficEndpoint>("building");

		RemoveHomeBuilding(building);
		RemoveDestinationBuilding(building);

		switch (building.GetEndpointType()) {
			case TrafficEndpointType.SpawnPoint:
				spawnPoints.Remove(building);
				break;
			case TrafficEndpointType.ExitPoint:
				exitPoints.Remove(building);
				break;
		}

		if (building.IsActive()) {
			LoadBuilding(building);
		}
		CalculateRecommendedNumberOfVehicles();
		SpawnVehicles();
	}

	/// <summary>
	/// Same teardown as a refresh but without reloading the building; recalculating and spawning
	/// then top up vehicles at the remaining homes.
	/// </summary>
	private void TrafficEndpointRemoved(EventData data) {
		var building = data.Get<ITrafficEndpoint>("building");

		RemoveHomeBuilding(building);
		RemoveDestinationBuilding(building);

		switch (building.GetEndpointType()) {
			case TrafficEndpointType.SpawnPoint:
				spawnPoints.Remove(building);
				break;
			case TrafficEndpointType.ExitPoint:
				exitPoints.Remove(building);
				break;
		}

		CalculateRecommendedNumberOfVehicles();
		SpawnVehicles();
	}

	/// <summary>
	/// One pass over grid objects: an object can be both a passage and an endpoint, and inactive
	/// endpoints are skipped.
	/// </summary>
	private void LoadLevel() {
		var objects = levelController.Grid.GetAllLevelObjects();
		foreach (var o in objects) {
			var passage = o.Value as ITrafficPassage;
			if (passage != null) {
				trafficPassages.Add(passage);
			}

			var endpoint = o.Value as ITrafficEndpoint;
			if (endpoint != null && endpoint.IsActive()) {
				LoadBuilding(endpoint);
			}
		}
	}

	/// <summary>
	/// Rebuilds only the passage list; endpoint indexes stay as they are.
	/// </summary>
	private void LoadPassages() {
		trafficPassages.Clear();

		var objects = levelController.Grid.GetAllLevelObjects();
		foreach (var o in objects) {
			var passage = o.Value as ITrafficPassage;
			if (passage != null) {
				trafficPassages.Add(passage);
			}
		}
	}

	private void LoadRouteManager() {
		routeManager.Clear();
		routeManager.CreateGraph(trafficPassages);
	}

	/// <summary>
	/// Endpoints without a traffic type or without parking are ignored. A spawn point joins
	/// spawnPoints and anything else becomes a destination. An exit point joins exitPoints and
	/// anything else becomes a home if its type spawns vehicles. So a spawn point can also be a
	/// home, and an ordinary building can be both a destination and a home.
	/// </summary>
	private void LoadBuilding(ITrafficEndpoint endpoint) {
		var trafficType = endpoint.GetTrafficType();
		var numberOfParkingPlaces = endpoint.GetNumberOfParkingPlaces();
		if (trafficType != null && numberOfParkingPlaces > 0) {
			// The lists exist before the endpoint is indexed, so later lookups by building or
			// traffic type find them.
			InitVehicleLists(endpoint);

			var type = endpoint.GetEndpointType();
			if (type == TrafficEndpointType.SpawnPoint) {
				spawnPoints.Add(endpoint);
			}
			else {
				AddDestinationBuilding(endpoint);
			}

			if (type == TrafficEndpointType.ExitPoint) {
				exitPoints.Add(endpoint);
			}
			else if (CanSpawnVehicles(endpoint)) {
				AddHomeBuilding(endpoint);
			}
		}
	}

	private void LoadVehicleProfiles() {
		vehicleProfiles.Clear();

		var profiles = GameProfile.Instance.GetAllProfiles<VehicleProfile>();
		foreach (VehicleProfile vehicleProfile in profiles) {
			var vehicleTypeProfile = vehicleProfile.VehicleTypeProfile;
			if (vehicleTypeProfile != null) {
				if (!vehicleProfiles.ContainsKey(vehicleTypeProfile)) {
					vehicleProfiles.Add(vehicleTypeProfile, new List<VehicleProfile>());
				}
				vehicleProfiles[vehicleTypeProfile].Add(vehicleProfile);
			}
		}
	}

	private void CalculateRecommendedNumberOfVehicles() {
		// Example: 20 home parking spaces give 6 vehicles; fewer than 3 spaces give 0, so nothing
		// spawns.
		recommendedNumberOfVehicles = totalNumberOfHomeParkingSpaces / 3;
	}

	private bool CanSpawnVehicles(ITrafficEndpoint endpoint) {
		var trafficType = endpoint.GetTrafficType();
		// Expects a non-null traffic type; LoadBuilding checks it before calling.
		return trafficType.SpawnVehicleTypeIds.Length > 0;
	}

	private void AddHomeBuilding(ITrafficEndpoint building) {
		var trafficType = building.GetTrafficType();
		if (trafficType != null) {
			if (!homeBuildings.ContainsKey(trafficType)) {
				homeBuildings.Add(trafficType, new List<ITrafficEndpoint>());
			}
			homeBuildings[trafficType].Add(building);

			// Counted only here and subtracted only when the building was really in the list, so
			// the totals track homeBuildings.
			numberOfHomes++;
			totalNumberOfHomeParkingSpaces += building.GetNumberOfParkingPlaces();
		}
	}

	private void RemoveHomeBuilding(ITrafficEndpoint building) {
		// A building's residents and visitors are destroyed before it leaves the indexes.
		DestroyVehiclesForHome(building);
		DestroyVehiclesForDestination(building);

		var trafficType = building.GetTrafficType();
		if (trafficType != null && homeBuildings.ContainsKey(trafficType) && homeBuildings[trafficType].Remove(building)) {
			numberOfHomes--;
			totalNumberOfHomeParkingSpaces -= building.GetNumberOfParkingPlaces();
		}
	}

	private void AddDestinationBuilding(ITrafficEndpoint building) {
		var trafficType = building.GetTrafficType();
		// No null check: LoadBuilding, its caller, has already rejected a null type.
		if (!destinationBuildings.ContainsKey(trafficType)) {
			destinationBuildings.Add(trafficType, new List<ITrafficEndpoint>());
		}
		destinationBuildings[trafficType].Add(building);
	}

	private void RemoveDestinationBuilding(ITrafficEndpoint building) {
		var trafficType = building.GetTrafficType();
		if (trafficType != null && destinationBuildings.ContainsKey(trafficType)) {
			destinationBuildings[trafficType].Remove(building);
		}
	}

	private void InitVehicleLists(ITrafficEndpoint building) {
		var trafficType = building.GetTrafficType();

		if (!vehiclesForTrafficType.ContainsKey(trafficType)) {
			vehiclesForTrafficType.Add(trafficType, new List<VehicleController>());
		}

		if (!vehiclesForHome.ContainsKey(building)) {
			vehiclesForHome.Add(building, new List<VehicleController>());
		}

		if (!vehiclesForDestination.ContainsKey(building)) {
			vehiclesForDestination.Add(building, new List<VehicleController>());
		}
	}

	public void SpawnVehicles() {
		// Each home traffic type gets a share proportional to its number of homes, rounded up.
		// Example: 10 recommended, 7 homes, 3 of type A gives ceil(3/7*10) = ceil(4.29) = 5 for A,
		// minus the vehicles A already has. Rounding up lets the total across types exceed the
		// recommendation.
		if (numberOfVehicles < recommendedNumberOfVehicles) {
			foreach (var trafficType in homeBuildings) {
				var numberToSpawn = Mathf.CeilToInt((float)trafficType.Value.Count / (float)numberOfHomes * recommendedNumberOfVehicles);
				var numberSpawned = vehiclesForTrafficType[trafficType.Key].Count;
				var spawnCount = numberToSpawn - numberSpawned;
				if (spawnCount > 0) {
					SpawnVehiclesForTrafficType(trafficType.Key, spawnCount);
				}
			}
		}
	}

	private void SpawnVehiclesForTrafficType(TrafficTypeProfile trafficType, int numberToSpawn = 1) {
		// Starting at the vehicle count modulo the number of homes spreads successive spawns
		// round-robin. Example: 5 vehicles and 3 homes start at index 2.
		var start = vehiclesForTrafficType[trafficType].Count % homeBuildings[trafficType].Count;

		var index = start;
		var count = 0;
		var failureNumber = 0;
		var randomProfileFailureNumber = 0;
		// Runs until enough vehicles spawn, every home fails the slot check in one full pass, or
		// more than ten profile picks fail in a row.
		while (true) {
			var building = homeBuildings[trafficType][index];
			if (CanClaimEndpoint(building)) {
				VehicleProfile profile = GetRandomVehicleProfile(trafficType);
				if (profile != null) {
					var space = building.ClaimParkingSpace();

					var vehicle = VehicleController.CreateVehicle(profile, this);
					vehicle.transform.localEulerAngles = new Vector3(0f, space.Angle - building.GetRotation(), 0f);
					vehicle.ParkingSpace = space;
					vehicle.name = vehicle.Profile.ToString();

					vehicle.Home = building;

					levelController.AddChildObject(vehicle);
					var position = building.WorldPositionOfParkingSpace(space);
					levelController.SetObjectPosition(vehicle, position);

					vehiclesForHome[building].Add(vehicle);
					vehiclesForTrafficType[trafficType].Add(vehicle);

					numberOfVehicles++;

					count++;
					if (count >= numberToSpawn) {
						break;
					}

					// Reset only after a successful spawn, so the limit counts consecutive failed
					// profile picks.
					randomProfileFailureNumber = 0;
				}
				else {
					randomProfileFailureNumber++;
					if (randomProfileFailureNumber > 10) {
						// Avoiding infinite loop
						break;
					}
				}
			}
			else {
				failureNumber++;
			}

			index++;
			// At the end of each pass it stops if every home refused, otherwise wraps and counts
			// afresh. Failed profile picks do not count as refusals.
			if (index == homeBuildings[trafficType].Count) {
				if (failureNumber == homeBuildings[trafficType].Count) {
					// Every building was full
					break;
				}

				index = 0;
				failureNumber = 0;
			}
		}
	}

	private bool CanClaimEndpoint(ITrafficEndpoint endpoint) {
		// A building's parking places are shared by its residents and its visitors. Example: 4
		// places, 2 residents and 1 visitor leave room for one more.
		return vehiclesForHome[endpoint].Count + vehiclesForDestination[endpoint].Count < endpoint.GetNumberOfParkingPlaces();
	}

	private void RemoveAllVehicles() {
		// Collected into a separate list so the dictionary is not enumerated while vehicles are
		// destroyed. Every spawned vehicle is registered under its home, so this reaches all of
		// them.
		var vehiclesToRemove = new List<VehicleController>();

		foreach (var vehicles in vehiclesForHome) {
			foreach (var vehicle in vehicles.Value) {
				vehiclesToRemove.Add(vehicle);
			}
		}

		for (var i = 0; i < vehiclesToRemove.Count; i++) {
			vehiclesToRemove[i].DestroyVehicle();
		}
	}

	/// <summary>
	/// Randomizes list order after loading, since spawning walks homes in list order and
	/// destination picks scan lists cyclically.
	/// </summary>
	private void ShuffleBuildings() {
		foreach (var buildingList in homeBuildings) {
			Shuffle(buildingList.Value);
		}

		foreach (var buildingList in destinationBuildings) {
			Shuffle(buildingList.Value);
		}
	}

	private VehicleProfile GetRandomVehicleProfile(TrafficTypeProfile trafficType) {
		// Starts at a random vehicle type and walks the ids cyclically. It returns a random
		// profile from the first type that has any, or null if none do. Homes exist only for types
		// with at least one spawn id.
		var spawnVehicleTypeIds = trafficType.SpawnVehicleTypeIds;
		var start = random.Next(spawnVehicleTypeIds.Length);
		var index = start;

		do {
			var vehicleTypeProfileId = spawnVehicleTypeIds[index];
			var vehicleTypeProfile = GameProfile.Instance.GetProfile<VehicleTypeProfile>(vehicleTypeProfileId);
			if (vehicleTypeProfile != null) {
				List<VehicleProfile> vehicleProfilesForType;
				vehicleProfiles.TryGetValue(vehicleTypeProfile, out vehicleProfilesForType);
				if (vehicleProfilesForType != null && vehicleProfilesForType.Count > 0) {
					return vehicleProfilesForType[random.Next(vehicleProfilesForType.Count)];
				}
			}

			index = (index + 1) % spawnVehicleTypeIds.Length;
		} while (index != start);

		return null;
	}

	private ITrafficEndpoint GetRandomDestinationBuilding(VehicleTypeProfile vehicleType, ITrafficEndpoint home) {
		// Scans destination traffic types cyclically from a random start, then buildings of each
		// type cyclically from a random start. It returns the first building other than home with
		// a free slot, or null if none qualifies.
		var destinationTypeIds = vehicleType.DestinationTrafficTypeIds;
		var start = random.Next(destinationTypeIds.Length);
		var index = start;

		do {
			var trafficTypeId = destinationTypeIds[index];
			var trafficType = GameProfile.Instance.GetProfile<TrafficTypeProfile>(trafficTypeId);

			List<ITrafficEndpoint> destinations;
			destinationBuildings.TryGetValue(trafficType, out destinations);

			if (destinations != null && destinations.Count > 0) {
				var innerStart = random.Next(destinations.Count);
				var innerIndex = innerStart;

				do {
					var destination = destinations[innerIndex];
					if (destination != home && CanClaimEndpoint(destination)) {
						return destination;
					}

					innerIndex = (innerIndex + 1) % destinations.Count;
				} while (innerIndex != innerStart);
			}

			index = (index + 1) % destinationTypeIds.Length;
		} while (index != start);

		return null;
	}

	public ITrafficEndpoint GetRandomSpawnPoint(VehicleController vehicle) {
		if (spawnPoints.Count > 0) {
			var index = random.Next(spawnPoints.Count);
			return spawnPoints[index];
		}

		return null;
	}

	public ITrafficEndpoint GetRandomExitPoint(VehicleController vehicle) {
		if (exitPoints.Count > 0) {
			var index = random.Next(exitPoints.Count);
			return exitPoints[index];
		}

		return null;
	}

	/// <summary>
	/// Moves a visiting vehicle to another building's parking. This happens only when its current
	/// destination is a building other than home and the new building yields a space. The old claim
	/// and visitor entry are released only after the new space is secured, and the vehicle is
	/// placed at the new space's world position.
	/// </summary>
	public bool TransferVehicleToDestination(VehicleController vehicle, BuildingController newDestination) {
		var destination = vehicle.Destination as BuildingController;
		if (destination != null && destination != vehicle.Home && newDestination != null) {
			var newSpace = newDestination.ClaimParkingSpace();
			if (newSpace != null)
			{
				vehiclesForDestination[destination].Remove(vehicle);
				destination.UnclaimParkingSpace(vehicle.ParkingSpace);

				vehicle.Destination = newDestination;
				vehicle.ParkingSpace = newSpace;

				// If the new building is its home, the vehicle is not listed there as a visitor.
				if (vehicle.Home != vehicle.Destination) {
					vehiclesForDestination[newDestination].Add(vehicle);
				}
				vehicle.transform.position = newDestination.MeshInfo.transform.TransformPoint(vehicle.ParkingSpace.Position);

				return true;
			}
		}

		return false;
	}

	private ITrafficPassage GetRandomPassage() {
		// Cyclic scan from a random start that skips node passages; returns null when there are no
		// passages or all are nodes.
		if (trafficPassages.Count > 0) {
			var start = random.Next(trafficPassages.Count);
			var index = start;

			do {
				var passage = trafficPassages[index];
				if (!passage.IsNode()) {
					return passage; // make sure we don't use nodes (they can only have one direction and stop the car)
				}

				index = (index + 1) % trafficPassages.Count;
			} while (index != start);
		}

		return null;
	}

	private int GetRecommendedNumberOfCarsOnRoad()
	{
		// Between 0.15 and 0.85 of DayNightController's currentTime the full recommendation
		// applies, otherwise 80% rounded up. Example: 6 recommended gives ceil(4.8) = 5.
		float currentTime = DayNightController.Instance.currentTime;
		if (0.15 < currentTime && currentTime < 0.85)
		{
			return recommendedNumberOfVehicles;
		}
		return (int)System.Math.Ceiling(0.8 * recommendedNumberOfVehicles);
	}

	private void DestroyVehiclesForHome(ITrafficEndpoint building) {
		if (vehiclesForHome.ContainsKey(building)) {
			// Iterates a copy, so the stored list may change as vehicles are destroyed.
			var vehicles = new List<VehicleController>();
			vehicles.AddRange(vehiclesForHome[building]);
			for (var i = 0; i < vehicles.Count; i++) {
				vehicles[i].DestroyVehicle();
			}
		}
	}

	private void DestroyVehiclesForDestination(ITrafficEndpoint building) {
		if (vehiclesForDestination.ContainsKey(building)) {
			var vehicles = new List<VehicleController>();
			vehicles.AddRange(vehiclesForDestination[building]);
			for (var i = 0; i < vehicles.Count; i++)
			{
				// A destroyed Unity object compares equal to null; such entries are logged and
				// skipped.
				if (vehicles[i] != null) {
					vehicles[i].DestroyVehicle();
				}
				else {
					var levelObject = building as LevelObjectController;
					Debug.LogWarning("TrafficManager.DestroyVehiclesForDestination: Vehicle for destination " + (levelObject != null ? levelObject.Profile.ProfileId : -1) + " is already destroyed!");
				}
			}
		}
	}

	public bool CanStartTrip(VehicleController vehicle) {
		// Tops up the vehicle count first. A trip starts only while fewer vehicles are travelling
		// than the time-of-day target.
		SpawnVehicles();
		return numberOfVehiclesOnRoad < GetRecommendedNumberOfCarsOnRoad();
	}

	public List<Vector3> StartNewTrip(VehicleController vehicle, ITrafficEndpoint destinationEndpoint) {
		var path = new List<Vector3>();

		// The trip starts where the vehicle is parked: its current destination if that is an
		// endpoint, otherwise its home.
		var home = vehicle.Destination as ITrafficEndpoint ?? vehicle.Home;
		ITrafficObject destination = null;
		if (destinationEndpoint != null) {
			// never random if destination was specified
			destination = destinationEndpoint;
		} else if (vehicle.Profile.VehicleTypeProfile.DestinationTrafficTypeIds.Length > 0) {
			// Assigning destinationEndpoint as well makes the parking branch below run for a
			// randomly chosen building.
			destination = destinationEndpoint = GetRandomDestinationBuilding(vehicle.Profile.VehicleTypeProfile, home);
		}

		if (destination == null) {
			// use a random passage as a fallback
			destination = GetRandomPassage();
		}

		if (destination != null) {
			ParkingSpace homeParkingSpace = vehicle.ParkingSpace;
			ParkingSpace space = null;

			// Endpoint trips claim a space first and release it if no route exists. Passage trips
			// claim nothing, so the vehicle ends with no parking space.
			if (destinationEndpoint != null) {
				space = destinationEndpoint.ClaimParkingSpace();
				if (space != null)
				{
					path = routeManager.GetWaypoints(home, homeParkingSpace, destination, space, vehicle.transform.position);

					if (path.Count > 0) {
						var oldDestination = vehicle.Destination as ITrafficEndpoint;
						if (oldDestination != null) {
							// Leaving a previous destination removes the vehicle from that
							// building's visitor list.
							vehiclesForDestination[oldDestination].Remove(vehicle);
						}
						
						// A vehicle heading to its own home is not listed as a visitor there.
						if (destinationEndpoint != vehicle.Home) {
							vehiclesForDestination[destinationEndpoint].Add(vehicle);
						}
						// The space released is the one at the trip's start: the old destination's
						// if there was one, otherwise home's.
						home.UnclaimParkingSpace(homeParkingSpace);

						vehicle.ParkingSpace = space;
						vehicle.Destination = destinationEndpoint;

						numberOfVehiclesOnRoad++;
					}
					else {
						destinationEndpoint.UnclaimParkingSpace(space);
					}
				}
			}
			else {
				path = routeManager.GetWaypoints(home, homeParkingSpace, destination, space, vehicle.transform.position);

				if (path.Count > 0) {
					home.UnclaimParkingSpace(homeParkingSpace);

					vehicle.ParkingSpace = null;
					vehicle.Destination = destination;

					numberOfVehiclesOnRoad++;
				}
			}
		}

		return path;
	}

	public List<Vector3> StartHomeTrip(VehicleController vehicle) {
		var path = new List<Vector3>();

		// Prefers the traffic object under the vehicle, so a vehicle on a road plans its route
		// from there.
		var vehicleProperPosition = levelController.Grid.GetLevelObjectOnPosition(vehicle.transform.position) as ITrafficObject;
		var destination = vehicleProperPosition ?? vehicle.Destination; // try the vehicle's current position, otherwise the destination
		var home = vehicle.Home;
		var oldEndpointDestination = vehicle.Destination as ITrafficEndpoint;

		if (destination != null)
		{
			ParkingSpace destinationSpace = vehicle.ParkingSpace;
			// A vehicle already bound for home keeps its own space instead of claiming a second
			// one.
			ParkingSpace space = (oldEndpointDestination == home) ? destinationSpace : home.ClaimParkingSpace();

			if (space != null)
			{
				path = routeManager.GetWaypoints(destination, destinationSpace, home, space, vehicle.transform.position);
				if (path.Count > 0)
				{
					// Visitor bookkeeping and the destination's space are released only once a
					// route home exists.
					if (oldEndpointDestination != null && oldEndpointDestination != home) {
						vehiclesForDestination[oldEndpointDestination].Remove(vehicle);
						oldEndpointDestination.UnclaimParkingSpace(destinationSpace);
					}

					vehicle.ParkingSpace = space;
					vehicle.Destination = vehicle.Home;

					numberOfVehiclesOnRoad++;
				}
				else
				{
					home.UnclaimParkingSpace(space);
				}
			}
		}

		return path;
	}

	public void EndTrip(VehicleController vehicle) {
		// Pairs with each trip start that returned a non-empty path.
		numberOfVehiclesOnRoad--;
	}

	public bool ShouldDestroy() {
		// True while more vehicles exist than recommended, for example after homes were removed.
		return numberOfVehicles > recommendedNumberOfVehicles;
	}

	public bool ShouldWaitOnDestination(VehicleController vehicle) {
		// True when the vehicle stands on any endpoint building, not only its own.
		var ownBuilding = levelController.Grid.GetLevelObjectOnPosition(vehicle.transform.position) as ITrafficEndpoint;
		return ownBuilding != null;
	}

	/// <summary>
	/// Undoes every registration of the vehicle: its visitor entry and destination claim, and its
	/// home claim when bound for or parked at home. It also clears the home and traffic-type
	/// entries, the level child and the count. A vehicle bound for its home should not be in a
	/// visitor list, so finding it there is logged as an error.
	/// </summary>
	public void DestroyVehicle(VehicleController vehicle) {
		ITrafficEndpoint home = vehicle.Home;
		var destination = vehicle.Destination as ITrafficEndpoint;

		if (destination != null) {
			List<VehicleController> destinations;
			
			if(vehiclesForDestination.TryGetValue(destination, out destinations)){
				if(destinations.Remove (vehicle) && destination == home) {
					var homeLevelObject = home as LevelObjectController;
					var destinationLevelObject = destination as LevelObjectController;
					Debug.LogError("TrafficManager.DestroyVehicle: " + vehicle.Profile.ProfileId + ", home: " + (homeLevelObject != null ? homeLevelObject.Profile.ProfileId : -1) + ", destination: " + (destinationLevelObject != null ? destinationLevelObject.Profile.ProfileId : -1) + ", is in both home and destination lists!");
				}
			} else if (destination != home) {
				Debug.LogWarning("TrafficManager.DestroyVehicle: Unable to find vehiclesForDestination list!");
			}

			if (destination != home) {
				// A visiting vehicle holds its space at the destination, not at home.
				destination.UnclaimParkingSpace(vehicle.ParkingSpace);
			}
		}

		if (home != null) {
			if (destination == null || destination == home) {
				home.UnclaimParkingSpace(vehicle.ParkingSpace);
			}

			List<VehicleController> homes;
			
			if (vehiclesForHome.TryGetValue(home, out homes)) {
				homes.Remove (vehicle);
			} else {
				Debug.LogWarning("TrafficManager.DestroyVehicle: Unable to find vehiclesForHome list!");
			}

			if (vehiclesForTrafficType.TryGetValue(home.GetTrafficType(), out homes)) {
				homes.Remove (vehicle);
			} else {
				Debug.LogWarning("TrafficManager.DestroyVehicle: Unable to find vehiclesForTrafficType list: " + home.GetTrafficType().ProfileId);
			}
		}
		else {
			Debug.LogWarning("TrafficManager.DestroyVehicle: vehicle home is null!");
		}

		levelController.RemoveChildObject(vehicle);

		numberOfVehicles--;
	}

	public Vector2 GetGridPosition(VehicleController vehicle) {
		return levelController.Grid.GetGridPosition(vehicle.transform.position);
	}

	public bool IsPathPointValid(Vector3 position, VehicleController vehicle) {
		var ownBuilding = vehicle.Destination as LevelObjectController ?? vehicle.Home as LevelObjectController;
		// A path point is valid on any traffic object, or anywhere when the vehicle's destination
		// building, or else its home, is static.
		return levelController.Grid.GetLevelObjectOnPosition(position) is ITrafficObject || (ownBuilding != null && ownBuilding.IsStatic);
	}

	/// <summary>
	/// Fisher–Yates shuffle: each step swaps position n with a random index from 0 to n inclusive.
	/// </summary>
	private void Shuffle<T>(IList<T> list){
		var n = list.Count;
		while (n > 1) {
			n--;
			var k = random.Next(n + 1);
			var value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
}
