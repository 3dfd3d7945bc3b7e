using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ResourceInfoTooltip : MonoBehaviour 
{
	[SerializeField]
	private GameObject loadingRoot = null;

	[SerializeField]
	private Image filledImage = null;
	
	private RectTransform parent;
	private int resourceId = 0;

	[SerializeField]
	private string ErrorMessage_ContractMissing = "This item cannot be created, find it!";

	[SerializeField]
	private string ErrorMessage_BuildingMissing = "The building for this item is coming soon!";

	private System.Action ActionToPerform;

    /// <summary>
    /// Static, so only one resource tooltip shows at a time; Close resets it.
    /// </summary>
    public static bool isDisplayed = false;

    public static ResourceInfoTooltip Create(RectTransform parent, int collectibleId)
    {
        CollectibleProfile collectible = GameProfile.Instance.GetProfile<CollectibleProfile>(collectibleId);

        // Also returns null while another tooltip is showing, so callers must handle null.
        if (collectible == null || isDisplayed)
        {
            return null;
        }

        isDisplayed = true;

        var tooltip = GameObject.Instantiate(Assets.Load<ResourceInfoTooltip>("Prefabs/ResourceInfoTooltip"));
        MenuManager.Instance.BlockAllTouches();
        tooltip.resourceId = collectibleId;
        tooltip.parent = parent;
		// Parenting without keeping world position places it at the parent first; reparenting with
		// it kept moves it to the floating layer at that spot.
		tooltip.transform.SetParent(parent, false);
		tooltip.transform.SetParent(MenuManager.Instance.FloatingLayer, true);
        return tooltip;
    }
    
	void Start () 
	{
        filledImage.fillAmount = 0;

        // A one-second linear fill, then the chosen action runs and the tooltip closes itself.
        filledImage.DOFillAmount(1.0f, 1f).SetEase(Ease.Linear).OnComplete(() =>
        {
            OnLoadingComplete();
            Close();
        });
	}

	/// <summary>
	/// Picks the action Close will run, from most to least basic failure: no contract, no building
	/// profile, none placed, all under construction, none upgraded.
	/// </summary>
	public void OnLoadingComplete()
	{	
		loadingRoot.SetActive(false);

		if (resourceId <= 0)
			return;


		List<Profile> contractProfiles = GameProfile.Instance.GetAllContractsForCollectible( resourceId );
		
		// I don't think this is possibe, but if there are no contracts we have to tell the player.
		if( contractProfiles.Count == 0 )
		{
			ActionToPerform = () =>
			{
				FloatingTextBillboard.CreateAsChild(ErrorMessage_ContractMissing, this.parent);
			};
			
			return;
		}
		
		
		List<BuildingProfile> buildingsForContracts = new List<BuildingProfile>();
		
		// There may be many contracts for the same collectible
		for( int i = 0; i < contractProfiles.Count; i++ )
		{
			// There may be multiple buildings for the same contract (producer and a non-producer)
			List<BuildingProfile> buildings = GameProfile.Instance.GetBuildingsForContract( contractProfiles[i].ProfileId );
			
			if( buildings.Count > 0 )
			{
				buildingsForContracts.AddRange(buildings);
			}
		}
		
		// There were no buildings, this shouldn't happen, but you never know.
		if( buildingsForContracts.Count == 0 )
		{
			ActionToPerform = () =>
			{
				FloatingTextBillboard.CreateAsChild(ErrorMessage_BuildingMissing, this.parent);
			};
			
			return;
		}
	
		// Buildings for contracts have been retrieved. We only need the first one for this, because no matter which
		// one we go to the first in the list is the first constructed, and if you quickly switch between the buildings the
		// collectibles wont update.
		List<BuildingController> controllersForBuildings = new List<BuildingController>();
		
		// Get all buildings in the grid
		for( int i = 0; i < buildingsForContracts.Count; i++ )
		{
			BuildingController curController = LevelController.Instance.Grid.GetFirstLevelObjectWithProfileId<BuildingController>( buildingsForContracts[i].ProfileId );
			
			if( curController != null )
			{
				controllersForBuildings.Add( curController );
			}
		}
		
		// The grid didn't contain these buildings, inform the player.
		if( controllersForBuildings.Count == 0 )
		{
			ActionToPerform = () =>
			{
				MenuManager.Instance.ShowMenu( CollectibleErrorPopup.CreateForInvalidController(buildingsForContracts, resourceId), MenuManager.MenuDisplayMode.Instant );
			};
			
			return;
		}
		
		// We weren't constructing the building, prompt the player that they need to first
		List<BuildingController> filteringConstructions = new List<BuildingController>();
		for( int i = 0; i < controllersForBuildings.Count; i++ )
		{
			if( controllersForBuildings[i].State.Construction != null )
			{
				filteringConstructions.Add( controllersForBuildings[i] );
			}
		}
		// Buildings still under construction are dropped; if none remain, the construction popup
		// is used.
		controllersForBuildings.RemoveAll( x => filteringConstructions.Contains(x) );
		
		if( controllersForBuildings.Count == 0 )
		{
            ActionToPerform = () =>
            {
                MenuManager.Instance.ShowMenu(CollectibleErrorPopup.CreateForInvalidConstruction(filteringConstructions, resourceId), MenuManager.MenuDisplayMode.Instant );
            };
			
			return;
		}

		#region Upgrades
        List<BuildingController> filteringUpgrades = new List<BuildingController>();
		for( int i = 0; i < controllersForBuildings.Count; i++ )
		{
			if( controllersForBuildings[i] is BusinessBuildingController )
			{
				// determine if it is upgraded
				bool found = false;
				foreach (var contractId in (controllersForBuildings[i].State as BusinessBuildingState).GetUnlockedContracts())
				{
					// A business building counts as upgraded once it has unlocked any contract for
					// this collectible.
					if (contractProfiles.Find(x => x.ProfileId == contractId) != null)
					{
						found = true;
						break;
					}
				}

				if ( !found )
				{
					// Not upgraded, add to special category
					filteringUpgrades.Add( controllersForBuildings[i] );
				}
			}
		}

		if ( controllersForBuildings.Count - filteringUpgrades.Count == 0 )
		{
            // All buildings need to be upgraded, prompt to player
            ActionToPerform = () =>
            {
                MenuManager.Instance.ShowMenu(CollectibleErrorPopup.CreateForInvalidUpgrade(filteringUpgrades, contractProfiles, resourceId), MenuManager.MenuDisplayMode.Instant );
            };

            return;
		}

		controllersForBuildings.RemoveAll( x => filteringUpgrades.Contains(x) );

		#endregion
		
		ActionToPerform = () =>
		{
            MenuManager.Instance.ClearMenus();
            // Uses the first building found that is built and upgraded, or is not a business
            // building.
            controllersForBuildings[0].ActivateFromReference();
			
			// This should process after the building is selected, but before the animation completes.
			EventSubscription subscription = null;
			
			subscription = EventSubscription.Create( GameEvent.MenuOpened, (data) => {
				ICollectibleGenerator generator = MenuManager.Instance.TopMenu as ICollectibleGenerator;
				
				if( generator != null )
				{
					generator.MarkCollectible( resourceId );
				}
			} );
			
			// Marks the collectible in the building's menu once it opens.
			EventManager.Instance.Subscribe(subscription, true);
		};
	}

    public void Close()
    {
        // Touches are enabled again before the action runs, so the action's menus can be used.
        MenuManager.Instance.AllowAllTouches();

        if (ActionToPerform != null)
        {
            ActionToPerform();
        }

        filledImage.DOKill();
        isDisplayed = false;
        GameObject.Destroy(gameObject);
    }
}
