/*
 * Fills one shared pop-up layout for four cases: buying a building, covering a premium shortfall,
 * repairing, and running out of production slots. Each setup clears the right button's listeners
 * and then adds actions that run in the order they were registered on a click. When premium is
 * short, the click asks to open the premium window and passes a callback that sets the pop-up up
 * again. A money shortfall is handed to OpenMoneyPremiumPayPopUp with the missing amount and the
 * actions to run once it is paid.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OneButtonPopUp : PremiumPayPopUp {
    /// <summary>
    /// This picture is shown in the building, repair and slot pop-ups and hidden in the currency
    /// pop-up.
    /// </summary>
    public Image bigPicture;
    
    /// <summary>
    /// Setzt das Pop-Up auf Kaufen-Modus für Gebäude
    /// </summary>
    public void SetAsBuildingBuyPopUp(int buildingID, UnityAction[] afterValidationMethods, bool moneyOrPremium, int currencyState) {
        // This runs before the -1 early exit, so it happens on every call.
        PlayerManager.SavePrePurchaseValues();

        ChangeableImage.gameObject.SetActive(false);
        RightButton.onClick.RemoveAllListeners();

        // With state -1 the method returns with the right button emptied, the image hidden and no
        // texts set.
        if (currencyState == -1) {
            return;
        }

        // States 1, 2 and 4 collect deferred actions in this order: the validation callbacks,
        // closing the pop-up, and then the cost deduction that the case adds. State 0 never uses
        // this list.
        var afterPayMethods = new List<UnityAction>();
        if (currencyState != 0) {
            afterPayMethods.AddRange(afterValidationMethods);
            afterPayMethods.Add(() => OnClickClose());
        }

        var costs = 0;
        switch (currencyState) {
            case 0:
                for (var i = 0; i < afterValidationMethods.Length; i++) {
                    // Each lambda captures its own copy of the index, because all lambdas share
                    // the loop variable i and would see its final value, Length, which is out of
                    // range.
                    var tempIndex = i;
                    RightButton.onClick.AddListener(() => { afterValidationMethods[tempIndex](); });
                }
                RightButton.onClick.AddListener(() => { PlayerManager.AddMoney(-ConfigManager.GetBuilding(buildingID).PRICE_MONEY); });
                RightButton.onClick.AddListener(() => OnClickClose());
                break;
            case 1:
                // Costs is the gap between the balance and the price, e.g. money 300 and price 500
                // give 200. Abs makes the result positive in either direction.
                costs = Mathf.Abs(PlayerManager.Money - ConfigManager.GetBuilding(buildingID).PRICE_MONEY);
                afterPayMethods.Add(() => { PlayerManager.AddMoney(-ConfigManager.GetBuilding(buildingID).PRICE_MONEY); });
                // ToArray runs at click time, so it copies whatever the list holds when the button
                // is pressed.
                RightButton.onClick.AddListener(() => { OpenMoneyPremiumPayPopUp(afterPayMethods.ToArray(), costs, "buy_building"); });
                break;
            case 2:
                costs = Mathf.Abs(PlayerManager.Money - ConfigManager.GetBuilding(buildingID).PRICE_MONEY);
                afterPayMethods.Add(() => { PlayerManager.AddMoney(-ConfigManager.GetBuilding(buildingID).PRICE_MONEY); });
                RightButton.onClick.AddListener(() => { OpenMoneyPremiumPayPopUp(afterPayMethods.ToArray(), costs, "buy_building"); });
                break;
            case 3:
                for (var i = 0; i < afterValidationMethods.Length; i++) {
                    var tempIndex = i;
                    RightButton.onClick.AddListener(() => { afterValidationMethods[tempIndex](); });
                }
                RightButton.onClick.AddListener(() => { PlayerManager.AddPremium((int)-ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM); });
                RightButton.onClick.AddListener(() => OnClickClose());
                break;
            case 4:
                afterPayMethods.Add(() => { PlayerManager.AddPremium((int)-ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM); });
                // After the premium window, a fresh OneButtonPopUp is opened and set up again with
                // the shop's current CurrencyState. Passing false shows the price in premium.
                RightButton.onClick.AddListener(() => { AskToOpenPremiumWindow(() => WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsBuildingBuyPopUp(buildingID, afterValidationMethods, false, GUIShopWindow.CurrencyState), null); });
                break;
        }

        DescriptionText.gameObject.SetActive(false);
        HeaderText.text = TranslationManager.GetTranslation("buy");
        DescriptionTextAboveResource.text = TranslationManager.GetTranslation("buy_building_description");
        bigPicture.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + buildingID);

        // Every item whose BUILDING_ID matches adds an icon with an empty label to the resource
        // bar. Icons already in the bar are not removed here.
        var count = ProductionManager.ItemData.Count;
        for (var i = 0; i < count; i++) {
            if (ProductionManager.ItemData[i].BUILDING_ID != buildingID) {
                continue;
            }

            var resourceObj = Instantiate(ResourcePrefab);
            resourceObj.transform.SetParent(ResourceBar);
            resourceObj.transform.localScale = Vector3.one;
            resourceObj.GetComponent<Image>().sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + ProductionManager.ItemData[i].ID);
            resourceObj.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
        }

        // Building ID 0 also gets the Icon_0 item icon, placed after any matched items.
        if (buildingID == 0) {
            var resourceObj = Instantiate(ResourcePrefab);
            resourceObj.transform.SetParent(ResourceBar);
            resourceObj.transform.localScale = Vector3.one;
            resourceObj.GetComponent<Image>().sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_0");
            resourceObj.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
        }

        // Only the button display depends on this flag. What a click does depends on
        // currencyState.
        if (moneyOrPremium) {
            SetButtonAsMoneyButton(false, string.Empty, ConfigManager.GetBuilding(buildingID).PRICE_MONEY.ToString());
        }
        else {
            SetButtonAsPremiumButton(false, string.Empty, ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM.ToString());
        }
    }

    /// <summary>
    /// Setzt das Pop-Up auf Kaufen-Modus
    /// </summary>
    public void SetAsCurrencyBuyPopUp(Dictionary<int, int> neededResources, int price, UnityAction[] callsAfterBuy, string action) {
        bigPicture.gameObject.SetActive(false);
        Scrollview.SetActive(false);
        Scrollbar.gameObject.SetActive(false);
        DescriptionTextAboveResource.gameObject.SetActive(false);

        HeaderText.text = TranslationManager.GetTranslation("not_enough_money");
        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PopUpParts/WarningLabel");
        DescriptionText.text = TranslationManager.GetTranslation("not_enough_money_description");
        DescriptionText.text = DescriptionText.text.Replace("%%todoaction%%", TranslationManager.GetTranslation("to_" + action));
        DescriptionText.text = DescriptionText.text.Replace("%%action%%", TranslationManager.GetTranslation(action));

        RightButton.onClick.RemoveAllListeners();

        // A price equal to the balance counts as affordable, e.g. premium 50 and price 50 leaves
        // 0. A click then closes, deducts, and runs the callbacks in order.
        if (PlayerManager.Premium - price < 0) {
            // The retry callback rebuilds this same pop-up with the same arguments, so the check
            // runs again against the new balance.
            RightButton.onClick.AddListener(() => AskToOpenPremiumWindow(() => SetAsCurrencyBuyPopUp(neededResources, price, callsAfterBuy, action), null));
        }
        else {
            RightButton.onClick.AddListener(() => OnClickClose());
            RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-price));
            for (var i = 0; i < callsAfterBuy.Length; i++) {
                var tempIndex = i;
                RightButton.onClick.AddListener(() => callsAfterBuy[tempIndex]());
            }
        }

        SetButtonAsPremiumButton(false, string.Empty, price.ToString());
    }

    /// <summary>
    /// Setzt das Pop-Up auf Reparatur-Modus
    /// </summary>
    public void SetAsNeedsRepairPopUp(UnityAction repairMethod, int price, int buildingID, bool moneyOrPremium) {
        DescriptionTextAboveResource.gameObject.SetActive(false);
        RightButton.onClick.RemoveAllListeners();
        ChangeableImage.gameObject.SetActive(false);
        ResourceBar.transform.parent.parent.gameObject.SetActive(false);
        Scrollbar.gameObject.SetActive(false);

        if (moneyOrPremium) {
            // The comparison is strict, so a price equal to Money takes the shortfall branch,
            // where newPrice becomes 0.
            if (price < PlayerManager.Money) {
                RightButton.onClick.AddListener(() => repairMethod());
                RightButton.onClick.AddListener(() => PlayerManager.AddMoney(-price));
                RightButton.onClick.AddListener(() => OnClickClose());
            }
            else {
                // For example, price 500 and money 320 give 180 to be covered. The deferred
                // actions still deduct the full price after the repair.
                var newPrice = price - PlayerManager.Money;
                RightButton.onClick.AddListener(() => OpenMoneyPremiumPayPopUp(new UnityAction[] { () => repairMethod(), () => PlayerManager.AddMoney(-price), () => OnClickClose() }, newPrice, "repair_deco"));
            }
        }
        else {
            // The same strict comparison applies to premium. An equal balance leads to the premium
            // window prompt.
            if (price < PlayerManager.Premium) {
                RightButton.onClick.AddListener(() => repairMethod());
                RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-price));
                RightButton.onClick.AddListener(() => OnClickClose());
            }
            else {
                RightButton.onClick.AddListener(() => AskToOpenPremiumWindow(() => SetAsNeedsRepairPopUp(repairMethod, price, buildingID, moneyOrPremium), null));
            }
        }

        bigPicture.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + buildingID);
        bigPicture.rectTransform.rect.Set(bigPicture.rectTransform.position.x, bigPicture.rectTransform.position.y, 250f, 250f);
        HeaderText.text = TranslationManager.GetTranslation("repair");
        DescriptionText.text = TranslationManager.GetTranslation("repair_description");

        if (moneyOrPremium) {
            SetButtonAsMoneyButton(false, string.Empty, price.ToString());
        }
        else {
            SetButtonAsPremiumButton(false, string.Empty, price.ToString());
        }
    }

    /// <summary>
    /// Setzt das Pop-Up auf Keine Produktions-Slots Modus
    /// </summary>
    public void SetAsNoProductionSlotPopUp(GUIProductionWindow window, BaseBuilding building, int slotIndex) {
        // If either argument is null, the method returns before any listener, text or visibility
        // changes.
        if (building == null || window == null) {
            return;
        }

        DescriptionText.gameObject.SetActive(false);
        RightButton.onClick.RemoveAllListeners();
        ChangeableImage.gameObject.SetActive(false);
        ResourceBar.transform.parent.parent.gameObject.SetActive(false);
        Scrollbar.gameObject.SetActive(false);

        bigPicture.sprite = SpriteTool.GetSprite("UI/Canvas Space/PopUpParts/WarningLabel");

        // Building ID 22 gets the field-slot texts. Its button closes every window and opens the
        // shop on the food tab.
        if (building.BuildingID == 22) {
            HeaderText.text = TranslationManager.GetTranslation("no_more_slots_field");
            DescriptionTextAboveResource.text = TranslationManager.GetTranslation("no_more_slots_field_description");
            RightButton.onClick.AddListener(() => WindowManager.CloseAllWindows());
            RightButton.onClick.AddListener(() => WindowManager.OpenMenu<GUIShopWindow>(true, false).SetFoodTabActive());
        }
        else {
            HeaderText.text = TranslationManager.GetTranslation("no_more_slots_production");
            // Slot index -1 means no slot is offered for upgrade, so the button leads to the
            // shop's production tab. Any other index opens an UpgradePopUp for that slot and
            // passes OnClickClose as its callback.
            if (slotIndex != -1) {
                DescriptionTextAboveResource.text = TranslationManager.GetTranslation("no_more_slots_production_description");
                RightButton.onClick.AddListener(() => WindowManager.OpenWindow<UpgradePopUp>(true, false, true, false, false, true).SetUpgradeSlotBuyPopUp(window, building, slotIndex, OnClickClose));
            }
            else {
                DescriptionTextAboveResource.text = TranslationManager.GetTranslation("no_more_getable_slots_production_description");
                RightButton.onClick.AddListener(() => WindowManager.CloseAllWindows());
                RightButton.onClick.AddListener(() => WindowManager.OpenMenu<GUIShopWindow>(true, false).SetProductionTabActive());
            }
        }

        // All three branches end with a plain "yes" button that has no currency display.
        SetButtonAsNonCurrencyType(false, TranslationManager.GetTranslation("yes"));
    }
}
