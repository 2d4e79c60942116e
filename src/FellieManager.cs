using static ConfigSchemes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FellieManager : MonoBehaviour
{
    // EVENTS

    public delegate void FelliesLoaded();
    public static event FelliesLoaded OnFelliesLoaded;

    public delegate void NewEnclosure();
    public static event NewEnclosure OnNewEnclosure;

    // FELLIE PARAMETERS

    public static List<FellieEnclosure> FellieEnclosures { get; set; }
    public static FellieData CurrentFellieSpawning { get; set; }
    public static bool FellieSpawningComplete { get; set; }

    // CLASS PARAMETERS

    public static bool oneOrange;
    public static FellieManager Instance { get; set; }
    public FellieEnclosure SelectedEnclosure { get; set; }
    public static bool Summoning;

    // FAST FORWARD INFORMATION

    public static int GetFullFastForwardPrice()
    {
        int neededPrice = 0;
        for (int index = 0; index < Instance.SelectedEnclosure.ActiveFellies.Count; index++)
        {
            if (Instance.SelectedEnclosure.ActiveFellies[index].Data.StateOfProduction == FellieData.FellieDataState.RunningProduction)
            {
                TimeSpan remainingTime = Instance.SelectedEnclosure.ActiveFellies[index].Data.ProductionEndTime.Subtract(DateTime.UtcNow);
                // Price rounds up per fellie, so each running fellie costs at least one unit while
                // time remains. Example: 25 minutes left at "premium_per_10_min" = 2 gives 25/10*2
                // = 5. Summing per fellie can exceed one ceiling over the total time.
                neededPrice += Mathf.CeilToInt((float)remainingTime.TotalSeconds / 60 / 10 * float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min")));
            }
        }

        return neededPrice;
    }

    public static TimeSpan GetLongestProductionTime()
    {
        DateTime longestProductionTime = DateTime.UtcNow;

        foreach (FellieEnclosure enclosure in FellieEnclosures)
        {
            foreach (Fellie fellie in enclosure.ActiveFellies)
            {
                if (fellie.Data.StateOfProduction == FellieData.FellieDataState.RunningProduction
                    && DateTime.Compare(fellie.Data.ProductionEndTime, longestProductionTime) > 0)
                {
                    longestProductionTime = fellie.Data.ProductionEndTime;
                }
            }
        }

        return longestProductionTime.Subtract(DateTime.UtcNow);
    }

    public static bool MoreThanOneProductionInCurrentEnclosure()
    {
        // If there is only one Fellie in the enclosure, return false
        if (Instance.SelectedEnclosure.ActiveFellies.Count == 1)
            return false;

        // Count the runner fellies in this enclosure
        int numberOfRunnableFellies = 0;
        foreach (Fellie fellie in Instance.SelectedEnclosure.ActiveFellies)
        {
            if (fellie.Data.StateOfProduction == FellieData.FellieDataState.RunningProduction)
                numberOfRunnableFellies++;
        }

        // Only when there are more than one running fellies, return true
        if (numberOfRunnableFellies > 1)
            return true;

        return false;
    }

    public static List<Fellie> GetAllCurrentEnclosureFellies()
    {
        List<Fellie> fellies = new List<Fellie>();

        for (int index = 0; index < Instance.SelectedEnclosure.ActiveFellies.Count; index++)
        {
            if (Instance.SelectedEnclosure.ActiveFellies[index].Data.StateOfProduction == FellieData.FellieDataState.RunningProduction)
                fellies.Add(Instance.SelectedEnclosure.ActiveFellies[index]);
        }

        return fellies;
    }

    // ENCLOSURE HANDLING

    public static bool IsEnclosureAvailable(int enclosureID)
    {
        for (int index = 0; index < FellieEnclosures.Count; index++)
        {
            if (FellieEnclosures[index].Data.PortalData.PortalID == enclosureID)
                return true;
        }

        return false;
    }

    // FELLIE PRODUCTION

    /// <summary>
    /// Buys a certain amount of the product in the production bar.
    /// The amount is determined by how much is needed to complete the production. Filling the storage is not possible with this function.
    /// </summary>
    /// <param name="fellie">The Fellie which produces the good.</param>
    public static void FellieFillStorageAndStartProduction(Fellie fellie)
    {
        // Get how many items of the fellies request are missing in the storage
        int neededItems = fellie.Data.RequestedItemCount - ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, true);
        // A field item with no stock counts one extra, so buying brings storage one above the
        // request. The other query on the storage amount passes true where this one passes false,
        // so the two counts can differ.
        if (ConfigManager.GetItem(fellie.Data.RequestedItemID).CATEGORY == "field" && ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, false) == 0)
            neededItems++; // If the item wanted by the fellie is a field, increment the needed items by one

        // Calculate the price in premium currency for the items
        int price = Mathf.CeilToInt(ConfigManager.GetItem(fellie.Data.RequestedItemID).PRICE_MONEY * neededItems / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));

        // Check if the player has enough premium currency
        if (PlayerManager.Premium >= price)
        {
            // Buy the items
            if (ProductionManager.Storage.ContainsKey(fellie.Data.RequestedItemID))
                ProductionManager.Storage[fellie.Data.RequestedItemID] += neededItems;
            else
                ProductionManager.Storage.Add(fellie.Data.RequestedItemID, neededItems);

            // Remove the premium currency
            PlayerManager.RemovePremium(price);
        }
        else
        {
            // Open a window which asks for if you want to buy more premium currency
            // When you do buy premium currency, it will directly open a window to buy the desired desserts on the storage
            PremiumPayPopUp.AskToOpenPremiumWindow(delegate ()
            {
                GUIFelliePremiumPopup premiumPopup = WindowManager.OpenWindow<GUIFelliePremiumPopup>();
                premiumPopup.Initialize(fellie, GUIFelliePremiumPopup.FelliePremiumPopupAction.FillInventory);
            }, null);
        }

        // Finally, start the production
        FellieStartProduction(fellie);
    }

    /// <summary>
    /// Requests a new production of a random item. The amount of items and the time until it is produced are determined by the selected item's attributes. 
    /// </summary>
    /// <param name="fellie">The Fellie who requests the production.</param>
    public static void FellieRequestNewItem(Fellie fellie)
    {
        // Get the Fellie's data object
        DataFellies fellieData = ConfigManager.GetFellie(fellie.Data.PortalID, fellie.Data.ID);
        DataFellieLevelUpgrades fellieLevelUpgrade = ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level);

        // Select a random item and the corresponding amount
        int fellieItem = fellieData.REQUESTED_ITEM_POOL[UnityEngine.Random.Range(0, fellieData.REQUESTED_ITEM_POOL.Length)];
        // REQUESTED_ITEM_COUNT is scaled by a percentage factor and then truncated. Example: 12 at
        // a factor of 150 gives 18, and 5 at a factor of 90 gives 4.
        int fellieItemCount = (int)(fellieData.REQUESTED_ITEM_COUNT / 100f * fellieLevelUpgrade.REQUESTED_ITEM_COUNT_FACTOR);

        // Check if the fellie requests a item wich has a minimum level > then 1 and if it has we search for a other item
        DataItem dataItem = ConfigManager.GetItem(fellieItem);

        // The item is redrawn at most 100 times, so an item above the player's level can still be
        // kept if the pool has few items that pass the level check. The count was set before this
        // loop and stays the same for the redrawn item.
        for (int i = 0; i < 100; i++)
        {
            if (dataItem.MINIMUM_LEVEL <= PlayerManager.Level)
                break;

            fellieItem = fellieData.REQUESTED_ITEM_POOL[UnityEngine.Random.Range(0, fellieData.REQUESTED_ITEM_POOL.Length)];
            dataItem = ConfigManager.GetItem(fellieItem);
        }

        // Save the newly generated values in the Fellie data
        fellie.Data.RequestedItemCount = fellieItemCount;
        fellie.Data.RequestedItemID = fellieItem;

        // Update the Fellie state
        fellie.Data.StateOfProduction = FellieData.FellieDataState.WaitingForItems;
        fellie.SetAnimatorTrigger("Sleep");
    }

    /// <summary>
    /// Starts to produce the specific item if there are enough of the requested goods available in storage.
    /// </summary>
    /// <param name="fellie">The Fellie who produces the good.</param>
    public static void FellieStartProduction(Fellie fellie)
    {
        // Check if there are enough resources in the storage
        if (fellie.Data.RequestedItemCount <= ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, true))
        {
            // These configs are only read once storage holds enough, so a fellie that is still
            // waiting costs no extra lookups.
            DataFellieLevelUpgrades fellieLevelUpgrade = ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level);
            DataFellies fellieData = ConfigManager.GetFellie(fellie.Data.PortalID, fellie.Data.ID);

            // Remove the specific amount from the storage
            ProductionManager.Storage[fellie.Data.RequestedItemID] -= fellie.Data.RequestedItemCount;
            
            // Calculate the end of the production
            fellie.Data.ProductionEndTime = DateTime.UtcNow + TimeSpan.FromSeconds(ConfigManager.GetItem(fellieData.PRODUCED_ITEM).DURATION * fellieLevelUpgrade.PRODUCTION_SPEED / 100f);
            fellie.Data.StateOfProduction = FellieData.FellieDataState.RunningProduction;

            fellie.StartEating();

            if (TutorialManager.tutorialRunning) // If the tutorial is running, make the current to feed fellies to the list
                TutorialManager.Instance.fellies.Add(fellie);

            Instance.SetFellieFeedingParticleEffect(fellie);
        }
    }

    /// <summary>
    /// Sets the particle effect which is bound to a Fellie and the several required parameters.
    /// </summary>
    /// <param name="fellie">The Fellie who is eating a income item.</param>
    private void SetFellieFeedingParticleEffect(Fellie fellie)
    {
        Vector3 fellieWorldPos = fellie.transform.position;
        // The start point is shifted down by 70% of the screen height so the flying item seems to
        // come from below the fellie.
        Vector3 fellieScreenPos = Camera.main.WorldToScreenPoint(fellieWorldPos) - new Vector3(0, Screen.height * 0.7f, 0);

        GameObject particle = Instantiate((GameObject)CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab"));
        // Every effect is kept in this static list so DestroyAllParticles can remove any that have
        // not destroyed themselves yet.
        particleObjects.Add(particle);

        FlyingResources flyingResources = particle.GetComponent<FlyingResources>();
        flyingResources.MaxSpeed = 700;
        flyingResources.DestructionTime = 3f;
        // The count is cast to short for the effect, so a request above 32767 wraps in the display
        // only.
        flyingResources.SetParticleEffect(fellieScreenPos, fellieWorldPos, fellie.Data.RequestedItemID, (short)fellie.Data.RequestedItemCount, true);
    }

    // Particle handling
    static List<GameObject> particleObjects = new List<GameObject>();

    public static void DestroyAllParticles()
    {
        for (int i = 0; i < particleObjects.Count; i++)
        {
            // Entries may already be gone after their DestructionTime ran out. Unity's overloaded
            // null check skips objects that were destroyed.
            if (particleObjects[i] != null)
                Destroy(particleObjects[i]);
        }

        particleObjects.Clear();
    }

    /// <summary>
    /// Returns a feedable Fellie if there are enough resources in the production storage.
    /// </summary>
    /// <param name="enclosureIndex">The index of the enclosure in which the Fellie is placed.</param>
    /// <returns>True if there is a feedable Fellie. False if not.</returns>
    public static bool CheckForFeedableFellie(out int enclosureIndex)
    {
        foreach (FellieEnclosure enclosure in FellieEnclosures)
        {
            foreach (Fellie fellie in enclosure.ActiveFellies)
            {
                if (ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, true) >= fellie.Data.RequestedItemCount && fellie.Data.StateOfProduction == FellieData.FellieDataState.WaitingForItems)
                {
                    // This gives the enclosure Data.ID, while CheckForSummonableFellie and
                    // CheckForLevelableFellie give a list index. Callers must not mix the two.
                    enclosureIndex = enclosure.Data.ID;
                    return true;
                }
            }
        }

        enclosureIndex = -1;
        return false;
    }

    /// <summary>
    /// Returns a finished Fellie if there are Fellies to collect.
    /// </summary>
    /// <param name="enclosureIndex">The index of the enclosure in which the Fellie is placed.</param>
    /// <returns>True if there is a finished Fellie. False if not.</returns>
    public static bool CheckForFinishedFellie(out int enclosureIndex)
    {
        foreach (FellieEnclosure enclosure in FellieEnclosures)
        {
            foreach (Fellie fellie in enclosure.ActiveFellies)
            {
                if (fellie.Data.StateOfProduction == FellieData.FellieDataState.FinishedProduction)
                {
                    enclosureIndex = enclosure.Data.ID;
                    return true;
                }
            }
        }

        enclosureIndex = -1;
        return false;
    }

    /// <summary>
    /// Returns a summonable portal / Fellie slot if a Fortune Wheel can be summoned.
    /// </summary>
    /// <param name="enclosureIndex">The index of the portal in which a Fortune Wheel can be summoned.</param>
    /// <returns>True if there is a Portal Fellie. False if not.</returns>
    public static bool CheckForSummonableFellie(out int enclosureIndex)
    {
        for (int index = 0; index < FellieEnclosures.Count; index++)
        {
            // A RequestedItemID of 0 marks a money round, which NewPortalRound sets on every third
            // round. There, only the slot 1 wheel price in money is checked.
            if (FellieEnclosures[index].Data.PortalData.RequestedItemID == 0)
            {
                if (ConfigManager.GetFelliePortal(FellieEnclosures[index].Data.PortalData.PortalID, 1).FORTUNE_WHEEL_PRICE <= PlayerManager.Money)
                {
                    enclosureIndex = index;
                    return true;
                }
            }
            else if (ProductionManager.Instance.GetStorageAmount(FellieEnclosures[index].Data.PortalData.RequestedItemID, true) >= FellieEnclosures[index].Data.PortalData.RequestedItemCount)
            {
                enclosureIndex = index;
                return true;
            }
        }

        enclosureIndex = -1;
        return false;
    }

    /// <summary>
    /// Returns a Fellie if it is able to level up.
    /// </summary>
    /// <param name="enclosureIndex">The index of the enclosure in which the Fellie is placed.</param>
    /// <returns>True if there is a level uppable Fellie. False if not.</returns>
    public static bool CheckForLevelableFellie(out int enclosureIndex)
    {
        for (int index = 0; index < FellieEnclosures.Count; index++)
        {
            foreach (Fellie fellie in FellieEnclosures[index].ActiveFellies)
            {
                // This reads the config for the next level. At the highest level that lookup returns
                // null (as FellieAddExperience shows), and the comparison is false.
                if (fellie.Data.Experience >= ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP)
                {
                    enclosureIndex = index;
                    return true;
                }
            }
        }

        enclosureIndex = -1;
        return false;
    }

    /// <summary>
    /// Changes the state of a Fellie to the finished state where it has a complete production.
    /// </summary>
    /// <param name="fellie">The Fellie which completed a production.</param>
    public static void FellieEndProduction(Fellie fellie)
    {
        fellie.SetAnimatorTrigger("Happy");

        fellie.Data.StateOfProduction = FellieData.FellieDataState.FinishedProduction;
        
        // Popups that act on this fellie are closed only while the enclosure window is open, so an
        // old fast-forward offer cannot be paid after the production has already finished.
        if (WindowManager.IsWindowOpen<GUIFellieEnclosure>())
        {
            // if the premium fast forward pop up is open and the fellie is in the fast forward list, close pop up
            if (WindowManager.IsWindowOpen<GUIFelliePremiumPopup>() && WindowManager.GetActiveWindow<GUIFelliePremiumPopup>().productionCheckList.Contains(fellie))
                WindowManager.GetActiveWindow<GUIFelliePremiumPopup>().OnClickClose();

            if (WindowManager.IsWindowOpen<OneButtonPopUp>())
                WindowManager.GetActiveWindow<OneButtonPopUp>().OnClickClose();

            if (WindowManager.IsWindowOpen<GUIPremiumShop>())
                WindowManager.GetActiveWindow<GUIPremiumShop>().OnClickClose();

            if (AdManager.AlvarioVideoAdHandler != null)
                Destroy(AdManager.AlvarioVideoAdHandler);
        }
    }

    /// <summary>
    /// Sets the waiting time steady to zero if a Fellie is currently in the running production mode.
    /// </summary>
    /// <param name="fellie">The Fellie that should be fast forwarded.</param>
    public static void FellieSkipProductionWaitingTime(Fellie fellie)
    {
        // This price uses the same formula as GetFullFastForwardPrice, so the two must change
        // together or the bulk check and the per-fellie charges will disagree.
        TimeSpan remainingTime = fellie.Data.ProductionEndTime.Subtract(DateTime.UtcNow);
        int price = Mathf.CeilToInt((float)remainingTime.TotalSeconds / 60 / 10 * float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min")));
        if (PlayerManager.Premium >= price)
        {
            PlayerManager.RemovePremium(price);
            // Setting the end time to now does not finish the production here.
            // UpdateFellieProductions sees the end time on its next FixedUpdate and calls
            // FellieEndProduction.
            fellie.Data.ProductionEndTime = DateTime.UtcNow;
        }
        else
        {
            PremiumPayPopUp.AskToOpenPremiumWindow(delegate ()
            {
                GUIFelliePremiumPopup premiumPopup = WindowManager.OpenWindow<GUIFelliePremiumPopup>();
                premiumPopup.Initialize(fellie, GUIFelliePremiumPopup.FelliePremiumPopupAction.SkipTime);
            }, null);
        }
    }

    public static void FellieSkipAllProductionWaitingTimes(Fellie fellie)
    {
        // The total is checked first, but each fellie is then charged on its own in
        // FellieSkipProductionWaitingTime, with times re-read at that moment.
        int neededPrice = GetFullFastForwardPrice();
        if (neededPrice <= PlayerManager.Premium)
        {
            // Only running fellies are passed on: one that is not running has an end time in the
            // past, which would price it at zero or below and pay out premium.
            foreach (Fellie runningFellie in GetAllCurrentEnclosureFellies())
            {
                FellieSkipProductionWaitingTime(runningFellie);
            }
        }
        else
        {
            PremiumPayPopUp.AskToOpenPremiumWindow(delegate ()
            {
                GUIFelliePremiumPopup premiumPopup = WindowManager.OpenWindow<GUIFelliePremiumPopup>();
                premiumPopup.Initialize(fellie, GUIFelliePremiumPopup.FelliePremiumPopupAction.SkipTime);
            }, null);
        }
    }

    /// <summary>
    /// Collects the Fellie's produced item by adding it to the collection storage. Also adds experience points and requests a new production item.
    /// </summary>
    /// <param name="fellie">The Fellie whose results should be collected.</param>
    public static void FellieCollectProduction(Fellie fellie)
    {
        // Get the Fellie's data object
        DataFellies fellieData = ConfigManager.GetFellie(fellie.Data.PortalID, fellie.Data.ID);
        DataFellieLevelUpgrades fellieLevelUpgrade = ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level);
        DataItem fellieProducedItem = ConfigManager.GetItem(fellieData.PRODUCED_ITEM);

        // Compute the amount and xp of the new procuded item
        int numberOfItems = (int)(fellieProducedItem.HARVEST_OUTPUT * (fellieLevelUpgrade.PRODUCTION_AMOUNT / 100f));
        int itemExperience = fellieProducedItem.HARVEST_XP;

        // The fullness check must come before anything is added. When storage is full, the method
        // returns before any item, quest, experience or new request change, and the fellie stays
        // finished.
        ProductionManager.Instance.CheckStorageFullness(false, numberOfItems);

        if (ProductionManager.FellieStorageFull)
        {
            StorageFullPopUp storageFullPopUp = WindowManager.OpenWindow<StorageFullPopUp>();
            storageFullPopUp.SetStorageFullPopUp(false);
            return;
        }


        // Harvest the item
        if (ProductionManager.FellieStorage.ContainsKey(fellieData.PRODUCED_ITEM))
            ProductionManager.FellieStorage[fellieData.PRODUCED_ITEM] += numberOfItems;
        else
            ProductionManager.FellieStorage.Add(fellieData.PRODUCED_ITEM, numberOfItems);

        // update easy quests progress
        int[] hardQuestParams = { 3, fellieData.PRODUCED_ITEM, numberOfItems };
        QuestManager.CheckAndUpdateEasyProductions(fellieData.PRODUCED_ITEM, numberOfItems);

        // update hard quests progress
        QuestManager.UpdateHardQuests(hardQuestParams);
        Instance.CheckProductionForAchievement(fellieData.PRODUCED_ITEM, numberOfItems);

        // Add the Fellie's experience
        PlayerManager.AddExperience(itemExperience);

        // Start a particle effect
        GameObject particle = Instantiate((GameObject)CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab"));
        GameObject particleExperience = Instantiate((GameObject)CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab"));
        FlyingResources flyingResources = particle.GetComponent<FlyingResources>();
        Vector3 fellieWorldPos = fellie.transform.position;
        Vector3 storageWorldPos = GameObject.FindGameObjectWithTag("FellieStorage").transform.position;
        flyingResources.SetParticleEffect(fellieWorldPos, storageWorldPos, fellieData.PRODUCED_ITEM, (short)numberOfItems, false);

        FlyingResources flyingResourcesExperience = particleExperience.GetComponent<FlyingResources>();
        flyingResourcesExperience.SetParticleEffect(fellieWorldPos, UIMainTop.TransformExperience.position, (int)goodType.Experience, (short)itemExperience, false);

        // Calculate a new item to be produced
        FellieRequestNewItem(fellie);

        SoundManager.PlayWorldSound(fellie.gameObject, "harvest");

        // Change animation according to the new production state
        fellie.SetAnimationAccordingToProductionState();
    }

    /// <summary>
    /// Each portal's produced items fill a block of six IDs in a row, from 148 to 201. New portals
    /// need a new range here.
    /// </summary>
    private void CheckProductionForAchievement(int resourceID, int resourceAmount)
    {
        // ice crystal portal
        if (resourceID >= 148 && resourceID <= 153)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceIce, resourceAmount);

        // lollipop portal
        if (resourceID >= 154 && resourceID <= 159)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceCandy, resourceAmount);

        // macaron portal
        if (resourceID >= 160 && resourceID <= 165)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceMacaron, resourceAmount);

        // candycane portal
        if (resourceID >= 166 && resourceID <= 171)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceCandyCane, resourceAmount);

        // lolly portal
        if (resourceID >= 172 && resourceID <= 177)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceLolly, resourceAmount);

        // gummybear
        if (resourceID >= 178 && resourceID <= 183)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceGummybear, resourceAmount);

        // licorice
        if (resourceID >= 184 && resourceID <= 189)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceLicorice, resourceAmount);

        // chocolate
        if (resourceID >= 190 && resourceID <= 195)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceChocolate, resourceAmount);

        // cookies
        if (resourceID >= 196 && resourceID <= 201)
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.produceCookies, resourceAmount);
    }

    /// <summary>
    /// Updates the Fellie production state and its necessary actions.
    /// </summary>
    public static void UpdateFellieProductions()
    {
        foreach (FellieEnclosure enclosure in FellieEnclosures)
        {
            foreach (Fellie fellie in enclosure.ActiveFellies)
            {
                // Only running and idle states change here. Waiting and finished fellies wait for
                // the player to act.
                switch (fellie.Data.StateOfProduction)
                {
                    case FellieData.FellieDataState.RunningProduction:
                        // Check if the production has finished
                        if ((fellie.Data.ProductionEndTime - DateTime.UtcNow).TotalSeconds <= 0d)
                            FellieEndProduction(fellie);
                        break;
                    case FellieData.FellieDataState.Idle:
                        FellieRequestNewItem(fellie);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// FixedUpdate runs at the physics rate, so end times are checked several times a second, and
    /// only after the game is initialized, because the enclosures are empty before then.
    /// </summary>
    void FixedUpdate()
    {
        if (GameManager.Instance.Initialized)
            UpdateFellieProductions();
    }

    /// <summary>
    /// Adds the Upgrades total experience for new Fellie to the currently added amount of experience.
    /// Or it just adds the amount to the free experience points.
    /// </summary>
    /// <param name="fellie">The Fellie who received experience.</param>
    public static void FellieAddExperience(Fellie fellie)
    {
        // Get the Fellie's data object
        DataFellieLevelUpgrades currentFellieLevelUpgrade = ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level);
        DataFellieLevelUpgrades nextFellieLevelUpgrade = ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level + 1);

        // Calculate the experience the Fellie receives
        fellie.Data.Experience += currentFellieLevelUpgrade.EXPERIENCE_PER_NEW_FELLIE;

        // Deduct the experience if the Fellie reaches level max
        if (nextFellieLevelUpgrade == null)
            fellie.Data.Experience -= currentFellieLevelUpgrade.EXPERIENCE_PER_NEW_FELLIE;
    }

    /// <summary>
    /// Calculates the level up price for the maximum reachable level.
    /// </summary>
    /// <param name="fellie">The Fellie whose attributes should be checked.</param>
    /// <param name="levelAmount">The amount of leveling the Fellie gets.</param>
    /// <returns>The price for the level ups in premium currency.</returns>
    public static int CalculateMaxFellieLevelPrice(Fellie fellie, out int levelAmount)
    {
        int neededPriceToLevel = 0;

        int fellieExperience = fellie.Data.Experience;
        int fellieLevel = fellie.Data.Level;

        int fellieLevelAmount = 0;

        // This is a dry run over copies of the experience and level, so the fellie is not changed.
        // Each level uses up its own TOTAL_EXPERIENCE_FOR_LEVEL_UP, for example 150 xp with costs
        // of 50 and 80 gives 2 levels and 20 xp left over. The loop stops when the experience is
        // not enough, or at the highest level, where the next level's config is null.
        while (fellieExperience >= ConfigManager.GetFellieLevelUpgrade(fellieLevel + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP)
        {
            DataFellieLevelUpgrades fellieLevelUpgrade = ConfigManager.GetFellieLevelUpgrade(fellieLevel + 1);

            neededPriceToLevel += fellieLevelUpgrade.PRICE_TO_LEVEL;
            fellieExperience -= fellieLevelUpgrade.TOTAL_EXPERIENCE_FOR_LEVEL_UP;

            fellieLevel++;
            fellieLevelAmount++;
        }

        levelAmount = fellieLevelAmount;
        return neededPriceToLevel;
    }

    /// <summary>
    /// Gets the next level price of the fellie
    /// </summary>
    public static int GetNextLevelPrice(Fellie fellie)
    {
        return ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level + 1).PRICE_TO_LEVEL;
    }

    /// <summary>
    /// Levels a Fellie by a specific amount if it has enough experience. Reduces the experience by the necessary amount.
    /// </summary>
    /// <param name="fellie">The Fellie who gets leveled.</param>
    /// <param name="level">The amount of leveling the Fellie gets.</param>
    public static void LevelFellie(Fellie fellie, int level)
    {
        // Level up the Fellie and deduct the experience points
        for (int iLevel = 0; iLevel < level; iLevel++)
        {
            fellie.Data.Level++;
            // The level goes up before the lookup, so the cost deducted is the one for the level
            // just reached, the same as in CalculateMaxFellieLevelPrice.
            fellie.Data.Experience -= ConfigManager.GetFellieLevelUpgrade(fellie.Data.Level).TOTAL_EXPERIENCE_FOR_LEVEL_UP;

            // This call runs once per level and passes the whole count each time, so leveling
            // three times adds 3 three times.
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.levelXFellies, level);
        }
    }

    /// <summary>
    /// Activates an Fellie enclosure.
    /// </summary>
    /// <param name="enclosureID">The ID of the enclosure which should be activated.</param>
    /// <param name="storeCameraTransform">Store the current Camera position to restore it after closing the Fellie window.</param>
    public static void ActivateEnclosure(int enclosureID, bool storeCameraTransform = true)
    {
        // Activation is ignored during a multi-touch gesture so that a pinch or pan does not open
        // a pen.
        if (Input.touchCount > 1)
            return;

        FellieEnclosure fellieEnclosure = FellieEnclosures.Find(obj => obj.Data.ID == enclosureID);
        if (fellieEnclosure != null)
            fellieEnclosure.ActivateEnclosure(storeCameraTransform);
    }

    /// <summary>
    /// Activates an Fellie enclosure and spawns the Fellie of the matching portal.
    /// </summary>
    /// <param name="enclosureID">The ID of the enclosure which should be activated.</param>
    /// <param name="fellie">The Fellie data that should be spawned.</param>
    /// <param name="storeCameraTransform">Store the current Camera position to restore it after closing the Fellie window.</param>
    public static void ActivateEnclosureAndSpawnFellie(int enclosureID, FellieData fellie, FellieEnclosure.FellieSpawnSequenceState state, bool storeCameraTransform = false)
    {
        // Summoning is set even when no enclosure matches, and this method never resets it.
        Summoning = true;

        FellieEnclosure fellieEnclosure = FellieEnclosures.Find(obj => obj.Data.ID == enclosureID);
        if (fellieEnclosure != null)
            fellieEnclosure.ActivateEnclosureAndSpawnFellie(fellie, state, storeCameraTransform);
    }

    // def: update slot chances by given value and reducing the other slots evenly to make 100% again
    // ---------------------------------
    // task: if given value is positive and greater than remaining values sum..
    // handle the second value for the other slots to stay above 0, by "stealing" the remaining needed amount from given value
    // ---------------------------------
    // task: if given value is negative and the slots value + given value is negative
    // handle the second value to be added to the other slots evenly, take the overcharged left in the slot

    /// <summary>
    /// Adds on the given portal and the given slot a value.
    /// All other slots gets there chances increased or reduced to get a total chance of 1.
    /// </summary>
    public static void AddChanceValueToPortal(int portalID, int slotID, float valueToAdd)
    {
        FellieEnclosure selectedEnclosure = FellieEnclosures.Find(obj => obj.Data.PortalData.PortalID == portalID);

        if (selectedEnclosure != null)
        {
            // adding chance to wanted slot
            if ((selectedEnclosure.Data.PortalData.SlotChances[slotID - 1] + valueToAdd) < 0)
            {
                float overcharged = selectedEnclosure.Data.PortalData.SlotChances[slotID - 1] + valueToAdd;
                valueToAdd -= overcharged; // this is a negative value since overcharged is negative and
            }
            else if ((selectedEnclosure.Data.PortalData.SlotChances[slotID - 1] + valueToAdd) > 1)
            {
                float overcharged = selectedEnclosure.Data.PortalData.SlotChances[slotID - 1] + valueToAdd;
                valueToAdd -= (overcharged - 1);
            }

            // remembering old slot chances
            float lastSlotValue = selectedEnclosure.Data.PortalData.SlotChances[slotID - 1];

            // recalculate the wanted slot chances
            selectedEnclosure.Data.PortalData.SlotChances[slotID - 1] += valueToAdd;
            float newSlotValue = selectedEnclosure.Data.PortalData.SlotChances[slotID - 1];

            // calculate the difference between new and old slot chances
            float diffValue = lastSlotValue - newSlotValue;

            // get the summ of all chances outside the wanted slot
            float summ = 0;
            for (int index = 1; index <= selectedEnclosure.Data.PortalData.SlotChances.Count; index++)
            {
                if (index != slotID)
                    summ += selectedEnclosure.Data.PortalData.SlotChances[index - 1];
                else
                    continue;
            }

            // calculate added or subtracted chances for the other slots
            float factor = 1 / summ;

            // recalculate the other slot chances
            for (int index = 1; index <= selectedEnclosure.Data.PortalData.SlotChances.Count; index++)
            {
                if (index != slotID)
                {
                    selectedEnclosure.Data.PortalData.SlotChances[index - 1] += (diffValue * selectedEnclosure.Data.PortalData.SlotChances[index - 1]) * factor;
                }
                else
                {
                    continue;
                }
            }
        }
        else
        {
            Debug.LogError("Portal with ID " + portalID + " not found!");
        }
    }

    /// <summary>
    /// Gets called when the player levels up and recalculates the portal slot chances.
    /// </summary>
    private void CallToRecalculateChances()
    {
        for (int index = 0; index < FellieEnclosures.Count; index++)
        {
            // Player level changes can change which slots are allowed, so every portal is
            // rebalanced.
            FellieEnclosures[index].RecalculateSlotChances(FellieEnclosures[index].Data.PortalData.SlotChances, FellieEnclosures[index].BuildingID, false);
        }
    }

    /// <summary>
    /// Adds a new enclosure to the collection.
    /// </summary>
    /// <param name="enclosure">The enclosure which will be added.</param>
    /// <param name="loading">This flag tells if the enclosures are adding because of the loading sequence.</param>
    public static void AddEnclosure(FellieEnclosure enclosure, FellieEnclosureData enclosureData, bool loading = false)
    {
        enclosure.Initialize(enclosureData, loading);
        FellieEnclosures.Add(enclosure);

        // if the portal is not during loading create a new round
        if (loading == false && enclosure.Data.ID > 0)
            NewPortalRound(enclosure.Data.PortalData.PortalID);

        if (OnNewEnclosure != null)
            OnNewEnclosure();
    }

    /// <summary>
    /// Adds a Fellie to the enclosure of the corresponding production portal ID.
    /// </summary>
    /// <param name="enclosureID">The ID of the enclosure.</param>
    /// <param name="portalID">The ID of the Fellie's production portal.</param>
    /// <param name="fellieID">The ID of the new Fellie.</param>
    /// <returns></returns>
    public static FellieData AddFellie(int enclosureID, int portalID, int fellieID, bool spawnHidden = false)
    {
        // The enclosure must match both IDs, so a fellie cannot be added to a pen of another
        // portal. New fellies start idle and pick a request on the next update.
        FellieEnclosure fellieEnclosure = FellieEnclosures.Find(obj => obj.Data.ID == enclosureID && obj.Data.PortalData.PortalID == portalID);

        if (fellieEnclosure != null)
        {
            FellieData fellieData = new FellieData()
            {
                EnclosureID = enclosureID,
                PortalID = portalID,
                ID = fellieID,
                Level = 1,
                StateOfProduction = FellieData.FellieDataState.Idle
            };

            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.collectDifferentFellies, 1);
            return fellieEnclosure.AddFellie(fellieData, spawnHidden);
        }

        return null;
    }

    /// <summary>
    /// Gets the Fellie layer color by the given portal and Fellie ID.
    /// </summary>
    /// <param name="fellieID">The ID of the wanted Fellie.</param>
    /// <returns>The color-coding in hex.</returns>
    public static Color GetFellieColor(int portalID, int fellieID, int layer = 4)
    {
        switch (layer)
        {
            case 1: return ColorTool.HexToColor(ConfigManager.GetFellie(portalID, fellieID).COLOR_LAYER_1);
            case 2: return ColorTool.HexToColor(ConfigManager.GetFellie(portalID, fellieID).COLOR_LAYER_2);
            case 3: return ColorTool.HexToColor(ConfigManager.GetFellie(portalID, fellieID).COLOR_LAYER_3);
            case 4: return ColorTool.HexToColor(ConfigManager.GetFellie(portalID, fellieID).COLOR_LAYER_4);
            default: return ColorTool.HexToColor(ConfigManager.GetFellie(portalID, fellieID).COLOR_LAYER_4);
        }
    }

    /// <summary>
    /// Returns the Fellie's level from the Fellie Enclosure collection.
    /// </summary>
    /// <returns>The Fellie level.</returns>
    public static int FellieGetLevel(int portalID, int fellieID)
    {
        for (int i = 0; i < FellieEnclosures.Count; i++)
        {
            if (FellieEnclosures[i].Data.PortalData.PortalID == portalID)
            {
                for (int j = 0; j < FellieEnclosures[i].ActiveFellies.Count; j++)
                {
                    if (FellieEnclosures[i].ActiveFellies[j].Data.ID == fellieID)
                        return FellieEnclosures[i].ActiveFellies[j].Data.Level;
                }
            }
        }

        // Fellies that are not found are reported as level 1, the same level a new fellie gets.
        return 1;
    }

    /// <summary>
    /// Returns the new ID where you can add a Fellie enclosure. So no enclosure is overwritten.
    /// </summary>
    /// <returns>The free Fellie enclosure ID.</returns>
    public static int GetNewFellieEnclosureID()
    {
        int highestEnclosureID = 0;
        for (int index = 0; index < FellieEnclosures.Count; index++)
        {
            // The result is one above the highest ID in use, or 0 when there are no enclosures, so
            // IDs that were freed are never reused.
            if (FellieEnclosures[index].Data.ID >= highestEnclosureID)
                highestEnclosureID = FellieEnclosures[index].Data.ID + 1;
        }

        return highestEnclosureID;
    }

    /// <summary>
    /// Lets all initialized Fellies wander around by executing Fellie.LetWanderAround().
    /// </summary>
    /// <param name="enclosure">Only lets the Fellies wander around in this given enclosure, if not null.</param>
    public static void LetFelliesWanderAround(FellieEnclosure enclosure = null)
    {
        foreach (FellieEnclosure current in FellieEnclosures)
        {
            if (enclosure == null || current.Equals(enclosure))
                current.LetFelliesWanderAround();
        }
    }

    /// <summary>
    /// Sets all initialized Fellies to the greeting position by executing Fellie.SetTargetGreetingPosition().
    /// </summary>
    /// <param name="enclosure">Only sets the Fellies in the given enclosure to the greeting position, if not null.</param>
    public static void MoveFelliesToGreetingPosition(FellieEnclosure enclosure = null)
    {
        foreach (FellieEnclosure current in FellieEnclosures)
        {
            if (enclosure == null || current.Equals(enclosure))
                current.MoveFelliesToGreetingPosition();
        }
    }

    /// <summary>
    /// Sets all initialized Fellies to the root position by executing Fellie.SetTargetRootPosition().
    /// </summary>
    /// <param name="enclosure">Only sets the Fellies in the given enclosure to the root position, if not null.</param>
    public static void MoveFelliesToRootPosition(FellieEnclosure enclosure = null)
    {
        foreach (FellieEnclosure current in FellieEnclosures)
        {
            if (enclosure == null || current.Equals(enclosure))
                current.MoveFelliesToRootPosition();
        }
    }

    /// <summary>
    /// Sets a new item on the given enclosure portal. Calls the method when entering.
    /// </summary>
    public static void NewPortalRound(int portalID)
    {
        // find the right enclosure by given portalID
        FellieEnclosure enclosure = FellieEnclosures.Find(obj => obj.Data.PortalData.PortalID == portalID);
        // The null check covers only the increment. An unknown portal ID throws at the next line.
        if (enclosure != null)
            enclosure.Data.PortalData.CurrentRound += 1;

        // Every third round asks for money instead of an item, through the 0/0 request that
        // CheckForSummonableFellie reads.
        if (enclosure.Data.PortalData.CurrentRound % 3 == 0)
        {
            enclosure.Data.PortalData.RequestedItemID = 0;
            enclosure.Data.PortalData.RequestedItemCount = 0;
        }
        else
        {
            DataItem dataItem;
            if (!TutorialManager.tutorialRunning)
            {
                // this can only happen in the beginning of the game
                // add all fireberries to the pool
                if (enclosure.Data.PortalData.RequestedItemPool.Count == 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        if (ConfigManager.GetItem(ConfigManager.GetFellie(enclosure.Data.PortalData.PortalID, i + 1).REQUESTED_ITEM_POOL[0]).MINIMUM_LEVEL <= PlayerManager.Level)
                            enclosure.Data.PortalData.RequestedItemPool.Add(ConfigManager.GetFellie(enclosure.Data.PortalData.PortalID, i + 1).REQUESTED_ITEM_POOL[0]);
                    }
                }

                // get a random item from the pool and remove it
                int randomIndex = UnityEngine.Random.Range(0, enclosure.Data.PortalData.RequestedItemPool.Count);
                dataItem = ConfigManager.GetItem(enclosure.Data.PortalData.RequestedItemPool[randomIndex]);
                enclosure.Data.PortalData.RequestedItemPool.RemoveAt(randomIndex);
            }
            else
            {
                // in the tutorial it always uses fireberries
                dataItem = ConfigManager.GetItem(36);
            }

            // The item count is chosen so the goods are worth at least the money wheel price.
            // Example: price 500, item 30 gives ceil(16.7) = 17.
            int itemCount = Mathf.CeilToInt((float)ConfigManager.GetFelliePortal(enclosure.Data.PortalData.PortalID, 1).FORTUNE_WHEEL_PRICE / (float)dataItem.PRICE_MONEY);
            enclosure.Data.PortalData.RequestedItemID = dataItem.ID;
            enclosure.Data.PortalData.RequestedItemCount = itemCount;
        }
    }

    /// <summary>
    /// Initialises the portal slot chances to their base values.
    /// Gets called when the portal gets closed after a fortune wheel spin so the chances are balanced again.
    /// </summary>
    public static void ResetPortalChances(int portalID)
    {
        FellieEnclosure selectedEnclosure = FellieEnclosures.Find(obj => obj.Data.PortalData.PortalID == portalID);
        if (selectedEnclosure != null)
        {
            for (int index = 1; index <= selectedEnclosure.Data.PortalData.SlotChances.Count; index++)
                selectedEnclosure.Data.PortalData.SlotChances[index - 1] = ConfigManager.GetFelliePortal(portalID, index).BASE_CHANCE;

            selectedEnclosure.RecalculateSlotChances(selectedEnclosure.Data.PortalData.SlotChances, selectedEnclosure.BuildingID, false);
        }
        else
        {
            Debug.LogError("Portal with ID " + portalID + " not found!");
        }
    }

    // INITIALISATION

    void Awake()
    {
        Instance = this;

        // Removing before adding keeps the handler from being registered twice if Awake runs
        // again.
        BuildingManager.OnBuildingsLoaded -= Initialize;
        BuildingManager.OnBuildingsLoaded += Initialize;

        FellieEnclosures = new List<FellieEnclosure>();

        // recalculate chances on player level up
        PlayerManager.OnPlayerLevelChanged -= CallToRecalculateChances;
        PlayerManager.OnPlayerLevelChanged += CallToRecalculateChances;

        OnFelliesLoaded -= PinManager.HideFelliePins;
        OnFelliesLoaded += PinManager.HideFelliePins;
    }

    void Initialize()
    {
        // Load enclosures and Fellies from save state
        Load();

        // Let all Fellies wander around freely
        LetFelliesWanderAround();
    }

    private void Load()
    {
        // Clearing first keeps enclosures from being added twice if buildings load more than once.
        FellieEnclosures.Clear();

        // Load the enclosures
        if (SaveManager.Module.Get<string>("enclosures") != null)
        {
            Dictionary<int, FellieEnclosureData> enclosureSaves = JsonConvert.DeserializeObject<Dictionary<int, FellieEnclosureData>>(SaveManager.Module.Get<string>("enclosures"));

            foreach (KeyValuePair<int, FellieEnclosureData> enclosure in enclosureSaves)
            {
                // The cast assumes the saved building ID refers to an enclosure building.
                FellieEnclosure newlyDiscoveredEnclosure = (FellieEnclosure)BuildingManager.Instance.GetUniqueBuilding(enclosure.Value.ProductionBuildingID);
                AddEnclosure(newlyDiscoveredEnclosure, enclosure.Value, true);
            }
        }

        // Load the Fellies
        if (SaveManager.Module.Get<string>("fellies") != null)
        {
            Dictionary<string, FellieData> fellieSaves = JsonConvert.DeserializeObject<Dictionary<string, FellieData>>(SaveManager.Module.Get<string>("fellies"));

            foreach (KeyValuePair<string, FellieData> fellie in fellieSaves)
            {
                FellieData fellieData = fellie.Value;

                // Fellies are matched to pens by their saved EnclosureID. Fellies whose pen is not
                // loaded are dropped without a message.
                FellieEnclosure fellieEnclosure = FellieEnclosures.Find(obj => obj.Data.ID == fellieData.EnclosureID);

                if (fellieData != null && fellieEnclosure != null)
                {
                    fellieEnclosure.AddFellie(fellieData, false);
                }
            }
        }

        // The event fires even when there is no save, so listeners always run once after loading.
        if (OnFelliesLoaded != null)
            OnFelliesLoaded();
    }

    void OnDisable()
    {
        if (FellieEnclosures != null)
            FellieEnclosures.Clear();

        BuildingManager.OnBuildingsLoaded -= Initialize;

        PlayerManager.OnPlayerLevelChanged -= CallToRecalculateChances;

        OnFelliesLoaded -= PinManager.HideFelliePins;
    }

    // SAVE CALLBACK

    public void Save()
    {
        // Save the enclosures
        Dictionary<int, FellieEnclosureData> enclosureSaves = new Dictionary<int, FellieEnclosureData>();
        foreach (FellieEnclosure enclosure in FellieEnclosures)
        {
            // Enclosure IDs must be unique, or Add throws and saving stops.
            enclosureSaves.Add(enclosure.Data.ID, enclosure.Data);
        }
        SaveManager.Module.Set("enclosures", JsonConvert.SerializeObject(enclosureSaves));

        // Save fellies in the enclosures
        Dictionary<string, FellieData> fellieSaves = new Dictionary<string, FellieData>();
        foreach (FellieEnclosure enclosure in FellieEnclosures)
        {
            foreach (Fellie fellie in enclosure.ActiveFellies)
            {
                // The key is built as portal.fellie, so two fellies with the same pair make Add
                // throw. The key is not read back when loading.
                fellieSaves.Add(fellie.Data.PortalID + "." + fellie.Data.ID, fellie.Data);
            }
        }
        SaveManager.Module.Set("fellies", JsonConvert.SerializeObject(fellieSaves));
    }
}
