/// <summary>
/// Any object registered in the traffic graph: a road, a bridge or a building vehicles can drive
/// to. Endpoints and passages are traffic objects; vehicles test for it and cast it to either.
/// </summary>
public interface ITrafficObject {
}
