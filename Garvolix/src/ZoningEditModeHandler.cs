/*
 * Previews zoning while a building is moved in edit mode, driving zoning bars on homes and
 * population bonus billboards. The constructor picks a mode: Zoner if the edited object is a
 * zoning object, Zonee if it is residential, None otherwise. In the first two modes it creates the
 * edited object's billboard, gathers the effect of every other zoning building and runs a first
 * update. UpdateEditModeZoning is called as the target position changes and recomputes which homes
 * the edited building zones. CleanUpZoning ends the session: for an accepted Zoner it first plays
 * population gain or loss feedback, then removes bars and billboards and hides zoning areas.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoningEditModeHandler
{
    private readonly ZoningMode mode;
    private readonly ZoningBillboard zoningBillboard;
    private readonly LevelController levelController;
    private readonly Parameters parameters;

    /// <summary>
    /// Summed zoning value per home from every zoning building other than the edited one, filled
    /// once in EnableZoning; two zoners giving 2 and 3 to the same home store 5.
    /// </summary>
    private readonly Dictionary<ResidentialBuildingController, int> zonedByOtherZoners = new Dictionary<ResidentialBuildingController, int>();
    /// <summary>
    /// Homes reached by the last valid update; the next update compares against it to find homes
    /// whose bars must be cleared.
    /// </summary>
    private readonly List<ResidentialBuildingController> currentlyZoned = new List<ResidentialBuildingController>();
    /// <summary>
    /// What the edited zoner reached at its starting spot, taken only for an object with a positive
    /// id that is not loaded from storage; otherwise it stays empty, and Animate treats every
    /// reached home as newly reached.
    /// </summary>
    private readonly Dictionary<ResidentialBuildingController, int> previouslyZonedByActiveBuilding = new Dictionary<ResidentialBuildingController, int>();
    /// <summary>
    /// Result of the latest valid update; an invalid position empties it, so cleanup and Animate
    /// then see no homes reached by the edited building.
    /// </summary>
    private Dictionary<ResidentialBuildingController, int> zonedByActiveBuilding = new Dictionary<ResidentialBuildingController, int>();
    /// <summary>
    /// Set only in Zonee mode, so cleanup can destroy the edited home's own bar.
    /// </summary>
    private ResidentialBuildingController editedHome;

    private enum ZoningMode
    {
        None,
        Zoner,
        Zonee
    }

    public ZoningEditModeHandler(BuildingController targetObject, BuildingTouchHandler handler, bool isLoadedFromStorage)
    {
        levelController = LevelController.Instance;
        parameters = Parameters.Instance;

        if (targetObject.Profile.IsZoningObject)
        {
            mode = ZoningMode.Zoner;
            if (targetObject.State.ObjectId > 0L && !isLoadedFromStorage)
            {
                // Uses the handler's target position at construction time, which is the spot the
                // building starts from.
                previouslyZonedByActiveBuilding = levelController.GetZonedBuildingsForSource<ResidentialBuildingController>(targetObject, handler.TargetPosition, handler.TargetSize);
            }
        }
        else if (targetObject.Profile.Type == LevelObjectProfile.ObjectType.Residential)
        {
            mode = ZoningMode.Zonee;
        }
        else
        {
            mode = ZoningMode.None;
        }

        if (mode != ZoningMode.None)
        {
            // The billboard is created before EnableZoning, and the first update is forced to
            // treat the position as valid.
            zoningBillboard = ZoningBillboard.Create(targetObject, false);
            MenuManager.Instance.BillboardManager.AddBillboardMenu(zoningBillboard);
            zoningBillboard.gameObject.SetActive(true);
            EnableZoning(targetObject);
            UpdateEditModeZoning(targetObject, handler, true);
        }
    }

    /// <summary>
    /// Only zoning buildings found on the grid count; the edited object itself is skipped, and so
    /// is any building whose region the edited object's region cannot affect according to
    /// CanAffect.
    /// </summary>
    private void EnableZoning(BuildingController targetObject)
    {
        List<LevelObjectState> zoningObjects = GameState.Instance.LevelState.ZoningObjects;
        foreach (LevelObjectState levelObjectState in zoningObjects)
        {
            ZoningBuildingController zoningBuildingController = levelController.Grid.GetLevelObjectWithObjectId(levelObjectState.ObjectId) as ZoningBuildingController;
            if (zoningBuildingController != null && zoningBuildingController != targetObject && targetObject.Profile.Region.CanAffect(zoningBuildingController.Profile.Region))
            {
                zoningBuildingController.ShowZoningArea(false);
                var zonedBuildings = levelController.GetZonedBuildingsForSource<ResidentialBuildingController>(zoningBuildingController, zoningBuildingController.State.PositionOnGrid, zoningBuildingController.State.SizeOnGrid);
                foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedBuildings)
                {
                    // A home being edited is left out, so it never counts as zoned by others.
                    if (keyValuePair.Key != targetObject)
                    {
                        if (zonedByOtherZoners.ContainsKey(keyValuePair.Key))
                        {
                            // Values from several zoners add up per home.
                            zonedByOtherZoners[keyValuePair.Key] += keyValuePair.Value;
                        }
                        else
                        {
                            zonedByOtherZoners.Add(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                }
            }
        }
        // Each home zoned by others gets a bar built from that summed value with its level set to
        // 0; the update then raises the level for homes the edited building reaches.
        foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedByOtherZoners)
        {
            keyValuePair.Key.AddZoningBar(keyValuePair.Value);
            keyValuePair.Key.SetZoningBarLevel(0);
        }

        // In Zonee mode the edited home gets its own bar through the overload without a value.
        if (mode == ZoningMode.Zonee)
        {
            var residentialBuilding = (ResidentialBuildingController) targetObject;
            residentialBuilding.AddZoningBar();
            editedHome = residentialBuilding;
        }
    }

    public void UpdateEditModeZoning(BuildingController targetObject, BuildingTouchHandler handler, bool validPosition)
    {
        if (mode != ZoningMode.None)
        {
            if (validPosition)
            {
                zonedByActiveBuilding = levelController.GetZonedBuildingsForSource<ResidentialBuildingController>(targetObject, handler.TargetPosition, handler.TargetSize);
                // This loop must run over the previous contents before currentlyZoned is replaced
                // below. A home that is no longer reached only has its bar reset when other zoners
                // also reach it, since that bar belongs to EnableZoning; otherwise the bar is
                // destroyed.
                foreach (ResidentialBuildingController residentialBuildingController in currentlyZoned)
                {
                    if (!zonedByActiveBuilding.ContainsKey(residentialBuildingController))
                    {
                        ClearZoningFor(residentialBuildingController, !zonedByOtherZoners.ContainsKey(residentialBuildingController));
                    }
                }
                foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedByActiveBuilding)
                {
                    // A bar is added only for homes that have none yet, meaning homes not zoned by
                    // others and not reached in the previous update.
                    if (!zonedByOtherZoners.ContainsKey(keyValuePair.Key) && !currentlyZoned.Contains(keyValuePair.Key))
                    {
                        keyValuePair.Key.AddZoningBar();
                    }
                    keyValuePair.Key.SetZoningBarLevel(keyValuePair.Value);
                }
                RefreshZoningBillboards(targetObject, handler);
                currentlyZoned.Clear();
                currentlyZoned.AddRange(zonedByActiveBuilding.Keys);
            }
            else
            {
                // An invalid position clears every home the edited building reached and sets the
                // edited object's bonus to 0.
                foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedByActiveBuilding)
                {
                    ClearZoningFor(keyValuePair.Key, !zonedByOtherZoners.ContainsKey(keyValuePair.Key));
                }
                zonedByActiveBuilding.Clear();
                currentlyZoned.Clear();
                if (zoningBillboard)
                {
                    zoningBillboard.SetBonus(0);
                }
            }
        }
        // In Zonee mode the edited home's bar follows the zoning effect at the target cells even
        // when the position is invalid.
        if (mode == ZoningMode.Zonee)
        {
            var residentialBuilding = (ResidentialBuildingController) targetObject;
            residentialBuilding.SetZoningBarLevel(levelController.CalculateZoningEffectForGridPosition(handler.TargetPosition, handler.TargetSize));
        }
    }

    /// <summary>
    /// For a Zoner, each reached home other than the edited object shows the population gained by
    /// adding the edited building's value on top of the other zoners' value. For example, base 100
    /// with others 2 and active 3 shows f(100,5) minus f(100,2), where f is
    /// CalculatePopulationForZoning. The zoner's own billboard shows the sum.
    /// </summary>
    private void RefreshZoningBillboards(BuildingController targetObject, BuildingTouchHandler handler)
    {
        if (mode == ZoningMode.Zoner)
        {
            var totalAddedPopulation = 0;
            foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedByActiveBuilding)
            {
                if (keyValuePair.Key != targetObject && keyValuePair.Key.Profile.Type == LevelObjectProfile.ObjectType.Residential)
                {
                    // This local shadows the field only inside the loop; the check after the loop
                    // uses the field again, which holds the edited zoner's billboard.
                    ZoningBillboard zoningBillboard = keyValuePair.Key.GetBillboard<ZoningBillboard>();
                    if (zoningBillboard == null)
                    {
                        zoningBillboard = ZoningBillboard.Create(keyValuePair.Key, true);
                        MenuManager.Instance.BillboardManager.AddBillboardMenu(zoningBillboard);
                        zoningBillboard.gameObject.SetActive(true);
                    }
                    int zonedEffectFromOtherZoners;
                    // TryGetValue leaves 0 when no other zoner reaches the home.
                    zonedByOtherZoners.TryGetValue(keyValuePair.Key, out zonedEffectFromOtherZoners);
                    var oldEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners);
                    var newEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners + keyValuePair.Value);
                    var deltaChange = newEffect - oldEffect;
                    zoningBillboard.SetBonus(deltaChange);
                    totalAddedPopulation += deltaChange;
                }
            }

            if (zoningBillboard)
            {
                zoningBillboard.SetBonus(totalAddedPopulation);
            }
        }
        else if (mode == ZoningMode.Zonee)
        {
            var residentialBuilding = (ResidentialBuildingController) targetObject;
            // A home with base population 0 uses its profile's Residents instead; for example,
            // base 0 and 20 residents gives 20.
            var currentPopulation = residentialBuilding.State.BasePopulation == 0
                ? residentialBuilding.Profile.Residents
                : residentialBuilding.State.BasePopulation;

            // The value passed to SetBonus is the CalculatePopulationForZoning result itself, not
            // a difference between two results as in Zoner mode.
            var deltaChange = parameters.CalculatePopulationForZoning(currentPopulation, levelController.CalculateZoningEffectForGridPosition(handler.TargetPosition, handler.TargetSize));

            if (zoningBillboard)
            {
                zoningBillboard.SetBonus(deltaChange);
            }
        }
    }

    public void CleanUpZoning(bool isConstructionAccepted)
    {
        if (mode == ZoningMode.None)
        {
            return;
        }
        // Animate runs before the clears below, because it reads the dictionaries they empty.
        if (mode == ZoningMode.Zoner && isConstructionAccepted)
        {
            Animate();
        }
        // Both sets of bars are destroyed outright, not reset. currentlyZoned and
        // previouslyZonedByActiveBuilding are not cleared here.
        ClearZoningFor(zonedByOtherZoners, true);
        ClearZoningFor(zonedByActiveBuilding, true);
        if (editedHome != null)
        {
            editedHome.DestroyZoningBar();
        }
        zonedByOtherZoners.Clear();
        zonedByActiveBuilding.Clear();
        if (zoningBillboard)
        {
            zoningBillboard.Close();
        }
        // Zoning areas are hidden for every zoning object on the grid, including those that
        // EnableZoning skipped because of region.
        List<LevelObjectState> zoningObjects = GameState.Instance.LevelState.ZoningObjects;
        foreach (LevelObjectState levelObjectState in zoningObjects)
        {
            ZoningBuildingController zoningBuildingController = levelController.Grid.GetLevelObjectWithObjectId(levelObjectState.ObjectId) as ZoningBuildingController;
            if (zoningBuildingController != null)
            {
                zoningBuildingController.HideZoningArea();
            }
        }
    }

    /// <summary>
    /// Runs in three passes over population deltas. Homes reached both before and now compare the
    /// previous active value with the new one: with others 1, previous 2 and now 4, the delta is
    /// f(b,5) minus f(b,3). Homes reached before but not now compare others plus previous against
    /// others alone. Gains play a reward animation at the home, losses show a floating billboard,
    /// and a zero delta shows nothing.
    /// </summary>
    private void Animate()
    {
        var deltaPopByBuilding = new Dictionary<ResidentialBuildingController, int>();

        foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedByActiveBuilding)
        {
            if (!previouslyZonedByActiveBuilding.ContainsKey(keyValuePair.Key))
            {
                continue;
            }
            int zonedEffectFromOtherZoners;
            zonedByOtherZoners.TryGetValue(keyValuePair.Key, out zonedEffectFromOtherZoners);
            int prevZonedEffectFromActiveBuildingZoners;
            previouslyZonedByActiveBuilding.TryGetValue(keyValuePair.Key, out prevZonedEffectFromActiveBuildingZoners);
            var oldEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners + prevZonedEffectFromActiveBuildingZoners);
            var newEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners + keyValuePair.Value);
            var deltaChange = newEffect - oldEffect;
            // Add cannot hit a duplicate key: this pass takes only keys of zonedByActiveBuilding,
            // and the next pass only keys missing from it.
            deltaPopByBuilding.Add(keyValuePair.Key, deltaChange);
        }

        foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in previouslyZonedByActiveBuilding)
        {
            if (!zonedByActiveBuilding.ContainsKey(keyValuePair.Key))
            {
                int zonedEffectFromOtherZoners;
                zonedByOtherZoners.TryGetValue(keyValuePair.Key, out zonedEffectFromOtherZoners);
                var oldEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners + keyValuePair.Value);
                var newEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners);
                var deltaChange = newEffect - oldEffect;
                deltaPopByBuilding.Add(keyValuePair.Key, deltaChange);
            }
        }

        foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in deltaPopByBuilding)
        {
            if (keyValuePair.Value > 0)
            {
                var rewards = new Dictionary<GameResource, int> {{GameResource.Population, keyValuePair.Value}};
                // The animation starts at the viewport position of the home's grid centre, so
                // Camera.main must exist.
                var animationData = AnimationData.Create(Camera.main.WorldToViewportPoint(LevelController.Instance.Grid.GetCentralPosition(keyValuePair.Key.State.PositionOnGrid, keyValuePair.Key.State.SizeOnGrid)), rewards, false);
                animationData.Play();
            }
            else if (keyValuePair.Value < 0)
            {
                FloatingResourceBillboard floatingResourceBillboard = FloatingResourceBillboard.CreateOnBuilding(GameResource.Population, keyValuePair.Value, keyValuePair.Key);
                MenuManager.Instance.BillboardManager.AddBillboardMenu(floatingResourceBillboard);
                floatingResourceBillboard.gameObject.SetActive(true);
            }
        }

        // Homes newly reached play their animation here, based only on other zoners; the first
        // loop above skips them.
        foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in zonedByActiveBuilding)
        {
            if (!previouslyZonedByActiveBuilding.ContainsKey(keyValuePair.Key))
            {
                int zonedEffectFromOtherZoners;
                zonedByOtherZoners.TryGetValue(keyValuePair.Key, out zonedEffectFromOtherZoners);
                var oldEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners);
                var newEffect = parameters.CalculatePopulationForZoning(keyValuePair.Key.State.BasePopulation, zonedEffectFromOtherZoners + keyValuePair.Value);
                var deltaChange = newEffect - oldEffect;
                // Any nonzero delta, negative included, plays through the reward animation in this
                // pass.
                if (deltaChange != 0)
                {
                    var rewards = new Dictionary<GameResource, int> { { GameResource.Population, deltaChange } };
                    var animationData = AnimationData.Create(Camera.main.WorldToViewportPoint(LevelController.Instance.Grid.GetCentralPosition(keyValuePair.Key.State.PositionOnGrid, keyValuePair.Key.State.SizeOnGrid)), rewards, false);
                    animationData.Play();
                }
            }
        }
    }

    /// <summary>
    /// Clears each home in the dictionary, using its keys only.
    /// </summary>
    private void ClearZoningFor(Dictionary<ResidentialBuildingController, int> collection, bool destroyBar)
    {
        foreach (KeyValuePair<ResidentialBuildingController, int> keyValuePair in collection)
        {
            ClearZoningFor(keyValuePair.Key, destroyBar);
        }
    }

    /// <summary>
    /// destroyBar true removes the bar and false only resets it; any zoning billboard on the home
    /// is closed in both cases.
    /// </summary>
    private void ClearZoningFor(ResidentialBuildingController building, bool destroyBar)
    {
        if (destroyBar)
        {
            building.DestroyZoningBar();
        }
        else
        {
            building.ResetZoningBar();
        }
        ZoningBillboard zoningBillboard = building.GetBillboard<ZoningBillboard>();
        if (zoningBillboard != null)
        {
            zoningBillboard.Close();
        }
    }
}
