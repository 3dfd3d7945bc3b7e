/*
 * Lists every owned collectible in a grid, ordered by a numeric key built from the building that
 * produces it. RefreshCells sorts all collectible profiles with SortCollectibles, which compares
 * keys from GetCollectibleFactorBySubcategoryBuildingsAmountDES. It then adds a cell only for
 * profiles found in the city's collectibles. Showing the tab also swaps the storage upgrade button
 * for the max level message once the storage can no longer be upgraded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class CollectibleMenuStorageTab : CollectibleMenuTab
{
    [SerializeField]
    private Text emptyStorageMessage;

    [SerializeField]
    private ResourceLayout storageCellGenerator;

    [SerializeField]
    protected Button increaseStorageButton;

    [SerializeField]
    protected Text maxLevelMessage;

    protected override Feature FeatureTutorial
    {
        get
        {
            return Feature.Storage;
        }
    }

    protected override void OnShow()
    {
        this.increaseStorageButton.gameObject.SetActive(base.state.CityState.StorageLevel.IsUpgradeable);
        this.maxLevelMessage.gameObject.SetActive(!base.state.CityState.StorageLevel.IsUpgradeable);
        // StartCoroutine works here because CollectibleMenuTab.Show activates the object before it
        // calls OnShow.
        base.StartCoroutine(RefreshCells(true));
    }

    public IEnumerator RefreshCells(bool delayed = true)
    {
        this.storageCellGenerator.Clear();
        List<CollectibleProfile> allCollectibles = GameProfile.Instance.GetAllProfiles<CollectibleProfile>().Cast<CollectibleProfile>().ToList();
        allCollectibles.Sort((CollectibleProfile a, CollectibleProfile b) => SortCollectibles(a, b, GetCollectibleFactorBySubcategoryBuildingsAmountDES));
        for (int i = 0; i < allCollectibles.Count; i++)
        {
            if (GameState.Instance.CityState.Collectibles.ContainsKey(allCollectibles[i].ProfileId))
            {
                if (delayed)
                {
                    // The 0.03 s wait comes only before cells that are added, not for skipped
                    // profiles.
                    yield return new WaitForSeconds(0.03f);
                }
                this.storageCellGenerator.AddCell(GameResource.Collectible(allCollectibles[i]), GameState.Instance.CityState.Collectibles[allCollectibles[i].ProfileId]);
            }
        }
        // Checked after the loop, so with delayed filling the message appears only once every cell
        // is in.
        this.emptyStorageMessage.gameObject.SetActive(this.storageCellGenerator.Cells.Count == 0);
    }

    private int SortCollectibles(CollectibleProfile profileA, CollectibleProfile profileB, Func<CollectibleProfile, int> factorMethod)
    {
        // The key is recomputed on each comparison.
        int factorA = factorMethod(profileA);
        int factorB = factorMethod(profileB);
        return factorA.CompareTo(factorB);
    }

    private int GetCollectibleFactorBySubcategoryBuildingsAmountDES(CollectibleProfile profile)
    {
        // The key is subcategory*100000 + buildingId*1000 - amount, sorted ascending; subcategory
        // 2, building 14 and 6 owned give 213994. Subcategory leads only while buildingId stays
        // below 100, and within one building a larger stack sorts first.
        int subcategoryWeight = 100000;
        int buildingWeight = 1000;
        int amountWeight = -1;
        GameProfile gameProfile = GameProfile.Instance;
        GameState gameState = GameState.Instance;
        int buildingId = 0;
        // Used, together with building 0, when no first contract or no building for it is found.
        int subcategory = 9;
        ContractProfile firstContractForCollectible = gameProfile.GetFirstContractForCollectible(profile.ProfileId);
        if (firstContractForCollectible != null)
        {
            int profileId = firstContractForCollectible.ProfileId;
            List<BuildingProfile> buildingsForContract = gameProfile.GetBuildingsForContract(profileId);
            BuildingProfile buildingProfile = buildingsForContract.FirstOrDefault();
            if (buildingProfile != null)
            {
                buildingId = buildingProfile.ProfileId;
                subcategory = (int)ConstructionMenuCategoryUtil.GetMenuSubcategory(buildingProfile);
            }
        }
        int amount = gameState.CityState.Collectibles.ContainsKey(profile.ProfileId) ? gameState.CityState.Collectibles[profile.ProfileId] : 0;
        return subcategory * subcategoryWeight + buildingId * buildingWeight + amount * amountWeight;
    }
}
