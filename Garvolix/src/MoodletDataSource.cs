/// <summary>
/// Context passed to the goal checks: the object being judged, the game state, and the triggering
/// event's data.
/// </summary>
public class MoodletDataSource
{
    /// <summary>
    /// Object of the moodle it's the drivative of. Set depending on the instance of a moodle.
    /// </summary>
    public long ObjectId { get; private set; }
    /// <summary>
    /// Game state/ object state, gets cached so it only gets used once.
    /// </summary>
    public GameState GameState { get; private set; }
    /// <summary>
    /// Things that were send along with the moodle, i.e. building id
    /// </summary>
    public EventData EventData { get; private set; }

    /// <summary>
    /// Returns this so calls can be chained.
    /// </summary>
    public MoodletDataSource SetObjectId(long objId)
    {
        this.ObjectId = objId;
        return this;
    }

    public static MoodletDataSource Create(GameState gameState = null, EventData data = null, long objectId = 0)
    {
        return new MoodletDataSource(gameState, data, objectId);
    }

    MoodletDataSource(GameState gs, EventData data, long objectId)
    {
        this.GameState = gs;
        this.EventData = data;
        this.ObjectId = objectId;
    }
}
