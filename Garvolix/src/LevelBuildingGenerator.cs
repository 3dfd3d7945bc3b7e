/*
 * Waits for the level save data to load, then spawns ParentPrefab once and initializes its
 * LevelObjectController with this generator's profile id and the loaded game state. It then adds
 * the object to the level controller and to its grid. The subscription made in Awake is cleared
 * after the first load and is dropped in OnDestroy if that load never came.
 */
using UnityEngine;

public class LevelBuildingGenerator : MonoBehaviour
{
    public GameObject ParentPrefab;
    public int ProfileId;

    private static NanoLog logger = NanoLog.CreateLogger("LevelBuildingGenerator", Color.blue, true);

    protected LevelObjectController levelObject;

    protected EventSubscription levelLoadingEvent;

    void Awake()
    {
        // A profile id of zero falls back to RoadProfile.Default.
        if ( ProfileId == 0 )
        {
            ProfileId = RoadProfile.Default;
        }

        // Wait to be loaded
        levelLoadingEvent = EventSubscription.Create( GameEvent.LevelSaveGamePartLoaded, OnFirstLevelLoad );
        EventManager.Instance.Subscribe( levelLoadingEvent, true );
    }

    private void OnFirstLevelLoad( EventData data )
    {
        // Guarding on levelObject keeps a repeated event from spawning a second object.
        if ( levelObject == null )
        {
            var parentGO = GameObject.Instantiate( ParentPrefab );
            levelObject = InitializeObject( parentGO, data.Get<GameState>( "gameState" ) );

            if ( levelObject != null )
            {
                LevelController.Instance.AddChildObject( levelObject );

                // Make sure the object is added to the grid
                if ( !LevelController.Instance.Grid.AddLevelObject( levelObject ) )
                {
                    logger.W( "Failed to add level object! "
                        + ProfileId + " " + levelObject.State.PositionOnGrid + " " + levelObject.State.SizeOnGrid );
                }
            }
            else
            {
                logger.W( "Missing LevelObjectController on: " + parentGO.transform.position );
            }

            // Nulling the subscription tells OnDestroy there is nothing left to unsubscribe.
            levelLoadingEvent = null;
        }
    }

    /// <summary>
    /// Subclasses can override this; the base version passes this generator's own game object,
    /// profile id and game state to the prefab's LevelObjectController.
    /// </summary>
    protected virtual LevelObjectController InitializeObject( GameObject parent, GameState gameState )
    {
        var parentController = parent.GetComponent<LevelObjectController>();

        // Initialize with level state and mesh
        parentController.InitWithMeshNode( gameObject, ProfileId, gameState );

        return parentController;
    }

    void OnDestroy()
    {
        if ( levelLoadingEvent != null )
        {
            EventManager.Instance.Unsubscribe( levelLoadingEvent );
        }
    }
}
