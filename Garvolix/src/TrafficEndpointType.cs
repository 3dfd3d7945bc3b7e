/// <summary>
/// Role of a traffic endpoint: vehicles are spawned at spawn points, leave the city through exit
/// points, and drive both to and from two-way endpoints (ordinary buildings).
/// </summary>
public enum TrafficEndpointType {
	ExitPoint,
	SpawnPoint,
	Twoway
}
