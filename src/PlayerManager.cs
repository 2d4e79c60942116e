using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.SocialPlatforms;
using Alvario.Modules.SaveLoad;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Contains all player states and methods for creating, saving and loading player data
/// </summary>
public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Player data to be saved
    /// </summary>
    public class PlayerData
    {
        public string Name { get; set; }
        public int AvatarIndex { get; set; }
        public long PlayerID { get; set; }
        public int Experience { get; set; }
        public int Level { get; set; }
        public int Money { get; set; }
        public int Premium { get; set; }
        public bool[] LevelRewardsChecks { get; set; }
        public bool GotRated { get; set; }

    }


    /*
     * VARIABLES ******************************************************************************
     */

    //rating variables
    bool gotRated;

    //player variables
    string playerName;
    int avatarIndex;
    ObscuredInt experience;
    ObscuredInt level;
    ObscuredInt money;
    int prepurchaseMoney;
    ObscuredInt premium;
    int prepurchasePremium;
    int nextCustomer;

    /// <summary>
    /// Array to check whether a level reward has been already claimed
    /// </summary>
    bool[] levelRewardsChecks;
    DateTime playerStartTime;

    //scene bool to  start tutorial
    public static bool StartTutorial;

    long playerID;

    /// <summary>
    /// Gets the player identifier.
    /// </summary>
    /// <value>The player identifier.</value>
    public static long PlayerID
    {
        get
        {
            return Instance.playerID;
        }
    }

    //player properties
    /// <summary>
    /// Gets the experience.
    /// </summary>
    /// <value>The experience.</value>
    public static int Experience
    {
        get
        {
            return Instance.experience;
        }

    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static PlayerManager Instance { get; set; }

    /// <summary>
    /// Gets the level.
    /// </summary>
    /// <value>The level.</value>
    public static int Level { get { return Instance.level; } }

    /// <summary>
    /// Gets the money.
    /// </summary>
    /// <value>The money.</value>
    public static int Money { get { return Instance.money; } }

    /// <summary>
    /// Gets the name of the player.
    /// </summary>
    /// <value>The name of the player.</value>
    public static string Name { get { return Instance.playerName; } }

    /// <summary>
    /// Gets or sets the index of the avatar.
    /// </summary>
    /// <value>The index of the avatar.</value>
    public static int AvatarIndex
    {
        set
        {
            Instance.avatarIndex = value;
        }
        get
        {
            return Instance.avatarIndex;
        }
    }

    /// <summary>
    /// Gets the got rated.
    /// </summary>
    /// <value>The got rated.</value>
    public static bool GotRated
    {
        set
        {
            Instance.gotRated = value;
        }
        get
        {
            return Instance.gotRated;
        }
    }

    //Events
    public static PlayerExperienceChangedEvent OnPlayerExperienceChanged { get; set; }
    public static PlayerLevelChangedEvent OnPlayerLevelChanged { get; set; }
    public static PlayerMoneyChangedEvent OnPlayerMoneyChanged { get; set; }
    public static PlayerPremiumChangedEvent OnPlayerPremiumChanged { get; set; }

    /// <summary>
    /// Gets the premium.
    /// </summary>
    /// <value>The premium.</value>
    public static int Premium
    {
        get
        {
            return Instance.premium;
        }

    }

    /*
	 * METHODS ********************************************************************************
	 */
    /// <summary>
    /// Sets the level.
    /// </summary>
    /// <returns>The level.</returns>
    /// <param name="newLevel">New level.</param>
    public static int SetLevel(int newLevel)
    {
        // The requested level is reached by replaying its experience threshold from level 1, so
        // CheckForLevelUp, the level-changed event and the level-up window all run as in normal
        // play.
        ConfigSchemes.DataLevel level = ConfigManager.GetLevel(newLevel);

        // Level 1 or below gets 1 experience point rather than 0, so AddExperience still runs its
        // events and checks.
        if (newLevel <= 1)
        {
            Instance.level = 1;
            Instance.experience = 0;
            AddExperience(1);
        }
        else
        {
            // If no config exists for a level above 1, level and experience stay unchanged and the
            // current level is returned.
            if (level != null)
            {
                Instance.level = 1;
                Instance.experience = 0;
                AddExperience(level.EXPERIENCE);
            }
        }

        return Instance.level;
    }

    /// <summary>
    /// Adds the experience.
    /// </summary>
    /// <returns>experience</returns>
    /// <param name="experienceValue">Add experience.</param>
    public static int AddExperience(int experienceValue)
    {
        // Negative values are allowed and are how experience is taken away; the total is clamped
        // at 0 just below.
        Instance.experience += experienceValue;

        if (Instance.experience < 0)
        {
            Instance.experience = 0;
        }

        //Level Up
        if (CheckForLevelUp())
        {
            //Player Level changed Event
            if (OnPlayerLevelChanged != null)
            {
                OnPlayerLevelChanged();
            }

            // All windows are closed first so the level-up window is the only one shown.
            WindowManager.CloseAllWindows();
            WindowManager.OpenWindow<GUILevelUp>(
                ignoreSimilarAction: true, closeAllWindows: false,
                openOverEverything: true, shouldBlur: false, withFoodButtons: false, animated: true);
        }

        //Player Experience Changed Event        
        if (OnPlayerExperienceChanged != null)
        {
            OnPlayerExperienceChanged();
        }

        return Instance.experience;
    }

    /// <summary>
    /// Saves the prepurchase values for premium and money
    /// </summary>
    public static void SavePrePurchaseValues()
    {
        // Pairs with SetToPrePurchase, which restores exactly these two values and raises both
        // change events.
        Instance.prepurchaseMoney = Instance.money;
        Instance.prepurchasePremium = Instance.premium;
    }

    /// <summary>
    /// If the purchase was not allowed the old values are loaded
    /// </summary>
    public static void SetToPrePurchase()
    {
        Instance.money = Instance.prepurchaseMoney;

        if (OnPlayerMoneyChanged != null)
        {
            OnPlayerMoneyChanged();
        }

        Instance.premium = Instance.prepurchasePremium;

        if (OnPlayerPremiumChanged != null)
        {
            OnPlayerPremiumChanged();
        }
    }

    /// <summary>
    /// Adds the money.
    /// </summary>
    /// <returns>The money.</returns>
    /// <param name="moneyValue">Money value.</param>
    public static int AddMoney(int moneyValue)
    {
        // Negative amounts subtract. The balance is clamped at 0, so removing more than the player
        // has leaves 0 rather than failing.
        Instance.money += moneyValue;

        if (Instance.money < 0)
        {
            Instance.money = 0;
        }

        //Player money changed event   
        if (OnPlayerMoneyChanged != null)
        {
            OnPlayerMoneyChanged();
        }

        return Instance.money;
    }

    /// <summary>
    /// Removes the money.
    /// </summary>
    /// <returns>The money.</returns>
    /// <param name="moneyValue">Money value.</param>
    public static int RemoveMoney(int moneyValue)
    {
        // Negates the amount, so passing a negative value adds money instead.
        return AddMoney(moneyValue * -1);
    }

    /// <summary>
    /// Adds the premuim.
    /// </summary>
    /// <returns>The premuim.</returns>
    /// <param name="premiumValue">Premium value.</param>
    public static int AddPremium(int premiumValue)
    {
        Instance.premium += premiumValue;

        if (Instance.premium < 0)
        {
            Instance.premium = 0;
        }

        //Player Premium changed event        
        if (OnPlayerPremiumChanged != null)
        {
            OnPlayerPremiumChanged();
        }

        // player earned premium so save
        if (premiumValue > 0)
        {
            GameManager.Instance.MustSave(true);
        }
        else
        {
            GameManager.Instance.MustSave(false);
        }

        return Instance.premium;
    }

    /// <summary>
    /// Removes the premuim.
    /// </summary>
    /// <returns>The premuim.</returns>
    /// <param name="premiumValue">Premuim value.</param>
    public static int RemovePremium(int premiumValue)
    {
        // Negates the amount, so passing a negative value adds premium instead.
        return AddPremium(premiumValue * -1);
    }

    //experience for level up
    public static int GetExperienceForLevel(int level)
    {
        ConfigSchemes.DataLevel currentLevel = ConfigManager.GetLevel(level);
        // An unknown level falls back to the current level's threshold. That threshold must exist
        // in the config.
        if (currentLevel == null)
        {
            currentLevel = ConfigManager.GetLevel(Instance.level);
        }

        return currentLevel.EXPERIENCE;
    }

    //experience for level up
    public static int GetExperienceForNextLevel()
    {
        ConfigSchemes.DataLevel nextLevel = ConfigManager.GetLevel(Instance.level + 1);

        // At the top level there is no next level, so the current threshold is returned. Progress
        // shown against it reads as full.
        if (nextLevel == null)
        {
            nextLevel = ConfigManager.GetLevel(Instance.level);
        }

        return nextLevel.EXPERIENCE;
    }

    //level up
    static bool CheckForLevelUp()
    {
        ConfigSchemes.DataLevel nextLevel = ConfigManager.GetLevel(Instance.level + 1);

        if (nextLevel == null)
        {
            //prevent to high exp
            Instance.experience = ConfigManager.GetLevel(Instance.level).EXPERIENCE;
            return false;
        }

        if (Experience >= nextLevel.EXPERIENCE)
        {
            Instance.level = nextLevel.LEVEL;
            nextLevel = ConfigManager.GetLevel(Instance.level + 1);

            // One large gain can cross several thresholds. The loop climbs until the next
            // threshold is out of reach or no further level exists, and the caller raises the
            // level event only once.
            while (nextLevel != null && Experience >= nextLevel.EXPERIENCE)
            {
                Instance.level = nextLevel.LEVEL;
                nextLevel = ConfigManager.GetLevel(Instance.level + 1);

                //prevent to high exp
                if (nextLevel == null)
                {
                    Instance.experience = ConfigManager.GetLevel(Instance.level).EXPERIENCE;
                }
            }

            // The analytics user ID is the player ID as a string, set before each level event is
            // sent.
            TuneSDK.Tune.SetUserId("" + PlayerManager.Instance.playerID);
            TuneSDK.Tune.MeasureEvent(new TuneSDK.TuneEvent("level_achieved")
            {
                level = Level
            });

            return true;
        }
        return false;
    }

    /// <summary>
    /// Raises the disable event.
    /// </summary>
    void OnDisable()
    {
        GameManager.OnInitialized -= InitializePlayer;
        GameManager.OnLoad -= LoadPlayerData;
        GameManager.OnSave -= SavePlayerData;

        OnPlayerLevelChanged -= GetLevelRewards;
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // Removing each handler before adding it keeps a second Awake from subscribing twice.
        GameManager.OnInitialized -= InitializePlayer;
        GameManager.OnInitialized += InitializePlayer;

        GameManager.OnLoad -= LoadPlayerData;
        GameManager.OnLoad += LoadPlayerData;

        GameManager.OnSave -= SavePlayerData;
        GameManager.OnSave += SavePlayerData;

        // Level rewards are tied to the level-changed event, so every level-up and every
        // InitializePlayer call passes through GetLevelRewards.
        OnPlayerLevelChanged -= GetLevelRewards;
        OnPlayerLevelChanged += GetLevelRewards;

        if (DateTime.Now.Year < 0)
        {
            Debug.Log(new List<bool>());
        }
    }

    public static void ChangePlayerName(string newName)
    {
        Instance.playerName = newName;
    }

    /// <summary>
    /// Inits the player.
    /// </summary>
    void InitializePlayer()
    {
        //no saved game or new game, set start values
        if (GameManager.IsNewGame())
        {
            // The ID comes from the tick count at creation time. It is not checked for uniqueness.
            playerName = "Fluffy Master";
            playerID = DateTime.Now.Ticks;
            level = 1;
            experience = 0;
            premium = 0;
            money = 0;
            // One flag per configured level, indexed by level minus 1. Its size comes from the
            // level count when the game is created, and grows on load if more levels exist.
            levelRewardsChecks = new bool[ConfigManager.GetLevels().Count];

            playerStartTime = DateTime.UtcNow;
            TutorialManager.Instance.StartTutorial(false);
        }

        //Player Premium changed event
        if (OnPlayerPremiumChanged != null)
        {
            OnPlayerPremiumChanged();
        }

        //Player Money changed event
        if (OnPlayerMoneyChanged != null)
        {
            OnPlayerMoneyChanged();
        }

        //Player Experience changed event
        if (OnPlayerExperienceChanged != null)
        {
            OnPlayerExperienceChanged();
        }

        //Player Level changed event
        if (OnPlayerLevelChanged != null)
        {
            OnPlayerLevelChanged();
        }
    }

    /// <summary>
    /// Loads the player data.
    /// </summary>
    void LoadPlayerData()
    {
        if (SaveManager.Module.Get<string>("player") != null)
        {
            // The key is read a second time here. The JSON fields must match the PlayerData
            // property names.
            PlayerData data = JsonConvert.DeserializeObject<PlayerData>(SaveManager.Module.Get<string>("player"));

            playerName = data.Name;
            avatarIndex = data.AvatarIndex;
            playerID = data.PlayerID;

            level = data.Level;
            premium = data.Premium;
            money = data.Money;
            experience = data.Experience;
            levelRewardsChecks = data.LevelRewardsChecks;
            if (levelRewardsChecks.Length < ConfigManager.GetLevels().Count)
            {
                Array.Resize(ref levelRewardsChecks, ConfigManager.GetLevels().Count);
            }
            gotRated = data.GotRated;
        }

        // New obscuring keys are drawn every session, whether or not saved data was found.
        level.RandomizeCryptoKey();
        premium.RandomizeCryptoKey();
        money.RandomizeCryptoKey();
        experience.RandomizeCryptoKey();

        if (SaveManager.Module.Get<string>("PlaytimeStart") != null)
        {
            string playtimeStart = JsonConvert.DeserializeObject<string>(SaveManager.Module.Get<string>("PlaytimeStart"));
            // Saved in the device's culture; a date that it doesn't read is tried in the invariant
            // one.
            if (!DateTime.TryParse(playtimeStart, out playerStartTime))
                DateTime.TryParse(playtimeStart, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out playerStartTime);
        }
    }

    void GetLevelRewards()
    {
        // Each level pays only once. Only the current level is checked, so levels skipped by a
        // multi-level jump are never paid. Level must be between 1 and the array length.
        if (levelRewardsChecks[Level - 1])
        {
            return;
        }

        ConfigSchemes.DataLevel levelData = ConfigManager.GetLevel(Level);

        AddMoney(levelData.REWARD_MONEY);
        AddPremium(levelData.REWARD_PREMIUM);

        // Item rewards are optional. Each entry maps an item ID to an amount added to storage.
        if (levelData.REWARD_ITEMS != null)
        {
            foreach (KeyValuePair<int, int> reward in levelData.REWARD_ITEMS)
            {
                ProductionManager.AddToStorages(reward.Key, reward.Value);
            }
        }
        // The flag is set after paying, so the next save keeps the claim.
        levelRewardsChecks[Level - 1] = true;
    }

    /// <summary>
    /// Saves the player data.
    /// </summary>
    void SavePlayerData()
    {
        PlayerData data = new PlayerData();

        data.Name = playerName;
        data.AvatarIndex = avatarIndex;
        data.PlayerID = playerID;

        // The obscured values are written as plain ints in the saved JSON.
        data.Premium = premium;
        data.Money = money;
        data.Level = level;
        data.Experience = experience;
        data.LevelRewardsChecks = levelRewardsChecks;
        data.GotRated = gotRated;

        SaveManager.Module.Set<string>("player", JsonConvert.SerializeObject(data));
        SaveManager.Module.Set<string>("PlaytimeStart", JsonConvert.SerializeObject(playerStartTime.ToString()));
    }

    /*
	 * DELEGATES & EVENTS *********************************************************************
	 */

    /// <summary>
    /// Delegate for player events
    /// </summary>
    public delegate void PlayerExperienceChangedEvent();
    public delegate void PlayerLevelChangedEvent();
    public delegate void PlayerMoneyChangedEvent();
    public delegate void PlayerPremiumChangedEvent();
    public delegate void PlayerVisitorCountChangedEvent();
}
