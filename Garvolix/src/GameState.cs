/*
 * Root save object that groups six sub-states and encodes each one under its own key. On decode it
 * first creates the mutable city and player states and a fresh TasksState, then reads into them.
 * Instance returns the current state held by GameController, and PlayerVisitState reads through
 * the player state.
 */
using NanoUtils;

public class GameState : IMultiSerializable
{
    CityState cityState;
    LevelState levelState;
    PlayerState playerState;
    TasksState tasksState;
    TutorialState tutorialState;
    UserState userState;

	public void Encode(IEncoder coder)
    {
        coder.Add("levelState", levelState);
        coder.Add("playerState", playerState);
        coder.Add("tasksState", tasksState);
        coder.Add("cityState", cityState);
        coder.Add("tutorialState", tutorialState);
        coder.Add("userState", userState);
    }

    public bool Decode(IDecoder coder)
    {
        // The decoded city and player states are the mutable subclasses, while the getters expose
        // them as their base types.
        cityState = new MutableCityState();
        coder.Get("cityState", ref cityState);
        playerState = new MutablePlayerState();
        coder.Get("playerState", ref playerState);
        // levelState, tutorialState and userState are not created beforehand, so Get receives
        // their current value, which is null on a new GameState.
        coder.Get("levelState", ref levelState);
        tasksState = new TasksState();
        coder.Get("tasksState", ref tasksState);
        coder.Get("tutorialState", ref tutorialState);
        coder.Get("userState", ref userState);

        return true;
    }

    public static GameState Instance
    {
        get { return GameController.Instance.GameState; }
    }

    public CityState CityState
    {
        get { return cityState; }
    }

    public LevelState LevelState
    {
        get { return levelState; }
    }

    public PlayerState PlayerState
    {
        get { return playerState; }
    }

    public TasksState TasksState
    {
        get { return tasksState; }
    }

    public TutorialState TutorialState
    {
        get { return tutorialState; }
    }

    public UserState UserState
    {
        get { return userState; }
    }

    public PlayerVisitState PlayerVisitState
    {
        get { return playerState.VisitState; }
    }
}
