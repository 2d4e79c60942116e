/*
 * Sets up a popup that offers to buy missing resources with premium currency. It clears old
 * entries and wires the right button either to pay and continue or to open the premium window. It
 * then lists each shortfall and fills the texts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MissingResourcePopUp : PremiumPayPopUp
{

    [SerializeField]
    private GameObject scrollFadeLeft;

    [SerializeField]
    private GameObject scrollFadeRight;


    public void SetResourceBuyPopUp(Dictionary<int, int> neededResources, int premiumPrice, UnityAction[] methodsAfterValidation, bool foodOrFellie = true)
    {
        // Closes without any setup when either input is null.
        if (neededResources == null || methodsAfterValidation == null)
        {
            OnClickClose();
            return;
        }

        RightButton.onClick.RemoveAllListeners();

        if (neededResources.Count < 4)
        {
            scrollFadeLeft.SetActive(false);
            scrollFadeRight.SetActive(false);
        }

        if (ResourceBar.transform.childCount > 0)
        {
            for (int i = 0; i < ResourceBar.transform.childCount; i++)
            {

                // Destroy takes effect at the end of the frame, so the children stay in place and
                // indexing by i still reaches each one.
                Destroy(ResourceBar.transform.GetChild(i).gameObject);
            }
        }

        bool notEnoughPremium = premiumPrice > PlayerManager.Premium;

        if (!notEnoughPremium)
        {
            RightButton.onClick.AddListener(() => ProductionManager.Instance.AddResourcesFromPremiumBuy(neededResources,foodOrFellie));
            RightButton.onClick.AddListener(() => PlayerManager.AddPremium(-premiumPrice));
        }

        // Same test as notEnoughPremium; with exactly enough, e.g. 50 held and a price of 50, the
        // purchase goes through. Otherwise the premium window is offered and this setup is rerun
        // after it.
        if (PlayerManager.Premium - premiumPrice < 0)
        {
            RightButton.onClick.AddListener(() => PremiumPayPopUp.AskToOpenPremiumWindow(() =>
            { SetResourceBuyPopUp(neededResources, premiumPrice, methodsAfterValidation,foodOrFellie); }, null));
        }
        else
        {
            // Order on click: resources are added, premium is deducted, the popup closes, then the
            // caller's methods run in array order.
            RightButton.onClick.AddListener(() => OnClickClose());
            for (int i = 0; i < methodsAfterValidation.Length; i++)
            {
                int tempIndex = i;
                RightButton.onClick.AddListener(() => methodsAfterValidation[tempIndex]());
            }
        }


        foreach (KeyValuePair<int, int> pair in neededResources)
        {
            // Shortfalls are stored as negative values, and only those get an entry showing the
            // negated amount, e.g. a value of -3 shows 3.
            if (-pair.Value > 0)
            {
                GameObject resource = Instantiate(ResourcePrefab);
                resource.transform.SetParent(ResourceBar, false);
                resource.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + pair.Key.ToString());
                resource.GetComponentInChildren<TextMeshProUGUI>().text = (-pair.Value).ToString();
            }
        }

        HeaderText.text = TranslationManager.GetTranslation("buy_resource");
        DescriptionText.text = TranslationManager.GetTranslation("buy_resource_description");
        YellowRightAmount.text = premiumPrice.ToString();

        if (!Scrollbar.isActiveAndEnabled)
        {
            scrollFadeLeft.SetActive(false);
            scrollFadeRight.SetActive(false);
        }
    }

}
