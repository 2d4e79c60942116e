/*
 * Fills a starter-package offer window when it opens. It sets the translated texts, adds one icon
 * tile per configured package entry, prices the buy button from the store product and runs a
 * one-second countdown that closes the window when the offer time runs out. Open runs SetWindow,
 * which starts the countdown coroutine. OnClickClose stops all coroutines before the base close,
 * so the countdown no longer updates or closes the window afterwards.
 */
using static ConfigSchemes;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class GUIStartPackage : GUIBaseWindow
{
    [SerializeField]
    private TextMeshProUGUI headerText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private TextMeshProUGUI buttonText;
    [SerializeField]
    private Button buyButton;
    [SerializeField]
    private RectTransform parentTransform;
    [SerializeField]
    private GameObject contentPrefab;
    [SerializeField]
    private TextMeshProUGUI counterText;

    public override void Open()
    {
        base.Open();
        SetWindow();
        SoundManager.PlayUISound("popup_open", 1.0f);
    }

    private void SetWindow()
    {
        headerText.text = TranslationManager.GetTranslation("starter_package_header");
        descriptionText.text = TranslationManager.GetTranslation("starter_package_description");
        // The %%counter%% placeholder becomes two CRLF line breaks, which leaves a blank line
        // inside the description.
        descriptionText.text = descriptionText.text.Replace("%%counter%%", "\r\n\r\n");

        var starterPackage = ConfigManager.GetStarterPackage();

        for (int i = 0; i < starterPackage.Count; i++)
        {
            var content = Instantiate(contentPrefab);
            content.transform.SetParent(parentTransform);
            content.transform.localScale = Vector3.one;
            // The tile's first text shows the amount with an "x" suffix, so AMOUNT 5 gives "5x".
            content.GetComponentInChildren<TextMeshProUGUI>().text = starterPackage[i].AMOUNT.ToString() + "x";

            // TYPE picks the icon folder. The second Image under the tile, in hierarchy order,
            // takes the sprite, and a TYPE matching no branch keeps the prefab's sprite.
            if (starterPackage[i].TYPE == "Currency" || starterPackage[i].TYPE == "Resource")
            {
                content.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + starterPackage[i].ID);
            }
            else if (starterPackage[i].TYPE == "Building")
            {
                content.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + starterPackage[i].ID);
            }
            else if (starterPackage[i].TYPE == "Fellie")
            {
                content.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + starterPackage[i].ID);
            }
        }

        // SetWindow runs on every Open, so old listeners are cleared first and one click starts
        // only one purchase.
        buyButton.onClick.RemoveAllListeners();
        string localizedCurrencySymbol = PaymentManager.GetLocalizedCurrencySymbol();
        buttonText.text = PaymentManager.GetProduct("yummyislandstarterpackage").metadata.localizedPrice.ToString() + " " + localizedCurrencySymbol;
        buyButton.onClick.AddListener(() => {
            PaymentManager.Instance.Purchase(-1, "yummyislandstarterpackage");
        });
        StartCoroutine(CountDownRoutine());
    }

    IEnumerator CountDownRoutine()
    {
        TimeSpan countDownTimer = PaymentManager.GetRemainingStarterPackageTime();
        // The remaining seconds are held as a double and lowered by one on each tick, and the
        // TimeSpan is rebuilt from them. The loop ends at zero or below, so a non-positive
        // starting time closes the window at once.
        double countDownCounter = countDownTimer.TotalSeconds;
        while (countDownTimer.TotalSeconds > 0)
        {
            countDownCounter -= 1;
            countDownTimer = TimeSpan.FromSeconds(countDownCounter);
            // Hours come from TotalHours truncated, so days fold into hours: 90061 seconds left
            // shows "25 hours 1 minutes 0 seconds" after the first decrement.
            counterText.text = ((int)countDownTimer.TotalHours).ToString() + " " + TranslationManager.GetTranslation("hours") + " " + countDownTimer.Minutes.ToString() + " " + TranslationManager.GetTranslation("minutes") + " " + countDownTimer.Seconds.ToString() + " " + TranslationManager.GetTranslation("seconds");
            yield return new WaitForSeconds(1.0f);
        }
        OnClickClose();
    }

    public override void OnClickClose()
    {
        StopAllCoroutines();
        base.OnClickClose();
        SoundManager.PlayUISound("popup_close", 0.8f);
    }
}
