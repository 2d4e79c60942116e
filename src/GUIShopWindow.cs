/*
 * Builds and runs the building shop window. Choosing a category tab rebuilds a row of shop buttons
 * from BuildingManager.BuildingData, and each button is wired to a purchase popup, a decoration
 * purchase popup or a not-enough-space popup, depending on price, owned count, player level and
 * free grid space. Opening goes through Awake, which loads the button prefab, wires the tabs and
 * shows the Fellie tab. Every tab switch runs SetShopWindow, which clears the old buttons, gathers
 * and sorts the specs, samples free grid positions and spawns new buttons. buttonSpecs and
 * buttonList are kept index-parallel, so RefreshButtons, run on level, money and premium changes,
 * can rewire each button in place, while UnlockInfo drives the shine on unseen tabs and buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Represents the GUI building shop window.
/// </summary>
public class GUIShopWindow : GUIBaseWindow
{
    /// <summary>
    /// Instance of GUIShopWindow
    /// </summary>
    public static GUIShopWindow Instance;

    /// <summary>
    /// Variable to define which currency is used at which button.
    /// </summary>
    public static int CurrencyState;

    //SerialyzeFields
    [SerializeField]
    private GameObject blockObject;
    [SerializeField]
    private TextMeshProUGUI headerText;
    [SerializeField]
    private Button DecoBuildingsButton;
    [SerializeField]
    private Button FellieBuildingsButton;
    [SerializeField]
    private Button FoodBuildingsButton;
    [SerializeField]
    private Button ProductionBuildingsButton;
    [SerializeField]
    private Transform scrollRect;

    /// <summary>
    /// Holds all buttons from the shop.
    /// </summary>
    public List<ShopButtonParts> buttonList;

    //Privates
    private List<GameObject> blockObjects = new List<GameObject>();
    /// <summary>
    /// Loaded once in Awake and instantiated once per shop entry in SpawnButtons.
    /// </summary>
    private GameObject buttonPrefab;
    private float buttonwidth;
    /// <summary>
    /// The category currently shown. SetTabs compares it by index with the tabs array (Fellie,
    /// Food, Production, Deco), so that order must match the shopCategory values.
    /// </summary>
    private int currentCategory;
    /// <summary>
    /// Specs for the current category, sorted by first unlock level. Entry i describes the button
    /// at buttonList[i], and UnlockInfo.ShopItems[currentCategory][i] is read with the same index.
    /// </summary>
    private List<buildingButtonSpecs> buttonSpecs = new List<buildingButtonSpecs>();
    /// <summary>
    /// Rewritten by every SetButtonFunctions call, so these hold only the values of the most
    /// recently wired button.
    /// </summary>
    private bool premiumAvailable;
    private bool moneyAvailable;
    private Button[] tabs;
    /// <summary>
    /// Images that currently carry the shiny material, so ResetTabShining can strip it from exactly
    /// those before choosing new ones.
    /// </summary>
    private List<Image> tabsToShine = new List<Image>();
    /// <summary>
    /// Seven free-space samples: slots 0 to 5 come from GridManagerV2.FindFreeSpace and slot 6 from
    /// GetFreeCellPosition. A y of -10000 marks a slot with no free space, as tested in
    /// IsEnoughSpaceForBuilding.
    /// </summary>
    private Vector3[] possiblePositions;

    /// <summary>
    /// Unity Callback.
    /// </summary>
    public override void OnClickClose()
    {
        SoundManager.PlayUISound("popup_bottommenus_out", 1.0f);


        // Unsubscribing here as well as in OnDisable stops later level, money and premium changes
        // from rewiring buttons after the window is closed.
        PlayerManager.OnPlayerLevelChanged -= RefreshButtons;
        PlayerManager.OnPlayerMoneyChanged -= RefreshButtons;
        PlayerManager.OnPlayerPremiumChanged -= RefreshButtons;

        BuildingManager.Instance.SetBuildingManagerInactive();

        // Both the tab materials and the shine list are cleared; -1 tells ResetTabShining not to
        // pick new tabs to shine.
        ResetTabs();
        ResetTabShining(-1);

        // Only the category being viewed at close is marked seen here; earlier ones were marked as
        // the player switched tabs.
        UnlockInfo.SetToSeen(currentCategory);
        UnlockInfo.CheckUnseenState();
        base.OnClickClose();
    }

    /// <summary>
    /// Strips the shiny material from each tab's own Image, which is the image
    /// SetTabsUnlockShinyness uses for the active category.
    /// </summary>
    private void ResetTabs()
    {
        foreach (var tab in tabs)
        {
            UnlockInfo.RemoveShinyMaterial(tab.GetComponent<Image>());
        }
    }

    /// <summary>
    /// Gets the data for the shop buttons and sets the fitting building fields from BuildingManager to Shop buttons in the scroll rect.
    /// </summary>
    public void GetButtonSpecs()
    {
        // Appends without clearing, so it relies on ClearScrollRect (run through SetTabs) having
        // emptied buttonSpecs; a second call without that would list every entry twice.
        for (int i = 0; i < BuildingManager.BuildingData.Count; i++)
        {
            if ((BuildingManager.BuildingData[i].SHOP_CATEGORY == currentCategory) && (BuildingManager.BuildingData[i].IN_SHOP == true))
            {
                buildingButtonSpecs newButton = new buildingButtonSpecs();
                newButton.image = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + BuildingManager.BuildingData[i].ID);
                // index points back into BuildingData, and every later price, ID and amount lookup
                // for this button goes through it.
                newButton.index = i;
                newButton.size = new Vector2(BuildingManager.BuildingData[i].SIZE_X, BuildingManager.BuildingData[i].SIZE_Y);
                newButton.levelRestrictions = BuildingManager.BuildingData[i].MINIMUM_LEVEL;
                newButton.nameTag = BuildingManager.BuildingData[i].NAME;
                buttonSpecs.Add(newButton);
            }
        }

        // Orders buttons by the level needed for the first copy, so levelRestrictions needs at
        // least one entry; e.g. first levels 5, 1 and 3 give the button order 1, 3, 5.
        buttonSpecs.Sort(delegate (buildingButtonSpecs x, buildingButtonSpecs y) { return x.levelRestrictions[0].CompareTo(y.levelRestrictions[0]); });
    }

    /// <summary>
    /// Unity Callback
    /// </summary>
    public void SetDecoTabActive(bool openingWindow = false)
    {
        // The openingWindow path skips marking the previous category seen and recomputing tab
        // shine, for use while the window is still being set up.
        if (!openingWindow)
        {
            UnlockInfo.SetToSeen(currentCategory);
            ResetTabShining((int)shopCategory.Decoration);
        }

        SoundManager.PlayUISound("popup_tabs", 1.0f);


        // Must be set before SetShopWindow, since SetTabs, GetButtonSpecs and SpawnButtons all
        // read it.
        currentCategory = (int)shopCategory.Decoration;
        SetShopWindow();
    }

    /// <summary>
    /// Sets the fellie tab button active.
    /// </summary>
    public void SetFellieTabActive(bool openingWindow = false)
    {
        // Awake passes true here and then computes the tab shine itself with
        // SetTabsUnlockShinyness(0).
        if (!openingWindow)
        {
            // The category being left is marked seen before currentCategory changes to the new
            // tab.
            UnlockInfo.SetToSeen(currentCategory);
            ResetTabShining((int)shopCategory.Fellies);
        }

        SoundManager.PlayUISound("popup_tabs", 1.0f);


        currentCategory = (int)shopCategory.Fellies;
        SetShopWindow();
    }

    /// <summary>
    /// Unity Callback
    /// </summary>
    public void SetFoodTabActive()
    {
        // Unlike the Fellie and Deco handlers there is no opening path, so this always marks the
        // previous category seen and recomputes shine with Food as the active tab.
        UnlockInfo.SetToSeen(currentCategory);
        ResetTabShining((int)shopCategory.Food);


        SoundManager.PlayUISound("popup_tabs", 1.0f);


        currentCategory = (int)shopCategory.Food;
        SetShopWindow();
    }

    /// <summary>
    /// Unity Callback
    /// </summary>
    public void SetProductionTabActive()
    {
        UnlockInfo.SetToSeen(currentCategory);
        ResetTabShining((int)shopCategory.Production);


        SoundManager.PlayUISound("popup_tabs", 1.0f);


        currentCategory = (int)shopCategory.Production;
        SetShopWindow();
    }

    /// <summary>
    /// Order matters: SetTabs clears the old buttons and specs, GetButtonSpecs refills the specs,
    /// SetPossiblePositions samples the grid read by IsEnoughSpaceForBuilding, and SpawnButtons
    /// builds the buttons from all of that.
    /// </summary>
    private void SetShopWindow()
    {
        SetTabs();
        GetButtonSpecs();
        SetPossiblePositions();
        SpawnButtons();
    }

    private void ClearScrollRect()
    {
        foreach (ShopButtonParts button in buttonList)
        {
            // Unity's Destroy takes effect at the end of the frame, but the lists below are
            // cleared at once, so nothing keeps referring to the old buttons.
            Destroy(button.gameObject);
        }

        // The overlays listed here belonged to the buttons just destroyed.
        blockObjects.Clear();
        buttonList.Clear();
        buttonSpecs.Clear();
    }

    /// <summary>
    /// Hides the lock overlays before a refresh so that SetButtonFunctions reactivates only those
    /// still blocked.
    /// </summary>
    private void HideBlockObjects()
    {
        if (blockObjects == null || blockObjects.Count == 0)
        {
            return;
        }

        foreach (GameObject obj in blockObjects)
        {
            // Unity reports destroyed objects as equal to null, so overlays of destroyed buttons
            // are skipped.
            if (obj == null)
            {
                continue;
            }
            obj.SetActive(false);
        }
    }

    private void InitializeTabs()
    {
        tabs = new Button[4];
        tabs[0] = FellieBuildingsButton;
        tabs[1] = FoodBuildingsButton;
        tabs[2] = ProductionBuildingsButton;
        tabs[3] = DecoBuildingsButton;

        // The lambdas leave openingWindow at false, so a tab click always marks the previous
        // category seen.
        FellieBuildingsButton.onClick.AddListener(() => { SetFellieTabActive(); });
        FoodBuildingsButton.onClick.AddListener(() => { SetFoodTabActive(); });
        ProductionBuildingsButton.onClick.AddListener(() => { SetProductionTabActive(); });
        DecoBuildingsButton.onClick.AddListener(() => { SetDecoTabActive(); });
    }

    /// <summary>
    /// levelRestrictions[k] is the level needed to own copy k + 1, so buildingAmount selects the
    /// next copy; e.g. restrictions {3, 5, 8} with one owned at level 4 give levelRestrictions[1] =
    /// 5 &gt; 4, so it is restricted. Once the count reaches the array length there is nothing left
    /// to gate and it returns false.
    /// </summary>
    private bool IsButtonLevelRestricted(buildingButtonSpecs specs, int buildingAmount)
    {
        if (buildingAmount >= specs.levelRestrictions.Length)
        {
            return false;
        }
        else
        {
            if (specs.levelRestrictions[buildingAmount] > PlayerManager.Level)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rewires the existing buttons in place instead of respawning them, which needs buttonSpecs[i]
    /// and buttonList[i] to describe the same building.
    /// </summary>
    private void RefreshButtons()
    {
        HideBlockObjects();
        // Free space is resampled, since a purchase may have filled cells the previous sample
        // reported.
        SetPossiblePositions();

        for (int i = 0; i < buttonSpecs.Count; i++)
        {
            SetButtonFunctions(buttonSpecs[i], buttonList[i]);
        }
    }

    /// <summary>
    /// Works out price and affordability, compares the owned count with the level-based limit, then
    /// either attaches a popup and shows the price, or shows a blocked state with a required level
    /// or the maximum message. It runs both at spawn and on each refresh, so it first undoes
    /// earlier wiring.
    /// </summary>
    private ShopButtonParts SetButtonFunctions(buildingButtonSpecs specs, ShopButtonParts button)
    {
        // Removing all listeners keeps repeated refreshes from stacking several popups on one
        // click.
        button.Button.onClick.RemoveAllListeners();
        // Undoes the offset the max-buildings case below gives the level text.
        button.levelText.GetComponent<RectTransform>().localPosition = Vector3.zero;

        // Default parameter
        moneyAvailable = true;
        premiumAvailable = false;
        bool bufferSpaceAvailable = false;
        float price = 0.0f;
        float exchangePrice = 0.0f;
        bool moneyOrPremium = true;

        // A nonzero money price takes precedence, and the premium price is used only when the
        // money price is 0. With both 0 the building counts as a free money purchase (state 0).
        if (BuildingManager.BuildingData[specs.index].PRICE_MONEY != 0)
        {
            price = BuildingManager.BuildingData[specs.index].PRICE_MONEY;
            moneyOrPremium = true;

            button.Button.onClick.AddListener(() => { SoundManager.PlayUISound("button_blue", 1.0f); });

            if (price > PlayerManager.Money)
            {
                moneyAvailable = false;

                // An unaffordable money price is converted to premium at the global exchange rate
                // and rounded up; e.g. price 250 at a rate of 100 gives 2.5, ceiled to 3 premium.
                float.TryParse(ConfigManager.GetGlobalValue("money_premium_exchange"), out float conversionRate);
                exchangePrice = Mathf.CeilToInt(price / conversionRate);

                if (exchangePrice > PlayerManager.Premium)
                {
                    premiumAvailable = false;
                }
                else
                {
                    premiumAvailable = true;
                }
            }
            else
            {
                moneyAvailable = true;
            }
        }
        else if (BuildingManager.BuildingData[specs.index].PRICE_PREMIUM != 0)
        {
            price = BuildingManager.BuildingData[specs.index].PRICE_PREMIUM;
            moneyOrPremium = false;

            button.Button.onClick.AddListener(() => { SoundManager.PlayUISound("button_diamond", 1.0f); });

            if (price > PlayerManager.Premium)
            {
                premiumAvailable = false;
            }
            else
            {
                premiumAvailable = true;
            }
        }

        int buildingID = BuildingManager.BuildingData[specs.index].ID;
        int buildingAmount = BuildingManager.Instance.GetSpecificBuildingAmount(buildingID);
        bool amountAvailable = true;
        int nextUnlock;
        // CheckBuildingAmount returns how many copies the player's level allows and, through
        // nextUnlock, the level for the next one; the building stays buyable while the owned count
        // is below that limit.
        amountAvailable = buildingAmount < CheckBuildingAmount(specs, out nextUnlock);

        if (amountAvailable && !IsButtonLevelRestricted(specs, buildingAmount))
        {
            // States 0 to 2 are money prices (affordable, payable by exchange, neither) and 3 and
            // 4 are premium prices (affordable, not affordable).
            CurrencyState = GetCurrencyState(moneyOrPremium, moneyAvailable, premiumAvailable);
            bufferSpaceAvailable = IsEnoughSpaceForBuilding(specs);
            // CurrencyState is static and overwritten for every button, so this button's values
            // are copied into locals that the click lambdas capture.
            int tempCurrencyState = CurrencyState;
            Vector2 tempSize = specs.size;
            bool tempMoneyOrPremium = moneyOrPremium;

            if (bufferSpaceAvailable)
            {
                // Parking and all other non-decoration types open OneButtonPopUp, and only
                // decoration uses BuyDecoPopUp. Each popup receives three actions: spawn the
                // building, close this shop, and open the building mode overlay.
                string buildingType = ConfigManager.GetBuilding(buildingID).BUILDING_TYPE;
                if (buildingType != "decoration" && buildingType != "parking")
                {
                    button.Button.onClick.AddListener(() => {
                        OneButtonPopUp pop = WindowManager.OpenWindow<OneButtonPopUp>(true, false, true);

                        // currentCategory is read when the action runs, not when the button is
                        // wired.
                        pop.SetAsBuildingBuyPopUp(buildingID, new UnityAction[] { new UnityAction(() => { BuildingManager.Instance.SpawnBuilding(currentCategory, tempSize, buildingID); }),
                        new UnityAction(() => {OnClickClose(); }),
                        new UnityAction(() => { WindowManager.OpenMenu<GUIBuildingModusOverlay>();}) }, tempMoneyOrPremium, tempCurrencyState);
                    });
                }
                else if (buildingType == "decoration")
                {
                    button.Button.onClick.AddListener(() => {
                        BuyDecoPopUp popUp = WindowManager.OpenWindow<BuyDecoPopUp>(true, false, true);

                        popUp.SetAsDecoBuyPopUp(buildingID, new UnityAction[] { new UnityAction(() => { BuildingManager.Instance.SpawnBuilding(currentCategory, tempSize, buildingID); }),
                        new UnityAction(() => {OnClickClose(); }),
                        new UnityAction(() => { WindowManager.OpenMenu<GUIBuildingModusOverlay>();}) }, tempMoneyOrPremium, tempCurrencyState);
                    });
                }
                else if (buildingType == "parking")
                {
                    button.Button.onClick.AddListener(() => {
                        OneButtonPopUp pop = WindowManager.OpenWindow<OneButtonPopUp>(true, false, true);

                        pop.SetAsBuildingBuyPopUp(buildingID, new UnityAction[] { new UnityAction(() => { BuildingManager.Instance.SpawnBuilding(currentCategory, tempSize, buildingID); }),
                        new UnityAction(() => {OnClickClose(); }),
                        new UnityAction(() => { WindowManager.OpenMenu<GUIBuildingModusOverlay>();}) }, tempMoneyOrPremium, tempCurrencyState);
                    });
                }
            }
            else
            {
                // Without room on the grid the click opens the space popup instead, which is
                // handed this window and the building ID.
                button.Button.onClick.AddListener(() => {
                    NotEnoughSpacePopUp notEnoughSpace = WindowManager.OpenWindow<NotEnoughSpacePopUp>(true, false, true);
                    notEnoughSpace.SetAsNotEnoughSpaceIslandExtensionPopUp(this, buildingID); }
                );
            }

            // Money-priced states put the price in AmountText, while premium states put it in
            // levelText.
            if (CurrencyState < 3)
            {
                button.SetAsMoneyButton();
                button.AmountText.text = price.ToString();
                button.levelText.text = string.Empty;
            }
            else
            {
                button.SetAsPremiumButton();
                button.AmountText.text = string.Empty;
                button.levelText.text = price.ToString();
            }
        }
        else if (amountAvailable && IsButtonLevelRestricted(specs, buildingAmount))
        {
            button.AmountText.text = string.Empty;
            // The owned count indexes the level needed for the next copy.
            button.levelText.text = TranslationManager.GetTranslation("level") + " " + specs.levelRestrictions[buildingAmount];
            button.BlockStuff.SetActive(true);
            button.SetAsAtLevelButton();
            // Registered so that HideBlockObjects hides this overlay on the next refresh.
            blockObjects.Add(button.BlockStuff);
        }
        else if (!amountAvailable)
        {
            button.AmountText.text = string.Empty;
            button.BlockStuff.SetActive(true);
            button.SetAsAtLevelButton();
            blockObjects.Add(button.BlockStuff);
            // nextUnlock is -1 only when a non-decoration building has every levelRestrictions
            // entry reached, so the cap is final; the decoration formula never yields -1.
            if (nextUnlock == -1)
            {
                button.levelText.text = TranslationManager.GetTranslation("max_buildings");
                button.levelText.enableWordWrapping = true;
                // Moved up to fit the wrapped text; the top of SetButtonFunctions resets this
                // position on the next call.
                button.levelText.GetComponent<RectTransform>().localPosition = new Vector3(0, 75, 0);
            }
            else
            {
                button.levelText.text = TranslationManager.GetTranslation("level") + " " + nextUnlock;
            }
        }

        // A MAX_PURCHASE of 0 shows an infinity mark; otherwise the owned count and limit are
        // appended, e.g. "2 / 3". The Contains checks keep a repeat call with unchanged numbers
        // from appending the same line again.
        if (ConfigManager.GetBuilding(buildingID).MAX_PURCHASE == 0)
        {
            if (!button.Name.text.Contains("∞"))
            {
                button.Name.text += "\n∞";
            }
        } else if(!button.Name.text.Contains(buildingAmount + " / " + CheckBuildingAmount(specs, out nextUnlock)))
        {
            button.Name.text += "\n" + buildingAmount + " / " + CheckBuildingAmount(specs, out nextUnlock);
        }
        button.enabled = true;

        return button;
    }

    /// <summary>
    /// Scrolls to the building associated with a given Building ID.
    /// </summary>
    public void ScrollToPosition(int buildingID)
    {
        float newPosition = 0.0f;
        int foundIndex = -1;
        for (int i = 0; i < buttonSpecs.Count; i++)
        {
            if (buildingID == BuildingManager.BuildingData[buttonSpecs[i].index].ID)
            {
                // Maps the button's index to a normalized horizontal scroll position; e.g. with 5
                // buttons and the match at index 2, 2 / 4 = 0.5. With no match the position stays
                // 0 and the row scrolls to its start.
                newPosition = buttonSpecs.Count > 1 ? ((float)i / (buttonSpecs.Count - 1)) : 0.0f;
                foundIndex = i;
                break;
            }
        }
        scrollRect.GetComponentInParent<ScrollRect>().horizontalNormalizedPosition = newPosition;

        // Only a found button that is still present in buttonList is highlighted.
        if (foundIndex != -1 && (buttonList.Count > foundIndex))
        {
            UnlockInfo.SetShinyMaterial(buttonList[foundIndex].BackgroundImage);
            UnlockInfo.LetItShine(true);
        }
    }

    private int CheckBuildingAmount(buildingButtonSpecs specs, out int nextUnlock)
    {
        int buildingLimit = 0;
        // Non-decoration: counts entries the player has reached, stopping at the first too-high
        // one; e.g. {1, 4, 9} at level 5 gives a limit of 2 and nextUnlock 9. At level 9 or above
        // the loop ends with a limit of 3 and nextUnlock -1.
        if (currentCategory != (int)shopCategory.Decoration)
        {
            for (int i = 0; i < specs.levelRestrictions.Length; i++)
            {
                if (specs.levelRestrictions[i] <= PlayerManager.Level)
                    buildingLimit++;
                else
                {
                    nextUnlock = specs.levelRestrictions[i];
                    return buildingLimit;
                }
            }
        }
        else
        {
            // Decoration: past the first unlock level, the limit grows by deco_per_level_amount
            // per extra level; e.g. a rate of 0.5, first level 2 and player level 7 give a surplus
            // of 2.5 and a limit of 1 + 2 = 3.
            if (specs.levelRestrictions[0] <= PlayerManager.Level)
            {
                float surplusLevels = float.Parse(ConfigManager.GetGlobalValue("deco_per_level_amount"), System.Globalization.CultureInfo.InvariantCulture) * (PlayerManager.Level - specs.levelRestrictions[0]);
                buildingLimit = 1 + Mathf.FloorToInt(surplusLevels);

                // Adds the levels needed for the fractional surplus to reach the next whole
                // number. For the 2.5 example, (1 - 0.5) / 0.5 = 1 gives nextUnlock 8, where the
                // surplus becomes 3.0 and the limit 4.
                nextUnlock = PlayerManager.Level + (int)((1 - (surplusLevels - Mathf.FloorToInt(surplusLevels))) / float.Parse(ConfigManager.GetGlobalValue("deco_per_level_amount"), System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                // Not yet unlocked: the limit stays 0 and the first unlock level is reported.
                nextUnlock = specs.levelRestrictions[0];
            }
            return buildingLimit;
        }
        nextUnlock = -1;
        return buildingLimit;
    }

    /// <summary>
    /// The parameters shadow the fields of the same names. The branches cover every combination, so
    /// the initial -1 is never returned.
    /// </summary>
    private int GetCurrencyState(bool moneyOrPremium, bool moneyAvailable, bool premiumAvailable)
    {
        int state = -1;

        if (moneyOrPremium)
        {
            if (moneyAvailable)
            {
                state = 0;
            }
            else if (!moneyAvailable && premiumAvailable)
            {
                state = 1;
            }
            else if (!moneyAvailable && !premiumAvailable)
            {
                state = 2;
            }
        }
        else
        {
            if (premiumAvailable)
            {
                state = 3;
            }
            else
            {
                state = 4;
            }
        }

        return state;
    }

    /// <summary>
    /// Maps the footprint to a slot: height 6 uses slot 0 or 1, height 3 slot 2, height 2 slot 3,
    /// (2, 1) and (1, 2) slot 4 or 5, and (1, 1) asks the grid directly. Any other size reports no
    /// space.
    /// </summary>
    private bool IsEnoughSpaceForBuilding(buildingButtonSpecs specs)
    {
        bool returnValue = false;

        if (specs.size.y == 6)
        {
            if (possiblePositions[0].y != -10000 || possiblePositions[1].y != -10000)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
        }
        else if (specs.size.y == 3)
        {
            if (possiblePositions[2].y != -10000)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
        }
        else if (specs.size.y == 2)
        {
            // Because heights are tested first, a (1, 2) footprint is decided here by slot 3 and
            // never reaches the pair check below.
            if (possiblePositions[3].y != -10000)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
        }
        else if (specs.size == new Vector2(2, 1) || specs.size == new Vector2(1, 2))
        {
            if (possiblePositions[4].y != -10000 || possiblePositions[5].y != -10000)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
        }
        else if (specs.size == Vector2.one)
        {
            // Queries the grid afresh rather than reading slot 6.
            if (GridManagerV2.Instance.GetFreeCellPosition().y != -10000)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
        }

        return returnValue;
    }

    private void SetPossiblePositions()
    {
        // FindFreeSpace must return at least six entries, since slots 0 to 5 are copied from it by
        // index.
        Vector3[] allFreePositions = GridManagerV2.Instance.FindFreeSpace();

        for (int i = 0; i < possiblePositions.Length; i++)
        {
            if (i < 6)
            {
                possiblePositions[i] = allFreePositions[i];
            }
            else
            {
                possiblePositions[i] = GridManagerV2.Instance.GetFreeCellPosition();
            }
        }
    }

    /// <summary>
    /// Sets the colors of the shop tab buttons.
    /// </summary>
    public void SetTabs()
    {
        // Because of this call, SetTabs also discards every current button and spec.
        ClearScrollRect();
        for (int i = 0; i < tabs.Length; i++)
        {
            // Index 2 among the tab's child Images, inactive ones included, is the arrow; it is
            // hidden on the active tab and shown on the others.
            if (i == currentCategory)
            {
                //makes the little arrow in the tabs transparent or less transparent depending on which tab is active for the simulated highlighting
                tabs[i].GetComponentsInChildren<Image>(true)[2].enabled = false;
            }
            else
            {
                tabs[i].GetComponentsInChildren<Image>(true)[2].enabled = true;
            }
        }
    }

    /// <summary>
    /// Sets the shininess effect for the unseen buildings.
    /// </summary>
    private void SetTabsUnlockShinyness(int category)
    {
        // For each category with unseen buildings, child Image 3 is turned on and an image is
        // queued to shine: the tab's own Image if that tab is the one shown, otherwise its child
        // Image 2. These lookups omit includeInactive, so the indices count only active Images,
        // unlike in SetTabs.
        if (UnlockInfo.CategoryZeroUnseen && category == 0)
        {
            tabsToShine.Add(FellieBuildingsButton.GetComponent<Image>());
            FellieBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (UnlockInfo.CategoryZeroUnseen)
        {
            tabsToShine.Add(FellieBuildingsButton.GetComponentsInChildren<Image>()[2]);
            FellieBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (!UnlockInfo.CategoryZeroUnseen)
        {
            FellieBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = false;
        }

        if (UnlockInfo.CategoryOneUnseen && category == 1)
        {
            tabsToShine.Add(FoodBuildingsButton.GetComponent<Image>());
            FoodBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (UnlockInfo.CategoryOneUnseen)
        {
            tabsToShine.Add(FoodBuildingsButton.GetComponentsInChildren<Image>()[2]);
            FoodBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (!UnlockInfo.CategoryOneUnseen)
        {
            FoodBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = false;
        }

        if (UnlockInfo.CategoryTwoUnseen && category == 2)
        {
            tabsToShine.Add(ProductionBuildingsButton.GetComponent<Image>());
            ProductionBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (UnlockInfo.CategoryTwoUnseen)
        {
            tabsToShine.Add(ProductionBuildingsButton.GetComponentsInChildren<Image>()[2]);
            ProductionBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (!UnlockInfo.CategoryTwoUnseen)
        {
            ProductionBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = false;
        }

        if (UnlockInfo.CategoryThreeUnseen && category == 3)
        {
            tabsToShine.Add(DecoBuildingsButton.GetComponent<Image>());
            DecoBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (UnlockInfo.CategoryThreeUnseen)
        {
            tabsToShine.Add(DecoBuildingsButton.GetComponentsInChildren<Image>()[2]);
            DecoBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = true; //the Image on top of the tab that imitates highlighting
        }
        else if (!UnlockInfo.CategoryThreeUnseen)
        {
            DecoBuildingsButton.GetComponentsInChildren<Image>()[3].enabled = false;
        }
    }

    private void ResetTabShining(int nextCategory)
    {
        foreach (var item in tabsToShine)
        {
            // A null material returns each Image to its default material.
            item.material = null;
        }
        tabsToShine.Clear();

        // -1 only clears, as used when closing.
        if (nextCategory != -1)
        {
            SetTabsUnlockShinyness(nextCategory);
            UnlockInfo.SetShinyMaterial(tabsToShine);
        }
    }



    /// <summary>
    /// Builds one button per spec in order, so buttonList ends up index-parallel with buttonSpecs.
    /// </summary>
    private void SpawnButtons()
    {
        bool shopItemFound = false;

        for (int i = 0; i < buttonSpecs.Count; i++)
        {
            ShopButtonParts button = Instantiate(buttonPrefab.GetComponent<ShopButtonParts>());
            button.transform.SetParent(scrollRect);
            // SetParent keeps world-space values by default, so the local scale is reset to 1 for
            // the scroll content.
            button.transform.localScale = new Vector3(1, 1, 1);
            button.Name.text = TranslationManager.GetTranslation(buttonSpecs[i].nameTag);
            button.ChangeableImage.sprite = buttonSpecs[i].image;
            button.ChangeableImage.name = buttonSpecs[i].nameTag; //this is so that the building tutorial can properly highlight the shop buttons

            // The unseen flags are indexed by the button's sorted position within the category.
            if (UnlockInfo.ShopItems[currentCategory][i])
            {
                UnlockInfo.SetShinyMaterial(button.BackgroundImage);
                button.ExclamationImage.enabled = true;
                shopItemFound = true;
            }

            buttonList.Add(SetButtonFunctions(buttonSpecs[i], button));

            if (TutorialManager.tutorialRunning)//will be used in the buildingtutorial, to identify buttons in the shop window
            {
                button.gameObject.name += i;
            }
        }

        // LetItShine is called once, and only if at least one button received the shiny material.
        if (shopItemFound)
        {
            UnlockInfo.LetItShine(true);
        }
    }

    /// <summary>
    /// Unity Callback
    /// </summary>
    public override void Awake()
    {
        // Called before Start
        base.Awake();

        SoundManager.PlayUISound("popup_bottommenus_in", 1.0f);

        Instance = this;
        // Seven slots, matching what SetPossiblePositions fills.
        possiblePositions = new Vector3[7];

        headerText.text = TranslationManager.GetTranslation("shop");
        buttonPrefab = CachedResources.Load("UI/Canvas Space/ShopButtons/BuildingButtonPrefab") as GameObject;
        // Must exist before SetFellieTabActive, since ClearScrollRect iterates it.
        buttonList = new List<ShopButtonParts>();
        // tabs must also be set before SetTabs runs inside SetFellieTabActive.
        InitializeTabs();
        SetFellieTabActive(true);
        BuildingManager.Instance.SetBuildingManagerActive();

        // Category 0 is the tab just shown, so an unseen Fellie tab shines through its own Image.
        SetTabsUnlockShinyness(0);
        if (tabsToShine.Count > 0)
        {
            UnlockInfo.SetShinyMaterial(tabsToShine);
            UnlockInfo.LetItShine(true);
        }

        // Subscribe to the player events for currency change so the Store will update.
        PlayerManager.OnPlayerLevelChanged -= RefreshButtons;
        // Removing before adding keeps a repeated Awake from subscribing RefreshButtons twice.
        PlayerManager.OnPlayerLevelChanged += RefreshButtons;
        PlayerManager.OnPlayerMoneyChanged -= RefreshButtons;
        PlayerManager.OnPlayerMoneyChanged += RefreshButtons;
        PlayerManager.OnPlayerPremiumChanged -= RefreshButtons;
        PlayerManager.OnPlayerPremiumChanged += RefreshButtons;
    }

    void OnDisable()
    {
        // Mirrors OnClickClose, so a window disabled without being closed also stops refreshing.
        PlayerManager.OnPlayerLevelChanged -= RefreshButtons;
        PlayerManager.OnPlayerMoneyChanged -= RefreshButtons;
        PlayerManager.OnPlayerPremiumChanged -= RefreshButtons;
    }

    class buildingButtonSpecs
    {
        internal string nameTag;
        internal Sprite image;
        /// <summary>
        /// Position in BuildingManager.BuildingData, not the building ID.
        /// </summary>
        internal int index;
        internal Vector2 size;
        /// <summary>
        /// Taken from MINIMUM_LEVEL: entry k is the level needed for copy k + 1.
        /// </summary>
        internal int[] levelRestrictions;
    }

    /// <summary>
    /// Unity Callback
    /// </summary>
    public override IEnumerator FadeIn()
    {
        // The duration variable.
        float duration = 0;
        // The duration max.
        float maxDuration = 0.5f;

        // Starting from zero keeps x and z at 0, so only y moves during the slide.
        Vector3 position = Vector3.zero;

        while (duration < maxDuration)
        {
            // Keeps track of how long it animates and yields per frame.
            duration += Time.deltaTime;
            // An animation which lerps between the values -715 and 0 based on the duration / maxDuration.
            position.Set(position.x, Mathf.Lerp(-715, 0, duration / maxDuration), position.z);
            // Mathf.Lerp clamps its factor to 0..1, so the last frame lands exactly on 0 even when
            // duration overshoots 0.5.
            this.transform.localPosition = position;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Unity Callback
    /// </summary>
    public override IEnumerator FadeOut()
    {
        // The duration variable.
        float duration = 0;
        // The duration max.
        float maxDuration = 0.5f;

        Vector3 position = Vector3.zero;


        while (duration < maxDuration)
        {
            // Keeps track of how long it animates and yields per frame.
            duration += Time.deltaTime;
            // An animation which lerps between the values 0 and -715 based on the duration / maxDuration.
            position.Set(position.x, Mathf.Lerp(0, -715, duration / maxDuration), position.z);
            // The same clamping makes the last frame land exactly on -715.
            this.transform.localPosition = position;
            yield return new WaitForEndOfFrame();
        }
    }
}
