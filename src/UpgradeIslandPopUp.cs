/*
 * Sets up the island extension popup. The left button pays the next extension level's money price
 * and the right button its premium price, and each runs the caller's methods before charging and
 * closing. When money is short, the left button hands the same steps to OpenMoneyPremiumPayPopUp.
 * When premium is short, the right button asks to open the premium window and rebuilds this popup
 * afterwards.
 */
using UnityEngine;
using UnityEngine.Events;

public class UpgradeIslandPopUp : PremiumPayPopUp {
    public void SetExtendIslandPopUp (int extensionLevel, params UnityAction[] methods) {
        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PopUpParts/ExtendIsland");
        // Clearing listeners first lets the premium callback rebuild the popup without stacking
        // earlier actions.
        CloseButton.onClick.RemoveAllListeners();
        CloseButton.onClick.AddListener(OnClickClose);
        LeftButton.onClick.RemoveAllListeners();
        RightButton.onClick.RemoveAllListeners();

        // Both prices come from the extension one level above extensionLevel.
        int moneyPrice = ConfigManager.GetWorldExtension(extensionLevel + 1).PRICE_MONEY;
        int premiumPrice = (int) ConfigManager.GetWorldExtension(extensionLevel + 1).PRICE_PREMIUM;
        if (moneyPrice <= PlayerManager.Money) {
            for (var i = 0; i < methods.Length; i++) {
                // Copies the loop index so each lambda calls its own method, since a for-loop
                // variable is shared by all iterations.
                int tempIndex = i;
                LeftButton.onClick.AddListener(() => methods[tempIndex]());
            }
            LeftButton.onClick.AddListener(() => PlayerManager.AddMoney(-moneyPrice));
            LeftButton.onClick.AddListener(() => OnClickClose());
        }
        else {
            // Two extra slots: two methods give four actions, with the methods at 0 and 1, the
            // money charge at 2 and the close at 3.
            UnityAction[] afterBuyMethods = new UnityAction[methods.Length + 2];
            for (var i = 0; i < methods.Length; i++) {
                int tempIndex = i;
                afterBuyMethods[tempIndex] = new UnityAction(() => methods[tempIndex].Invoke());
            }
            afterBuyMethods[methods.Length] = new UnityAction(() => PlayerManager.AddMoney(-moneyPrice));
            afterBuyMethods[methods.Length + 1] = new UnityAction(() => OnClickClose());
            LeftButton.onClick.AddListener(() => OpenMoneyPremiumPayPopUp(afterBuyMethods, moneyPrice, "extend_island"));
        }

        if (premiumPrice <= PlayerManager.Premium) {
            for (var i = 0; i < methods.Length; i++) {
                int tempIndex = i;
                RightButton.onClick.AddListener(() => methods[tempIndex]());
            }
            RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-premiumPrice));
            RightButton.onClick.AddListener(() => OnClickClose());
        }
        else {
            // Re-running this setup after a premium purchase checks affordability again with the
            // same arguments.
            RightButton.onClick.AddListener(() => AskToOpenPremiumWindow(() => SetExtendIslandPopUp(extensionLevel, methods)));
        }

        HeaderText.text = TranslationManager.GetTranslation("extend");
        DescriptionText.text = TranslationManager.GetTranslation("extend_island");
        SetButtonAsMoneyButton(isNotDefaultMoneyWindow: true, resource: moneyPrice.ToString());
        SetButtonAsPremiumButton(resource: premiumPrice.ToString());
    }
}
