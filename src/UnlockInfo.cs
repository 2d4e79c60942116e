/*
 * Tracks which shop items have unlocked since the player last opened each shop category, and
 * drives the shine effect that badges them. When buildings load, the shop buildings are split into
 * four category lists sorted by first minimum level, and the per-category flag arrays are sized to
 * match. Each level change sets flags for items reaching an unlock level, then raises
 * OnUnlockCheckDone. Static helpers clear a category or mark one item, and CheckUnseenState folds
 * the four category flags into UnseenItem. The flag arrays persist as JSON through the game's save
 * and load events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class UnlockInfo : MonoBehaviour
{
    #region Public Static Values
    public static UnlockInfo Instance;

    /// <summary>
    /// One flag array per shop category 0 to 3; slot i matches the i-th entry of that category's
    /// sorted list, and true marks an item unlocked but not yet seen.
    /// </summary>
    public static bool[][] ShopItems = new bool[4][];
    /// <summary>
    /// True when any of the four category flags below is set; recomputed by CheckUnseenState.
    /// </summary>
    public static bool UnseenItem;

    public static bool CategoryZeroUnseen;
    public static bool CategoryOneUnseen;
    public static bool CategoryTwoUnseen;
    public static bool CategoryThreeUnseen;
    #endregion

    #region Private Classes and Delegates
    public delegate void UnlockCheck();
    /// <summary>
    /// Raised after CheckUnlockStatus or SetSingularItemToUnseen has updated the flags.
    /// </summary>
    public UnlockCheck OnUnlockCheckDone;

    private class ShopItemInfo
    {
        /// <summary>
        /// Position in BuildingManager.BuildingData, not the building ID.
        /// </summary>
        public int BuildingDataIndex;
        /// <summary>
        /// First entry of the building's MINIMUM_LEVEL array, used as the sort key.
        /// </summary>
        public int MinLevelRestriction;
    }
    #endregion

    #region Private Values
    private List<ShopItemInfo> CategoryZero;
    private List<ShopItemInfo> CategoryOne;
    private List<ShopItemInfo> CategoryTwo;
    private List<ShopItemInfo> CategoryThree;

    [SerializeField] private Material shinyMat;
    [SerializeField] private Material fastUIMat;
    private Coroutine shinyRoutine;
    #endregion

    #region Setup and Check for Unlock
    private void Awake()
    {
        // The static helpers reach the lists, materials and coroutines through this instance, so
        // they rely on Awake having run.
        UnlockInfo.Instance = this;

        GameManager.OnSave -= SaveShinyState;
        GameManager.OnSave += SaveShinyState;

        GameManager.OnLoad -= LoadShinyState;
        GameManager.OnLoad += LoadShinyState;

        PlayerManager.OnPlayerLevelChanged -= CheckUnlockStatus;
        PlayerManager.OnPlayerLevelChanged += CheckUnlockStatus;

        BuildingManager.OnBuildingsLoaded -= CreateCheckLists;
        BuildingManager.OnBuildingsLoaded += CreateCheckLists;
    }

    private void OnDisable()
    {
        GameManager.OnSave -= SaveShinyState;
        GameManager.OnLoad -= LoadShinyState;

        PlayerManager.OnPlayerLevelChanged -= CheckUnlockStatus;

        BuildingManager.OnBuildingsLoaded -= CreateCheckLists;
    }

    private void CreateCheckLists()
    {
        // Rebuilt on every OnBuildingsLoaded; only IN_SHOP buildings with a SHOP_CATEGORY of 0 to
        // 3 are kept.
        CategoryZero = new List<ShopItemInfo>();
        CategoryOne = new List<ShopItemInfo>();
        CategoryTwo = new List<ShopItemInfo>();
        CategoryThree = new List<ShopItemInfo>();

        for (int i = 0; i < BuildingManager.BuildingData.Count; i++)
        {
            if (BuildingManager.BuildingData[i].IN_SHOP)
            {
                ShopItemInfo itemInfo = new ShopItemInfo();
                itemInfo.BuildingDataIndex = i;
                itemInfo.MinLevelRestriction = BuildingManager.BuildingData[i].MINIMUM_LEVEL[0];

                switch (BuildingManager.BuildingData[i].SHOP_CATEGORY)
                {
                    case 0:
                        CategoryZero.Add(itemInfo);
                        break;

                    case 1:
                        CategoryOne.Add(itemInfo);
                        break;

                    case 2:
                        CategoryTwo.Add(itemInfo);
                        break;

                    case 3:
                        CategoryThree.Add(itemInfo);
                        break;
                }
            }
        }

        // The sorted order fixes which building each flag slot refers to.
        CategoryZero.Sort((x, y) => x.MinLevelRestriction.CompareTo(y.MinLevelRestriction));
        CategoryOne.Sort((x, y) => x.MinLevelRestriction.CompareTo(y.MinLevelRestriction));
        CategoryTwo.Sort((x, y) => x.MinLevelRestriction.CompareTo(y.MinLevelRestriction));
        CategoryThree.Sort((x, y) => x.MinLevelRestriction.CompareTo(y.MinLevelRestriction));

        // An existing array, such as one loaded from a save, is kept when it is at least as long
        // as the list; a new all-false array replaces it only when it is missing or too short.
        if (UnlockInfo.ShopItems[0] == null || CategoryZero.Count > UnlockInfo.ShopItems[0].Length)
        {
            UnlockInfo.ShopItems[0] = new bool[CategoryZero.Count];
        }

        if (UnlockInfo.ShopItems[1] == null || CategoryOne.Count > UnlockInfo.ShopItems[1].Length)
        {
            UnlockInfo.ShopItems[1] = new bool[CategoryOne.Count];
        }

        if (UnlockInfo.ShopItems[2] == null || CategoryTwo.Count > UnlockInfo.ShopItems[2].Length)
        {
            UnlockInfo.ShopItems[2] = new bool[CategoryTwo.Count];
        }

        if (UnlockInfo.ShopItems[3] == null || CategoryThree.Count > UnlockInfo.ShopItems[3].Length)
        {
            UnlockInfo.ShopItems[3] = new bool[CategoryThree.Count];
        }
    }

    private void CheckUnlockStatus()
    {
        // Does nothing until CreateCheckLists has run and a category 0 array exists.
        if (UnlockInfo.ShopItems[0] == null || CategoryZero == null || CategoryOne == null || CategoryTwo == null || CategoryThree == null)
            return;

        for (int i = 0; i < Math.Min(UnlockInfo.ShopItems[0].Length, CategoryZero.Count); i++)
        {
            for (int j = 0; j < BuildingManager.BuildingData[CategoryZero[i].BuildingDataIndex].MINIMUM_LEVEL.Length; j++)
            {
                // For categories 0 to 2, an item is flagged when the new level equals any of its
                // MINIMUM_LEVEL entries, so one building can unlock again at later levels.
                if (PlayerManager.Level == BuildingManager.BuildingData[CategoryZero[i].BuildingDataIndex].MINIMUM_LEVEL[j])
                {
                    UnlockInfo.ShopItems[0][i] = true;
                    UnlockInfo.CategoryZeroUnseen = true;
                }
            }
        }

        for (int i = 0; i < Math.Min(UnlockInfo.ShopItems[1].Length, CategoryOne.Count); i++)
        {
            for (int j = 0; j < BuildingManager.BuildingData[CategoryOne[i].BuildingDataIndex].MINIMUM_LEVEL.Length; j++)
            {
                if (PlayerManager.Level == BuildingManager.BuildingData[CategoryOne[i].BuildingDataIndex].MINIMUM_LEVEL[j])
                {
                    UnlockInfo.ShopItems[1][i] = true;
                    UnlockInfo.CategoryOneUnseen = true;
                }
            }
        }

        for (int i = 0; i < Math.Min(UnlockInfo.ShopItems[2].Length, CategoryTwo.Count); i++)
        {
            for (int j = 0; j < BuildingManager.BuildingData[CategoryTwo[i].BuildingDataIndex].MINIMUM_LEVEL.Length; j++)
            {
                if (PlayerManager.Level == BuildingManager.BuildingData[CategoryTwo[i].BuildingDataIndex].MINIMUM_LEVEL[j])
                {
                    UnlockInfo.ShopItems[2][i] = true;
                    UnlockInfo.CategoryTwoUnseen = true;
                }
            }
        }

        for (int i = 0; i < Math.Min(UnlockInfo.ShopItems[3].Length, CategoryThree.Count); i++)
        {
            // Decorations unlock repeatedly instead: with deco_per_level_amount 0.5 and a minimum
            // level of 4, levels 4, 6 and 8 give 0, 1 and 2, which are whole numbers and flag the
            // item, while level 5 gives 0.5 and does not.
            var newUnlockAt = float.Parse(ConfigManager.GetGlobalValue("deco_per_level_amount"), CultureInfo.InvariantCulture) * (PlayerManager.Level - CategoryThree[i].MinLevelRestriction);
            if (PlayerManager.Level >= CategoryThree[i].MinLevelRestriction && newUnlockAt % 1 == 0)
            {
                UnlockInfo.ShopItems[3][i] = true;
                UnlockInfo.CategoryThreeUnseen = true;
            }
        }

        // This method only sets flags and never clears them, so items still unseen from earlier
        // levels stay marked.
        CheckUnseenState();

        if (OnUnlockCheckDone != null)
            OnUnlockCheckDone();

    }
    #endregion

    #region Clear and Check CategoryUnseenState
    public static void SetToSeen(int category)
    {
        // Opening a category marks every item in it as seen at once.
        for (int i = 0; i < UnlockInfo.ShopItems[category].Length; i++)
        {
            UnlockInfo.ShopItems[category][i] = false;
        }

        switch (category)
        {
            case 0:
                UnlockInfo.CategoryZeroUnseen = false;
                break;

            case 1:
                UnlockInfo.CategoryOneUnseen = false;
                break;

            case 2:
                UnlockInfo.CategoryTwoUnseen = false;
                break;

            case 3:
                UnlockInfo.CategoryThreeUnseen = false;
                break;
        }

        CheckUnseenState();
    }

    public static void SetSingularItemToUnseen(int shopCategory, int buildingId)
    {
        // Resolves the building ID to the first matching BuildingData index, then to that entry's
        // slot in the sorted category list.
        int buildingDataIndex = -1;
        for (int i = 0; i < BuildingManager.BuildingData.Count; i++)
        {
            if (buildingId == BuildingManager.BuildingData[i].ID)
            { 
                buildingDataIndex = i;
                break;
            }
        }

        if (buildingDataIndex == -1)
            return;
        
        switch (shopCategory)
        {
            case 0:
                UnlockInfo.CategoryZeroUnseen = true;
                UnlockInfo.ShopItems[0][Instance.CategoryZero.FindIndex(item => item.BuildingDataIndex == buildingDataIndex)] = true;
                break;

            case 1:
                UnlockInfo.CategoryOneUnseen = true;
                UnlockInfo.ShopItems[1][Instance.CategoryOne.FindIndex(item => item.BuildingDataIndex == buildingDataIndex)] = true;
                break;

            case 2:
                UnlockInfo.CategoryTwoUnseen = true;
                UnlockInfo.ShopItems[2][Instance.CategoryTwo.FindIndex(item => item.BuildingDataIndex == buildingDataIndex)] = true;
                break;

            case 3:
                UnlockInfo.CategoryThreeUnseen = true;
                UnlockInfo.ShopItems[3][Instance.CategoryThree.FindIndex(item => item.BuildingDataIndex == buildingDataIndex)] = true;
                break;
        }

        CheckUnseenState();

        if (Instance.OnUnlockCheckDone != null)
            Instance.OnUnlockCheckDone();

        // Also refreshes the main HUD's unlock indicator when a HUD exists.
        if (WindowManager.mainHUD != null)
            WindowManager.mainHUD.CheckForUnlock();
    }

    public static void CheckUnseenState()
    {
        if (UnlockInfo.CategoryZeroUnseen || UnlockInfo.CategoryOneUnseen || UnlockInfo.CategoryTwoUnseen || UnlockInfo.CategoryThreeUnseen)
        {
            UnlockInfo.UnseenItem = true;
        }
        else
        {
            UnlockInfo.UnseenItem = false;
        }
    }
    #endregion

    #region Shiny Shop Badge Default
    /// <summary>
    /// These helpers swap images between the shared shiny material and the plain UI material;
    /// because the shiny material is shared, the animation below moves the shine on every image
    /// that uses it.
    /// </summary>
    public static void SetShinyMaterial(List<Image> images)
    {
        foreach (var image in images)
        {
            image.material = UnlockInfo.Instance.shinyMat;
        }
    }

    public static void SetShinyMaterial(Image image)
    {
        image.material = UnlockInfo.Instance.shinyMat;
    }

    public static void RemoveShinyMaterial(List<Image> images)
    {
        foreach (var image in images)
        {
            image.material = UnlockInfo.Instance.fastUIMat;
        }
    }

    public static void RemoveShinyMaterial(Image image)
    {
        image.material = UnlockInfo.Instance.fastUIMat;
    }

    public static void LetItShine(bool shine)
    {
        if (shine)
        {
            // The coroutine handle is kept so that a later false call can stop it.
            Instance.shinyRoutine = Instance.StartCoroutine(ShinyAnimation());
        }
        else
        {
            if (Instance.shinyRoutine != null)
                Instance.StopCoroutine(Instance.shinyRoutine);
        }
    }

    private static IEnumerator ShinyAnimation()
    {
        float shineLocation = 0.185f;
        Instance.shinyMat.SetFloat("_ShineWidth", 0.02f);
        while (true)
        {
            // The shine moves 0.5 units per second from 0.185 to 0.88, about 1.4 seconds per
            // sweep, then jumps back to 0.165 and repeats until stopped.
            shineLocation += Time.deltaTime / 2f;
            if (shineLocation >= 0.88f)
            {
                shineLocation = 0.165f;
            }
            Instance.shinyMat.SetFloat("_ShineLocation", shineLocation);
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion

    #region ShinyState Save & Load
    private void SaveShinyState()
    {
        // The whole jagged array is stored as one JSON string under shinyState.
        SaveManager.Module.Set("shinyState", JsonConvert.SerializeObject(UnlockInfo.ShopItems));
    }

    private void LoadShinyState()
    {
        if (SaveManager.Module.Get<string>("shinyState") != null)
        {
            UnlockInfo.ShopItems = JsonConvert.DeserializeObject<bool[][]>(SaveManager.Module.Get<string>("shinyState"));

            // When any category is missing, this stops before the category flags are derived, but
            // the loaded arrays stay in place.
            if (UnlockInfo.ShopItems[0] == null || UnlockInfo.ShopItems[1] == null || UnlockInfo.ShopItems[2] == null || UnlockInfo.ShopItems[3] == null)
                return;

            // A category is marked unseen if any of its loaded slots is true; flags that are
            // already true are not cleared.
            for (int i = 0; i < UnlockInfo.ShopItems[0].Length; i++)
            {
                if (UnlockInfo.ShopItems[0][i])
                {
                    UnlockInfo.CategoryZeroUnseen = true;
                    break;
                }
            }
            for (int i = 0; i < UnlockInfo.ShopItems[1].Length; i++)
            {
                if (UnlockInfo.ShopItems[1][i])
                {
                    UnlockInfo.CategoryOneUnseen = true;
                    break;
                }
            }
            for (int i = 0; i < UnlockInfo.ShopItems[2].Length; i++)
            {
                if (UnlockInfo.ShopItems[2][i])
                {
                    UnlockInfo.CategoryTwoUnseen = true;
                    break;
                }
            }
            for (int i = 0; i < UnlockInfo.ShopItems[3].Length; i++)
            {
                if (UnlockInfo.ShopItems[3][i])
                {
                    UnlockInfo.CategoryThreeUnseen = true;
                    break;
                }
            }

            CheckUnseenState();
        }
    }
    #endregion
}
