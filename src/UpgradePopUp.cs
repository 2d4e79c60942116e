/*
 * Builds the popups that charge for a building upgrade. SetUpgradeSlotBuyPopUp pays for a
 * production building's next upgrade level and switches a window slot to production;
 * SetStorageUpgradePopUp upgrades the food or fellie storage. Each method clears RightButton's
 * listeners and then adds a chain of charge, upgrade and close steps. When the player cannot pay,
 * it adds a chain that opens a purchase popup first. Storage upgrades go through UpgradeStorage,
 * which raises the level and rechecks fullness.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UpgradePopUp : PremiumPayPopUp {
    public void SetUpgradeSlotBuyPopUp (GUIProductionWindow window, BaseBuilding building, int slotIndex, UnityAction afterConfirmMethod = null) {
        RightButton.onClick.RemoveAllListeners();
        // Both prices read the upgrade one level above the building's current UpgradeLevel.
        int moneyPrice = ConfigManager.GetBuildingUpgrade(building.BuildingID, building.UpgradeLevel + 1).PRICE_MONEY;
        int premiumPrice = (int) ConfigManager.GetBuildingUpgrade(building.BuildingID, building.UpgradeLevel + 1).PRICE_PREMIUM;

        // The direct path needs both prices covered, then changes the slot, charges, closes and
        // runs afterConfirmMethod last. If the check fails and the premium price is non-zero, the
        // premium window opens with a callback that rebuilds this popup. For a money-only upgrade
        // the player cannot afford, close, charge and slot change go to OpenMoneyPremiumPayPopUp.
        if (moneyPrice <= PlayerManager.Money && premiumPrice <= PlayerManager.Premium) {
            RightButton.onClick.AddListener(() => window.ChangeToProductionSlot(slotIndex));
            // Charges one currency only: money 200 with premium 0 takes 200 money, while premium 5
            // takes 5 premium and no money.
            if (premiumPrice == 0)
                RightButton.onClick.AddListener(() => PlayerManager.AddMoney(-moneyPrice));
            else
                RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-premiumPrice));
            RightButton.onClick.AddListener(() => OnClickClose());
            if (afterConfirmMethod != null)
                RightButton.onClick.AddListener(afterConfirmMethod);
        }
        else if (premiumPrice != 0) {
            RightButton.onClick.AddListener(() => AskToOpenPremiumWindow(() => SetUpgradeSlotBuyPopUp(window, building, slotIndex, afterConfirmMethod)));
        }

        else {
            List<UnityAction> afterValidationMethods = new List<UnityAction>();
            afterValidationMethods.Add(() => OnClickClose());
            afterValidationMethods.Add(() => PlayerManager.AddMoney(-moneyPrice));
            afterValidationMethods.Add(() => window.ChangeToProductionSlot(slotIndex));
            RightButton.onClick.AddListener(() => OpenMoneyPremiumPayPopUp(afterValidationMethods.ToArray(), moneyPrice, "upgrade_building"));
        }

        HeaderText.text = TranslationManager.GetTranslation("upgrade_building");
        DescriptionText.text = TranslationManager.GetTranslation("upgrade_building_description");
        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + building.BuildingID);
        // Steps the font down one point at a time until the text fits.
        while (DescriptionText.isTextOverflowing) {
            DescriptionText.fontSize--;
        }
        // The price shown matches the currency that is charged.
        if (premiumPrice != 0) {
            SetButtonAsPremiumButton (resource: premiumPrice.ToString());
        }
        else {
            SetButtonAsMoneyButton(resource: moneyPrice.ToString());
        }
    }

    /// <summary>
    /// Chooses Storage for food and FellieStorage otherwise. If the next level's MIN_LEVEL is above
    /// the player's level, the upgrade costs premium and the description names the required level;
    /// otherwise it costs money. Each paid path charges, upgrades, respawns the storage window's
    /// items and closes, in that order.
    /// </summary>
    public void SetStorageUpgradePopUp (bool foodOrFellie, GUIStorageWindow storageWindow) {
        RightButton.onClick.RemoveAllListeners();
        // Set in whichever branch runs and captured by the listeners, so a click charges the price
        // that was shown.
        int price = 0;
        if (foodOrFellie) {
            if (ConfigManager.GetBuildingUpgrade(BuildingManager.Storage.BuildingID, BuildingManager.Storage.UpgradeLevel + 1).MIN_LEVEL > PlayerManager.Level) {
                price = (int) ConfigManager.GetBuildingUpgrade(BuildingManager.Storage.BuildingID, BuildingManager.Storage.UpgradeLevel + 1).PRICE_PREMIUM;
                SetButtonAsPremiumButton(resource: price.ToString());
                DescriptionText.text = TranslationManager.GetTranslation("upgrade_storage_description_premium");
                // Replaces the %%LV%% placeholder with the required player level.
                DescriptionText.text = DescriptionText.text.Replace("%%LV%%", ConfigManager.GetBuildingUpgrade(BuildingManager.Storage.BuildingID, BuildingManager.Storage.UpgradeLevel + 1).MIN_LEVEL.ToString());
                if (price <= PlayerManager.Premium) {
                    RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-price));
                    RightButton.onClick.AddListener(() => UpgradeStorage(foodOrFellie));
                    RightButton.onClick.AddListener(() => storageWindow.SpawnFoodItems());
                    RightButton.onClick.AddListener(() => OnClickClose());
                }
                else {
                    // After premium is bought, the callback rebuilds this popup, so affordability
                    // is checked again.
                    RightButton.onClick.AddListener(() => AskToOpenPremiumWindow(() => SetStorageUpgradePopUp(foodOrFellie, storageWindow)));
                }
            }
            else {
                price = ConfigManager.GetBuildingUpgrade(BuildingManager.Storage.BuildingID, BuildingManager.Storage.UpgradeLevel + 1).PRICE_MONEY;
                SetButtonAsMoneyButton(resource: price.ToString());
                DescriptionText.text = TranslationManager.GetTranslation("upgrade_storage_description");
                // On this path the level requirement is met. Without enough money, the button
                // offers to buy the shortfall instead.
                if (price <= PlayerManager.Money) {
                    RightButton.onClick.AddListener(() => PlayerManager.AddMoney(-price));
                    RightButton.onClick.AddListener(() => UpgradeStorage(foodOrFellie));
                    RightButton.onClick.AddListener(() => storageWindow.SpawnFoodItems());
                    RightButton.onClick.AddListener(() => OnClickClose());
                }
                else {
                    Dictionary<int, int> resourcesNeeded = new Dictionary<int, int>();
                    // Converts the missing money to premium, rounded up: a price of 500 with 350
                    // held leaves 150, and a rate of 40 gives 3.75, so 4 premium.
                    int premiumPrice = Mathf.CeilToInt((price - PlayerManager.Money) / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
                    resourcesNeeded.Add((int)ResourceOrderValues.Money, price - PlayerManager.Money);
                    // The currency popup receives the shortfall, its premium price and the upgrade
                    // steps. Its money charge reads PlayerManager.Money when that action runs, not
                    // when the popup is built.
                    RightButton.onClick.AddListener(() =>
                        WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsCurrencyBuyPopUp(resourcesNeeded, premiumPrice, new UnityAction[] {
                            () => PlayerManager.AddMoney(-1 * (price - PlayerManager.Money)),
                            () => UpgradeStorage(foodOrFellie),
                            () => storageWindow.SpawnFoodItems()
                        }, "upgrade_storage"));
                    // Closes this popup right after the currency popup has been opened.
                    RightButton.onClick.AddListener(() => OnClickClose());
                }
            }
            ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_100");
        }
        else {
            // Mirrors the food logic, using FellieStorage, SpawnProductItems and its own icon.
            if (ConfigManager.GetBuildingUpgrade(BuildingManager.FellieStorage.BuildingID, BuildingManager.FellieStorage.UpgradeLevel + 1).MIN_LEVEL > PlayerManager.Level) {
                price = (int) ConfigManager.GetBuildingUpgrade(BuildingManager.FellieStorage.BuildingID, BuildingManager.FellieStorage.UpgradeLevel + 1).PRICE_PREMIUM;
                SetButtonAsPremiumButton(resource: price.ToString());
                DescriptionText.text = TranslationManager.GetTranslation("upgrade_storage_description_premium");
                DescriptionText.text = DescriptionText.text.Replace("%%LV%%", ConfigManager.GetBuildingUpgrade(BuildingManager.FellieStorage.BuildingID, BuildingManager.FellieStorage.UpgradeLevel + 1).MIN_LEVEL.ToString());
                if (price <= PlayerManager.Premium) {
                    RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-price));
                    RightButton.onClick.AddListener(() => UpgradeStorage(foodOrFellie));
                    RightButton.onClick.AddListener(() => storageWindow.SpawnProductItems());
                    RightButton.onClick.AddListener(() => OnClickClose());
                }
                else {
                    RightButton.onClick.AddListener(() => AskToOpenPremiumWindow(() => SetStorageUpgradePopUp(foodOrFellie, storageWindow)));
                }
            }
            else {
                price = ConfigManager.GetBuildingUpgrade(BuildingManager.FellieStorage.BuildingID, BuildingManager.FellieStorage.UpgradeLevel + 1).PRICE_MONEY;
                SetButtonAsMoneyButton(resource: price.ToString());
                DescriptionText.text = TranslationManager.GetTranslation("upgrade_storage_description");
                if (price <= PlayerManager.Money) {
                    RightButton.onClick.AddListener(() => PlayerManager.AddMoney(-price));
                    RightButton.onClick.AddListener(() => UpgradeStorage(foodOrFellie));
                    RightButton.onClick.AddListener(() => storageWindow.SpawnProductItems());
                    RightButton.onClick.AddListener(() => OnClickClose());
                }
                else {
                    Dictionary<int, int> resourcesNeeded = new Dictionary<int, int>();
                    int premiumPrice = Mathf.CeilToInt((price - PlayerManager.Money) / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
                    resourcesNeeded.Add((int)ResourceOrderValues.Money, price - PlayerManager.Money);
                    RightButton.onClick.AddListener(() =>
                        WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsCurrencyBuyPopUp(resourcesNeeded, premiumPrice, new UnityAction[] {
                            () => PlayerManager.AddMoney(-1 * (price - PlayerManager.Money)),
                            () => UpgradeStorage(foodOrFellie),
                            () => storageWindow.SpawnProductItems()
                        }, "upgrade_storage"));
                    RightButton.onClick.AddListener(() => OnClickClose());
                }
            }
            ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_102");
        }
        HeaderText.text = TranslationManager.GetTranslation("upgrade_storage");

        // Closing through the close button also rechecks storage fullness for the chosen kind.
        CloseButton.onClick.AddListener(() => ProductionManager.Instance.CheckStorageFullness(foodOrFellie));
    }

    /// <summary>
    /// Raises the chosen storage's level by one, counts one step of the matching achievement, and
    /// rechecks fullness against the new level.
    /// </summary>
    private void UpgradeStorage (bool foodOrFellie) {
        if (foodOrFellie) {
            BuildingManager.Storage.UpgradeLevel++;
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.extendStorage, 1);
        }
        else {
            BuildingManager.FellieStorage.UpgradeLevel++;
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.extendFellieStorage, 1);
        }
        ProductionManager.Instance.CheckStorageFullness(foodOrFellie);
    }
}
