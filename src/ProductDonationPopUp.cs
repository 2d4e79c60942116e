/*
 * Lets the player trade a chosen count of one stored resource for experience. SetWindow must run
 * first: it stores the resource id and storage kind, fills the texts and wires the donate, plus
 * and minus buttons. Plus and minus step CurrentResourceAmount and call SetCurrentExchange, which
 * clamps the count and refreshes the reward shown. On donate, the storage window clears its items,
 * Donate removes the count from storage and grants the cached experience, the popup closes, and
 * the storage window respawns its items.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductDonationPopUp : GUIBaseWindow {

    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI productText;
    [SerializeField] private TextMeshProUGUI exchangeRateHeader;
    [SerializeField] private TextMeshProUGUI minExchangeAmountStar;
    [SerializeField] private TextMeshProUGUI maxExchangeResource;
    [SerializeField] private TextMeshProUGUI maxEchangeAmountStar;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI currentResourceDonationText;
    [SerializeField] private TextMeshProUGUI currentExpRewardText;
    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private Image ExchangeRateResourceImage;
    [SerializeField] private Image ExchangeResourceImage;
    [SerializeField] private Button plusButton;
    [SerializeField] private Button minusButton;
    [SerializeField] private Button donateButton;
    /// <summary>
    /// Count the player has picked to donate; SetCurrentExchange keeps it between zero and the
    /// stored amount, and Donate subtracts it from storage.
    /// </summary>
    public int CurrentResourceAmount = 0;
    /// <summary>
    /// Reward for CurrentResourceAmount, cached by SetCurrentExchange so Donate grants exactly the
    /// number last shown.
    /// </summary>
    private int currentExpReward;

    private int resourceId;
    private bool foodOrFellie;

    public void SetWindow (int resourceId, bool foodOrFellie, GUIStorageWindow window) {
        SoundManager.PlayUISound("popup_open", 1f);
        headerText.text = TranslationManager.GetTranslation("donate_header");
        exchangeRateHeader.text = TranslationManager.GetTranslation("donate_second_header");
        descriptionText.text = TranslationManager.GetTranslation("donate_description");
        buttonText.text = TranslationManager.GetTranslation("exchange");

        this.resourceId = resourceId;
        this.foodOrFellie = foodOrFellie;

        // Shows the reward for a single unit as the exchange rate.
        minExchangeAmountStar.text = CalculateExpReward(1).ToString();

        // Runtime listeners run in the order they were added. The storage window therefore clears
        // its items before Donate changes storage, and the spawn listener added below runs last,
        // after OnClickClose.
        this.donateButton.onClick.AddListener(window.DestroyItems);
        this.donateButton.onClick.AddListener(Donate);
        this.donateButton.onClick.AddListener(OnClickClose);
        this.donateButton.onClick.AddListener(() => {
            SoundManager.PlayUISound("button_blue", 1f);
        });

        if (foodOrFellie) {
            productText.text = TranslationManager.GetTranslation(ConfigManager.GetItem(resourceId).NAME) + " " + ProductionManager.Instance.GetStorageAmount(resourceId, true).ToString() + "x";
            maxExchangeResource.text = ProductionManager.Instance.GetStorageAmount(resourceId, true).ToString() + "x";
            maxEchangeAmountStar.text = CalculateExpReward(ProductionManager.Instance.GetStorageAmount(resourceId, true)).ToString();
            this.donateButton.onClick.AddListener(window.SpawnFoodItems);
        }
        else {
            productText.text = TranslationManager.GetTranslation(ConfigManager.GetItem(resourceId).NAME) + " " + ProductionManager.Instance.GetStorageAmount(resourceId, true).ToString() + "x";
            maxExchangeResource.text = ProductionManager.Instance.GetStorageAmount(resourceId, true).ToString() + "x";
            maxEchangeAmountStar.text = CalculateExpReward(ProductionManager.Instance.GetStorageAmount(resourceId, true)).ToString();
            this.donateButton.onClick.AddListener(window.SpawnProductItems);
        }
        descriptionText.text = TranslationManager.GetTranslation("product_donation_description");
        ExchangeRateResourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + resourceId);
        ExchangeResourceImage.sprite = ExchangeRateResourceImage.sprite;
        // The count starts at zero, so there is nothing to decrease until plus is pressed.
        minusButton.interactable = false;
        plusButton.onClick.AddListener(() => { CurrentResourceAmount++; SetCurrentExchange(); });
        minusButton.onClick.AddListener(() => { CurrentResourceAmount--; SetCurrentExchange(); });
    }

    public override void OnClickClose () {
        base.OnClickClose();
        SoundManager.PlayUISound("popup_close", 0.8f);
    }

    /// <summary>
    /// Clamps the count to the range from zero to the stored amount, sets button interactivity,
    /// then recomputes the reward. A button is disabled only when a press overshoots: with 5
    /// stored, reaching 5 leaves plus enabled, and the next press gives 6, which is clamped back to
    /// 5 and turns plus off. The food branch also switches the button component off and on before
    /// blocking it.
    /// </summary>
    public void SetCurrentExchange () {
        if (foodOrFellie) {
            if (CurrentResourceAmount > ProductionManager.Instance.GetStorageAmount(resourceId, true)) {
                CurrentResourceAmount = ProductionManager.Instance.GetStorageAmount(resourceId, true);
                plusButton.enabled = false;
                plusButton.enabled = true;
                plusButton.interactable = false;
            }
            else if (CurrentResourceAmount < 0) {
                CurrentResourceAmount = 0;
                minusButton.enabled = false;
                minusButton.enabled = true;
                minusButton.interactable = false;
            }
            else {
                plusButton.interactable = true;
                minusButton.interactable = true;
            }
        }
        else {
            if (CurrentResourceAmount > ProductionManager.Instance.GetStorageAmount(resourceId, true)) {
                CurrentResourceAmount = ProductionManager.Instance.GetStorageAmount(resourceId, true);
                plusButton.interactable = false;
            }
            else if (CurrentResourceAmount < 0) {
                CurrentResourceAmount = 0;
                minusButton.interactable = false;
            }
            else {
                plusButton.interactable = true;
                minusButton.interactable = true;
            }
        }
        currentResourceDonationText.text = CurrentResourceAmount.ToString();
        currentExpReward = CalculateExpReward(CurrentResourceAmount);
        currentExpRewardText.text = currentExpReward.ToString();
    }

    /// <summary>
    /// Reward is exp_per_donation times the count times the item's HARVEST_XP, truncated toward
    /// zero: 0.5 × 3 × 3 = 4.5 gives 4. If the global value does not parse, the rate is 0 and every
    /// reward is 0.
    /// </summary>
    private int CalculateExpReward (int resourceAmount) {
        float expPerRes;
        float.TryParse(ConfigManager.GetGlobalValue("exp_per_donation"), NumberStyles.Float, CultureInfo.InvariantCulture, out expPerRes);
        return (int) (expPerRes * resourceAmount * ConfigManager.GetItem(resourceId).HARVEST_XP);
    }

    /// <summary>
    /// Uses CurrentResourceAmount and currentExpReward as SetCurrentExchange last left them.
    /// Removes the resources, flies an experience effect from the resource icon to the top bar's
    /// experience position, and adds the experience; the effect takes the amount as a short.
    /// </summary>
    private void Donate () {
        ProductionManager.AddToStorages(resourceId, -CurrentResourceAmount);
        GameObject fRes = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        fRes.GetComponent<FlyingResources>().SetParticleEffect(ExchangeResourceImage.transform.position, UIMainTop.TransformExperience.position, (int)Currency.Experience, (short) currentExpReward, true);
        PlayerManager.AddExperience(currentExpReward);
    }
}
