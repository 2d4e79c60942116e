/*
 * Declares the shapes of game configuration tables as pairs of nested types: each region holds an
 * enum naming a table's fields and a class of public get/set auto-properties holding the typed
 * values. It covers buildings, building upgrades, crafting, fellie portals and types, globals,
 * items, levels, quests, world extensions, fellie level upgrades, premium packages, achievements,
 * starter packages and login bonuses. The outer component holds no fields or methods of its own.
 * Because every type is nested, callers name them as ConfigSchemes.SchemeBuilding or
 * ConfigSchemes.DataBuilding, and the data classes can be created without any component instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfigSchemes : MonoBehaviour {

    #region BUILDING

    /// <summary>
    /// Enum members take consecutive integer values from zero in declaration order, so ID is 0,
    /// NAME is 1 and DESTROYABLE is 17; inserting or reordering a member shifts the value of every
    /// member after it.
    /// </summary>
    public enum SchemeBuilding {
        ID,
        NAME,
        PRICE_MONEY,
        PRICE_PREMIUM,
        EXISTS_ON_START,
        SIZE_X,
        SIZE_Y,
        START_POSITION,
        MINIMUM_LEVEL,
        SHOP_CATEGORY,
        IN_SHOP,
        MAX_PURCHASE,
        BUILDING_TYPE,
        MAX_PRODUCTION_CYCLES,
        SECONDS_PER_CYCLE,
        MOVEABLE,
        CYCLE_DURATION,
        DESTROYABLE
    }

    /// <summary>
    /// Reference-typed properties such as NAME, BUILDING_TYPE and MINIMUM_LEVEL stay null until
    /// assigned, and START_POSITION stays Vector2.zero, so readers must handle rows where they were
    /// never set.
    /// </summary>
    public class DataBuilding {
        public string BUILDING_TYPE { get; set; }
        public int SECONDS_PER_CYCLE { get; set; }
        public bool EXISTS_ON_START { get; set; }
        public int ID { get; set; }
        public bool IN_SHOP { get; set; }
        public int MAX_PRODUCTION_CYCLES { get; set; }
        public int MAX_PURCHASE { get; set; }
        /// <summary>
        /// MINIMUM_LEVEL is an int array here, while DataItem and DataCrafting hold a single int
        /// under the same name.
        /// </summary>
        public int[] MINIMUM_LEVEL { get; set; }
        public bool MOVEABLE { get; set; }
        public string NAME { get; set; }
        public int PRICE_MONEY { get; set; }
        /// <summary>
        /// Premium prices are float while money prices are int, here and in the upgrade, item and
        /// world extension data.
        /// </summary>
        public float PRICE_PREMIUM { get; set; }
        public int SHOP_CATEGORY { get; set; }
        public int SIZE_X { get; set; }
        public int SIZE_Y { get; set; }
        public Vector2 START_POSITION { get; set; }
        /// <summary>
        /// CYCLE_DURATION is a double, unlike the int SECONDS_PER_CYCLE declared above it.
        /// </summary>
        public double CYCLE_DURATION { get; set; }
        public bool DESTROYABLE { get; set; }
    }

    #endregion
    #region BUILDING-UPGRADE

    public enum SchemeBuildingUpgrade {
        BUILDING_ID,
        UPGRADE_LEVEL,
        PRICE_MONEY,
        PRICE_PREMIUM,
        PRICE_ITEMS,
        MIN_LEVEL
    }

    public class DataBuildingUpgrade {
        public int BUILDING_ID { get; set; }
        /// <summary>
        /// A Dictionary&lt;int, int&gt; holds each integer key at most once, so two entries with
        /// the same key cannot both be kept; the property is null until assigned.
        /// </summary>
        public Dictionary<int, int> PRICE_ITEMS { get; set; }
        public int PRICE_MONEY { get; set; }
        public float PRICE_PREMIUM { get; set; }
        public int UPGRADE_LEVEL { get; set; }
        public int MIN_LEVEL { get; set; }
    }

    #endregion
    #region CRAFTING

    public enum SchemeCrafting {
        ITEM_ID,
        INGREDIENTS,
        DURATION,
        OUTPUT,
        MINIMUM_LEVEL,
        ACCELERATE_PREMIUM_PRICE
    }

    public class DataCrafting {
        /// <summary>
        /// The premium price to accelerate is a float, while DURATION and OUTPUT are whole numbers.
        /// </summary>
        public float ACCELERATE_PREMIUM_PRICE { get; set; }
        public int DURATION { get; set; }
        public Dictionary<int, int> INGREDIENTS { get; set; }
        public int ITEM_ID { get; set; }
        public int MINIMUM_LEVEL { get; set; }
        public int OUTPUT { get; set; }
    }

    #endregion
    #region FELLIE-PORTAL

    public enum SchemeFelliePortals {
        PORTAL_SLOT_ID,
        FORTUNE_WHEEL_PRICE,
        BASE_CHANCE,
        RAISE_CHANCE_PREMIUM_PRICE,
        RAISE_CHANCE_PER_PURCHASE_VALUE,
        TIME_BETWEEN_ROUNDS,
        SKIP_TIME_PREMIUM_PRICE
    }

    public class DataFelliePortals {
        /// <summary>
        /// Portal slots are identified by a string, matching the string type of
        /// DataFellies.FELLIE_PORTAL_ID.
        /// </summary>
        public string PORTAL_SLOT_ID { get; set; }
        public int FORTUNE_WHEEL_PRICE { get; set; }
        public float BASE_CHANCE { get; set; }
        public int RAISE_CHANCE_PREMIUM_PRICE { get; set; }
        public float RAISE_CHANCE_PER_PURCHASE_VALUE { get; set; }
        public int TIME_BETWEEN_ROUNDS { get; set; }
        public int SKIP_TIME_PREMIUM_PRICE { get; set; }
    }

    #endregion
    #region FELLIE-TYPES

    public enum SchemeFellies {
        FELLIE_PORTAL_ID,
        TYPE,
        COLOR,
        COLOR_LAYER_1,
        COLOR_LAYER_2,
        COLOR_LAYER_3,
        COLOR_LAYER_4,
        REQUESTED_ITEM_POOL,
        REQUESTED_ITEM_COUNT,
        PRODUCED_ITEM,
        SKIP_PRODUCTION_WAITING_TIME_PRICE,
        MIN_LEVEL
    }

    public class DataFellies {
        public string FELLIE_PORTAL_ID { get; set; }
        public string TYPE { get; set; }
        public string COLOR { get; set; }
        public string COLOR_LAYER_1 { get; set; }
        public string COLOR_LAYER_2 { get; set; }
        public string COLOR_LAYER_3 { get; set; }
        public string COLOR_LAYER_4 { get; set; }
        /// <summary>
        /// REQUESTED_ITEM_POOL is an int array with no fixed length, and REQUESTED_ITEM_COUNT is
        /// kept apart from it as its own int.
        /// </summary>
        public int[] REQUESTED_ITEM_POOL { get; set; }
        public int REQUESTED_ITEM_COUNT { get; set; }
        public int PRODUCED_ITEM { get; set; }
        public int SKIP_PRODUCTION_WAITING_TIME_PRICE { get; set; }
        public int MIN_LEVEL { get; set; }
    }

    #endregion
    #region GLOBALS

    public enum SchemeGlobals {
        KEY,
        VALUE
    }

    /// <summary>
    /// Both KEY and VALUE are strings, so any numeric or boolean global has to be parsed by the
    /// code that reads it.
    /// </summary>
    public class DataGlobals {
        public string KEY { get; set; }
        public string VALUE { get; set; }
    }

    #endregion
    #region ITEM

    public enum SchemeItem {
        ID,
        NAME,
        BUILDING_ID,
        PRICE_MONEY,
        PRICE_PREMIUM,
        CATEGORY,
        MINIMUM_LEVEL,
        DURATION,
        HARVEST_OUTPUT,
        HARVEST_XP,
        PRODUCTION_TYPE,
        MAX_WANTED
    }

    public class DataItem {
        public int BUILDING_ID { get; set; }
        public string CATEGORY { get; set; }
        public int DURATION { get; set; }
        public int HARVEST_OUTPUT { get; set; }
        public int HARVEST_XP { get; set; }
        public int ID { get; set; }
        public int MINIMUM_LEVEL { get; set; }
        public string NAME { get; set; }
        public int PRICE_MONEY { get; set; }
        public float PRICE_PREMIUM { get; set; }
        public string PRODUCTION_TYPE { get; set; }
        public int MAX_WANTED { get; set; }
    }

    #endregion
    #region LEVEL

    public enum SchemeLevel {
        LEVEL,
        EXPERIENCE,
        REWARD_MONEY,
        REWARD_PREMIUM,
        REWARD_ITEMS,
        CUSTOMER_TYPE_CHANCES,
        MIN_MAX_AMOUNT,
        PRODUCTION_HOUR_RANGE_CUSTOMER,
        PRODUCTION_HOUR_RANGE_QUEST,
        DECO_TO_ACTIVATE,
        DECO_TO_BUY,
        QUESTS_TO_LEVEL_UP,
        MAX_CUSTOMER_POINTS,
        HARD_QUESTS,
        FELLIE_UNLOCKS
    }

    public class DataLevel {
        public int EXPERIENCE { get; set; }
        public int LEVEL { get; set; }
        public Dictionary<int, int> REWARD_ITEMS { get; set; }
        public int REWARD_MONEY { get; set; }
        public int REWARD_PREMIUM { get; set; }
        /// <summary>
        /// CUSTOMER_TYPE_CHANCES, MIN_MAX_AMOUNT and both production hour ranges are arrays whose
        /// lengths the type does not fix, and nothing in this class checks them.
        /// </summary>
        public float[] CUSTOMER_TYPE_CHANCES { get; set; }
        public int[] MIN_MAX_AMOUNT { get; set; }
        public float[] PRODUCTION_HOUR_RANGE_CUSTOMER { get; set; }
        public float[] PRODUCTION_HOUR_RANGE_QUEST { get; set; }
        public int DECOS_TO_ACTIVATE { get; set; }
        public int DECOS_TO_BUY { get; set; }
        /// <summary>
        /// QUESTS_TO_LEVEL_UP is a float even though the other counts in this class are int.
        /// </summary>
        public float QUESTS_TO_LEVEL_UP { get; set; }
        public int MAX_CUSTOMER_POINTS { get; set; }
        /// <summary>
        /// HARD_QUESTS is a single string rather than a parsed list.
        /// </summary>
        public string HARD_QUESTS { get; set; }
        public int[] FELLIE_UNLOCKS { get; set; }
    }

    #endregion
    #region QUEST

    public enum SchemeQuests {
        ID,
        QUEST_PLAYER_LEVEL,
        GOAL_BUILDINGS,
        GOAL_ITEMS,
        REWARD_MONEY,
        REWARD_PREMIUM,
        REWARD_XP,
        REWARD_ITEMS
    }

    public class DataQuests {
        /// <summary>
        /// Goals and item rewards are separate dictionaries, each null until assigned, and each
        /// keeps at most one value per integer key.
        /// </summary>
        public Dictionary<int, int> GOAL_BUILDINGS { get; set; }
        public Dictionary<int, int> GOAL_ITEMS { get; set; }
        public int ID { get; set; }
        public int QUEST_PLAYER_LEVEL { get; set; }
        public Dictionary<int, int> REWARD_ITEMS { get; set; }
        public int REWARD_MONEY { get; set; }
        public int REWARD_PREMIUM { get; set; }
        public int REWARD_XP { get; set; }
    }

    #endregion
    #region WORLD-EXTENSION

    public enum SchemeWorldExtensions {
        EXTENSION_LEVEL,
        PRICE_MONEY,
        PRICE_PREMIUM
    }

    public class DataWorldExtensions {
        public int EXTENSION_LEVEL { get; set; }
        public int PRICE_MONEY { get; set; }
        public float PRICE_PREMIUM { get; set; }
    }

    #endregion
    #region FELLIE-LEVEL-UPGRADE

    public enum SchemeFellieLevelUpgrade {
        FELLIE_LEVEL,
        REQUESTED_ITEM_COUNT_FACTOR,
        PRODUCTION_SPEED,
        PRODUCTION_AMOUNT,
        EXPERIENCE_PER_NEW_FELLIE,
        TOTAL_EXPERIENCE_FOR_LEVEL_UP,
        PRICE_TO_LEVEL
    }

    public class DataFellieLevelUpgrades {
        public int FELLIE_LEVEL { get; set; }
        public float REQUESTED_ITEM_COUNT_FACTOR { get; set; }
        public float PRODUCTION_SPEED { get; set; }
        public float PRODUCTION_AMOUNT { get; set; }
        public int EXPERIENCE_PER_NEW_FELLIE { get; set; }
        public int TOTAL_EXPERIENCE_FOR_LEVEL_UP { get; set; }
        public int PRICE_TO_LEVEL { get; set; }
    }

    #endregion
    #region PREMIUM

    public enum SchemePremiumPackages {
        PACKAGE_ID,
        TIER,
        VALUE,
        BONUS_VALUE,
        IS_BONUS_OFFER,
        PRICE_IN_EURO,
        TRANSLATION_TAG,
        PACKAGE_TYPE,
        PRODUCT_TYPE,
        BONUS_ITEMS,
        INGAME_CURRENCY
    }

    public class DataPremiumPackages {
        public string PACKAGE_ID { get; set; }
        public string TIER { get; set; }
        public int VALUE { get; set; }
        public int BONUS_VALUE { get; set; }
        public bool IS_BONUS_OFFER { get; set; }
        /// <summary>
        /// PRICE_IN_EURO is a float, so amounts such as 4.99 are stored in binary floating point
        /// and may not be exact.
        /// </summary>
        public float PRICE_IN_EURO { get; set; }
        public string TRANSLATION_TAG { get; set; }
        public string PACKAGE_TYPE { get; set; }
        public string PRODUCT_TYPE { get; set; }
        /// <summary>
        /// BONUS_ITEMS is a List&lt;int&gt;, unlike the dictionaries used elsewhere, so it can hold
        /// the same number more than once and keeps the order it was filled in.
        /// </summary>
        public List<int> BONUS_ITEMS { get; set; }
        public int INGAME_CURRENCY { get; set; }

    }

    #endregion
    #region ACHIEVEMENTS

    public enum SchemeAchievements {
        ID,
        NAME,
        LEVEL,
        LEVEL_NAME,
        TASK,
        AMOUNT,
        REWARD_MONEY,
        REWARD_PREMIUM,
        REWARD_EXP
    }

    public class DataAchievements {
        /// <summary>
        /// Each achievement row carries a LEVEL and a LEVEL_NAME alongside its ID, with rewards
        /// split into money, premium and experience.
        /// </summary>
        public int ID { get; set; }
        public string NAME { get; set; }
        public int LEVEL { get; set; }
        public string LEVEL_NAME { get; set; }
        public string TASK { get; set; }
        public int AMOUNT { get; set; }
        public int REWARD_MONEY { get; set; }
        public int REWARD_PREMIUM { get; set; }
        public int REWARD_EXP { get; set; }
    }

    #endregion
    #region STARTERPACKAGE

    public enum SchemeStarterPackage {
        INDEX,
        TYPE,
        ID,
        AMOUNT
    }

    public class DataStarterPackage {
        /// <summary>
        /// Starter package entries carry an INDEX next to their ID, with TYPE left as a free
        /// string.
        /// </summary>
        public int INDEX { get; set; }
        public string TYPE { get; set; }
        public int ID { get; set; }
        public int AMOUNT { get; set; }
    }

    #endregion
    #region LOGINBONUS
    public enum SchemeLoginBonus {
        DAY,
        TYPE,
        VALUE
    }

    public class DataLoginBonus {
        /// <summary>
        /// DAY is a plain int and TYPE a free string, so the type adds no range or allowed-value
        /// rule to either.
        /// </summary>
        public int DAY { get; set; }
        public string TYPE { get; set; }
        public int VALUE { get; set; }
    }
    #endregion
}
