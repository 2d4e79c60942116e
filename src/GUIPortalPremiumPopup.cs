/*
 * Confirms a premium-currency purchase at a portal. Initialize stores the portal, slot and action
 * and fills the headline, description and price for that action. OnClickConfirm later passes the
 * stored values to the matching GUIFelliePortal method and closes the popup. Initialize must run
 * first, since otherwise the action is RaiseChance with portal and slot 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIPortalPremiumPopup : GUIBaseWindow
{
	public enum PortalPremiumPopupAction
	{
		RaiseChance,
		SkipTime,
		StartForPremium,
		FillInventory
	}

	[SerializeField]
	private Button buttonConfirm;

	[SerializeField]
	private TextMeshProUGUI textDescription;

	[SerializeField]
	private TextMeshProUGUI textHeadline;

	[SerializeField]
	private TextMeshProUGUI textPremiumValue;

	private PortalPremiumPopupAction action;

	private int portalID;

	private int slotID;

	public override void Open()
	{
		base.Open();
		SoundManager.PlayUISound("popup_open", 1f);
	}

	public override void OnClickClose()
	{
		base.OnClickClose();
		SoundManager.PlayUISound("popup_close", 0.8f);
	}

	public void Initialize(int portalID, int slotID, PortalPremiumPopupAction action)
	{
		this.portalID = portalID;
		this.slotID = slotID;
		this.action = action;
		switch (action)
		{
		case PortalPremiumPopupAction.RaiseChance:
			textDescription.text = TranslationManager.GetTranslation("portal_raise_chance");
			textHeadline.text = TranslationManager.GetTranslation("portal_raise_chance_headline");
			textPremiumValue.text = ConfigManager.GetFelliePortal(portalID, slotID).RAISE_CHANCE_PREMIUM_PRICE.ToString();
			break;
		case PortalPremiumPopupAction.SkipTime:
			textDescription.text = TranslationManager.GetTranslation("portal_skip_waiting_time");
			textHeadline.text = TranslationManager.GetTranslation("portal_skip_waiting_time_headline");
			// The price is read from the config entry for slot 1 rather than slotID, and
			// StartForPremium below does the same.
			textPremiumValue.text = ConfigManager.GetFelliePortal(portalID, 1).SKIP_TIME_PREMIUM_PRICE.ToString();
			break;
		case PortalPremiumPopupAction.StartForPremium:
		{
			textDescription.text = TranslationManager.GetTranslation("portal_start_wheel_for_premium");
			textHeadline.text = TranslationManager.GetTranslation("portal_start_wheel_for_premium_headline");
			// If parsing fails, exchangeRate is 0, and dividing by it gives infinity instead of an
			// exception.
			float.TryParse(ConfigManager.GetGlobalValue("money_premium_exchange"), out var exchangeRate);
			// The wheel price is converted to premium and rounded up, so 250 at a rate of 100
			// gives 2.5, shown as 3.
			textPremiumValue.text = Mathf.CeilToInt(ConfigManager.GetFelliePortal(portalID, 1).FORTUNE_WHEEL_PRICE / exchangeRate).ToString();
			break;
		}
		case PortalPremiumPopupAction.FillInventory:
		{
			textDescription.text = TranslationManager.GetTranslation("portal_fill_inventory");
			// The missing count is the requested count minus the amount GetStorageAmount returns
			// with its flag true, and this value goes into the text.
			int missingCount = FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemCount - ProductionManager.Instance.GetStorageAmount(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID, true);
			textDescription.text = textDescription.text.Replace("%%count%%", missingCount.ToString());
			textDescription.text = textDescription.text.Replace("%%name%%", TranslationManager.GetTranslation(ConfigManager.GetItem(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID).NAME));
			textHeadline.text = TranslationManager.GetTranslation("portal_fill_inventory_headline");
			// For a field item with none found under the false flag, one more is charged after the
			// text is filled, so the price covers one item more than the shown count.
			if (ConfigManager.GetItem(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID).CATEGORY == "field" && ProductionManager.Instance.GetStorageAmount(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID, false) == 0)
			{
				missingCount++;
			}
			// The price is the money price times the missing count over the exchange rate, rounded
			// up: 5 × 3 / 4 = 3.75 gives 4.
			int premiumPrice = Mathf.CeilToInt((ConfigManager.GetItem(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID).PRICE_MONEY * missingCount) / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
			textPremiumValue.text = premiumPrice.ToString();
			break;
		}
		}
	}

	public void OnClickConfirm()
	{
		// The action stored by Initialize picks the call; any other value calls nothing, and the
		// popup closes either way.
		switch (action)
		{
		case PortalPremiumPopupAction.RaiseChance:
			GUIFelliePortal.RaiseChance(portalID, slotID);
			break;
		case PortalPremiumPopupAction.SkipTime:
			GUIFelliePortal.SkipTime(portalID, slotID);
			break;
		case PortalPremiumPopupAction.StartForPremium:
			GUIFelliePortal.StartForPremium(portalID, slotID);
			break;
		case PortalPremiumPopupAction.FillInventory:
			GUIFelliePortal.FillStorage(portalID, slotID);
			break;
		}
		OnClickClose();
	}
}
