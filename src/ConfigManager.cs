/*
 * Turns an encrypted, bundled configuration of spreadsheet-like sheets into typed game-data lists
 * that the rest of the game reads through static getters. LoadConfig starts a coroutine on the
 * component registered in Awake. That coroutine loads the resource, decrypts it through the
 * encryption module, deserializes it into Config and then raises OnInitialized. Each Get… method
 * later reads one sheet by its Sheets position, skips row 0, converts the cells by the column
 * positions of a Scheme enum, and caches the resulting list in a static field. Every getter
 * dereferences the static instance and its config, so Awake and a finished load must come before
 * any lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.Core;

/// <summary>
/// All state that callers use is static, while the loaded Config and the serialized flags live on
/// the single registered instance, so the static API only works while that component exists.
/// </summary>
public class ConfigManager : ConfigSchemes
{
    /// <summary>
    /// Subscribers are called once a load attempt ends, with no arguments, whether or not
    /// decryption produced a config.
    /// </summary>
    public delegate void ConfigDelegate();
    /// <summary>
    /// OnDisable clears this static event, so listeners must subscribe again after the component is
    /// re-enabled.
    /// </summary>
    public static event ConfigDelegate OnInitialized;

    /// <summary>
    /// True from the call to LoadConfig until the coroutine finishes; the coroutine never yields
    /// before its end, so in practice it is already false again when LoadConfig returns.
    /// </summary>
    public static bool loading;
    [SerializeField]
    string configVersion = "0.0.1";

    #region configRelated
    /// <summary>
    /// Per-sheet caches built lazily by their getters; a getter returns its list as is once it
    /// holds at least one entry, and rebuilds it from the sheet while it is null or empty.
    /// </summary>
    static List<DataBuilding> configBuildings;
    static List<DataBuildingUpgrade> configBuildingUpgrades;
    static List<DataCrafting> configCrafting;
    static List<DataFelliePortals> configFelliePortals;
    static List<DataFellies> configFellies;
    static List<DataGlobals> configGlobals;
    static List<DataItem> configItems;
    static List<DataLevel> configLevels;
    static List<DataQuests> configQuests;
    static List<DataWorldExtensions> configWorldExtensions;
    static List<DataFellieLevelUpgrades> configFellieLevelUpgrades;
    static List<DataPremiumPackages> configPremiumPackages;
    static List<DataAchievements> configAchievements;
    static List<DataStarterPackage> configStarterPackage;
    static List<DataLoginBonus> configLoginBonus;
    #endregion

    /// <summary>
    /// Set in Awake; every getter and LoadConfig reads through it, so calling them before any
    /// ConfigManager has woken throws a NullReferenceException.
    /// </summary>
    static ConfigManager instance;

    /// <summary>
    /// Null until LoadConfigCoroutine deserializes the decrypted text, so a getter whose cache is
    /// still empty throws when it reaches config.Sheets before a successful load.
    /// </summary>
    Config config;

    [SerializeField]
    bool useRemoteConfig;
    public static bool UseFileserverConfig { get; set; }
    
    /// <summary>
    /// Forwards to the registered instance's serialized field, so reading or writing it also needs
    /// Awake to have run.
    /// </summary>
    public static bool UseWebserverConfig
    {
        get
        {
            return instance.useRemoteConfig;
        }

        set
        {
            instance.useRemoteConfig = value;
        }
    }

    #region externalAccess
    /// <summary>
    /// Parses the building sheet on first use through GetBuildings and returns the first row whose
    /// ID matches, or the default value when no row matches.
    /// </summary>
    public static DataBuilding GetBuilding(int buildingID)
    {
        return GetBuildings().Find(obj => obj.ID == buildingID);
    }

    /// <summary>
    /// Builds DataBuilding rows from the BUILDINGS sheet; a row that fails any conversion is logged
    /// and left out, so the list can hold fewer entries than the sheet has rows.
    /// </summary>
    public static List<DataBuilding> GetBuildings()
    {
        // Cache hit; an empty list counts as a miss, so a sheet with no valid rows is parsed again
        // on every call.
        if (configBuildings != null && configBuildings.Count > 0)
            return configBuildings;

        configBuildings = new List<DataBuilding>();
        // Sheets values are positions in Config.Sheets, so the enum order has to match the order
        // of sheets in the deserialized data.
        var json = instance.config.Sheets[(int)Sheets.BUILDINGS].Data;

        // Starts at 1, so row 0 of every sheet is never read as data.
        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataBuilding();
            // Rows with a null type cell are skipped without logging; this check sits before the
            // try, so only the conversions below are guarded.
            if (rowData[(int)SchemeBuilding.BUILDING_TYPE] == null)
            {
                continue;
            }

            // Any exception in the block discards the whole row and logs it, so one malformed cell
            // never stops the remaining rows from loading.
            try
            {
                temp.BUILDING_TYPE = rowData[(int)SchemeBuilding.BUILDING_TYPE];
                // An empty or null cell gives -1; otherwise the text is parsed as a float and
                // truncated, so "3.0" becomes 3.
                temp.SHOP_CATEGORY = (!string.IsNullOrEmpty(rowData[(int)SchemeBuilding.SHOP_CATEGORY])) ? (int) float.Parse(rowData[(int)SchemeBuilding.SHOP_CATEGORY]) : -1;
                // Parsed, truncated and compared to 1: "1" and "1.9" give true, "0" and "2" give
                // false.
                temp.EXISTS_ON_START = (int) float.Parse(rowData[(int)SchemeBuilding.EXISTS_ON_START]) == 1;
                temp.ID = (int) float.Parse(rowData[(int)SchemeBuilding.ID]);
                temp.IN_SHOP = (int) float.Parse(rowData[(int)SchemeBuilding.IN_SHOP]) == 1;
                temp.MAX_PURCHASE = (int) float.Parse(rowData[(int)SchemeBuilding.MAX_PURCHASE]);
                // An empty cell means 0 cycles instead of failing the row.
                temp.MAX_PRODUCTION_CYCLES = (!string.IsNullOrEmpty(rowData[(int)SchemeBuilding.MAX_PRODUCTION_CYCLES])) ? (int) float.Parse(rowData[(int)SchemeBuilding.MAX_PRODUCTION_CYCLES]) : 0;
                temp.SECONDS_PER_CYCLE = (int) float.Parse(rowData[(int)SchemeBuilding.SECONDS_PER_CYCLE]);
                // Splits on both comma and period, so "3,5" gives {3, 5} and "2.0" gives {2, 0};
                // each part is truncated the same way.
                string[] minLevel = rowData[(int)SchemeBuilding.MINIMUM_LEVEL].Split(new char[] { ',', '.' });
                int[] parsedMinLevel = new int[minLevel.Length];
                for (int j = 0; j < minLevel.Length; j++)
                {
                    parsedMinLevel[j] = (int) float.Parse(minLevel[j]);
                }

                temp.MINIMUM_LEVEL = parsedMinLevel;
                temp.MOVEABLE = (int) float.Parse(rowData[(int)SchemeBuilding.MOVEABLE]) == 1;
                temp.NAME = rowData[(int)SchemeBuilding.NAME];
                temp.PRICE_MONEY = (int) float.Parse(rowData[(int)SchemeBuilding.PRICE_MONEY]);
                // Kept as a float, unlike the integer money price, so fractional premium prices
                // survive.
                temp.PRICE_PREMIUM = float.Parse(rowData[(int)SchemeBuilding.PRICE_PREMIUM]);
                temp.SIZE_X = (int) float.Parse(rowData[(int)SchemeBuilding.SIZE_X]);
                temp.SIZE_Y = (int) float.Parse(rowData[(int)SchemeBuilding.SIZE_Y]);
                // Parsed as a double with the current culture and no truncation.
                temp.CYCLE_DURATION = double.Parse(rowData[(int)SchemeBuilding.CYCLE_DURATION]);
                // Case-insensitive match, so "Yes" and "YES" give true and any other text gives
                // false; a null cell throws and drops the row.
                temp.DESTROYABLE = rowData[(int)SchemeBuilding.DESTROYABLE].ToLower().Equals("yes");
                // Expects "x|y": "4|7" gives (4, 7); an empty cell or one without '|' gives the
                // marker (-1, -1).
                if (!string.IsNullOrEmpty(rowData[(int)SchemeBuilding.START_POSITION]) && rowData[(int)SchemeBuilding.START_POSITION].Contains("|"))
                {
                    string[] value = rowData[(int)SchemeBuilding.START_POSITION].Split(new char[] { '|' });
                    temp.START_POSITION = new Vector2((int) float.Parse(value[0]), (int) float.Parse(value[1]));
                }
                else
                {
                    temp.START_POSITION = new Vector2(-1, -1);
                }

                configBuildings.Add(temp);
            }
            catch
            {
                // Logs the full raw row serialized as JSON so the offending cells can be found in
                // the sheet.
                Debug.LogError("config - invalid building: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configBuildings;
    }

    public static DataBuildingUpgrade GetBuildingUpgrade(int buildingID, int upgradeLevel)
    {
        // Matches on both building ID and upgrade level, returning the first such row or the
        // default value.
        return GetBuildingUpgrades().Find(obj => obj.BUILDING_ID == buildingID && obj.UPGRADE_LEVEL == upgradeLevel);
    }

    public static List<DataBuildingUpgrade> GetBuildingUpgrades()
    {
        if (configBuildingUpgrades != null && configBuildingUpgrades.Count > 0)
            return configBuildingUpgrades;

        configBuildingUpgrades = new List<DataBuildingUpgrade>();
        var json = instance.config.Sheets[(int)Sheets.BUILDINGS_UPGRADE].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataBuildingUpgrade();
            // Rows with a null building ID are skipped silently, as in the other sheets that have
            // a key column.
            if (rowData[(int)SchemeBuildingUpgrade.BUILDING_ID] == null)
            {
                continue;
            }

            try
            {
                temp.BUILDING_ID = (int) float.Parse(rowData[(int)SchemeBuildingUpgrade.BUILDING_ID]);
                temp.UPGRADE_LEVEL = (int) float.Parse(rowData[(int)SchemeBuildingUpgrade.UPGRADE_LEVEL]);
                // Item costs come in as "id:amount" pairs; see CreateDictionary, whose exceptions
                // also drop the row here.
                temp.PRICE_ITEMS = CreateDictionary(rowData[(int)SchemeBuildingUpgrade.PRICE_ITEMS]);
                temp.PRICE_MONEY = (int) float.Parse(rowData[(int)SchemeBuildingUpgrade.PRICE_MONEY]);
                temp.PRICE_PREMIUM = float.Parse(rowData[(int)SchemeBuildingUpgrade.PRICE_PREMIUM]);
                temp.MIN_LEVEL = (int) float.Parse(rowData[(int)SchemeBuildingUpgrade.MIN_LEVEL]);
                configBuildingUpgrades.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid building upgrade information: " + JsonConvert.SerializeObject(json[i]));
            }
        }

        return configBuildingUpgrades;
    }

    /// <summary>
    /// Looks the recipe up by the item it produces, returning the first match or the default value.
    /// </summary>
    public static DataCrafting GetCraftingRecipe(int itemID)
    {
        return GetCraftingRecipes().Find(obj => obj.ITEM_ID == itemID);
    }

    public static List<DataCrafting> GetCraftingRecipes()
    {
        if (configCrafting != null && configCrafting.Count > 0)
            return configCrafting;

        configCrafting = new List<DataCrafting>();
        var json = instance.config.Sheets[(int)Sheets.CRAFTING].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataCrafting();
            if (rowData[(int)SchemeCrafting.ITEM_ID] == null)
            {
                continue;
            }

            try
            {
                temp.ITEM_ID = (int) float.Parse(rowData[(int)SchemeCrafting.ITEM_ID]);
                // An empty ingredients cell yields an empty dictionary rather than failing the
                // row.
                temp.INGREDIENTS = CreateDictionary(rowData[(int)SchemeCrafting.INGREDIENTS]);
                temp.DURATION = (int) float.Parse(rowData[(int)SchemeCrafting.DURATION]);
                temp.OUTPUT = (int) float.Parse(rowData[(int)SchemeCrafting.OUTPUT]);
                temp.MINIMUM_LEVEL = (int) float.Parse(rowData[(int)SchemeCrafting.MINIMUM_LEVEL]);
                temp.ACCELERATE_PREMIUM_PRICE = float.Parse(rowData[(int)SchemeCrafting.ACCELERATE_PREMIUM_PRICE]);
                configCrafting.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid crafting recipe: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configCrafting;
    }

    /// <summary>
    /// The slot key stays a string because lookups compare it with "portal.slot" text.
    /// </summary>
    public static List<DataFelliePortals> GetFelliePortals()
    {
        if (configFelliePortals != null && configFelliePortals.Count > 0)
            return configFelliePortals;

        configFelliePortals = new List<DataFelliePortals>();
        var json = instance.config.Sheets[(int)Sheets.FELLIE_PORTALS].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataFelliePortals();
            if (rowData[(int)SchemeFelliePortals.PORTAL_SLOT_ID] == null)
            {
                continue;
            }

            try
            {
                temp.PORTAL_SLOT_ID = rowData[(int)SchemeFelliePortals.PORTAL_SLOT_ID];
                temp.FORTUNE_WHEEL_PRICE = (int) float.Parse(rowData[(int)SchemeFelliePortals.FORTUNE_WHEEL_PRICE]);
                // Parsed with the invariant culture, so "0.25" means a quarter whatever the device
                // culture; the other float fields here use the current culture.
                temp.BASE_CHANCE = float.Parse(rowData[(int)SchemeFelliePortals.BASE_CHANCE], CultureInfo.InvariantCulture);
                temp.RAISE_CHANCE_PREMIUM_PRICE = (int) float.Parse(rowData[(int)SchemeFelliePortals.RAISE_CHANCE_PREMIUM_PRICE]);
                temp.RAISE_CHANCE_PER_PURCHASE_VALUE = float.Parse(rowData[(int)SchemeFelliePortals.RAISE_CHANCE_PER_PURCHASE_VALUE], CultureInfo.InvariantCulture);
                temp.TIME_BETWEEN_ROUNDS = (int) float.Parse(rowData[(int)SchemeFelliePortals.TIME_BETWEEN_ROUNDS]);
                temp.SKIP_TIME_PREMIUM_PRICE = (int) float.Parse(rowData[(int)SchemeFelliePortals.SKIP_TIME_PREMIUM_PRICE]);
                configFelliePortals.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid fellie portal information: " + JsonConvert.SerializeObject(json[i]));
            }
        }

        return configFelliePortals;
    }

    public static DataFelliePortals GetFelliePortal(int portalID, int slotID)
    {
        // Builds the key by concatenation: portalID 2 and slotID 3 look for "2.3", so the cell has
        // to hold exactly that text.
        return GetFelliePortals().Find(obj => obj.PORTAL_SLOT_ID == portalID + "." + slotID);
    }

    /// <summary>
    /// Builds DataFellies rows from the FELLIES sheet, keyed by the string in FELLIE_PORTAL_ID.
    /// </summary>
    public static List<DataFellies> GetFellies()
    {
        if (configFellies != null && configFellies.Count > 0)
            return configFellies;

        configFellies = new List<DataFellies>();
        var json = instance.config.Sheets[(int)Sheets.FELLIES].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataFellies();
            if (rowData[(int)SchemeFellies.FELLIE_PORTAL_ID] == null)
            {
                continue;
            }

            try
            {
                temp.FELLIE_PORTAL_ID = rowData[(int)SchemeFellies.FELLIE_PORTAL_ID];
                temp.TYPE = rowData[(int)SchemeFellies.TYPE];
                temp.COLOR = rowData[(int)SchemeFellies.COLOR];
                temp.COLOR_LAYER_1 = rowData[(int)SchemeFellies.COLOR_LAYER_1];
                temp.COLOR_LAYER_2 = rowData[(int)SchemeFellies.COLOR_LAYER_2];
                temp.COLOR_LAYER_3 = rowData[(int)SchemeFellies.COLOR_LAYER_3];
                temp.COLOR_LAYER_4 = rowData[(int)SchemeFellies.COLOR_LAYER_4];
                // The item pool is comma-separated: "12,15,20" becomes {12, 15, 20}; a single id
                // without commas gives a one-element array.
                string[] itemPool = rowData[(int)SchemeFellies.REQUESTED_ITEM_POOL].Split(new char[] { ',' });
                int[] parsedItemPool = new int[itemPool.Length];
                for (int j = 0; j < parsedItemPool.Length; j++)
                {
                    parsedItemPool[j] = (int) float.Parse(itemPool[j]);
                }
                temp.REQUESTED_ITEM_COUNT = (int) float.Parse(rowData[(int)SchemeFellies.REQUESTED_ITEM_COUNT]);
                temp.REQUESTED_ITEM_POOL = parsedItemPool;
                temp.PRODUCED_ITEM = (int) float.Parse(rowData[(int)SchemeFellies.PRODUCED_ITEM]);
                temp.SKIP_PRODUCTION_WAITING_TIME_PRICE = (int) float.Parse(rowData[(int)SchemeFellies.SKIP_PRODUCTION_WAITING_TIME_PRICE]);
                temp.MIN_LEVEL = (int) float.Parse(rowData[(int)SchemeFellies.MIN_LEVEL]);
                configFellies.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid fellie information: " + JsonConvert.SerializeObject(json[i]));
            }
        }

        return configFellies;
    }

    public static DataFellies GetFellie(int portalID, int fellieID)
    {
        // Same "portal.fellie" key scheme as GetFelliePortal: portalID 1 and fellieID 4 look for
        // "1.4".
        return GetFellies().Find(obj => obj.FELLIE_PORTAL_ID == portalID + "." + fellieID);
    }

    /// <summary>
    /// Returns the raw text VALUE of the first global with a matching KEY, or null when no key
    /// matches; values are not converted.
    /// </summary>
    public static string GetGlobalValue(string key)
    {
        // With a non-empty cache the list is searched twice, once to test and once to read VALUE.
        if (configGlobals != null && configGlobals.Count > 0)
        {
            if (configGlobals.Find(obj => obj.KEY == key) != null)
            {
                return configGlobals.Find(obj => obj.KEY == key).VALUE;
            }
            else
                return null;
        }

        // First call, or cache still empty: the whole GLOBALS sheet is read before the lookup
        // below.
        configGlobals = new List<DataGlobals>();
        var json = instance.config.Sheets[(int)Sheets.GLOBALS].Data;

        // There is no null-key skip here, so every row from index 1 is stored, even one whose KEY
        // is null.
        for (int i = 1; i < json.Count; i++)
        {
            try
            {
                var rowData = json[i];
                var temp = new DataGlobals();
                temp.KEY = rowData[(int)SchemeGlobals.KEY];
                temp.VALUE = rowData[(int)SchemeGlobals.VALUE];
                configGlobals.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid globals key/value pair: " + JsonConvert.SerializeObject(json[i]));
            }

        }
        // Same test-then-read lookup as the cached path; an absent key yields null rather than an
        // exception.
        if (configGlobals.Find(obj => obj.KEY == key) != null)
        {
            return configGlobals.Find(obj => obj.KEY == key).VALUE;
        }
        return null;
    }

    /// <summary>
    /// First item whose ID matches, parsing the items sheet on first use.
    /// </summary>
    public static DataItem GetItem(int itemID)
    {
        return GetItems().Find(obj => obj.ID == itemID);
    }

    public static List<DataItem> GetItems()
    {
        if (configItems != null && configItems.Count > 0)
            return configItems;

        configItems = new List<DataItem>();
        var json = instance.config.Sheets[(int)Sheets.ITEMS].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataItem();
            if (rowData[(int)SchemeItem.ID] == null)
            {
                continue;
            }

            try
            {
                temp.ID = (int) float.Parse(rowData[(int)SchemeItem.ID]);
                // An empty building cell gives -1 instead of failing the row.
                temp.BUILDING_ID = (!string.IsNullOrEmpty(rowData[(int)SchemeItem.BUILDING_ID])) ? (int) float.Parse(rowData[(int)SchemeItem.BUILDING_ID]) : -1;
                temp.CATEGORY = rowData[(int)SchemeItem.CATEGORY];
                temp.DURATION = (int) float.Parse(rowData[(int)SchemeItem.DURATION]);
                temp.HARVEST_OUTPUT = (int) float.Parse(rowData[(int)SchemeItem.HARVEST_OUTPUT]);
                temp.HARVEST_XP = (int) float.Parse(rowData[(int)SchemeItem.HARVEST_XP]);
                temp.MINIMUM_LEVEL = (int) float.Parse(rowData[(int)SchemeItem.MINIMUM_LEVEL]);
                temp.NAME = rowData[(int)SchemeItem.NAME];
                temp.PRICE_MONEY = (int) float.Parse(rowData[(int)SchemeItem.PRICE_MONEY]);
                temp.PRICE_PREMIUM = float.Parse(rowData[(int)SchemeItem.PRICE_PREMIUM]);
                temp.PRODUCTION_TYPE = rowData[(int)SchemeItem.PRODUCTION_TYPE];
                temp.MAX_WANTED = (int) float.Parse(rowData[(int)SchemeItem.MAX_WANTED]);
                configItems.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid item: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configItems;
    }

    /// <summary>
    /// First level row whose LEVEL equals the argument, or the default value.
    /// </summary>
    public static DataLevel GetLevel(int level)
    {
        return GetLevels().Find(obj => obj.LEVEL == level);
    }

    /// <summary>
    /// Level rows mix several cell formats: '|'-or-space separated lists, comma decimals parsed as
    /// German culture, and '&amp;'-separated unlocks.
    /// </summary>
    public static List<DataLevel> GetLevels()
    {
        if (configLevels != null && configLevels.Count > 0)
            return configLevels;

        configLevels = new List<DataLevel>();
        var json = instance.config.Sheets[(int)Sheets.LEVELS].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataLevel();
            if (rowData[(int)SchemeLevel.LEVEL] == null)
            {
                continue;
            }

            try
            {
                temp.LEVEL = (int) float.Parse(rowData[(int)SchemeLevel.LEVEL]);
                temp.REWARD_MONEY = (int) float.Parse(rowData[(int)SchemeLevel.REWARD_MONEY]);
                temp.EXPERIENCE = (int) float.Parse(rowData[(int)SchemeLevel.EXPERIENCE]);
                temp.REWARD_PREMIUM = (int) float.Parse(rowData[(int)SchemeLevel.REWARD_PREMIUM]);
                temp.REWARD_ITEMS = CreateDictionary(rowData[(int)SchemeLevel.REWARD_ITEMS]);

                //CUSTOMER_TYPE_CHANCES
                var stringValues = rowData[(int)SchemeLevel.CUSTOMER_TYPE_CHANCES].Split(new char[] { '|', ' ' });
                // Parsed as de-DE, where the decimal separator is a comma: "0,5|0,3" gives {0.5,
                // 0.3}. Each separator splits on its own, so "0,5 | 0,3" also yields two empty
                // entries.
                var floatValues = new float[stringValues.Length];
                for (int j = 0; j < stringValues.Length; j++)
                {
                    // TryParse leaves 0 in any entry it cannot read, including empty ones, so a
                    // bad value never drops the row here.
                    float.TryParse(stringValues[j], NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"), out floatValues[j]);
                }
                temp.CUSTOMER_TYPE_CHANCES = floatValues;
                
                //MIN_MAX_AMOUNT
                var stringIntValues = rowData[(int)SchemeLevel.MIN_MAX_AMOUNT].Split(new char[] { '|', ' ' });
                // Uses the current culture and truncates: "2|5" gives {2, 5}; unreadable parts
                // become 0.
                float[] floatIntValues = new float[stringIntValues.Length];
                int[] minMaxValues = new int[stringIntValues.Length];
                for (int j = 0; j < stringIntValues.Length; j++)
                {
                    float.TryParse(stringIntValues[j], out floatIntValues[j]);
                    minMaxValues[j] = (int)floatIntValues[j];
                }
                temp.MIN_MAX_AMOUNT = minMaxValues;

                //PRODUCTION_HOUR_RANGE_CUSTOMER
                var prodRangeCust = rowData[(int)SchemeLevel.PRODUCTION_HOUR_RANGE_CUSTOMER].Split(new char[] { '|', ' ' });
                // Only the first two parts are read, with de-DE rules: "1,5|3" gives {1.5, 3};
                // fewer than two parts throws and drops the whole row.
                float[] prodRange = new float[2];
                prodRange[0] = float.Parse(prodRangeCust[0], CultureInfo.GetCultureInfo("de-DE"));
                prodRange[1] = float.Parse(prodRangeCust[1], CultureInfo.GetCultureInfo("de-DE"));
                temp.PRODUCTION_HOUR_RANGE_CUSTOMER = prodRange;

                //PRODUCTION_HOUR_RANGE_QUEST
                var prodRangeQuest = rowData[(int)SchemeLevel.PRODUCTION_HOUR_RANGE_QUEST].Split(new char[] { '|', ' ' });
                // Same two-value de-DE format as the customer range above.
                float[] prodRange2 = new float[2];
                prodRange2[0] = float.Parse(prodRangeQuest[0], CultureInfo.GetCultureInfo("de-DE"));
                prodRange2[1] = float.Parse(prodRangeQuest[1], CultureInfo.GetCultureInfo("de-DE"));
                temp.PRODUCTION_HOUR_RANGE_QUEST = prodRange2;

                // The property names say DECOS while the columns are read from DECO_TO_ACTIVATE
                // and DECO_TO_BUY.
                temp.DECOS_TO_ACTIVATE = (int) float.Parse(rowData[(int)SchemeLevel.DECO_TO_ACTIVATE]);
                temp.DECOS_TO_BUY = (int) float.Parse(rowData[(int)SchemeLevel.DECO_TO_BUY]);
                // Kept as a float, not truncated like the counts around it.
                temp.QUESTS_TO_LEVEL_UP = float.Parse(rowData[(int)SchemeLevel.QUESTS_TO_LEVEL_UP]);
                temp.MAX_CUSTOMER_POINTS = (int) float.Parse(rowData[(int)SchemeLevel.MAX_CUSTOMER_POINTS]);
                temp.HARD_QUESTS = rowData[(int)SchemeLevel.HARD_QUESTS];

                // Only a null cell takes the else branch; an empty string is split to {""}, which
                // TryParse turns into {0}.
                if (rowData[(int)SchemeLevel.FELLIE_UNLOCKS] != null)
                {
                    //FELLIE_UNLOCKS
                    var stringIntFellieUnlockValues = rowData[(int)SchemeLevel.FELLIE_UNLOCKS].Split(new char[] { '&' });
                    // Ids are joined with '&': "3&7" gives {3, 7}, and parts that cannot be read
                    // become 0.
                    float[] floatIntFellieUnlockValues = new float[stringIntFellieUnlockValues.Length];
                    int[] fellieUnlockValues = new int[stringIntFellieUnlockValues.Length];
                    for (int j = 0; j < stringIntFellieUnlockValues.Length; j++)
                    {
                        float.TryParse(stringIntFellieUnlockValues[j], out floatIntFellieUnlockValues[j]);
                        fellieUnlockValues[j] = (int)floatIntFellieUnlockValues[j];
                    }
                    temp.FELLIE_UNLOCKS = fellieUnlockValues;
                }
                else
                {
                    // A null cell is stored as the single marker -1.
                    temp.FELLIE_UNLOCKS = new int[] { -1 };
                }

                configLevels.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid level information: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configLevels;
    }

    /// <summary>
    /// First quest whose ID matches, or the default value.
    /// </summary>
    public static DataQuests GetQuest(int questID)
    {
        return GetQuests().Find(obj => obj.ID == questID);
    }

    public static List<DataQuests> GetQuests()
    {
        if (configQuests != null && configQuests.Count > 0)
            return configQuests;

        configQuests = new List<DataQuests>();
        var json = instance.config.Sheets[(int)Sheets.QUESTS].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataQuests();
            if (rowData[(int)SchemeQuests.ID] == null)
            {
                continue;
            }

            try
            {
                temp.ID = (int) float.Parse(rowData[(int)SchemeQuests.ID]);
                temp.QUEST_PLAYER_LEVEL = (int) float.Parse(rowData[(int)SchemeQuests.QUEST_PLAYER_LEVEL]);
                // Goals and rewards share CreateDictionary, so any of these cells may be empty and
                // yields an empty dictionary.
                temp.GOAL_BUILDINGS = CreateDictionary(rowData[(int)SchemeQuests.GOAL_BUILDINGS]);
                temp.GOAL_ITEMS = CreateDictionary(rowData[(int)SchemeQuests.GOAL_ITEMS]);
                temp.REWARD_MONEY = (int) float.Parse(rowData[(int)SchemeQuests.REWARD_MONEY]);
                temp.REWARD_PREMIUM = (int) float.Parse(rowData[(int)SchemeQuests.REWARD_PREMIUM]);
                temp.REWARD_XP = (int) float.Parse(rowData[(int)SchemeQuests.REWARD_XP]);
                temp.REWARD_ITEMS = CreateDictionary(rowData[(int)SchemeQuests.REWARD_ITEMS]);
                configQuests.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid quest: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configQuests;
    }

    /// <summary>
    /// First world extension whose level matches, or the default value.
    /// </summary>
    public static DataWorldExtensions GetWorldExtension(int extensionLevel)
    {
        return GetWorldExtensions().Find(obj => obj.EXTENSION_LEVEL == extensionLevel);
    }

    public static List<DataWorldExtensions> GetWorldExtensions()
    {
        if (configWorldExtensions != null && configWorldExtensions.Count > 0)
            return configWorldExtensions;

        configWorldExtensions = new List<DataWorldExtensions>();
        var json = instance.config.Sheets[(int)Sheets.WORLD_EXTENSIONS].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataWorldExtensions();
            if (rowData[(int)SchemeWorldExtensions.EXTENSION_LEVEL] == null)
            {
                continue;
            }

            try
            {
                temp.EXTENSION_LEVEL = (int) float.Parse(rowData[(int)SchemeWorldExtensions.EXTENSION_LEVEL]);
                temp.PRICE_MONEY = (int) float.Parse(rowData[(int)SchemeWorldExtensions.PRICE_MONEY]);
                temp.PRICE_PREMIUM = float.Parse(rowData[(int)SchemeWorldExtensions.PRICE_PREMIUM]);
                configWorldExtensions.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid world extension: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configWorldExtensions;
    }

    /// <summary>
    /// First row whose fellie level matches, or the default value.
    /// </summary>
    public static DataFellieLevelUpgrades GetFellieLevelUpgrade(int fellieLevel)
    {
        return GetFellieLevelUpgrades().Find(obj => obj.FELLIE_LEVEL == fellieLevel);
    }
    
    public static List<DataFellieLevelUpgrades> GetFellieLevelUpgrades()
    {
        if (configFellieLevelUpgrades != null && configFellieLevelUpgrades.Count > 0)
            return configFellieLevelUpgrades;

        configFellieLevelUpgrades = new List<DataFellieLevelUpgrades>();
        var json = instance.config.Sheets[(int)Sheets.FELLIE_LEVEL_UPGRADES].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataFellieLevelUpgrades();
            if (rowData[(int)SchemeFellieLevelUpgrade.FELLIE_LEVEL] == null)
            {
                continue;
            }

            try
            {
                temp.FELLIE_LEVEL = (int) float.Parse(rowData[(int)SchemeFellieLevelUpgrade.FELLIE_LEVEL]);
                temp.REQUESTED_ITEM_COUNT_FACTOR = float.Parse(rowData[(int)SchemeFellieLevelUpgrade.REQUESTED_ITEM_COUNT_FACTOR]);
                temp.PRODUCTION_SPEED = float.Parse(rowData[(int)SchemeFellieLevelUpgrade.PRODUCTION_SPEED]);
                temp.PRODUCTION_AMOUNT = float.Parse(rowData[(int)SchemeFellieLevelUpgrade.PRODUCTION_AMOUNT]);
                temp.EXPERIENCE_PER_NEW_FELLIE = (int) float.Parse(rowData[(int)SchemeFellieLevelUpgrade.EXPERIENCE_PER_NEW_FELLIE]);
                temp.TOTAL_EXPERIENCE_FOR_LEVEL_UP = (int) float.Parse(rowData[(int)SchemeFellieLevelUpgrade.TOTAL_EXPERIENCE_FOR_LEVEL_UP]);
                temp.PRICE_TO_LEVEL = (int) float.Parse(rowData[(int)SchemeFellieLevelUpgrade.PRICE_TO_LEVEL]);
                configFellieLevelUpgrades.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid fellie level upgrades: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configFellieLevelUpgrades;
    }
    
    /// <summary>
    /// Package ids are compared as strings, exactly and case-sensitively.
    /// </summary>
    public static DataPremiumPackages GetPremiumPackage(string packageID)
    {
        return GetPremiumPackages().Find(obj => obj.PACKAGE_ID == packageID);
    }
    public static List<DataPremiumPackages> GetPremiumPackages()
    {
        if (configPremiumPackages != null && configPremiumPackages.Count > 0)
            return configPremiumPackages;

        configPremiumPackages = new List<DataPremiumPackages>();
        var json = instance.config.Sheets[(int)Sheets.PREMIUM_PACKAGES].Data;

        // There is no key-column null skip for this sheet; every row from index 1 goes through the
        // try.
        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataPremiumPackages();
      

             try
             {
                temp.PACKAGE_ID = rowData[(int)SchemePremiumPackages.PACKAGE_ID];
                temp.TIER = rowData[(int)SchemePremiumPackages.TIER];
                temp.VALUE = (int)float.Parse(rowData[(int)SchemePremiumPackages.VALUE]);
                temp.BONUS_VALUE = (int)float.Parse(rowData[(int)SchemePremiumPackages.BONUS_VALUE]);

                // Any non-empty text counts as a bonus offer, whatever it says.
                if (string.IsNullOrEmpty(rowData[(int)SchemePremiumPackages.IS_BONUS_OFFER]))
                    temp.IS_BONUS_OFFER = false;
                else
                    temp.IS_BONUS_OFFER = true;

                // Read as a float with the current culture.
                temp.PRICE_IN_EURO = float.Parse(rowData[(int)SchemePremiumPackages.PRICE_IN_EURO]);
                temp.TRANSLATION_TAG = rowData[(int)SchemePremiumPackages.TRANSLATION_TAG];
                temp.PACKAGE_TYPE = rowData[(int)SchemePremiumPackages.PACKAGE_TYPE];
                temp.PRODUCT_TYPE = rowData[(int)SchemePremiumPackages.PRODUCT_TYPE];

                // Comma-separated ids are appended one by one: "12,15" adds 12 then 15; an empty
                // cell adds nothing.
                if (!string.IsNullOrEmpty(rowData[(int)SchemePremiumPackages.BONUS_ITEMS]))
                {
                    string[] itemSplit = rowData[(int)SchemePremiumPackages.BONUS_ITEMS].Split(new char[] { ',' });
                    for (int j = 0; j < itemSplit.Length; j++)
                    {
                        temp.BONUS_ITEMS.Add((int)float.Parse(itemSplit[j]));
                    }
                }
                temp.INGAME_CURRENCY = (int)float.Parse(rowData[(int)SchemePremiumPackages.INGAME_CURRENCY]);

                configPremiumPackages.Add(temp);
             }
             catch
             {
                Debug.LogError("config - invalid fellie level upgrades: " + JsonConvert.SerializeObject(json[i]));
             }
        }
        return configPremiumPackages;
    }

    #region achievements
    /// <summary>
    /// Narrows to all rows with the name, then returns the first with the level, or the default
    /// value when none matches.
    /// </summary>
    public static DataAchievements GetAchievement(string achievementName, int level)
    {
        return GetAchievements().FindAll(obj => obj.NAME == achievementName).Find(x => x.LEVEL == level);
    }

    /// <summary>
    /// Returns every level of one achievement in sheet order; an unknown name gives an empty list,
    /// not null.
    /// </summary>
    public static List<DataAchievements> GetAchievement(string achievementName)
    {
        return GetAchievements().FindAll(obj => obj.NAME == achievementName);
    }

    public static List<DataAchievements> GetAchievements()
    {
        if (configAchievements != null && configAchievements.Count > 0)
            return configAchievements;

        configAchievements = new List<DataAchievements>();
        var json = instance.config.Sheets[(int)Sheets.ACHIEVEMENTS].Data;

        // Rows are not skipped on a null cell; a failing row is logged and dropped.
        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataAchievements();

            try
            {
                temp.ID = (int)float.Parse(rowData[(int)SchemeAchievements.ID]);
                temp.NAME = rowData[(int)SchemeAchievements.NAME];
                temp.LEVEL = (int)float.Parse(rowData[(int)SchemeAchievements.LEVEL]);
                temp.LEVEL_NAME = rowData[(int)SchemeAchievements.LEVEL_NAME];
                temp.TASK = rowData[(int)SchemeAchievements.TASK];
                temp.AMOUNT = (int)float.Parse(rowData[(int)SchemeAchievements.AMOUNT]);
                temp.REWARD_MONEY = (int)float.Parse(rowData[(int)SchemeAchievements.REWARD_MONEY]);
                temp.REWARD_PREMIUM = (int)float.Parse(rowData[(int)SchemeAchievements.REWARD_PREMIUM]);
                temp.REWARD_EXP = (int)float.Parse(rowData[(int)SchemeAchievements.REWARD_EXP]);
                configAchievements.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid fellie level upgrades: " + JsonConvert.SerializeObject(json[i]));
            }
        }

        return configAchievements;
    }
    #endregion
    #region Starterpackage
    /// <summary>
    /// Returns all starter package rows in sheet order; callers choose among them by INDEX or TYPE.
    /// </summary>
    public static List<DataStarterPackage> GetStarterPackage()
    {
        if (configStarterPackage != null && configStarterPackage.Count > 0)
            return configStarterPackage;

        configStarterPackage = new List<DataStarterPackage>();
        var json = instance.config.Sheets[(int)Sheets.STARTERPACKAGE].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataStarterPackage();

            try
            {
                temp.INDEX = (int) float.Parse(rowData[(int)SchemeStarterPackage.INDEX]);
                temp.TYPE = rowData[(int)SchemeStarterPackage.TYPE];
                temp.ID = (int) float.Parse(rowData[(int)SchemeStarterPackage.ID]);
                temp.AMOUNT = (int) float.Parse(rowData[(int)SchemeStarterPackage.AMOUNT]);
                configStarterPackage.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid fellie level upgrades: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configStarterPackage;
    }
    #endregion
    #region Login Bonus

    /// <summary>
    /// Returns every parsed login bonus row in sheet order, with DAY and VALUE truncated to
    /// integers.
    /// </summary>
    public static List<DataLoginBonus> GetLoginBoni()
    {
        if (configLoginBonus != null && configLoginBonus.Count > 0)
            return configLoginBonus;

        configLoginBonus = new List<DataLoginBonus>();
        var json = instance.config.Sheets[(int)Sheets.LOGINBONUS].Data;

        for (int i = 1; i < json.Count; i++)
        {
            var rowData = json[i];
            var temp = new DataLoginBonus();
            try
            {
                temp.DAY = (int) float.Parse(rowData[(int)SchemeLoginBonus.DAY]);
                temp.TYPE = rowData[(int)SchemeLoginBonus.TYPE];
                temp.VALUE = (int) float.Parse(rowData[(int)SchemeLoginBonus.VALUE]);
                configLoginBonus.Add(temp);
            }
            catch
            {
                Debug.LogError("config - invalid fellie level upgrades: " + JsonConvert.SerializeObject(json[i]));
            }
        }
        return configLoginBonus;
    }
    #endregion
    #endregion

    #region caching

    /// <summary>
    /// Marks loading and starts the load on the registered instance; the static caches are not
    /// reset, so lists built before keep being returned after a reload.
    /// </summary>
    public static void LoadConfig()
    {
        Debug.Log("Loading Config");
        loading = true;
        // The coroutine has no yield before its end, so Unity runs it to completion inside this
        // call and OnInitialized fires before LoadConfig returns.
        instance.StartCoroutine(instance.LoadConfigCoroutine());
    }
    #endregion

    #region configInfos
    /// <summary>
    /// Positions of the sheets inside Config.Sheets; each getter casts one of these to an int
    /// index.
    /// </summary>
    private enum Sheets
    {
        GLOBALS = 0,
        ITEMS = 1,
        BUILDINGS = 2,
        BUILDINGS_UPGRADE = 3,
        LEVELS = 4,
        CRAFTING = 5,
        WORLD_EXTENSIONS = 6,
        QUESTS = 7,
        FELLIE_PORTALS = 8,
        FELLIES = 9,
        FELLIE_LEVEL_UPGRADES = 10,
        PREMIUM_PACKAGES = 11,
        ACHIEVEMENTS = 12,
        STARTERPACKAGE = 13,
        LOGINBONUS = 14
    }

    /// <summary>
    /// Target type for Json.NET deserialization of the decrypted text; its Sheets property must
    /// match the JSON structure.
    /// </summary>
    private class Config
    {
        public List<ExcelSheet> Sheets { get; set; }
    }

    /// <summary>
    /// One sheet as rows of cell strings; getters index Data by row and then by a Scheme enum value
    /// as the column.
    /// </summary>
    private class ExcelSheet
    {
        public List<List<string>> Data { get; set; }
        public int MaxCols { get; set; }
        public int MaxRows { get; set; }
        public string Name { get; set; }
    }
    #endregion

    #region privateMethods
    /// <summary>
    /// Parses "key:value" pairs separated by '|' into a dictionary, truncating both sides:
    /// "5:2|7:1" gives {5→2, 7→1}, "5:2" gives {5→2}, and null or empty gives an empty dictionary.
    /// </summary>
    private static Dictionary<int, int> CreateDictionary(string cell)
    {
        Dictionary<int, int> returnValue = new Dictionary<int, int>();
        if (!string.IsNullOrEmpty(cell))
        {
            // Without '|' the cell is treated as a single pair.
            if (cell.Contains("|"))
            {
                string[] pairs = cell.Split(new char[] { '|' });
                foreach (string item in pairs)
                {
                    string[] pair = item.Split(new char[] { ':' });
                    int key = (int)float.Parse(pair[0]);
                    int value = (int)float.Parse(pair[1]);
                    // A repeated key makes Dictionary.Add throw, and a pair without ':' fails on
                    // pair[1]; either exception reaches the calling getter, which drops the row.
                    returnValue.Add(key, value);
                }
            }
            else
            {
                string[] pair = cell.Split(new char[] { ':' });
                int key = (int)float.Parse(pair[0]);
                int value = (int)float.Parse(pair[1]);
                returnValue.Add(key, value);
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Registers this component as the target of all static calls; a later Awake on another
    /// instance replaces it.
    /// </summary>
    void Awake()
    {
        instance = this;
    }
    
    /// <summary>
    /// Loads the encrypted text asset, decrypts it, deserializes it into config, then notifies
    /// subscribers and clears the loading flag.
    /// </summary>
    IEnumerator LoadConfigCoroutine()
    {
        // Reads the bundled Resources text asset by path, so the configuration ships with the
        // build.
        var textFile = Resources.Load<TextAsset>("Configuration/config.encrypted").text;
        if (!string.IsNullOrEmpty(textFile))
        {
            // Decrypts with the encryption module found through ModuleManager and the key held by
            // GameManager, then deserializes into Config.
            var textToParse = ModuleManager.GetModule<IAdvancedEncryptionModule>().DecryptString(textFile, GameManager.SecretKey, true);
            config = JsonConvert.DeserializeObject<Config>(textToParse);
        }
        else
        {
            Debug.LogError("no configuration found");
        }

        // The event and the "Config Loaded" log only happen when someone has subscribed; when the
        // text is empty, listeners are still notified with config unchanged.
        if (OnInitialized != null)
        {
            Debug.Log("Config Loaded");
            OnInitialized();
        }
        // Cleared after the event, so handlers still see loading as true.
        loading = false;
        yield break;
    }

    /// <summary>
    /// Drops every subscriber of the static event when this component is disabled.
    /// </summary>
    void OnDisable()
    {
        OnInitialized = null;
    }

    #endregion
}
