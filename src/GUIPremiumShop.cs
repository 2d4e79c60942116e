/*
 * Builds the premium shop window's buttons from the configured premium packages, with an optional
 * rewarded-video button first. Either SetPremiumShopWindow overload destroys the buttons spawned
 * before, spawns new ones under parent and rewires the close button. The overload that takes a
 * callback also runs that callback when the window is closed. A video success runs AddOnePremium,
 * which grants one premium, rebuilds the list and plays a flying-resource effect from the video
 * button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIPremiumShop : GUIBaseWindow
{
    [SerializeField]
    private PremiumButtonParts buttonPrefab;
    [SerializeField]
    private TMPro.TextMeshProUGUI headerText;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private RectTransform parent;

    /// <summary>
    /// Holds every button spawned by the last rebuild so DestroyButtons can remove them before the
    /// next one.
    /// </summary>
    private List<GameObject> buttons = new List<GameObject>();
    /// <summary>
    /// Set when the video button is created and read by AddOnePremium as the start point of the
    /// flying effect.
    /// </summary>
    private Transform watchButton;
    private static UnityEngine.Events.UnityAction air;

    public override void Open()
    {
        base.Open();

        SoundManager.PlayUISound("popup_open", 1.0f);
    }

    public override void OnClickClose()
    {
        base.OnClickClose();

        SoundManager.PlayUISound("popup_close", 0.8f);
    }

    private void SetAddWatchButton()
    {
        PremiumButtonParts script = Instantiate(buttonPrefab);
        buttons.Add(script.gameObject);
        // Local scale is reset after reparenting because SetParent keeps the world scale by
        // default, which would otherwise distort the local scale.
        script.transform.SetParent(parent);
        script.transform.localScale = Vector3.one;
        watchButton = script.transform;

        // The prefab's existing listeners are cleared so the button only starts the rewarded ad.
        script.Button.onClick.RemoveAllListeners();
        script.Button.onClick.AddListener(() => AdManager.Instance.ShowRewardedAd());
        // Clearing the delegate before subscribing leaves AddOnePremium as the only success
        // handler, so repeated rebuilds do not make one ad grant several premiums.
        AdManager.Instance.succedMethod = null;
        AdManager.Instance.succedMethod += AddOnePremium;
        script.ItemDescription.text = TranslationManager.GetTranslation("watch_video");
        script.ButtonText.text = TranslationManager.GetTranslation("watch_video");
        script.DiamondAmount.text = "       1 " + TranslationManager.GetTranslation("diamond");
        script.ItemImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PremiumImages/watchVideo");
        // The shift is relative, but each rebuild uses a fresh instance, so the 30-unit offset
        // does not pile up.
        script.ResourceImage.transform.localPosition += new Vector3(30.0f, 0.0f, 0.0f);
        script.AdditionalDecoText.text = string.Empty;
        script.AddtionalItemImage.enabled = false;
        script.transform.Find("BonusItemBackground").gameObject.SetActive(false);
    }

    private void AddOnePremium()
    {
        PlayerManager.AddPremium(1);
        // The rebuild runs first, so when a new video button is created, the effect starts from
        // its position. This overload leaves only OnClickClose on the close button.
        SetPremiumShopWindow();
        GameObject obj = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        obj.GetComponent<FlyingResources>().SetParticleEffect(watchButton.position, UIMainTop.TransformPremium.position, 1, 1, true);
    }

    /// <summary>
    /// When the shop pops up from top, and need a refresh method when closed.
    /// </summary>
    /// <param name="refreshMethod">Refresh method when closing the shop.</param>
    public void SetPremiumShopWindow(UnityEngine.Events.UnityAction refreshMethod)
    {
        // Old close listeners are removed first so each rebuild does not add another close call.
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => OnClickClose());
        headerText.text = TranslationManager.GetTranslation("premium_shop_header");

        if (refreshMethod != null)
        {
            // Added after OnClickClose, so the window closes before the refresh callback runs. A
            // null callback just closes the window.
            closeButton.onClick.AddListener(() => refreshMethod());
        }

        // The video button is offered only while videos remain and the ad service reports an ad
        // ready. The old buttons are destroyed in both cases.
        if (AdManager.Instance.NoMoreVideos == false && UnityEngine.Advertisements.Advertisement.IsReady())
        {
            DestroyButtons();
            SetAddWatchButton();
        } else
        {
            DestroyButtons();
        }

        // Spawn all the packages
        List<ConfigSchemes.DataPremiumPackages> packages = ConfigManager.GetPremiumPackages();
        string symbol = PaymentManager.GetLocalizedCurrencySymbol();

        // The package buttons are appended after the video button, so they appear in config order
        // below it.
        for (int i = 0; i < packages.Count; i++)
        {
            PremiumButtonParts script = Instantiate(buttonPrefab);
            buttons.Add(script.gameObject);
            script.transform.SetParent(parent);
            script.transform.localScale = Vector3.one;

            script.ItemImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PremiumImages/" + packages[i].PACKAGE_ID);
            script.ItemDescription.text = TranslationManager.GetTranslation(packages[i].TRANSLATION_TAG);
            script.AddtionalItemImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + (PaymentManager.RotationIndex + 147));
            script.AdditionalDecoText.text = "+ " + TranslationManager.GetTranslation(ConfigManager.GetBuilding(PaymentManager.RotationIndex + 147).NAME);
            script.ButtonText.text = PaymentManager.GetProduct(packages[i].PACKAGE_ID).metadata.localizedPrice.ToString() + " " + symbol;

            if (packages[i].PACKAGE_TYPE == "diamonds")
            {
                // Diamond packs show the base value plus the bonus, so a VALUE of 100 and a
                // BONUS_VALUE of 20 show 120. Other package types hide the resource icon and show
                // the no-ads text instead.
                script.DiamondAmount.text = (packages[i].VALUE + packages[i].BONUS_VALUE).ToString() + " " + TranslationManager.GetTranslation("diamonds");
            } else
            {
                script.ResourceImage.enabled = false;
                script.DiamondAmount.text = TranslationManager.GetTranslation("no_ads_description");
            }

            if (PaymentManager.Instance != null)
            {
                // A copy is needed because lambdas capture the shared loop variable. Without it,
                // with 3 packages, every button would pass 3.
                int tempIndex = i;
                // Purchase receives the position in the package list, not the PACKAGE_ID.
                script.Button.onClick.AddListener(() => PaymentManager.Instance.Purchase(tempIndex, string.Empty));
            }
        }
    }

    /// <summary>
    /// Same rebuild as the overload above, but with no close callback.
    /// </summary>
    public void SetPremiumShopWindow()
    {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => OnClickClose());
        headerText.text = TranslationManager.GetTranslation("premium_shop_header");

        if (AdManager.Instance.NoMoreVideos == false && UnityEngine.Advertisements.Advertisement.IsReady())
        {
            DestroyButtons();
            SetAddWatchButton();
        } else
        {
            DestroyButtons();
        }

        // Spawn all the packages
        List<ConfigSchemes.DataPremiumPackages> packages = ConfigManager.GetPremiumPackages();
        string symbol = PaymentManager.GetLocalizedCurrencySymbol();

        for (int i = 0; i < packages.Count; i++)
        {
            PremiumButtonParts script = Instantiate(buttonPrefab);
            buttons.Add(script.gameObject);
            script.transform.SetParent(parent);
            script.transform.localScale = Vector3.one;

            script.ItemImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PremiumImages/" + packages[i].PACKAGE_ID);
            script.ItemDescription.text = TranslationManager.GetTranslation(packages[i].TRANSLATION_TAG);
            script.AddtionalItemImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + (PaymentManager.RotationIndex + 147));
            script.AdditionalDecoText.text = "+ " + TranslationManager.GetTranslation(ConfigManager.GetBuilding(PaymentManager.RotationIndex + 147).NAME);
            script.ButtonText.text = PaymentManager.GetProduct(packages[i].PACKAGE_ID).metadata.localizedPrice.ToString() + " " + symbol;

            if (packages[i].PACKAGE_TYPE == "diamonds")
            {
                script.DiamondAmount.text = (packages[i].VALUE + packages[i].BONUS_VALUE).ToString() + " " + TranslationManager.GetTranslation("diamonds");
            } else
            {
                script.ResourceImage.enabled = false;
                script.DiamondAmount.text = TranslationManager.GetTranslation("no_ads_description");
            }

            if (PaymentManager.Instance != null)
            {
                int tempIndex = i;
                script.Button.onClick.AddListener(() => PaymentManager.Instance.Purchase(tempIndex, string.Empty));
            }
        }
    }

    private void DestroyButtons()
    {
        if (buttons.Count == 0)
        {
            return;
        }

        foreach (GameObject button in buttons)
        {
            // Unity's Destroy takes effect at the end of the frame, so the objects still exist for
            // the rest of this frame.
            Destroy(button);
        }

        // Clearing the list stops the next rebuild from destroying these objects a second time.
        buttons.Clear();
    }
}
