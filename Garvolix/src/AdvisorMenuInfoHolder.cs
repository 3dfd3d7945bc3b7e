/*
 * Fills an advisor panel with statistics for one category. InitWithCategory builds a lookup table
 * once per component, keyed by category name. Each entry maps a display label to a getter
 * delegate. The method then turns on the icon whose GameObject name matches the category, hides
 * every cell, and fills cells in order from that category's entries. Each getter reads game state
 * or the transaction manager through the singletons cached when the table was first built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdvisorMenuInfoHolder : BaseUIElement
{
    [SerializeField] private AdvisorMenuInfoCell[] cells = null;
    [SerializeField] private Text categoryLabel = null;
    [SerializeField] private GameObject[] categoryIcons = null;
    [SerializeField] private GameObject issueButton = null;

    private GameState gs = null;
    private TransactionManager tm = null;
    /// <summary>
    /// Category name (a QuestCategory name from ToString) to an inner table of label and getter
    /// pairs; built lazily by InitDictionary and kept for the life of this component.
    /// </summary>
    private Dictionary<string, Dictionary<string, Func<int>>> infoDictionary = null;
    /// <summary>
    /// Cached result of GetBusinessesOpen; a value of zero means "not counted yet", so it is
    /// recounted on each call until at least one business is found.
    /// </summary>
    private int businessCount = 0;

    /// <summary>
    /// InitDictionary must run first because the getters depend on gs and tm, which are only
    /// assigned there. A category with no table entry leaves all cells hidden.
    /// </summary>
    public void InitWithCategory(string category, bool hasEvent)
    {
        InitDictionary();
        categoryLabel.text = category;
        issueButton.SetActive(hasEvent);

        for (int i = 0; i < categoryIcons.Length; i++)
        {
            // An icon is shown only when its GameObject name equals the category string exactly,
            // e.g. an object named "Finance" for QuestCategory.Finance.
            categoryIcons[i].SetActive(categoryIcons[i].name == category);
        }

        for (int i = 0; i < cells.Length; i++)
        {
            // Hide every cell first so cells left over from a previous category don't stay visible
            // when the new one has fewer entries.
            cells[i].gameObject.SetActive(false);
        }

        Dictionary<string, Func<int>> dict;
        if (infoDictionary.TryGetValue(category, out dict))
        {
            int index = 0;
            foreach (var kvp in dict)
            {
                // Entries beyond the number of cells are skipped, and their getters are never
                // invoked; index keeps counting regardless.
                if (index < cells.Length)
                {
                    AdvisorMenuInfoCell cell = cells[index];
                    cell.gameObject.SetActive(true);
                    // The getter runs here, so the value shown is read at the moment the panel is
                    // initialised, not kept live.
                    cell.Init(kvp.Key, kvp.Value());
                }
                index++;
            }
        }
    }

    private void InitDictionary()
    {
        // Only the first call builds the table and caches GameState and TransactionManager. Later
        // calls reuse both, so the cached singletons are the ones that existed at that time.
        if (infoDictionary == null)
        {
            gs = GameState.Instance;
            tm = TransactionManager.Instance;
            infoDictionary = new Dictionary<string, Dictionary<string, Func<int>>>()
            {
                {
                    QuestCategory.Construction.ToString(),
                    new Dictionary<string, Func<int>>()
                    {
                        { "Residential buildings",   GetResidentialBuildings },
                        { "Residents",               GetPopulation },
                        { "Residents tax",           GetResidentsTax }
                    }
                },
                {
                    QuestCategory.Entertainment.ToString(),
                    new Dictionary<string, Func<int>>()
                    {
                        { "Highest tourist number",  GetHighestTouristNumber },
                        { "Orders completed",        GetOrdersCompleted },
                    }
                },
                {
                    QuestCategory.Finance.ToString(),
                    new Dictionary<string, Func<int>>()
                    {
                        { "Factory items produced",  GetFactoryItemsProduced },
                        { "Market transactions",     GetMarketTransactions },
                        { "Gold bars earned",        GetGoldBarsEarned },
                    }
                },
                {
                    QuestCategory.Business.ToString(),
                    new Dictionary<string, Func<int>>()
                    {
                        { "Businesses open",         GetBusinessesOpen },
                        { "Events completed",        GetEventsCompleted },
                    }
                },
            };
        }
    }

    private int GetOrdersCompleted()
    {
        return gs.PlayerState.Stats.Get("ordersCompleted");
    }

    private int GetMarketTransactions()
    {
        return gs.PlayerState.Stats.Get("marketTransactions");
    }

    private int GetEventsCompleted()
    {
        return gs.PlayerState.Stats.Get("eventsCompleted");
    }

    private int GetBusinessesOpen()
    {
        // Counts buildings that are of object type Business and also of business type Business.
        // Once the count is non-zero it is never recomputed, so businesses opened later don't
        // change it.
        if (businessCount == 0)
        {
            List<BuildingState> states = gs.LevelState.GetAllLevelObjectsWithType<BuildingState>();
            foreach (BuildingState state in states)
            {
                if (state.Profile.Type == LevelObjectProfile.ObjectType.Business && state.Profile.BusinessType == BusinessType.Business)
                {
                    businessCount += 1;
                }
            }
        }

        return businessCount;
    }

    private int GetHighestTouristNumber()
    {
        return gs.CityState.RecordTourists;
    }

    private int GetResidentsTax()
    {
        // Only the Cash part of the resident tax result is shown, computed against the current
        // NanoTime.
        return tm.GetResidentTax(0, NanoTime.CurrentTime).Cash;
    }

    private int GetPopulation()
    {
        return gs.CityState.Residents;
    }

    private int GetResidentialBuildings()
    {
        return gs.LevelState.AmountOfBuildingsWithObjectType(LevelObjectProfile.ObjectType.Residential);
    }

    private int GetFactoryItemsProduced()
    {
        return gs.PlayerState.Stats.Get("factoryItemsProduced");
    }

    private int GetGoldBarsEarned()
    {
        return gs.PlayerState.Stats.Get("goldEarned");
    }
}
