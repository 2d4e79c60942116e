/*
 * Runs the game's timed productions and the two item storages they feed. StartProduction takes
 * ingredients out of Storage or FellieStorage and puts a new production in activeProductions.
 * Update and focus changes count every counter down, and CountDownProductions moves productions
 * that reach zero into finishedProductions through SetFinishedState, which marks the slot and
 * spawns or defers a collection pin. Collecting through GetResources or GetResourcesInsideBuilding
 * moves the output into storage, updates quests and resets the slot, and tree productions with
 * cycles left start again. Event handlers wired in Awake load productions and storage once
 * buildings exist, and save the storage on GameManager.OnSave.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class handles the calculation of the running production timers.
/// </summary>
[DisallowMultipleComponent]
public class ProductionManager : MonoBehaviour
{
    #region DataFields

    /// <summary>
    /// Set in Awake; the static helpers such as GetLongestProductionTime read the active list
    /// through it, so they need Awake to have run.
    /// </summary>
    public static ProductionManager Instance;
    /// <summary>
    /// Filled from the config in Initialize and cleared in OnDisable; the methods here read item
    /// data through ConfigManager instead.
    /// </summary>
    public static List<ConfigSchemes.DataItem> ItemData;
    public static List<ConfigSchemes.DataCrafting> CraftingData = null;

    /// <summary>
    /// Maps item ID to stored amount for the food storage. It is static and shared, and it is
    /// replaced in Awake. Values can go below zero because spending adds negative amounts and
    /// nothing here clamps them.
    /// </summary>
    public static Dictionary<int, int> Storage;
    /// <summary>
    /// Same layout as Storage, for the fellie side; a production's FoodOrFellie flag picks which of
    /// the two it reads from and writes to.
    /// </summary>
    public static Dictionary<int, int> FellieStorage;

    /// <summary>
    /// Cached result of the last CheckStorageFullness(true, …) call. GetResources reads it straight
    /// after refreshing it.
    /// </summary>
    public static bool StorageFull;
    public static bool FellieStorageFull;

    /// <summary>
    /// Productions whose counters are still running. Update decrements every entry, and finished
    /// ones move to finishedProductions.
    /// </summary>
    private List<BasicProduction> activeProductions;
    /// <summary>
    /// Productions waiting to be collected. They stay here until GetResources or
    /// GetResourcesInsideBuilding removes them.
    /// </summary>
    private List<BasicProduction> finishedProductions;
    /// <summary>
    /// Pin spawns put off while a window was open, keyed by building ID plus slot × 10000 (building
    /// 42, slot 3 gives 30042). TriggerPinSpawns runs them, and SetBaseState and
    /// GetResourcesInsideBuilding remove them.
    /// </summary>
    private Dictionary<uint, UnityEngine.Events.UnityAction> pinMethodReferences = new Dictionary<uint, UnityEngine.Events.UnityAction>();

    /// <summary>
    /// Scratch list reused by CountDownProductions so entries can be moved between lists after the
    /// loop instead of during it; it is cleared at the end of each pass.
    /// </summary>
    private List<BasicProduction> toRemove;
    /// <summary>
    /// Wall-clock time taken when focus is lost; SubtractBackgroundTime measures the gap from it.
    /// </summary>
    private DateTime toBackgroundTime;

    /// <summary>
    /// Makes OnApplicationFocus ignore its first call, so no background gap is subtracted before
    /// toBackgroundTime has ever been set.
    /// </summary>
    private bool freshStart = true;
    private uint debug;

    #endregion DataFields

    #region Properties

    /// <summary>
    /// Returns the live list itself, so callers that change it change the manager's state.
    /// </summary>
    public List<BasicProduction> ActiveProductions { get { return activeProductions; } }

    public List<BasicProduction> FinishedProductions { get { return finishedProductions; } }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Gets the longest remaining time of all running productions.
    /// </summary>
    /// <returns>Longest remaining production time.</returns>
    public static TimeSpan GetLongestProductionTime()
    {
        // Starts at zero, so with no running productions the result is TimeSpan.Zero.
        double longestCounter = 0;
        // Only activeProductions is scanned; finished productions have no remaining time to
        // compare.
        for (int i = 0; i < Instance.activeProductions.Count; i++)
        {
            if (Instance.activeProductions[i].ProductionCounter > longestCounter)
            {
                longestCounter = Instance.activeProductions[i].ProductionCounter;
            }
        }
        return TimeSpan.FromSeconds(longestCounter);
    }

    /// <summary>
    /// Spends the given resources from the storages. Resource ID 1 is spent as money.
    /// </summary>
    /// <param name="resourcesNeeded">Resources that are needed.</param>
    /// <param name="foodOrFellie"> True for FOOD. False for FELLIE.</param>
    public void AddResourcesFromPremiumBuy(Dictionary<int, int> resourcesNeeded, bool foodOrFellie)
    {
        // Every entry is spent by adding its negated value. For {1: 50, 7: 3} with foodOrFellie
        // true, money drops by 50 and Storage[7] drops by 3.
        foreach (KeyValuePair<int, int> entry in resourcesNeeded)
        {
            // Key 1 never touches either storage; it is charged through PlayerManager instead.
            if (entry.Key != 1)
            {
                if (foodOrFellie)
                {
                    if (Storage.ContainsKey(entry.Key))
                    {
                        Storage[entry.Key] += (-1) * entry.Value;
                    }
                    else
                    {
                        // A missing key is created with the negated amount, so the storage can
                        // start out negative for that item.
                        Storage.Add(entry.Key, (-1) * entry.Value);
                    }
                }
                else
                {
                    if (FellieStorage.ContainsKey(entry.Key))
                    {
                        FellieStorage[entry.Key] += (-1) * entry.Value;
                    }
                    else
                    {
                        FellieStorage.Add(entry.Key, (-1) * entry.Value);
                    }
                }
            }
            else
            {
                PlayerManager.AddMoney((-1) * entry.Value);
            }
        }
    }

    /// <summary>
    /// Adds amount (negative to remove) to the storage chosen by the item's PRODUCTION_TYPE, not by
    /// a caller flag. A missing key is created with the amount.
    /// </summary>
    public static void AddToStorages(int itemID, int amount)
    {
        ConfigSchemes.DataItem item = ConfigManager.GetItem(itemID);
        // Only items whose PRODUCTION_TYPE is exactly "fellie_produce" go to FellieStorage; every
        // other value, including none, goes to Storage.
        if (item.PRODUCTION_TYPE != "fellie_produce")
        {
            if (Storage.ContainsKey(itemID))
            {
                Storage[itemID] += amount;
            }
            else
            {
                Storage.Add(itemID, amount);
            }
        }
        else
        {
            if (FellieStorage.ContainsKey(itemID))
            {
                FellieStorage[itemID] += amount;
            }
            else
            {
                FellieStorage.Add(itemID, amount);
            }
        }
    }

    /// <summary>
    /// Calculates the premium price for fast forwarding.
    /// </summary>
    /// <param name="building">Building to root all productions from.</param>
    /// <returns>Premium needed for fast forwarding.</returns>
    public int CalculateAllFastForwardPrices(BaseBuilding building)
    {
        int premiumCosts = 0;
        int amountOfFinishedCosts = 0;
        // The config value is premium per ten minutes of remaining time, parsed on each call;
        // float.Parse throws if it is not a number.
        float newProductionPremiumPrice = float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min"));
        for (int i = 0; i < activeProductions.Count; i++)
        {
            // Productions are matched to the building by unique ID, so the same building type
            // elsewhere is not counted.
            if (activeProductions[i].ProductionBuildingID == building.UniqueBuildingID)
            {
                // Remaining seconds / 600 × price, rounded up per production. With 900 s left and
                // a price of 2: 1.5 × 2 = 3. With 700 s at price 1: 1.17, which rounds up to 2.
                premiumCosts += Mathf.CeilToInt((float)activeProductions[i].ProductionCounter / 60 / 10 * newProductionPremiumPrice);
                amountOfFinishedCosts += 1;
                // Stops once as many productions are counted as the building has slots, so the
                // building never pays for more than its slot count.
                if (amountOfFinishedCosts == building.ProductionSlots.Length)
                {
                    return premiumCosts;
                }
            }
        }
        return premiumCosts;
    }

    /// <summary>
    /// Calculates the premium price for fast forwarding.
    /// </summary>
    /// <param name="production">Production to calculate from.</param>
    /// <returns>Premium needed for fast forwarding.</returns>
    public int CalculateFastForwardPrice(BasicProduction production)
    {
        // Same formula as CalculateAllFastForwardPrices for a single production. Rounding up means
        // any time left, however short, costs at least 1 when the price is positive.
        return Mathf.CeilToInt((float)production.ProductionCounter / 60 / 10 * float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min")));
    }

    /// <summary>
    /// Cancles a running production inside of a building.
    /// </summary>
    /// <param name="slotIndex">Slot of the production that needs to be cancled.</param>
    public void CancelProduction(int slotIndex)
    {
        // Only the building in BuildingManager.selectedProductionBuilding is searched, so this
        // only works while a building is selected.
        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID && activeProductions[i].productionSlot == slotIndex)
            {
                // The full recipe is refunded whatever time has passed.
                Dictionary<int, int> recipe = ConfigManager.GetCraftingRecipe(activeProductions[i].ProducedResource).INGREDIENTS;

                if (activeProductions[i].FoodOrFellie)
                {
                    foreach (KeyValuePair<int, int> ingredient in recipe)
                    {
                        // The indexer read assumes every ingredient key already exists in Storage;
                        // a missing key throws KeyNotFoundException.
                        Storage[ingredient.Key] = Storage[ingredient.Key] + ingredient.Value;
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, int> ingredient in recipe)
                    {
                        FellieStorage[ingredient.Key] = FellieStorage[ingredient.Key] + ingredient.Value;
                    }
                }

                // Writing 0 marks the slot empty again; StartProduction and
                // SetProductionWindowAndSlots look for 0 before they use a slot.
                BuildingManager.Instance.selectedProductionBuilding.ProductionSlots[slotIndex] = 0;
                // Assumes a GUIProductionWindow is the active window, because the result is
                // dereferenced directly.
                WindowManager.GetActiveWindow<GUIProductionWindow>().RefreshWindow();

                // Items whose BUILDING_ID is 22 also have their slot object removed from the
                // building.
                if (ConfigManager.GetItem(activeProductions[i].ProducedResource).BUILDING_ID == 22)
                {
                    BuildingManager.Instance.RemoveField(BuildingManager.Instance.selectedProductionBuilding, slotIndex);
                }

                // Removing inside the index loop is safe only because of the break that follows.
                activeProductions.Remove(activeProductions[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Checks if enough resources are present in the storages.
    /// </summary>
    /// <param name="recipe">Recipe of a production to check.</param>
    /// <returns>Returns true if enough resources are available, false otherwiese.</returns>
    public bool CheckForEnoughResources(Dictionary<int, int> recipe)
    {
        // Checks Storage only; fellie recipes are not looked up in FellieStorage here.
        int resStorage;

        foreach (KeyValuePair<int, int> pair in recipe)
        {
            if (Storage.TryGetValue(pair.Key, out resStorage))
            {
                // Every ingredient must be present with at least the recipe amount. A missing key
                // returns false at once, and an empty recipe returns true.
                if (resStorage - pair.Value < 0) return false;
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns stored minus needed for each ingredient, keeping only results of zero or less.
    /// Stored 5, need 8 keeps -3; stored 10, need 8 drops the key; stored 8, need 8 keeps 0. A
    /// missing key counts as stored 0.
    /// </summary>
    public Dictionary<int, int> CheckResourceAvailability(Dictionary<int, int> recipeResources)
    {
        int storedAmount;
        Dictionary<int, int> resourcesNeededToUnlock = new Dictionary<int, int>();
        foreach (KeyValuePair<int, int> pair in recipeResources)
        {
            if (Storage.TryGetValue(pair.Key, out storedAmount))
            {
                resourcesNeededToUnlock.Add(pair.Key, storedAmount - pair.Value);
            }
            else
            {
                resourcesNeededToUnlock.Add(pair.Key, (-1) * pair.Value);
            }

            // Only strictly positive surpluses are dropped, so exact matches stay in the result
            // with value 0.
            if (resourcesNeededToUnlock[pair.Key] > 0)
                resourcesNeededToUnlock.Remove(pair.Key);

        }
        return resourcesNeededToUnlock;
    }

    /// <summary>
    /// Finishes all running productions inside of the building.
    /// </summary>
    public void FastForwardAllProductions()
    {
        // Uses the selected building, not a parameter, so the charge matches
        // CalculateAllFastForwardPrices only when both are given the same building.
        BaseBuilding building = BuildingManager.Instance.selectedProductionBuilding;
        int premiumCosts = 0;
        float newProductionPremiumPrice = float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min"));
        // The first pass only sums the cost; counters are changed in a second pass so the price is
        // based on the remaining times before they are reset.
        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == building.UniqueBuildingID)
            {
                premiumCosts += Mathf.CeilToInt((float)activeProductions[i].ProductionCounter / 60 / 10 * newProductionPremiumPrice);
            }
        }

        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == building.UniqueBuildingID)
            {
                // Leaves a quarter second instead of zero so the regular countdown in Update
                // finishes the production with the usual state changes, pins and window updates.
                activeProductions[i].ProductionCounter = 0.25;
            }
        }

        // Premium is charged with a negative amount; no balance check is made here.
        PlayerManager.AddPremium(-premiumCosts);
    }

    /// <summary>
    /// Gets a list containing all running productions of the current building.
    /// </summary>
    /// <returns>List containing all running productions.</returns>
    public List<BasicProduction> GetProductionsOfCurrentBuildings()
    {
        // Gives a new list each call, so changing it doesn't change activeProductions.
        BaseBuilding building = BuildingManager.Instance.selectedProductionBuilding;
        List<BasicProduction> buildingProductions = new List<BasicProduction>();
        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == building.UniqueBuildingID)
            {
                buildingProductions.Add(activeProductions[i]);
            }
        }
        return buildingProductions;
    }

    /// <summary>
    /// Get if any production is active in the building
    /// </summary>
    /// <param name="building">Building to check.</param>
    /// <returns>True if a running production belongs to the building.</returns>
    public bool CheckForActiveProductions(BaseBuilding building)
    {
        for (int i = 0; i < activeProductions.Count; i++)
        {
            // Compares the building object reference, unlike most methods here, which compare
            // ProductionBuildingID.
            if (activeProductions[i].ReferenceBuilding == building)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finishes a running production.
    /// </summary>
    /// <param name="runningProduction">Production to fast forward.</param>
    public void FastForwardProduction(BasicProduction runningProduction)
    {
        // Charges with the same ceil(seconds / 600 × price) formula as CalculateFastForwardPrice
        // before the counter is cut.
        PlayerManager.AddPremium(-Mathf.CeilToInt((float)runningProduction.ProductionCounter / 60 / 10 * float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min"))));
        // A quarter second is left so the next countdown passes finish the production through the
        // normal path.
        runningProduction.ProductionCounter = 0.25;
    }

    /// <summary>
    /// Gets the resourceID of a running or finished production given the productionIndex.
    /// </summary>
    /// <param name="slotIndex">Index of the production. (Starts at 0).</param>
    /// <returns>ID of the production.</returns>
    public int GetProducedResourceInsideBuilding(int slotIndex)
    {
        // Running productions are searched before finished ones. If both lists held the same
        // building and slot, the running one would win.
        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID && activeProductions[i].productionSlot == slotIndex)
            {
                return activeProductions[i].ProducedResource;
            }
        }
        for (int i = 0; i < finishedProductions.Count; i++)
        {
            if (finishedProductions[i].ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID && finishedProductions[i].productionSlot == slotIndex)
            {
                return finishedProductions[i].ProducedResource;
            }
        }

        // -1 means the selected building has no running or finished production in that slot.
        return -1;
    }

    /// <summary>
    /// Gets a running production with the given index inside the current building.
    /// </summary>
    /// <param name="slotIndex">Index of the production.</param>
    /// <returns>The found production.</returns>
    public BasicProduction GetProductionInsideBuilding(int slotIndex)
    {
        // Only running productions are searched; a finished one in the slot gives null.
        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID && activeProductions[i].productionSlot == slotIndex)
            {
                Debug.Log(activeProductions[i].productionSlot);
                return activeProductions[i];
            }
        }
        return null;
    }

    /// <summary>
    /// uniqueBuildingID is compared with the building ID, and the first match is returned. -1 means
    /// none was found.
    /// </summary>
    public int GetRemainingCycles(uint uniqueBuildingID)
    {
        // Matches by building only and ignores slots, so for a building with several productions
        // the first entry in list order decides the result.
        for (int i = 0; i < activeProductions.Count; i++)
        {
            if (activeProductions[i].ProductionBuildingID == uniqueBuildingID)
            {
                return activeProductions[i].ProductionCycles;
            }
        }
        for (int i = 0; i < finishedProductions.Count; i++)
        {
            if (finishedProductions[i].ProductionBuildingID == uniqueBuildingID)
            {
                return finishedProductions[i].ProductionCycles;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets the combined premium price of the given resources.
    /// </summary>
    /// <param name="resourcesToBuy">Resources to check.</param>
    /// <returns>Premium price as an integer.</returns>
    public int GetRemainingRecipeResourcesPremiumPrice(Dictionary<int, int> resourcesToBuy)
    {
        // Costs add up as floats and are rounded up once at the end, so partial costs can combine
        // into one premium unit.
        float combinedPremiumPrice = 0;
        foreach (KeyValuePair<int, int> resource in resourcesToBuy)
        {
            combinedPremiumPrice += GetResourcePremiumPrice(resource.Key, resource.Value);
        }
        return Mathf.CeilToInt(combinedPremiumPrice);
    }

    /// <summary>
    /// Gets the premium price of an item by using the amount of it, that is needed for the production.
    /// </summary>
    /// <param name="resourceID">ID of the resource.</param>
    /// <param name="amountNeeded">Amount of that resource that is needed and missing.</param>
    /// <returns>Premium price as a float.</returns>
    public float GetResourcePremiumPrice(int resourceID, int amountNeeded)
    {
        // The amount is negated, which turns the non-positive shortfalls from
        // CheckResourceAvailability into positive cost. A shortfall of -3 at PRICE_PREMIUM 0.5
        // costs 1.5.
        return ConfigManager.GetItem(resourceID).PRICE_PREMIUM * -1 * amountNeeded;
    }

    /// <summary>
    /// Collects every finished production of a building (the handler SpawnPin attaches to pins).
    /// Output goes to the matching storage with quests, XP, slot reset and cycle handling, and it
    /// stops at the first production that would overflow its storage.
    /// </summary>
    public void GetResources(uint uniqueBuildingID)
    {
        // Collected productions are gathered here and removed after the loop, because removing
        // while indexing forward would skip the next entry.
        List<BasicProduction> needToRemove = new List<BasicProduction>();
        for (int i = 0; i < finishedProductions.Count; i++)
        {
            var finishedProduction = finishedProductions[i];
            if (finishedProduction.ProductionBuildingID == uniqueBuildingID)
            {
                // Refreshes the matching full flag with this production's yield added, so the
                // check asks whether the storage would overflow after adding it.
                CheckStorageFullness(finishedProduction.FoodOrFellie, finishedProduction.ProducedAmount);
                if (finishedProduction.FoodOrFellie && StorageFull)
                {
                    WindowManager.OpenWindow<StorageFullPopUp>(true, false, true, false, false, true).SetStorageFullPopUp(true);
                    // Stops collecting altogether. Productions already collected in this pass
                    // still get particles and are removed after the loop.
                    break;
                }
                else if (!finishedProduction.FoodOrFellie && FellieStorageFull)
                {
                    WindowManager.OpenWindow<StorageFullPopUp>(true, false, true, false, false, true).SetStorageFullPopUp(false);
                    break;
                }
                else
                {
                    if (finishedProduction.FoodOrFellie)
                    {
                        if (Storage.ContainsKey(finishedProduction.ProducedResource))
                        {
                            Storage[finishedProduction.ProducedResource] = Storage[finishedProduction.ProducedResource] + finishedProduction.ProducedAmount;
                        }
                        else
                        {
                            Storage.Add(finishedProduction.ProducedResource, finishedProduction.ProducedAmount);
                        }
                    }
                    else
                    {
                        if (FellieStorage.ContainsKey(finishedProduction.ProducedResource))
                        {
                            FellieStorage[finishedProduction.ProducedResource] = FellieStorage[finishedProduction.ProducedResource] + finishedProduction.ProducedAmount;
                        }
                        else
                        {
                            FellieStorage.Add(finishedProduction.ProducedResource, finishedProduction.ProducedAmount);
                        }
                    }
                    int[] data = new int[3] { 3, finishedProduction.ProducedResource, finishedProduction.ProducedAmount };
                    QuestManager.CheckAndUpdateEasyProductions(finishedProduction.ProducedResource, finishedProduction.ProducedAmount);
                    QuestManager.UpdateHardQuests(data);
                    PlayerManager.AddExperience(ConfigManager.GetItem(finishedProduction.ProducedResource).HARVEST_XP);

                    // The slot is reset before the cycle logic, so a tree restart finds its slot
                    // changed by SetBaseState.
                    SetBaseState(finishedProduction.ProductionBuildingID, finishedProduction.productionSlot);
                    // ProductionCycles is -1 for non-tree productions, so neither branch runs for
                    // them; a value of 1 means the last cycle was just harvested.
                    if (finishedProduction.ProductionCycles == 1)
                    {
                        BuildingManager.Instance.SpawnObstacle(finishedProduction.ReferenceBuilding);
                        if (finishedProduction.ReferencePin != null)
                        {
                            finishedProduction.ReferencePin.DestroyYourself(.01f);
                        }
                    }
                    else if (finishedProduction.ProductionCycles > 1)
                    {
                        // Restarts the tree in slot 0 on the food side with one cycle fewer.
                        // StartProduction takes no ingredients for tree-category items.
                        StartProduction(finishedProduction.ProducedResource, finishedProduction.ReferenceBuilding, 0, true, finishedProduction.ProductionCycles - 1);
                    }
                    needToRemove.Add(finishedProduction);
                }
            }
        }
        // One grouped particle effect for everything collected in this call; it returns at once if
        // nothing was collected.
        ActivateResourceParticleEffect(needToRemove);

        for (int j = 0; j < needToRemove.Count; j++)
        {
            finishedProductions.Remove(needToRemove[j]);
        }
    }

    /// <summary>
    /// Full means stored total plus producedAmount is above UpgradeLevel × the per-extension config
    /// value. With level 3 and 50 per extension the capacity is 150, so 140 stored plus 15 produced
    /// gives 155 and sets the flag.
    /// </summary>
    public void CheckStorageFullness(bool foodOrFellie, int producedAmount = 0)
    {
        int amountOfFood = producedAmount;
        if (foodOrFellie)
        {
            foreach (KeyValuePair<int, int> ressource in Storage)
            {
                // Sums every value, including negative ones, which lower the total.
                amountOfFood += ressource.Value;
            }
            // The config string is parsed as a float and truncated to int before multiplying, so
            // 49.9 counts as 49.
            if (BuildingManager.Storage.UpgradeLevel * (int)float.Parse(ConfigManager.GetGlobalValue("storage_per_extension_slots")) >= amountOfFood)
            {
                StorageFull = false;
            }
            else
            {
                StorageFull = true;
            }
        }
        else
        {
            foreach (KeyValuePair<int, int> ressource in FellieStorage)
            {
                amountOfFood += ressource.Value;
            }
            if (BuildingManager.FellieStorage.UpgradeLevel * (int)float.Parse(ConfigManager.GetGlobalValue("fellie_storage_per_extension_slots")) >= amountOfFood)
            {
                FellieStorageFull = false;
            }
            else
            {
                FellieStorageFull = true;
            }
        }
    }

    /// <summary>
    /// Collects the finished production in one slot of the given building. Unlike GetResources it
    /// does not check the storage full flags, and it removes the production as soon as it is found.
    /// </summary>
    public void GetResourcesInsideBuilding(uint uniqueBuildingID, int slotIndex)
    {
        for (int i = 0; i < finishedProductions.Count; i++)
        {
            // The local is a reference to the list entry, so the removal below acts on the same
            // object.
            var finishedProduction = finishedProductions[i];
            if (finishedProduction.ProductionBuildingID == uniqueBuildingID && finishedProduction.productionSlot == slotIndex)
            {
                if (finishedProduction.FoodOrFellie)
                {
                    if (Storage.ContainsKey(finishedProduction.ProducedResource))
                    {
                        Storage[finishedProduction.ProducedResource] = Storage[finishedProduction.ProducedResource] + finishedProduction.ProducedAmount;
                    }
                    else
                    {
                        Storage.Add(finishedProduction.ProducedResource, finishedProduction.ProducedAmount);
                    }
                }
                else
                {
                    if (FellieStorage.ContainsKey(finishedProduction.ProducedResource))
                    {
                        FellieStorage[finishedProduction.ProducedResource] = FellieStorage[finishedProduction.ProducedResource] + finishedProduction.ProducedAmount;
                    }
                    else
                    {
                        FellieStorage.Add(finishedProduction.ProducedResource, finishedProduction.ProducedAmount);

                    }
                }
                // The last cycle spawns an obstacle, lets the pin go and drops any deferred pin
                // for this building. The pin key removed here is the bare building ID, which
                // matches the composite key for slot 0.
                if (finishedProduction.ProductionCycles == 1)
                {
                    BuildingManager.Instance.SpawnObstacle(finishedProduction.ReferenceBuilding);
                    TriggerPinDestruction(finishedProduction.ReferenceBuilding);
                    pinMethodReferences.Remove(finishedProduction.ReferenceBuilding.UniqueBuildingID);
                    // Closes the tree window because the tree production it showed is over.
                    if (WindowManager.IsWindowOpen<GUITreeProductionWindow>())
                    {
                        WindowManager.GetActiveWindow<GUITreeProductionWindow>().OnClickClose();
                    }
                }
                int[] data = new int[3] { 3, finishedProduction.ProducedResource, finishedProduction.ProducedAmount };
                QuestManager.CheckAndUpdateEasyProductions(finishedProduction.ProducedResource, finishedProduction.ProducedAmount);
                QuestManager.UpdateHardQuests(data);

                // The single-production overload spawns from the selected building, so this method
                // expects that building to be the selected one.
                ActivateResourceParticleEffect(finishedProduction);

                // The final-cycle case skips SetBaseState, so the slot is not reset after the
                // obstacle has been spawned.
                if (finishedProduction.ProductionCycles != 1)
                {
                    SetBaseState(uniqueBuildingID, slotIndex);
                }
                finishedProductions.Remove(finishedProduction);
                finishedProduction = null;
                // Only the first matching production is collected per call.
                break;
            }
        }
    }

    /// <summary>
    /// Gets the amount of items/resources of a specific type that are stored.
    /// </summary>
    /// <param name="resourceID">ID of the resource.</param>
    /// <returns>Amount of resource as an integer.</returns>
    public int GetStorageAmount(int resourceID, bool checkForLastSeed = true)
    {
        // GetItem's result is dereferenced directly, so an unknown ID throws here.
        ConfigSchemes.DataItem resource = ConfigManager.GetItem(resourceID);
        int amount = 0;
        switch (resource.CATEGORY)
        {
            case "fellie_product":
                FellieStorage.TryGetValue(resourceID, out amount);
                break;

            case "field":
                Storage.TryGetValue(resourceID, out amount);
                // For "field" items one unit is held back when checkForLastSeed is true: 4 stored
                // reports 3, and 0 stays 0.
                if (amount > 0 && checkForLastSeed)
                    amount--;
                break;

            default:
                Storage.TryGetValue(resourceID, out amount);
                break;
        }
        return amount;
    }

    /// <summary>
    /// Builds the amount of each ingredient to ask for when producing an item. Items whose
    /// BUILDING_ID is 22 get their raw recipe, and other items adjust only ingredients with
    /// BUILDING_ID 22 that are already in Storage.
    /// </summary>
    public Dictionary<int, int> ResourcesNeeded(int producedResource)
    {
        if (ConfigManager.GetItem(producedResource).BUILDING_ID == 22)
        {
            return ConfigManager.GetCraftingRecipe(producedResource).INGREDIENTS;
        }

        Dictionary<int, int> recipe = ConfigManager.GetCraftingRecipe(producedResource).INGREDIENTS;
        Dictionary<int, int> neededResources = new Dictionary<int, int>();
        foreach (KeyValuePair<int, int> pair in recipe)
        {
            if (Storage.ContainsKey(pair.Key))
            {
                // Only ingredients with BUILDING_ID 22 get the adjusted amount; every other
                // ingredient keeps its recipe amount.
                if (ConfigManager.GetItem(pair.Key).BUILDING_ID == 22)
                {
                    int amountNeeded = 0;
                    if (Storage[pair.Key] >= 0)
                    {
                        // Stored 2, need 5 gives 2 - 5 = -3, which is at or below zero, so the
                        // amount is 5 + 1 = 6.
                        if ((Storage[pair.Key] - pair.Value) <= 0)
                        {
                            amountNeeded = pair.Value + 1;
                        }
                        else
                        {
                            // Stored 5, need 2 gives a surplus of 3, so the amount is -3 + 1 = -2.
                            amountNeeded = ((Storage[pair.Key] - pair.Value) * -1) + 1;
                        }
                    }
                    else
                    {
                        // With a negative stored value, for example -1 and need 2, the difference
                        // is -3, so the amount is the plain recipe amount 2.
                        if ((Storage[pair.Key] - pair.Value) <= 0)
                        {
                            amountNeeded = pair.Value;
                        }
                        else
                        {
                            amountNeeded = ((Storage[pair.Key] - pair.Value) * -1);
                        }

                    }
                    neededResources.Add(pair.Key, amountNeeded);
                }
                else
                {
                    neededResources.Add(pair.Key, pair.Value);
                }
            }
            else
            {
                neededResources.Add(pair.Key, pair.Value);
            }
        }

        return neededResources;
    }

    /// <summary>
    /// Sets the production slot inside the building back to its base state.
    /// </summary>
    /// <param name="uniqueBuildingID">Unique ID of the building that holds the slot.</param>
    /// <param name="slotIndex">Index of the slot.</param>
    public void SetBaseState(uint uniqueBuildingID, int slotIndex)
    {
        BaseBuilding building;
        // An unknown ID leaves everything unchanged, including any deferred pin entry.
        if ((building = BuildingManager.Instance.GetUniqueBuilding(uniqueBuildingID)) != null)
        {
            if (building.BuildingID == 22)
            {
                BuildingManager.Instance.RemoveField(building, slotIndex);
                SoundManager.PlayWorldSound(building.gameObject, "harvest", 0f);
            }
            // Buildings with a non-zero MAX_PRODUCTION_CYCLES keep the slot at 1 instead of
            // emptying it, and child 0 is hidden, the object SetFinishedState shows.
            if (ConfigManager.GetBuilding(building.BuildingID).MAX_PRODUCTION_CYCLES != 0)
            {
                building.ProductionSlots[slotIndex] = 1;
                building.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                building.ProductionSlots[slotIndex] = 0;
                if (ConfigManager.GetBuilding(building.BuildingID).BUILDING_TYPE == "production")
                {
                    // Production buildings show idle particles only when none of their productions
                    // is still running.
                    if (!CheckForActiveProductions(building))
                    {
                        building.transform.Find("IdleParticles").gameObject.SetActive(true);
                    }
                    else
                    {
                        building.transform.Find("SteamParticles").gameObject.SetActive(true);
                    }
                }
            }
            if (building.Pin != null)
            {
                TriggerPinDestruction(building);
            }
            // Same composite key as SetFinishedState: building ID plus slot × 10000.
            if (pinMethodReferences.ContainsKey(uniqueBuildingID + (uint)slotIndex * 10000))
            {
                pinMethodReferences.Remove(uniqueBuildingID + (uint)slotIndex * 10000);
            }
            BuildingManager.Instance.DisableFinishParticles(building, slotIndex);
        }
    }

    /// <summary>
    /// Starts a production given the necessary parameters.
    /// </summary>
    /// <param name="productID">ID of the resource to produce.</param>
    /// <param name="building">Building that produces the resource.</param>
    /// <param name="slotIndex">Production slot, according to the building, to use.</param>
    /// <param name="foodOrFellie">True for FOOD. False for FELLIE.</param>
    public void StartProduction(int productID, BaseBuilding building, int slotIndex, bool foodOrFellie, int cyclesLeft = 0)
    {
        // -1 is treated as "no free slot", and nothing is created.
        if (slotIndex == -1) return;
        ConfigSchemes.DataCrafting generalResource = ConfigManager.GetCraftingRecipe(productID);
        BasicProduction production = new BasicProduction
        {
            CurrentProductionState = BasicProduction.ProductionState.running,
            ProductionTime = generalResource.DURATION
        };
        // The counter starts at the full recipe duration in seconds and is then reduced by Update.
        production.ProductionCounter = generalResource.DURATION;
        production.ProductionBuildingID = building.UniqueBuildingID;
        production.ProducedResource = productID;
        // OUTPUT is cast to short, so values above short.MaxValue wrap around.
        production.ProducedAmount = (short)generalResource.OUTPUT;
        // StartTime is UTC; CheckForFinishedProductions uses it after loading to work out how much
        // time is left.
        production.StartTime = DateTime.UtcNow;
        Dictionary<int, int> recipe = generalResource.INGREDIENTS;
        production.productionSlot = slotIndex;
        production.FoodOrFellie = foodOrFellie;
        production.ReferenceBuilding = building;
        if (ConfigManager.GetBuilding(building.BuildingID).BUILDING_TYPE == "production")
        {
            building.transform.Find("IdleParticles").gameObject.SetActive(false);
            building.transform.Find("SteamParticles").gameObject.SetActive(true);
            int specificBuildingAmount = BuildingManager.Instance.GetSpecificBuildingAmount(building.BuildingID);
            if (ConfigManager.GetBuilding(building.BuildingID).NAME == "juice_factory")
            {
                SoundManager.PlayWorldSound(building.gameObject, "juiceshop", -1f);
            }
            else
            {
                SoundManager.PlayWorldSound(building.gameObject, "fabric_generic_01", -1f);
            }
        }
        // Runs before the production is added to the list, so a window refresh here does not yet
        // see the new production.
        SetProductionWindowAndSlots(productID, slotIndex, building);
        if (ConfigManager.GetItem(productID).CATEGORY == "tree")
        {
            // Trees keep the cycles passed in, which GetResources lowers by one at each restart.
            production.ProductionCycles = cyclesLeft;
        }
        else
        {
            // -1 marks productions that never repeat; GetResources and SpawnPin test for 1, above
            // 1 and 0, so -1 matches none of them.
            production.ProductionCycles = -1;
            if (foodOrFellie)
            {
                foreach (KeyValuePair<int, int> ingredient in recipe)
                {
                    // The indexer read needs each ingredient key to exist in Storage, and results
                    // may drop below zero.
                    Storage[ingredient.Key] = Storage[ingredient.Key] - ingredient.Value;
                }
            }
            else
            {
                foreach (KeyValuePair<int, int> ingredient in recipe)
                {
                    FellieStorage[ingredient.Key] = FellieStorage[ingredient.Key] - ingredient.Value;
                }
            }
        }
        activeProductions.Add(production);


        // While the tutorial runs, its manager also gets the production so it can follow it.
        if (TutorialManager.tutorialRunning)
        {
            TutorialManager.Instance.ProductionsToCheck.Add(production);
        }
    }

    #endregion Methods

    #region PrivateMethods

    /// <summary>
    /// Instantiates the flying resource particles and sets them according to the productions that are to be finished.
    /// </summary>
    /// <param name="production">Finished productions to show.</param>
    private void ActivateResourceParticleEffect(List<BasicProduction> production)
    {
        // Groups finished productions by resource and spawns one flying object per distinct
        // resource with the summed amount, plus one for the total harvest XP. [A:5, B:3, A:2]
        // gives A:7 and B:3.
        if (production.Count == 0) return;

        List<GameObject> flyingResourceObjects = new List<GameObject>();
        List<int> producedResources = new List<int>();
        List<short> producedAmount = new List<short>();
        short harvestXP = 0;
        for (int i = 0; i < production.Count; i++)
        {
            // The first production always starts a new group; later ones join an existing group
            // when the resource was already seen.
            if (i != 0)
            {
                int resourceIndex = producedResources.IndexOf(production[i].ProducedResource);
                if (resourceIndex != -1)
                {
                    producedAmount[resourceIndex] += production[i].ProducedAmount;
                }
                else
                {
                    GameObject flyingResourceObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
                    flyingResourceObjects.Add(flyingResourceObject);
                    producedResources.Add(production[i].ProducedResource);
                    producedAmount.Add(production[i].ProducedAmount);
                }
            }
            else
            {
                GameObject flyingResourceObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
                flyingResourceObjects.Add(flyingResourceObject);
                producedResources.Add(production[i].ProducedResource);
                producedAmount.Add(production[i].ProducedAmount);
            }

            // XP is summed into a short, and each item's HARVEST_XP is cast to short first.
            harvestXP += (short)ConfigManager.GetItem(production[i].ProducedResource).HARVEST_XP;
        }
        // The spawn point comes from the first production's building, which must still exist,
        // because the lookup result is dereferenced.
        Vector3 spawnPosition = BuildingManager.Instance.GetUniqueBuilding(production[0].ProductionBuildingID).transform.position;

        Vector3 targetPosition;
        // The target storage depends on the first production's category, and the whole batch flies
        // there.
        if (ConfigManager.GetItem(production[0].ProducedResource).CATEGORY != "fellie_product")
        {
            targetPosition = GameObject.FindGameObjectWithTag("Storage").transform.position;
        }
        else
        {
            targetPosition = GameObject.FindGameObjectWithTag("FellieStorage").transform.position;
        }

        for (int i = 0; i < flyingResourceObjects.Count; i++)
        {
            flyingResourceObjects[i].GetComponent<FlyingResources>().SetParticleEffect(spawnPosition, targetPosition, producedResources[i], producedAmount[i]);

        }
        // One extra object carries the summed XP to the experience display.
        GameObject particle = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        particle.GetComponent<FlyingResources>().SetParticleEffect(spawnPosition, UIMainTop.TransformExperience.position, (int)Currency.Experience, harvestXP);
    }

    /// <summary>
    /// Instantiates the flying resource particle and sets it according to the production that is to be finished.
    /// </summary>
    /// <param name="production">Finished production to show.</param>
    private void ActivateResourceParticleEffect(BasicProduction production)
    {
        GameObject flyingResourcesObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        GameObject flyingExpResourcesObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        Vector3 spawnPosition;
        // Items whose BUILDING_ID is 22 spawn at the child of the selected building at the
        // production's slot index instead of at the building itself.
        if (ConfigManager.GetItem(production.ProducedResource).BUILDING_ID == 22)
        {
            spawnPosition = BuildingManager.Instance.selectedProductionBuilding.transform.GetChild(production.productionSlot).position;
        }
        else
        {
            spawnPosition = BuildingManager.Instance.selectedProductionBuilding.transform.position;
        }

        Vector3 targetPosition;
        int buildingId = ConfigManager.GetItem(production.ProducedResource).BUILDING_ID;
        // Items with BUILDING_ID -1 fly to the fellie storage and all others to the food storage;
        // this overload decides by BUILDING_ID, while the list overload decides by category.
        if (buildingId != -1)
        {
            targetPosition = GameObject.FindGameObjectWithTag("Storage").transform.position;
        }
        else
        {
            targetPosition = GameObject.FindGameObjectWithTag("FellieStorage").transform.position;
        }
        flyingResourcesObject.GetComponent<FlyingResources>().SetParticleEffect(spawnPosition, targetPosition, production.ProducedResource, production.ProducedAmount);
        // The XP particle uses the item's HARVEST_XP cast to short.
        flyingExpResourcesObject.GetComponent<FlyingResources>().SetParticleEffect(spawnPosition, UIMainTop.TransformExperience.position, (int)Currency.Experience, (short)ConfigManager.GetItem(production.ProducedResource).HARVEST_XP);
    }

    /// <summary>
    /// Adds the OnInitialize method to the GameManager event. Also allocates memory for the lists and the dictionary.
    /// </summary>
    private void Awake()
    {
        // Any later Awake replaces the static Instance, so the static helpers read the most
        // recently awakened manager.
        Instance = this;

        // Each handler is removed before it is added so that it is subscribed once even if Awake
        // runs again.
        GameManager.OnInitialized -= new GameManager.GameDelegate(Initialize);
        GameManager.OnInitialized += new GameManager.GameDelegate(Initialize);

        // LoadProductions, TriggerPinSpawns and LoadStorage all wait for OnBuildingsLoaded,
        // because they look up buildings and read BuildingManager's storage buildings.
        BuildingManager.OnBuildingsLoaded -= new BuildingManager.FinishedLoading(this.LoadProductions);
        BuildingManager.OnBuildingsLoaded += new BuildingManager.FinishedLoading(this.LoadProductions);

        BuildingManager.OnBuildingsLoaded -= new BuildingManager.FinishedLoading(TriggerPinSpawns);
        BuildingManager.OnBuildingsLoaded += new BuildingManager.FinishedLoading(TriggerPinSpawns);

        BuildingManager.OnBuildingsLoaded -= new BuildingManager.FinishedLoading(LoadStorage);
        BuildingManager.OnBuildingsLoaded += new BuildingManager.FinishedLoading(LoadStorage);

        GameManager.OnSave -= SaveStorage;
        GameManager.OnSave += SaveStorage;

        // Unlike the other handlers, this one is only added, with no removal first; OnDisable
        // removes it.
        WindowManager.OnLastWindowClosed += TriggerPinSpawns;

        activeProductions = new List<BasicProduction>();
        finishedProductions = new List<BasicProduction>();
        toRemove = new List<BasicProduction>();

        // The static storages are replaced with empty ones, and LoadStorage merges saved values
        // into them.
        Storage = new Dictionary<int, int>();
        FellieStorage = new Dictionary<int, int>();
    }

    /// <summary>
    /// Checks if the production is finished, based on the time passed. Sorts out if the production goes into the active list or the finished list.
    /// </summary>
    /// <param name="productionToCheck">Production to check.</param>
    private void CheckForFinishedProductions(BasicProduction productionToCheck)
    {
        // Elapsed time comes from the stored UTC StartTime, so time spent while the game was
        // closed counts.
        TimeSpan timePassed = DateTime.UtcNow.Subtract(productionToCheck.StartTime);
        // A running production that started 250 s ago with ProductionTime 600 goes back into the
        // active list with 350 s left. Anything past its time, or not running, goes to the
        // finished list.
        if (productionToCheck.CurrentProductionState == BasicProduction.ProductionState.running && timePassed.TotalSeconds < productionToCheck.ProductionTime)
        {
            productionToCheck.ProductionCounter = productionToCheck.ProductionTime - timePassed.TotalSeconds;
            activeProductions.Add(productionToCheck);
            // Only "product" category items restart the production-building particles and looping
            // sound on load.
            if (ConfigManager.GetItem(productionToCheck.ProducedResource).CATEGORY == "product")
            {
                productionToCheck.ReferenceBuilding.transform.Find("IdleParticles").gameObject.SetActive(false);
                productionToCheck.ReferenceBuilding.transform.Find("SteamParticles").gameObject.SetActive(true);
                if (ConfigManager.GetBuilding(productionToCheck.ReferenceBuilding.BuildingID).NAME == "juice_factory")
                {
                    SoundManager.PlayWorldSound(productionToCheck.ReferenceBuilding.gameObject, "juiceshop", -1f);
                }
                else
                {
                    SoundManager.PlayWorldSound(productionToCheck.ReferenceBuilding.gameObject, "fabric_generic_01", -1f);

                }
            }
        }
        else
        {
            // The finished state runs before the production is added to finishedProductions, so
            // pins and slot marks exist before it can be collected.
            SetFinishedState(productionToCheck, true);
            finishedProductions.Add(productionToCheck);
        }
    }

    /// <summary>
    /// Checks when the application gets paused or unpaused.
    /// </summary>
    /// <param name="focus">True when focused. False when paused.</param>
    private void OnApplicationFocus(bool focus)
    {
        // The first focus event after start is ignored, because no background time has been
        // recorded yet.
        if (freshStart)
        {
            freshStart = false;
            return;
        }
        if (!focus)
        {
            toBackgroundTime = DateTime.UtcNow;
        }
        else
        {
            // On regaining focus the whole gap since focus was lost comes off every counter in one
            // step.
            SubtractBackgroundTime();
        }
    }

    /// <summary>
    /// Subctracts the time that the app is in the background.
    /// </summary>
    private void SubtractBackgroundTime()
    {
        TimeSpan timeToSubtract = DateTime.UtcNow.Subtract(toBackgroundTime);
        CountDownProductions(timeToSubtract.TotalSeconds);
    }

    /// <summary>
    /// Takes production list and decrements them to the currentTime.
    /// </summary>
    /// <param name="timeToSubtract">Seconds that should be subtracted.</param>
    private void CountDownProductions(double timeToSubtract)
    {
        for (int i = 0; i < activeProductions.Count; i++)
        {
            // Counters can drop below zero; any value of zero or less counts as finished.
            activeProductions[i].ProductionCounter -= timeToSubtract;
            ShowProgressTimes(activeProductions[i]);
            if (activeProductions[i].ProductionCounter <= 0)
            {
                // Finished state and window updates happen inside the loop. List membership
                // changes only after it, because removing while indexing forward would skip
                // entries.
                SetFinishedState(activeProductions[i]);
                TriggerOpenWindowToFinishedState(activeProductions[i]);
                toRemove.Add(activeProductions[i]);
            }
        }
        for (int i = 0; i < toRemove.Count; i++)
        {
            activeProductions.Remove(toRemove[i]);
            // Order matters: each entry leaves the active list before joining the finished list,
            // so it is never counted as both running and finished.
            finishedProductions.Add(toRemove[i]);
        }
        toRemove.Clear();

    }

    /// <summary>
    /// Loads the item and crafting data from the config.
    /// </summary>
    private void Initialize()
    {
        // These are the lists OnDisable clears later.
        ItemData = ConfigManager.GetItems();
        CraftingData = ConfigManager.GetCraftingRecipes();
    }

    /// <summary>
    /// Loads the running and finished productions from disk.
    /// </summary>
    private void LoadProductions()
    {
        // Without a saved "productions" entry nothing is loaded and both lists stay empty.
        if (SaveManager.Module.Get<string>("productions") != null)
        {
            Dictionary<int, BasicProduction> savedProductions = JsonConvert.DeserializeObject<Dictionary<int, BasicProduction>>(SaveManager.Module.Get<string>("productions"));
            // Keys are looked up as 0 to Count-1, the layout SaveProductions writes: active
            // entries first, then finished ones.
            for (int i = 0; i < savedProductions.Count; i++)
            {
                BasicProduction production = new BasicProduction();
                if (savedProductions.TryGetValue(i, out production))
                {
                    // The building reference is looked up again from the saved unique building ID;
                    // it can be null if no building has that ID.
                    production.ReferenceBuilding = BuildingManager.Instance.GetUniqueBuilding(production.ProductionBuildingID);
                    CheckForFinishedProductions(production);
                }
            }
        }
    }

    /// <summary>
    /// Loads the storage from disk.
    /// </summary>
    private void LoadStorage()
    {
        // The saved amounts are added to whatever the dictionaries already hold, so values added
        // before loading are kept and summed with them.
        if (SaveManager.Module.Get<string>("storageData") != null)
        {
            Dictionary<int, int> savedStorage = JsonConvert.DeserializeObject<Dictionary<int, int>>(SaveManager.Module.Get<string>("storageData"));
            foreach (KeyValuePair<int, int> row in savedStorage)
            {
                if (Storage.ContainsKey(row.Key))
                {
                    Storage[row.Key] += row.Value;
                }
                else
                {
                    Storage.Add(row.Key, row.Value);
                }
            }
        }

        if (SaveManager.Module.Get<string>("fellieStorageData") != null)
        {
            Dictionary<int, int> savedFellieStorage = JsonConvert.DeserializeObject<Dictionary<int, int>>(SaveManager.Module.Get<string>("fellieStorageData"));
            foreach (KeyValuePair<int, int> row in savedFellieStorage)
            {
                if (FellieStorage.ContainsKey(row.Key))
                {
                    FellieStorage[row.Key] += row.Value;
                }
                else
                {
                    FellieStorage.Add(row.Key, row.Value);
                }
            }
        }
        // The full flags are recomputed once both storages are loaded, so they reflect the saved
        // amounts before anything else is collected.
        CheckStorageFullness(true, 0);
        CheckStorageFullness(false, 0);
    }

    /// <summary>
    /// Removes the OnInitialize method from the GameManager event. Also clears memory from the lists and the dictionary.
    /// </summary>
    private void OnDisable()
    {
        // These collections are static, so clearing them here empties them for every other reader
        // too.
        CraftingData?.Clear();
        ItemData?.Clear();
        Storage?.Clear();
        FellieStorage?.Clear();

        GameManager.OnInitialized -= new GameManager.GameDelegate(Initialize);

        BuildingManager.OnBuildingsLoaded -= new BuildingManager.FinishedLoading(this.LoadProductions);

        BuildingManager.OnBuildingsLoaded -= new BuildingManager.FinishedLoading(TriggerPinSpawns);

        BuildingManager.OnBuildingsLoaded -= new BuildingManager.FinishedLoading(LoadStorage);
        GameManager.OnSave -= SaveStorage;

        WindowManager.OnLastWindowClosed -= TriggerPinSpawns;
    }

    /// <summary>
    /// Saves the running and finished productions to disk.
    /// </summary>
    public void SaveProductions()
    {
        Dictionary<int, BasicProduction> productions = new Dictionary<int, BasicProduction>();
        for (int i = 0; i < activeProductions.Count; i++)
        {
            productions.Add(i, activeProductions[i]);
        }
        // The index runs on from activeProductions.Count, so finished entries get keys after the
        // active ones; subtracting the active count maps each key back to its finished-list index.
        for (int i = activeProductions.Count, iterations = activeProductions.Count + finishedProductions.Count; i < iterations; i++)
        {
            productions.Add(i, finishedProductions[i - activeProductions.Count]);
        }
        SaveManager.Module.Set("productions", JsonConvert.SerializeObject(productions));
    }

    /// <summary>
    /// Saves the storage with the amount of resources inside to disk.
    /// </summary>
    private void SaveStorage()
    {
        // Copies each storage into a new dictionary before serializing it under its own key, the
        // keys LoadStorage reads.
        Dictionary<int, int> storage = new Dictionary<int, int>();
        foreach (KeyValuePair<int, int> row in Storage)
        {
            storage.Add(row.Key, row.Value);
        }
        SaveManager.Module.Set("storageData", JsonConvert.SerializeObject(storage));

        Dictionary<int, int> fellieStorage = new Dictionary<int, int>();
        foreach (KeyValuePair<int, int> row in FellieStorage)
        {
            fellieStorage.Add(row.Key, row.Value);
        }
        SaveManager.Module.Set("fellieStorageData", JsonConvert.SerializeObject(fellieStorage));
    }

    /// <summary>
    /// Sets the production to finished state.
    /// </summary>
    /// <param name="finishedProduction">Production to check.</param>
    /// <param name="loading">True if production is finished while loading the game. False otherwise.</param>
    private void SetFinishedState(BasicProduction finishedProduction, bool loading = false)
    {
        // Marks a production finished. Its slot becomes 2, cycle buildings show child 0, the
        // building's particles and sounds stop, and a collection pin spawns now or is deferred
        // while any window is open.
        finishedProduction.CurrentProductionState = BasicProduction.ProductionState.finished;
        BaseBuilding referenceBuilding =  BuildingManager.Instance.GetUniqueBuilding(finishedProduction.ProductionBuildingID);
        if (referenceBuilding != null)
        {
            // 2 is the slot value TriggerPinDestruction treats as still holding something to
            // collect, and SetBaseState resets it.
            referenceBuilding.ProductionSlots[finishedProduction.productionSlot] = 2;
            // For buildings with a non-zero MAX_PRODUCTION_CYCLES, child 0 is shown to mark the
            // harvest as ready, and SetBaseState hides it again.
            if (ConfigManager.GetBuilding(referenceBuilding.BuildingID).MAX_PRODUCTION_CYCLES != 0)
            {
                referenceBuilding.transform.GetChild(0).gameObject.SetActive(true);
                SoundManager.PlayWorldSound(referenceBuilding.gameObject, "tree", 0f);
            }
            if(referenceBuilding.BuildingID == 22)
            {
                BuildingManager.Instance.SwapField(referenceBuilding, finishedProduction.productionSlot);
            }
            if (ConfigManager.GetBuilding(referenceBuilding.BuildingID).BUILDING_TYPE == "production")
            {
                referenceBuilding.transform.Find("IdleParticles").gameObject.SetActive(false);
                referenceBuilding.transform.Find("SteamParticles").gameObject.SetActive(false);
                SoundManager.StopObjectWorldSounds(referenceBuilding.gameObject);
            }
            // While a window is open the pin spawn is stored under building ID + slot × 10000 and
            // run later by TriggerPinSpawns. If that key is already stored, the else branch spawns
            // the pin at once.
            if (WindowManager.IsAnyWindowOpen() && !pinMethodReferences.ContainsKey(finishedProduction.ProductionBuildingID + (uint)finishedProduction.productionSlot * 10000))
            {
                // The delegate captures the building and the production, so the deferred spawn
                // uses them as they are when TriggerPinSpawns runs.
                UnityEngine.Events.UnityAction pinMethodReference = delegate { SpawnPin(referenceBuilding, finishedProduction); };
                pinMethodReferences.Add(finishedProduction.ProductionBuildingID + (uint)finishedProduction.productionSlot * 10000, pinMethodReference);
            }
            else
            {
                SpawnPin(referenceBuilding, finishedProduction);
            }
            BuildingManager.Instance.EnableFinishParticles(referenceBuilding, finishedProduction.productionSlot);
        }
    }

    /// <summary>
    /// Sets the production window according to theproduction that is to be started.
    /// </summary>
    /// <param name="productID">ID of the item.</param>
    /// <param name="slotIndex">Index of the building production slot.</param>
    private void SetProductionWindowAndSlots(int productID, int slotIndex, BaseBuilding building)
    {
        // With either production window open, the slot is marked only when it is in range and
        // empty (0), and the production window is told to show it.
        if (WindowManager.IsWindowOpen<GUIProductionWindow>() || WindowManager.IsWindowOpen<GUITreeProductionWindow>())
        {
            if (slotIndex < building.ProductionSlots.Length && slotIndex > -1 && building.ProductionSlots[slotIndex] == 0)
            {
                building.ProductionSlots[slotIndex] = 1;
                // Always asks for a GUIProductionWindow, even when only the tree window is open.
                WindowManager.GetActiveWindow<GUIProductionWindow>().EnableProduction(slotIndex, productID);
            }
        }
        else if (ConfigManager.GetBuilding(building.BuildingID).BUILDING_TYPE == "tree")
        {
            // With no production window open, only tree buildings get their slot marked, and
            // slotIndex is not range-checked here.
            building.ProductionSlots[slotIndex] = 1;
        }
    }

    /// <summary>
    /// Sets the time left inside the ProductionSlot of the production window.
    /// </summary>
    /// <param name="production">Production to evaluate.</param>
    private void ShowProgressTimes(BasicProduction production)
    {
        // Times are pushed only when the production belongs to the selected building, so a window
        // never shows another building's timers.
        if (WindowManager.IsWindowOpen<GUIProductionWindow>() && production.ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID)
        {
            WindowManager.GetActiveWindow<GUIProductionWindow>().ShowProductionTimes(production);
        }
        if (WindowManager.IsWindowOpen<GUITreeProductionWindow>() && production.ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID)
        {
            WindowManager.GetActiveWindow<GUITreeProductionWindow>().ShowFoodProductionTimes(production);
        }
    }

    /// <summary>
    /// Spawns a pin on a building whose production is finished.
    /// </summary>
    /// <param name="building">Building to evaluate.</param>
    /// <param name="production">Finished production of the building.</param>
    private void SpawnPin(BaseBuilding building, BasicProduction production)
    {
        // Does nothing when the building has no pin anchor or already has a pin, so deferred
        // spawns can run again without making a second pin.
        if (building.PinTransform != null && building.Pin == null)
        {
            Pin pin = PinManager.GeneratePin(building.PinTransform, PinManager.PinTypes.simple);
            // The pin collects every finished production of the whole building, not only the slot
            // that finished.
            PinManager.Instance.AssignMethodToPin(pin, delegate { GetResources(building.UniqueBuildingID); });
            string type = ConfigManager.GetBuilding(building.BuildingID).BUILDING_TYPE;
            if (type == "field")
            {
                pin.SetAsHarvestPin();
            }
            else if (type == "production")
            {
                pin.SetAsProductCollectionPin();
            }
            else if (type == "tree")
            {
                pin.SetAsTreeHarvestPin();
            }
            // A cycle building whose production has 0 cycles left gets a remove-obstacle pin and
            // an obstacle instead of an ordinary harvest.
            if (ConfigManager.GetBuilding(building.BuildingID).MAX_PRODUCTION_CYCLES != 0 && production != null && production.ProductionCycles == 0)
            {
                pin.SetAsRemoveObstaclePin();
                BuildingManager.Instance.SpawnObstacle(production.ReferenceBuilding);
            }
            building.Pin = pin;
        }
    }

    /// <summary>
    /// Updates the open windows for a production that just finished.
    /// </summary>
    /// <param name="production">Finished production to evaluate.</param>
    private void TriggerOpenWindowToFinishedState(BasicProduction production)
    {
        if (WindowManager.IsWindowOpen<GUIProductionWindow>())
        {
            if (production.ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID)
            {
                WindowManager.GetActiveWindow<GUIProductionWindow>().RefreshWindow();
            }
            // Closes the premium pay pop-up only when its checklist holds this production.
            if (WindowManager.IsWindowOpen<PremiumPayPopUp>() && WindowManager.GetActiveWindow<PremiumPayPopUp>().checkList.Contains(production))
            {
                WindowManager.GetActiveWindow<PremiumPayPopUp>().OnClickClose();
            }
            if (WindowManager.IsWindowOpen<OneButtonPopUp>())
            {
                WindowManager.GetActiveWindow<OneButtonPopUp>().OnClickClose();
            }
            if (WindowManager.IsWindowOpen<GUIPremiumShop>())
            {
                WindowManager.GetActiveWindow<GUIPremiumShop>().OnClickClose();
            }
            // Any video ad handler is destroyed when a production finishes while the production
            // window is open.
            if (AdManager.AlvarioVideoAdHandler != null)
            {
                Destroy(AdManager.AlvarioVideoAdHandler);
            }
        }

        if (WindowManager.IsWindowOpen<GUITreeProductionWindow>())
        {
            if (production.ProductionBuildingID == BuildingManager.Instance.selectedProductionBuilding.UniqueBuildingID)
            {
                // The tree window is updated through SetProductionSlot with the values 2 and 0.
                WindowManager.GetActiveWindow<GUITreeProductionWindow>().SetProductionSlot(2, 0);
            }
            if (WindowManager.IsWindowOpen<PremiumPayPopUp>() && WindowManager.GetActiveWindow<PremiumPayPopUp>().checkList.Contains(production))
            {
                WindowManager.GetActiveWindow<PremiumPayPopUp>().OnClickClose();
            }
            if (WindowManager.IsWindowOpen<OneButtonPopUp>())
            {
                WindowManager.GetActiveWindow<OneButtonPopUp>().OnClickClose();
            }
            if (WindowManager.IsWindowOpen<GUIPremiumShop>())
            {
                WindowManager.GetActiveWindow<GUIPremiumShop>().OnClickClose();
            }
        }
    }

    /// <summary>
    /// Checks for the number of running and finished productions and triggers the pin destruction if no running or finished productions are left.
    /// </summary>
    /// <param name="building">Building to check.</param>
    private void TriggerPinDestruction(BaseBuilding building)
    {
        // Counts slots that are 0 or 1 and slots that are not 3, and destroys the pin when the two
        // counts are equal, meaning no slot holds 2 or any value other than 0, 1 or 3. [1, 2]
        // keeps the pin; [1, 0] and [3, 3] destroy it.
        int finishedSlotCounter = 0;
        int emptySlotCounter = 0;
        for (int i = 0; i < building.ProductionSlots.Length; i++)
        {
            if (building.ProductionSlots[i] == 0 || building.ProductionSlots[i] == 1)
            {
                emptySlotCounter += 1;
            }
            if (building.ProductionSlots[i] != 3)
            {
                finishedSlotCounter += 1;
            }
        }
        if (finishedSlotCounter == emptySlotCounter && building.Pin != null)
        {
            building.Pin.DestroyYourself(.01f);
        }
    }

    /// <summary>
    /// Runs every deferred pin spawn, after buildings load and when the last window closes. Entries
    /// stay in the dictionary until SetBaseState or GetResourcesInsideBuilding removes them, and
    /// SpawnPin's check for an existing pin stops duplicates.
    /// </summary>
    private void TriggerPinSpawns()
    {
        foreach (KeyValuePair<uint, UnityEngine.Events.UnityAction> kvp in pinMethodReferences)
        {
            kvp.Value();
        }
    }
    /// <summary>
    /// Runs every frame.
    /// </summary>
    private void Update()
    {
        // Takes each frame's deltaTime off every running production, so counters are in seconds
        // and finish in the frame they reach zero.
        CountDownProductions(Time.deltaTime);
    }
    #endregion PrivateMethods
}
