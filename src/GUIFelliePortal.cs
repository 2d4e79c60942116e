/*
 * Runs the portal window where an arrow spins over six weighted slots and the slot it stops on
 * decides which creature is summoned. Initialize must run first: it stores this window as the
 * static instance that the static premium actions reach through, and it keeps the portal data
 * whose slot chances size the six inner-circle segments. OnClickStart picks a payment path, and
 * each path either calls StartWheel or opens a popup. StartWheel starts the next-round timer and a
 * coroutine that animates the arrow. After the spin the coroutine charges the price, closes the
 * window and spawns a creature for the slot under the arrow. A separate countdown coroutine shows
 * the remaining wait in the cost label, then restores the resource display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIFelliePortal : GUIBaseWindow
{
	/// <summary>
	/// Set in Initialize. Every static method below dereferences it, so they can only run after a
	/// window has been initialized.
	/// </summary>
	private static GUIFelliePortal instance;


	[SerializeField] private RectTransform arrow;


	/// <summary>
	/// Key index 2 is replaced on every spin with the stop rotation at three seconds, so the curve
	/// needs at least three keys.
	/// </summary>
	[SerializeField] private AnimationCurve arrowAnimation;


	[SerializeField] private Button buttonClose;


	[SerializeField] private Button buttonStart;


	/// <summary>
	/// Indexed both by loop index and by one-based slot ID minus one; index i shows slot i + 1.
	/// </summary>
	[SerializeField] private List<FelliePortalSlot> fellieSlots;


	[SerializeField] private Image iconNeededRessource;


	/// <summary>
	/// Six rotated segments; index i holds slot i + 1, and its local z rotation is where that slot
	/// starts on the wheel.
	/// </summary>
	[SerializeField] private List<FelliePortalInnerCircle> innerCircle;


	[SerializeField] private List<FelliePortalLamp> innerCircleLamps;

	private FelliePortalData portalData;


	[SerializeField] private TextMeshProUGUI textItemName;


	[SerializeField] private TextMeshProUGUI textStartCost;


	[SerializeField] private Sprite spriteCoin;

	public override void Open()
	{
		// The enclosure window is closed first so the two windows are never open together.
		if (WindowManager.IsWindowOpen<GUIFellieEnclosure>())
		{
			WindowManager.GetActiveWindow<GUIFellieEnclosure>().OnClickClose();	
		}
	
		base.Open();
		// Set to 13.5 while the portal is shown; closing or finishing a spin puts it back to 0.3.
		CameraManager.SetNearClippingPlane(13.5f);
		SoundManager.PlayUISound("fluffy_menu", 1f);
		SoundManager.PlayBGM(4);
		SoundManager.StopWorldSoundEffects();
	}

	/// <summary>
	/// Buys the missing requested items with premium currency, then spins. Example: 5 requested, 2
	/// stored, price 10 coins each, exchange rate 20 gives 3 missing and ceil(30 / 20) = 2 premium.
	/// The portalID and slotID arguments are only passed on to the popup.
	/// </summary>
	public static void FillStorage(int portalID, int slotID)
	{
		int missingCount = FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemCount - ProductionManager.Instance.GetStorageAmount(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID);
		// For a field item whose GetStorageAmount(id, false) is zero, one extra unit is bought and
		// priced.
		if (ConfigManager.GetItem(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID).CATEGORY == "field" && ProductionManager.Instance.GetStorageAmount(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID, false) == 0)
		{
			missingCount++;
		}

		int premiumPrice = Mathf.CeilToInt((ConfigManager.GetItem(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID).PRICE_MONEY * missingCount) / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
		if (PlayerManager.Premium >= premiumPrice)
		{
			if (ProductionManager.Storage.ContainsKey(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID))
			{
				ProductionManager.Storage[FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID] += missingCount;
			}
			else
			{
				ProductionManager.Storage.Add(FellieManager.Instance.SelectedEnclosure.Data.PortalData.RequestedItemID, missingCount);
			}

			PlayerManager.RemovePremium(premiumPrice);
			UpdateRessources();
			// The spin coroutine subtracts the requested count from storage after the arrow stops,
			// so the units just added are used up there.
			instance.StartWheel(0, 0, instance.portalData.RequestedItemID, instance.portalData.RequestedItemCount);
			return;
		}

		// When premium is short, the callback opens the portal premium popup with the
		// FillInventory action.
		PremiumPayPopUp.AskToOpenPremiumWindow(delegate
		{
			WindowManager.OpenWindow<GUIPortalPremiumPopup>().Initialize(portalID, slotID, GUIPortalPremiumPopup.PortalPremiumPopupAction.FillInventory);
		});
	}

	/// <summary>
	/// Price and chance increase come from the config for this portal and the one-based slotID. The
	/// portal ID is taken from instance, not from the portalID argument.
	/// </summary>
	public static void RaiseChance(int portalID, int slotID)
	{
		SoundManager.PlayUISound("roulette_01", 1f);
		// The sound plays before the affordability check, so it also plays when the player cannot
		// pay.
		if (PlayerManager.Premium >= ConfigManager.GetFelliePortal(instance.portalData.PortalID, slotID).RAISE_CHANCE_PREMIUM_PRICE)
		{
			PlayerManager.AddPremium(-1 * ConfigManager.GetFelliePortal(instance.portalData.PortalID, slotID).RAISE_CHANCE_PREMIUM_PRICE);
			FellieManager.AddChanceValueToPortal(instance.portalData.PortalID, slotID, ConfigManager.GetFelliePortal(instance.portalData.PortalID, slotID).RAISE_CHANCE_PER_PURCHASE_VALUE);
			instance.ReCalculateInnerCircle();
			instance.innerCircle[slotID - 1].LightUp(1, 0f, 1f);
			instance.fellieSlots[slotID - 1].LightUp(1, 0f, 1f);
			return;
		}

		PremiumPayPopUp.AskToOpenPremiumWindow(delegate
		{
			WindowManager.OpenWindow<GUIPortalPremiumPopup>().Initialize(portalID, slotID, GUIPortalPremiumPopup.PortalPremiumPopupAction.RaiseChance);
		});
	}

	/// <summary>
	/// Price is always read from slot 1's config. Moving the next round to now makes the running
	/// countdown coroutine finish on its next one-second tick and show the normal cost again.
	/// </summary>
	public static void SkipTime(int portalID, int slotID)
	{
		int felliePortalSkipTimePrice = ConfigManager.GetFelliePortal(instance.portalData.PortalID, 1).SKIP_TIME_PREMIUM_PRICE;
		if (PlayerManager.Premium >= felliePortalSkipTimePrice)
		{
			instance.portalData.NextRoundStartTime = DateTime.UtcNow;
			PlayerManager.RemovePremium(felliePortalSkipTimePrice);
			return;
		}

		PremiumPayPopUp.AskToOpenPremiumWindow(delegate
		{
			WindowManager.OpenWindow<GUIPortalPremiumPopup>().Initialize(portalID, slotID, GUIPortalPremiumPopup.PortalPremiumPopupAction.SkipTime);
		});
	}

	public static void StartForPremium(int portalID, int slotID)
	{
		// The coin price of a spin converted to premium. Example: 100 coins at a rate of 20 gives
		// 5. The premium is taken only after the spin ends.
		int premiumPrice = Mathf.CeilToInt(ConfigManager.GetFelliePortal(instance.portalData.PortalID, 1).FORTUNE_WHEEL_PRICE / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
		if (PlayerManager.Premium >= premiumPrice)
		{
			instance.StartWheel(0, premiumPrice, 0, 0);
			return;
		}

		PremiumPayPopUp.AskToOpenPremiumWindow(delegate
		{
			WindowManager.OpenWindow<GUIPortalPremiumPopup>().Initialize(portalID, slotID, GUIPortalPremiumPopup.PortalPremiumPopupAction.StartForPremium);
		});
	}

	/// <summary>
	/// Has two display modes. A request count of 0 shows the coin price with the coin sprite.
	/// Otherwise the label shows stored/requested, such as "2/5", next to the item's icon.
	/// </summary>
	public static void UpdateRessources()
	{
		if (instance.portalData.RequestedItemCount == 0)
		{
			instance.textItemName.gameObject.SetActive(false);
			instance.textStartCost.gameObject.SetActive(true);
			instance.iconNeededRessource.GetComponent<Shadow>().enabled = false;
			instance.textStartCost.text = ConfigManager.GetFelliePortal(instance.portalData.PortalID, 1).FORTUNE_WHEEL_PRICE.ToString();
			instance.iconNeededRessource.sprite = instance.spriteCoin;
			return;
		}

		instance.textItemName.gameObject.SetActive(true);
		instance.textStartCost.gameObject.SetActive(false);
		instance.textItemName.text = ProductionManager.Instance.GetStorageAmount(instance.portalData.RequestedItemID) + "/" + instance.portalData.RequestedItemCount;
		instance.iconNeededRessource.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + instance.portalData.RequestedItemID);
		// The shadow is turned off only when the loaded sprite is named Icon_X.
		instance.iconNeededRessource.GetComponent<Shadow>().enabled = instance.iconNeededRessource.sprite.name != "Icon_X";
	}

	/// <summary>
	/// The loop is fixed at six, so innerCircle, fellieSlots and the slot chances need at least six
	/// entries each.
	/// </summary>
	public void Initialize(FelliePortalData data)
	{
		instance = this;
		if (!GameManager.LowEndDevice)
		{
			CameraBlur.EnableBlur();
		}

		portalData = data;
		for (var i = 0; i < 6; i++)
		{
			innerCircle[i].GetComponent<Image>().color = FellieManager.GetFellieColor(instance.portalData.PortalID, i + 1, 4);
			fellieSlots[i].Initialize(portalData.PortalID, i + 1);
		}

		// If no wait is pending, the coroutine falls straight through to UpdateRessources, which
		// fills the cost display.
		StartCoroutine(UpdateRessourceTimerCoroutine());
		arrow.rotation = Quaternion.Euler(0f, 0f, 0f);
		EnableDisableChanceButtons();
		EnableDisableLevelBlockImages();
		ReCalculateInnerCircle();
	}

	/// <summary>
	/// A slot whose chance is exactly zero gets a disabled button. SlotChances must have at least
	/// as many entries as fellieSlots.
	/// </summary>
	private void EnableDisableChanceButtons()
	{
		for (var i = 0; i < fellieSlots.Count; i++)
		{
			if (portalData.SlotChances[i] == 0f)
			{
				fellieSlots[i].theButton.interactable = false;
			}
			else
			{
				fellieSlots[i].theButton.interactable = true;
			}
		}
	}

	/// <summary>
	/// Slot index i unlocks at minimumLevel - 1 + i. Example: minimum 10, player level 12 gives 16
	/// &gt; 12, so the loop runs with base 9. Index 3 needs level 12 and is open; index 4 needs 13
	/// and shows "at level 13". If the player's level covers all six slots, the images are left as
	/// they are.
	/// </summary>
	private void EnableDisableLevelBlockImages()
	{
		var minimumLevel = ConfigManager.GetBuilding(FellieManager.Instance.SelectedEnclosure.BuildingID).MINIMUM_LEVEL[0];
		if (minimumLevel + 6 <= PlayerManager.Level)
		{
			return;
		}

		minimumLevel--;
		for (var i = 0; i < 6; i++)
		{
			if (i + minimumLevel > PlayerManager.Level)
			{
				fellieSlots[i].BlockImage.SetActive(true);
				fellieSlots[i].BlockText.text = TranslationManager.GetTranslation("at_level") + "\n" + (i + minimumLevel);
			}
			else
			{
				fellieSlots[i].BlockImage.SetActive(false);
			}
		}
	}

	public override void OnClickClose()
	{
		WindowManager.SpawnTransitionBlocker();
		// A two-finger touch aborts the close after the transition blocker has already been
		// spawned.
		if (Input.touchCount >= 2)
		{
			return;
		}
		SoundManager.EnableWorldSoundEffects();
		if (!GameManager.LowEndDevice)
		{
			CameraBlur.DisableBlur();
		}

		base.OnClickClose();
		FellieManager.Instance.SelectedEnclosure.Portal.DeactivatePortal(false);
		CameraManager.SetNearClippingPlane(0.3f);
	}

	public void OnClickNext()
	{
		// Deactivates the current portal and activates the next enclosure's portal, wrapping from
		// the last to the first. With three enclosures, index 2 moves to 0. If the selected
		// enclosure is not in the list, nothing happens.
		for (var i = 0; i < FellieManager.FellieEnclosures.Count; i++)
		{
			if (FellieManager.FellieEnclosures[i] != FellieManager.Instance.SelectedEnclosure)
			{
				continue;
			}

			FellieManager.Instance.SelectedEnclosure.Portal.DeactivatePortal(false);
			FellieManager.FellieEnclosures[(i < FellieManager.FellieEnclosures.Count - 1) ? i + 1 : 0].Portal.ActivatePortal(false);
			break;
		}
	}

	public void OnClickPrevious()
	{
		// Mirror of OnClickNext: index 0 wraps to the last enclosure.
		for (var i = FellieManager.FellieEnclosures.Count - 1; i >= 0; i--)
		{
			if (FellieManager.FellieEnclosures[i] != FellieManager.Instance.SelectedEnclosure)
			{
				continue;
			}

			FellieManager.Instance.SelectedEnclosure.Portal.DeactivatePortal(false);
			FellieManager.FellieEnclosures[(i > 0) ? i - 1 : (FellieManager.FellieEnclosures.Count - 1)].Portal.ActivatePortal(false);
			break;
		}
	}

	public void OnClickStart()
	{
		if (Input.touchCount >= 2)
		{
			return;
		}

		SoundManager.PlayUISound("button_diamond", 1f);
		// A pending wait takes priority over every payment path and opens the skip-time popup for
		// slot 1.
		if ((portalData.NextRoundStartTime - DateTime.UtcNow).TotalSeconds > 0.0)
		{
			WindowManager.OpenWindow<GUIPortalPremiumPopup>().Initialize(portalData.PortalID, 1, GUIPortalPremiumPopup.PortalPremiumPopupAction.SkipTime);
		}
		else if (portalData.RequestedItemCount > 0 && ProductionManager.Instance.GetStorageAmount(portalData.RequestedItemID) < portalData.RequestedItemCount)
		{
			// The item is short. Harvest items are requested at one more than the count. The
			// popup's buy action starts the wheel with the item cost.
			Dictionary<int, int> resourceDictionary = new Dictionary<int, int>();
			if (ConfigManager.GetItem(portalData.RequestedItemID).PRODUCTION_TYPE == "harvest")
			{
				resourceDictionary.Add(portalData.RequestedItemID, portalData.RequestedItemCount + 1);
			}
			else
			{
				resourceDictionary.Add(portalData.RequestedItemID, portalData.RequestedItemCount);
				
			}

			var missingResources = ProductionManager.Instance.CheckResourceAvailability(resourceDictionary);
			var remainingRecipeResourcesPremiumPrice = ProductionManager.Instance.GetRemainingRecipeResourcesPremiumPrice(missingResources);
			var missingResourcePopUp = WindowManager.OpenWindow<MissingResourcePopUp>();
			missingResourcePopUp.SetResourceBuyPopUp(missingResources, remainingRecipeResourcesPremiumPrice, new UnityEngine.Events.UnityAction[]
			{
				delegate { StartWheel(0, 0, portalData.RequestedItemID, portalData.RequestedItemCount); }
			}, true);
		}
		else if (portalData.RequestedItemCount > 0 && ProductionManager.Instance.GetStorageAmount(portalData.RequestedItemID) >= portalData.RequestedItemCount)
		{
			StartWheel(0, 0, portalData.RequestedItemID, portalData.RequestedItemCount);
		}
		else if (portalData.RequestedItemCount == 0 && PlayerManager.Money < ConfigManager.GetFelliePortal(instance.portalData.PortalID, 1).FORTUNE_WHEEL_PRICE)
		{
			// The coin shortfall, such as 100 - 40 = 60, is listed under key 1. It is then turned
			// into a premium price, ceil(60 / 20) = 3. The second callback spins for the full coin
			// price.
			var num = ConfigManager.GetFelliePortal(instance.portalData.PortalID, 1).FORTUNE_WHEEL_PRICE - PlayerManager.Money;
			
			var resourceDictionary = new Dictionary<int, int>
			{
				{
					1,
					num
				}
			};
			num = Mathf.CeilToInt(num / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
			var popUp = WindowManager.OpenWindow<OneButtonPopUp>();
			popUp.SetAsCurrencyBuyPopUp(resourceDictionary, num, new UnityEngine.Events.UnityAction[]
			{
				delegate
				{
					popUp.OnClickClose();
				},
				delegate
				{
					StartWheel(ConfigManager.GetFelliePortal(portalData.PortalID, 1).FORTUNE_WHEEL_PRICE, 0, 0, 0);
				}
			}, "spin_wheel");
		}
		else if (portalData.RequestedItemCount == 0 && PlayerManager.Money >= ConfigManager.GetFelliePortal(instance.portalData.PortalID, 1).FORTUNE_WHEEL_PRICE)
		{
			StartWheel(ConfigManager.GetFelliePortal(portalData.PortalID, 1).FORTUNE_WHEEL_PRICE, 0, 0, 0);
		}
	}

	/// <summary>
	/// Walks the lamps from last to first with thresholds 360, 345, 330 and so on, against the
	/// arrow's angle measured as 360 minus its z rotation. Because later matches overwrite earlier
	/// ones, the result is the lowest-index lamp whose threshold reaches the angle and whose colour
	/// matches the segment under the arrow, or null.
	/// </summary>
	private FelliePortalLamp CheckLampForCurrentArrowRotation()
	{
		var angleThreshold = 360;
		FelliePortalLamp result = null;
		var slotUnderArrow = CheckSlotUnderArrow();
		for (var i = innerCircleLamps.Count - 1; i >= 0; i--)
		{
			var arrowAngle = 360f - arrow.GetComponent<RectTransform>().localEulerAngles.z;
			if (arrowAngle <= angleThreshold && innerCircle[slotUnderArrow - 1].ColorCircle == innerCircleLamps[i].ColorLamp)
			{
				result = innerCircleLamps[i];
			}

			angleThreshold -= 15;
		}

		return result;
	}

	/// <summary>
	/// Scans segments 5 down to 1. The first slot that holds the whole wheel (chance ≥ 1), or has a
	/// chance and starts at or past the arrow's z angle, wins. Index 0 is never tested, so the
	/// default is slot 1. Returns a one-based slot.
	/// </summary>
	private int CheckSlotUnderArrow()
	{
		var result = 0;
		for (var i = innerCircle.Count - 1; i > 0; i--)
		{
			if (portalData.SlotChances[i] >= 1f || (portalData.SlotChances[i] > 0f && arrow.GetComponent<RectTransform>().localEulerAngles.z <= innerCircle[i].GetComponent<RectTransform>().localEulerAngles.z))
			{
				result = i;
				break;
			}
		}

		return result + 1;
	}

	/// <summary>
	/// Segments are laid end to end from 0°, with chances as fractions of a turn. Example: 0.5,
	/// 0.25, 0.25 start at 0°, 180° and 270°.
	/// </summary>
	private void ReCalculateInnerCircle()
	{
		var startRotation = 0f;
		for (var i = 0; i < 6; i++)
		{
			innerCircle[i].UpdateValue(portalData.SlotChances[i], startRotation, FellieManager.GetFellieColor(instance.portalData.PortalID, i + 1, 4));
			startRotation += portalData.SlotChances[i] * 360f;
		}
	}

	/// <summary>
	/// Start and close stay disabled for the whole spin; the coroutine closes the window at the
	/// end. A spin not paid in coins removes the item from the request pool.
	/// </summary>
	private void StartWheel(int priceMoney, int pricePremium, int itemID, int itemCount)
	{
		SoundManager.PlayUISound("roulette_02", 1f);
		FellieManager.NewPortalRound(portalData.PortalID);
		foreach (var slot in fellieSlots)
		{
			slot.SetButtonState(false);
		}

		if (priceMoney == 0 && portalData.RequestedItemPool.Contains(itemID))
		{
			portalData.RequestedItemPool.Remove(itemID);
		}

		buttonStart.interactable = false;
		buttonClose.interactable = false;
		StartCoroutine(StartWheelCoroutine(priceMoney, pricePremium, itemID, itemCount));
		// The next round is scheduled as soon as the spin starts, and the new countdown shows it.
		portalData.NextRoundStartTime = DateTime.UtcNow + TimeSpan.FromSeconds(ConfigManager.GetFelliePortal(portalData.PortalID, 1).TIME_BETWEEN_ROUNDS);
		StartCoroutine(UpdateRessourceTimerCoroutine());
	}

	private IEnumerator StartWheelCoroutine(int priceMoney, int pricePremium, int itemID, int itemCount)
	{
		// Seeds with the current millisecond, which is 0–999.
		UnityEngine.Random.InitState(DateTime.UtcNow.Millisecond);
		var stopRotation = UnityEngine.Random.Range(-1080f, -1440f);
		// The oneOrange flag narrows the stop range for a single spin and clears itself. A running
		// tutorial overrides it and sets the flag again for the next spin.
		if (FellieManager.oneOrange)
		{
			stopRotation = UnityEngine.Random.Range(-1305f, -1370f);
			FellieManager.oneOrange = false;
		}

		if (TutorialManager.tutorialRunning)
		{
			stopRotation = UnityEngine.Random.Range(-1080f, -1280f);
			FellieManager.oneOrange = true;
		}

		// The new final key has flat tangents, so the arrow slows into stopRotation at three
		// seconds.
		arrowAnimation.RemoveKey(2);
		var key = new Keyframe
		{
			time = 3f,
			value = stopRotation,
			inTangent = 0f,
			outTangent = 0f,
			tangentMode = 0
		};
		arrowAnimation.AddKey(key);
		var currentTime = 0f;
		var lastTouchedSlot = -1;
		arrow.rotation = Quaternion.Euler(0f, 0f, 0f);
		// The loop runs at least once because time starts at 0, so lastTouchedSlot is always a
		// valid one-based slot afterwards.
		while (currentTime <= arrowAnimation.keys[2].time)
		{
			var currentRotation = arrowAnimation.Evaluate(currentTime);
			arrow.rotation = Quaternion.Euler(0f, 0f, currentRotation);
			if (CheckSlotUnderArrow() != lastTouchedSlot)
			{
				lastTouchedSlot = CheckSlotUnderArrow();
				innerCircle[lastTouchedSlot - 1].LightUp(1, 0f, 0.2f);
			}

			currentTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// The slot under the arrow when the animation ends is the winning slot; it gets three
		// flashes.
		innerCircle[lastTouchedSlot - 1].LightUp(3, 0f, 0.2f);
		fellieSlots[lastTouchedSlot - 1].LightUp(3, 0f, 0.2f);
		if (priceMoney > 0)
		{
			PlayerManager.AddMoney(-1 * priceMoney);
		}

		if (pricePremium > 0)
		{
			PlayerManager.AddPremium(-1 * pricePremium);
		}

		// Item cost is only deducted when storage already has an entry for that item.
		if (itemID > 0 && ProductionManager.Storage.ContainsKey(itemID))
		{
			ProductionManager.Storage[itemID] -= itemCount;
		}

		// A one-second pause lets the win highlight show before the window closes.
		yield return new WaitForSeconds(1f);
		FellieManager.ResetPortalChances(portalData.PortalID);
		SoundManager.EnableWorldSoundEffects();
		SoundManager.PlayUISound("enclosure_intro", 1f);
		base.OnClickClose();
		CameraManager.SetNearClippingPlane(0.3f);
		if (!GameManager.LowEndDevice)
		{
			CameraBlur.DisableBlur();
		}

		UIMainTop.Show();
		FellieManager.Instance.SelectedEnclosure.Portal.DeactivatePortal(false);
		var fellie = new FellieData
		{
			EnclosureID = portalData.EnclosureID,
			PortalID = portalData.PortalID,
			ID = lastTouchedSlot,
			Level = 1,
			StateOfProduction = FellieData.FellieDataState.Idle
		};
		FellieManager.ActivateEnclosureAndSpawnFellie(fellie.EnclosureID, fellie, FellieEnclosure.FellieSpawnSequenceState.Init, false);
		QuestManager.UpdateMediumQuests(Quests.summonFellies);
		// The hard-quest key combines portal and slot, for example portal 2 and slot 3 give 23.
		var quest = new int[]
		{
			0,
			portalData.PortalID * 10 + lastTouchedSlot
		};
		QuestManager.UpdateHardQuests(quest);
	}

	/// <summary>
	/// Rereads NextRoundStartTime every second, so SkipTime ends the countdown on the next tick.
	/// The font maximum is captured first so it can be restored after being capped during the
	/// countdown.
	/// </summary>
	private IEnumerator UpdateRessourceTimerCoroutine()
	{
		var timeToWait = portalData.NextRoundStartTime - DateTime.UtcNow;
		var fontMax = textStartCost.fontSizeMax;
		while (timeToWait.TotalSeconds > 0.0)
		{
			textItemName.gameObject.SetActive(false);
			textStartCost.gameObject.SetActive(true);
			iconNeededRessource.sprite = spriteCoin;
			iconNeededRessource.GetComponent<Shadow>().enabled = false;
			textStartCost.alignment = TextAlignmentOptions.MidlineLeft;
			textStartCost.fontSizeMax = textStartCost.fontSizeMin;
			textStartCost.text = TimeAddon.ConvertSecondsToTimeString((int)timeToWait.TotalSeconds, TimeAddon.TimeFormatOptions.HoursMinutesSeconds, false);
			yield return new WaitForSeconds(1f);
			timeToWait = portalData.NextRoundStartTime - DateTime.UtcNow;
		}

		textStartCost.alignment = TextAlignmentOptions.Center;
		textStartCost.fontSizeMax = fontMax;
		UpdateRessources();
		yield return null;
	}
}
