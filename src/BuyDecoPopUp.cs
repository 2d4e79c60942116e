/*
 * Sets up the confirmation popup for buying a decoration building. It wires the right button's
 * click listeners according to a currency state, fills the header and description from
 * translations, and shows the building's shop icon. It also adds two resource entries built from
 * the building config's cycle values. Listeners are added in the order they should run, since a
 * UnityEvent invokes them in registration order. States 1, 2 and 4 send the purchase through a
 * further payment step instead of charging directly, and state 4 reopens this popup once that step
 * completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuyDecoPopUp : PremiumPayPopUp
{

    public void SetAsDecoBuyPopUp(int buildingID, UnityAction[] afterValidationMethods, bool moneyOrPremium, int currencyState)
    {
        // Clearing first stops listeners from an earlier setup of the same popup from firing too.
        // With currencyState -1 the button is left with no listeners, and none of the texts below
        // are set.
        RightButton.onClick.RemoveAllListeners();

        if (currencyState == -1)
        {
            return;
        }

        List<UnityAction> afterPayMethods = new List<UnityAction>();
        // For the payment-step states, the caller's methods and a close are queued to run only
        // after the extra currency has been paid.
        if(currencyState != 0)
        {
            afterPayMethods.AddRange(afterValidationMethods);
            afterPayMethods.Add(() => OnClickClose());
        }


        int costs = 0;

        switch (currencyState)
        {
            // Normal Click
            case 0:
                for (int i = 0; i < afterValidationMethods.Length; i++)
                {
                    int tempIndex = i;
                    RightButton.onClick.AddListener(() => afterValidationMethods[tempIndex].Invoke());
                }
                RightButton.onClick.AddListener(() => PlayerManager.AddMoney(-ConfigManager.GetBuilding(buildingID).PRICE_MONEY));
                RightButton.onClick.AddListener(() => OnClickClose());
                break;
            // Not enough money
            case 1:
                // The shortfall is the absolute gap between held money and price, e.g. 300 held
                // against a price of 500 gives costs of 200.
                costs = Mathf.Abs(PlayerManager.Money - ConfigManager.GetBuilding(buildingID).PRICE_MONEY);
                // The full price is still deducted after the top-up, appended after the caller's
                // methods and the close.
                afterPayMethods.Add(() => PlayerManager.AddMoney(-ConfigManager.GetBuilding(buildingID).PRICE_MONEY));
                RightButton.onClick.AddListener(() => OpenMoneyPremiumPayPopUp(afterPayMethods.ToArray(), costs, "buy_building"));
                break;
            // Not enough money, but currency by shift click
            case 2:
                costs = Mathf.Abs(PlayerManager.Money - ConfigManager.GetBuilding(buildingID).PRICE_MONEY);
                afterPayMethods.Add(() => PlayerManager.AddMoney(-ConfigManager.GetBuilding(buildingID).PRICE_MONEY));
                RightButton.onClick.AddListener(() => OpenMoneyPremiumPayPopUp(afterPayMethods.ToArray(), costs, "buy_building"));
                break;
            // Normal Click with premium
            case 3:
                for (int i = 0; i < afterValidationMethods.Length; i++)
                {
                    int tempIndex = i;
                    RightButton.onClick.AddListener(() => afterValidationMethods[tempIndex].Invoke());
                }
                RightButton.onClick.AddListener(() => PlayerManager.AddPremium((int)-ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM));
                RightButton.onClick.AddListener(() => OnClickClose());
                break;
            // Not enough premium
            case 4:
                float neededPremium = Mathf.Abs(PlayerManager.Premium - ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM);
                afterPayMethods.Add(() => PlayerManager.AddPremium((int)-ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM));
                // After the premium window step, a fresh BuyDecoPopUp is opened and set up again
                // with moneyOrPremium false and the shop's current currency state.
                RightButton.onClick.AddListener(() => PremiumPayPopUp.AskToOpenPremiumWindow(() =>
                { WindowManager.OpenWindow<BuyDecoPopUp>(true, false, true, false, false, true).SetAsDecoBuyPopUp(buildingID, afterValidationMethods, false,GUIShopWindow.CurrencyState); }, null));
                break;
        }

        DescriptionText.gameObject.SetActive(false);
        HeaderText.text = TranslationManager.GetTranslation("buy_building");
        DescriptionTextAboveResource.text = TranslationManager.GetTranslation("buy_deco_description");

        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + buildingID);


        GameObject resource = Instantiate(ResourcePrefab);
        // SetParent without a worldPositionStays argument keeps the world transform, so the local
        // scale is reset to one afterwards.
        resource.transform.SetParent(ResourceBar);
        resource.transform.localScale = Vector3.one;
        resource.GetComponent<Image>().sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/icon_3");
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(ConfigManager.GetBuilding(buildingID).SECONDS_PER_CYCLE);
        // TotalHours is cast to int so durations past a day keep counting up, e.g. 5400 seconds is
        // 1.5 hours and shows as 01:30:00.
        resource.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);

        resource = Instantiate(ResourcePrefab);
        resource.transform.SetParent(ResourceBar);
        resource.transform.localScale = Vector3.one;
        resource.GetComponent<Image>().sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/wecker");
        System.TimeSpan timeSpanCD = System.TimeSpan.FromSeconds(ConfigManager.GetBuilding(buildingID).CYCLE_DURATION);
        resource.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpanCD.Hours, timeSpanCD.Minutes, timeSpanCD.Seconds);

        if (moneyOrPremium)
        {
            SetButtonAsMoneyButton(false, string.Empty, ConfigManager.GetBuilding(buildingID).PRICE_MONEY.ToString());
        }
        else
        {
            SetButtonAsPremiumButton(false, string.Empty, ConfigManager.GetBuilding(buildingID).PRICE_PREMIUM.ToString());
        }
    }
}
