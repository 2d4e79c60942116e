/*
 * Shows a creature popup that either speeds up production or buys the creature's missing items,
 * depending on the action passed to Initialize. The skip path prices the remaining time and wires
 * two buttons. When an ad can be shown, it also offers a rewarded video, whose success callback
 * moves the production end time earlier. Closing removes that callback from the ad manager.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class GUIFelliePremiumPopup : PremiumPayPopUp
{
	public enum FelliePremiumPopupAction
	{
		SkipTime,
		FillInventory
	}

	private FelliePremiumPopupAction action;

	[SerializeField]
	private Button buttonConfirm;

	[SerializeField]
	private TextMeshProUGUI textDescription;

	[SerializeField]
	private TextMeshProUGUI textHeadline;

	[SerializeField]
	private TextMeshProUGUI textPremiumValue;

	/// <summary>
	/// Kept for the video success callback and the FillInventory pricing.
	/// </summary>
	private Fellie currentFellie;

	[SerializeField]
	private TextMeshProUGUI fastForwardVideoTextf;

	[SerializeField]
	private Button videoButtonf;

	[SerializeField]
	private TextMeshProUGUI videoButtonTextf;

	[HideInInspector]
	public List<Fellie> productionCheckList = new List<Fellie>();

	public override void Open()
	{
		base.Open();
		SoundManager.PlayUISound("popup_open");
	}

	public override void OnClickClose()
	{
		base.OnClickClose();
		SoundManager.PlayUISound("popup_close", 0.8f);
		// Unsubscribing stops a later ad success from shortening this creature's production after
		// the popup is gone.
		AdManager.Instance.succedMethod -= SkipTenMinutesOfProduction;
	}

	public void Initialize(Fellie fellie, FelliePremiumPopupAction action)
	{
		currentFellie = fellie;
		this.action = action;
		switch (action)
		{
		case FelliePremiumPopupAction.SkipTime:
			productionCheckList.AddRange(FellieManager.GetAllCurrentEnclosureFellies());
			textDescription.text = TranslationManager.GetTranslation("fast_forward_description");
			textHeadline.text = TranslationManager.GetTranslation("fast_forward");
			ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + (fellie.Data.PortalID * 10 + fellie.Data.ID));
			var timeSpan = fellie.Data.ProductionEndTime.Subtract(System.DateTime.UtcNow);
			// Price is remaining minutes / 10 × premium_per_10_min, rounded up. Example: 21
			// minutes at 2 per 10 gives ceil(4.2) = 5.
			SetButtonAsPremiumButton(true, TranslationManager.GetTranslation("yes"), Mathf.CeilToInt((float)timeSpan.TotalSeconds / 60f / 10f * float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min"))).ToString());
			SetButtonAsPremiumButton(false, TranslationManager.GetTranslation("all"), FellieManager.GetFullFastForwardPrice().ToString());
			// Each button gets its action listener and then a close listener, and they run in that
			// order.
			LeftButton.onClick.AddListener(() =>
			{
				FellieManager.FellieSkipProductionWaitingTime(fellie);
			});
			LeftButton.onClick.AddListener(() =>
			{
				OnClickClose();
			});
			RightButton.onClick.AddListener(() =>
			{
				FellieManager.FellieSkipAllProductionWaitingTimes(fellie);
			});
			RightButton.onClick.AddListener(() =>
			{
				OnClickClose();
			});
			// With only one production in the enclosure, the "all" button is hidden and the single
			// button is moved to -230.
			if (!FellieManager.MoreThanOneProductionInCurrentEnclosure())
			{
				RightButton.gameObject.SetActive(false);
				LeftButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, -230f, 0f);
			}

			if (!AdManager.Instance.NoMoreVideos && !TutorialManager.tutorialRunning && Application.internetReachability != NetworkReachability.NotReachable && Advertisement.IsReady())
			{
				base.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 440f);
				fastForwardVideoTextf.gameObject.SetActive(true);
				fastForwardVideoTextf.text = TranslationManager.GetTranslation("video_skip_description");
				videoButtonTextf.gameObject.SetActive(true);
				videoButtonTextf.text = TranslationManager.GetTranslation("watch_video");
				videoButtonf.gameObject.SetActive(true);
				// Assigning null drops any earlier subscribers, so only this popup reacts to the
				// next ad success.
				AdManager.Instance.succedMethod = null;
				AdManager.Instance.succedMethod += (SkipTenMinutesOfProduction);
				videoButtonf.onClick.RemoveAllListeners();
				videoButtonf.onClick.AddListener(() =>
				{
					AdManager.Instance.ShowRewardedAd();
				});
			}

			break;
		case FelliePremiumPopupAction.FillInventory:
			textDescription.text = TranslationManager.GetTranslation("fellie_fill_inventory");
			// The description uses the plain shortfall. The price below adds one for an empty
			// field item, as in the portal window.
			var count = currentFellie.Data.RequestedItemCount - ProductionManager.Instance.GetStorageAmount(currentFellie.Data.RequestedItemID);
			textDescription.text = textDescription.text.Replace("%%count%%", count.ToString());
			textDescription.text = textDescription.text.Replace("%%name%%", TranslationManager.GetTranslation(ConfigManager.GetItem(currentFellie.Data.RequestedItemID).NAME));
			textHeadline.text = TranslationManager.GetTranslation("fellie_fill_inventory_headline");
			if (ConfigManager.GetItem(currentFellie.Data.RequestedItemID).CATEGORY == "field" && ProductionManager.Instance.GetStorageAmount(currentFellie.Data.RequestedItemID, false) == 0)
			{
				count++;
			}

			var premiumPrice = Mathf.CeilToInt((ConfigManager.GetItem(currentFellie.Data.RequestedItemID).PRICE_MONEY * count) / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
			textPremiumValue.text = premiumPrice.ToString();
			break;
		}
	}

	/// <summary>
	/// Moves the end time back by video_skip_minutes from config. The popup closes once production
	/// is already due.
	/// </summary>
	private void SkipTenMinutesOfProduction()
	{
		currentFellie.Data.ProductionEndTime = currentFellie.Data.ProductionEndTime.AddMinutes(-1f * float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")));
		if (currentFellie.Data.ProductionEndTime.CompareTo(DateTime.UtcNow) <= 0)
		{
			OnClickClose();
		}
	}
}
