/*
 * Shows the level-up window. It fills translated headings, creates an icon for every shop building
 * and item whose minimum level equals the new level, and adds one icon for each premium, money and
 * item reward of that level. It then reveals the unlock icons one per second. Unlock icons keep
 * two parallel lists: unlockInfos for their detail panels and unlockInfoParents for the icons
 * themselves, indexed buildings first, then items. Clicking an icon detaches its panel onto the
 * window so it draws on top, and scrolling the icon strip sends every panel back. Closing may open
 * the time challenge and rating windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUILevelUp : GUIBaseWindow
{
	[SerializeField]
	private TextMeshProUGUI headerText;

	[SerializeField]
	private TextMeshProUGUI CongratulationsHeaderText;

	[SerializeField]
	private TextMeshProUGUI CongratulationsDescriptionText;

	[SerializeField]
	private TextMeshProUGUI rewardText;

	[SerializeField]
	private TextMeshProUGUI buttonText;

	[SerializeField]
	private RectTransform unlockParent;

	[SerializeField]
	private RectTransform rewardParent;

	[SerializeField]
	private GameObject infoPrefab;

	[SerializeField]
	private GameObject pSystem;

	/// <summary>
	/// Detail panels, one per unlock icon, at the same index as that icon in unlockInfoParents.
	/// </summary>
	private List<GameObject> unlockInfos = new List<GameObject>();

	private List<Transform> unlockInfoParents = new List<Transform>();

	/// <summary>
	/// Last seen x position of unlockParent; Update compares against it to detect scrolling.
	/// </summary>
	private float xPosition;

	/// <summary>
	/// Local position a detail panel takes when it is returned under its icon.
	/// </summary>
	private Vector3 basePosition = new Vector3(0f, -65f, 0f);

	/// <summary>
	/// Nearly transparent white that hides unlock icons until TimedShowUnlocks reveals them; opaque
	/// restores full alpha.
	/// </summary>
	private Color transparent = new Color(1f, 1f, 1f, 0.01f);

	private Color opaque = new Color(1f, 1f, 1f, 1f);

	public override void Open()
	{
		base.Open();
		SetWindow();
		pSystem.SetActive(value: true);
		SoundManager.PlayUISound("popup_levelup", 1f);
	}

	public override void OnClickClose()
	{
		base.OnClickClose();
		// The time challenge is offered only while today's UTC midnight plus two hours is still
		// before GameManager.RewardTime and experience is under 24000. Otherwise any leftover icon
		// eIngameIcon.Time is removed.
		if (DateTime.Compare(DateTime.UtcNow.Date + TimeSpan.FromHours(2.0), GameManager.RewardTime) < 0 && PlayerManager.Experience < 24000)
		{
			WindowManager.OpenWindow<GUITimeChallenge>(true, false, true, false, false, true).RewardLevel(PlayerManager.Level);
			if (!UIMainRight.IsIconPresent(eIngameIcon.Time))
			{
				UIMainRight.SpawnIcon(eIngameIcon.Time, delegate
				{
					WindowManager.OpenWindow<GUITimeChallenge>(true, false, true, false, false, true);
				});
			}
		}
		else if (UIMainRight.IsIconPresent(eIngameIcon.Time))
		{
			UIMainRight.RemoveIcon(eIngameIcon.Time);
		}
		// The rating window is offered from level 4 onward, as long as the player has not rated
		// yet.
		if (!PlayerManager.GotRated && PlayerManager.Level > 3)
		{
			WindowManager.OpenWindow<GUIRatingWindow>(true, false, true, false, false, true);
		}
	}

	private void SetWindow()
	{
		headerText.text = TranslationManager.GetTranslation("new_level");
		CongratulationsHeaderText.text = TranslationManager.GetTranslation("congratulations");
		CongratulationsDescriptionText.text = TranslationManager.GetTranslation("congratulations_description");
		CongratulationsDescriptionText.text = CongratulationsDescriptionText.text.Replace("%%LevelNumber%%", PlayerManager.Level.ToString());
		rewardText.text = TranslationManager.GetTranslation("rewards");
		buttonText.text = TranslationManager.GetTranslation("okay");
		List<ConfigSchemes.DataBuilding> buildings = ConfigManager.GetBuildings();
		List<ConfigSchemes.DataItem> items = ConfigManager.GetItems();
		List<int> unlockedBuildingIDs = new List<int>();
		List<int> unlockedItemIDs = new List<int>();
		for (int i = 0; i < buildings.Count; i++)
		{
			// Only the first entry of a building's MINIMUM_LEVEL is checked, and buildings not
			// sold in the shop are skipped.
			if (buildings[i].MINIMUM_LEVEL[0] == PlayerManager.Level && buildings[i].IN_SHOP)
			{
				unlockedBuildingIDs.Add(buildings[i].ID);
			}
		}
		for (int j = 0; j < items.Count; j++)
		{
			if (items[j].MINIMUM_LEVEL == PlayerManager.Level)
			{
				unlockedItemIDs.Add(items[j].ID);
			}
		}
		string newText = TranslationManager.GetTranslation("new");
		Vector3 labelPosition = new Vector3(0f, -25f, 0f);
		for (int k = 0; k < unlockedBuildingIDs.Count; k++)
		{
			// Each building icon comes from the shared prefab. Its second Image gets the building
			// sprite, and its first text gets the "new" label, moved to y -25.
			GameObject buildingInfo = UnityEngine.Object.Instantiate(infoPrefab);
			buildingInfo.transform.SetParent(unlockParent);
			buildingInfo.transform.localScale = Vector3.one;
			buildingInfo.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + unlockedBuildingIDs[k]);
			TextMeshProUGUI buildingLabel = buildingInfo.GetComponentInChildren<TextMeshProUGUI>();
			buildingLabel.text = newText;
			buildingLabel.gameObject.transform.localPosition = labelPosition;
			unlockInfos.Add(buildingInfo.transform.Find("UnlockInfo").gameObject);
			// A copy of k is captured because the delegate would otherwise read the shared loop
			// variable after the loop ends, giving every button the same index.
			int tempIndex = k;
			buildingInfo.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				ShowUnlockInfo(tempIndex);
			});
			// The second text in the prefab, counting inactive ones, holds the translated name
			// shown inside the detail panel, and SetUnlockInfo sizes it.
			buildingInfo.GetComponentsInChildren<TextMeshProUGUI>(includeInactive: true)[1].text = TranslationManager.GetTranslation(ConfigManager.GetBuilding(unlockedBuildingIDs[k]).NAME);
			SetUnlockInfo(buildingInfo.GetComponentsInChildren<TextMeshProUGUI>(includeInactive: true)[1], unlockInfos[tempIndex]);
			unlockInfoParents.Add(buildingInfo.transform);
			// Icon and background start nearly invisible, with the label hidden, until their turn
			// comes in TimedShowUnlocks.
			buildingInfo.GetComponentsInChildren<Image>()[0].color = transparent;
			buildingInfo.GetComponentsInChildren<Image>()[1].color = transparent;
			buildingLabel.enabled = false;
		}
		for (int l = 0; l < unlockedItemIDs.Count; l++)
		{
			GameObject itemInfo = UnityEngine.Object.Instantiate(infoPrefab);
			itemInfo.transform.SetParent(unlockParent);
			itemInfo.transform.localScale = Vector3.one;
			itemInfo.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + unlockedItemIDs[l]);
			TextMeshProUGUI itemLabel = itemInfo.GetComponentInChildren<TextMeshProUGUI>();
			itemLabel.text = newText;
			itemLabel.gameObject.transform.localPosition = labelPosition;
			unlockInfos.Add(itemInfo.transform.Find("UnlockInfo").gameObject);
			// Item panels follow the building panels in unlockInfos, so the index is offset by the
			// building count. With 2 buildings, the item at l = 1 gets index 3.
			int unlockIndex = l + unlockedBuildingIDs.Count;
			itemInfo.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				ShowUnlockInfo(unlockIndex);
			});
			itemInfo.GetComponentsInChildren<TextMeshProUGUI>(includeInactive: true)[1].text = TranslationManager.GetTranslation(ConfigManager.GetItem(unlockedItemIDs[l]).NAME);
			SetUnlockInfo(itemInfo.GetComponentsInChildren<TextMeshProUGUI>(includeInactive: true)[1], unlockInfos[unlockIndex]);
			unlockInfoParents.Add(itemInfo.transform);
			itemInfo.GetComponentsInChildren<Image>()[0].color = transparent;
			itemInfo.GetComponentsInChildren<Image>()[1].color = transparent;
			itemLabel.enabled = false;
		}
		// Reward icons go to rewardParent, show at once and never enter the unlock lists, so
		// clicking or scrolling does not touch them.
		if (ConfigManager.GetLevel(PlayerManager.Level).REWARD_PREMIUM > 0)
		{
			GameObject premiumReward = UnityEngine.Object.Instantiate(infoPrefab);
			premiumReward.transform.SetParent(rewardParent);
			premiumReward.transform.localScale = Vector3.one;
			// Premium uses production icon 1 and money uses icon 0; item rewards use the icon of
			// their item ID, with the amount as text.
			premiumReward.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_1");
			premiumReward.GetComponentInChildren<TextMeshProUGUI>().text = ConfigManager.GetLevel(PlayerManager.Level).REWARD_PREMIUM.ToString();
		}
		if (ConfigManager.GetLevel(PlayerManager.Level).REWARD_MONEY > 0)
		{
			GameObject moneyReward = UnityEngine.Object.Instantiate(infoPrefab);
			moneyReward.transform.SetParent(rewardParent);
			moneyReward.transform.localScale = Vector3.one;
			moneyReward.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_0");
			moneyReward.GetComponentInChildren<TextMeshProUGUI>().text = ConfigManager.GetLevel(PlayerManager.Level).REWARD_MONEY.ToString();
		}
		if (ConfigManager.GetLevel(PlayerManager.Level).REWARD_ITEMS.Count > 0)
		{
			Dictionary<int, int> rewardItems = ConfigManager.GetLevel(PlayerManager.Level).REWARD_ITEMS;
			foreach (KeyValuePair<int, int> item in rewardItems)
			{
				GameObject itemReward = UnityEngine.Object.Instantiate(infoPrefab);
				itemReward.transform.SetParent(rewardParent);
				itemReward.transform.localScale = Vector3.one;
				itemReward.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + item.Key);
				itemReward.GetComponentInChildren<TextMeshProUGUI>().text = item.Value.ToString();
			}
		}
		StartCoroutine(TimedShowUnlocks());
	}

	private IEnumerator TimedShowUnlocks()
	{
		// counter starts at 1, so the first icon appears about one second after opening and each
		// next one a second later. With no unlocks, the loop ends at once.
		int index = 0;
		float counter = 1f;
		ScrollRect scroll = unlockParent.GetComponentInParent<ScrollRect>();
		while (index < unlockInfoParents.Count)
		{
			counter -= Time.deltaTime;
			if (counter < 0f)
			{
				counter = 1f;
				// From the fourth icon on, the strip scrolls so the new icon is in view. With 6
				// unlocks, index 3 gives 4 / 6, about 0.67.
				if (index >= 3)
				{
					scroll.horizontalNormalizedPosition = (float)(index + 1) / (float)unlockInfoParents.Count;
				}
				unlockInfoParents[index].GetComponentsInChildren<Image>()[0].color = opaque;
				unlockInfoParents[index].GetComponentsInChildren<Image>()[1].color = opaque;
				unlockInfoParents[index].GetComponentInChildren<TextMeshProUGUI>(includeInactive: true).enabled = true;
				// Revealing also turns on the icon's particle system and plays the reward sound
				// once per icon.
				unlockInfoParents[index].Find("Particle System").gameObject.SetActive(value: true);
				SoundManager.PlayUISound("popup_levelup_rewards", 0.5f);
				index++;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Activates only the panel at itemIndex and moves it under the window, keeping its world
	/// position and placing it last among siblings so it draws above the other icons. Every other
	/// panel goes back under its own icon at basePosition, hidden.
	/// </summary>
	private void ShowUnlockInfo(int itemIndex)
	{
		for (int i = 0; i < unlockInfos.Count; i++)
		{
			if (itemIndex == i)
			{
				unlockInfos[i].SetActive(value: true);
				unlockInfos[i].transform.SetParent(base.transform, worldPositionStays: true);
				unlockInfos[i].transform.SetAsLastSibling();
			}
			else
			{
				unlockInfos[i].SetActive(value: false);
				unlockInfos[i].transform.SetParent(unlockInfoParents[i]);
				unlockInfos[i].transform.SetAsLastSibling();
				unlockInfos[i].transform.localPosition = basePosition;
			}
		}
	}

	private void SetUnlockInfo(TextMeshProUGUI textObject, GameObject unlockInfo)
	{
		// Hyphens are stripped from the name before measuring, so the sizes fit the text as shown.
		textObject.text = textObject.text.Replace("-", string.Empty);
		Vector2 preferredValues = textObject.GetPreferredValues(textObject.text);
		textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredValues.x);
		textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredValues.y);
		// The panel is 1.6 times as wide as the text, so a 100-unit name gives a 160-unit panel.
		unlockInfo.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredValues.x * 1.6f);
	}

	private void Update()
	{
		// A moved strip means the player scrolled. A panel parented to the window would no longer
		// sit by its icon, so all panels are hidden and returned.
		if (unlockParent.transform.localPosition.x != xPosition)
		{
			for (int i = 0; i < unlockInfos.Count; i++)
			{
				unlockInfos[i].SetActive(value: false);
				unlockInfos[i].transform.SetParent(unlockInfoParents[i]);
				unlockInfos[i].transform.SetAsLastSibling();
				unlockInfos[i].transform.localPosition = basePosition;
			}
		}
		xPosition = unlockParent.transform.localPosition.x;
	}
}
