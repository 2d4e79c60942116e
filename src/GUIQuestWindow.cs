using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// this is quest window. 
/// 
/// this class does not contain much of functionality.
/// all prefab creation is done here and the rest is handled in other classes.
/// </summary>
public class GUIQuestWindow : GUIBaseWindow
{
	/// <summary>
	/// the prefiab of the quest from which game objects are creaetd from
	/// </summary>
	[SerializeField]
	private GameObject questPrefab;

	/// <summary>
	/// the parent in which all the quests are put under, based on index
	/// </summary>
	[SerializeField]
	private Transform signParent;

	/// <summary>
	/// reference to header text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI header;

	/// <summary>
	/// reference to next quest time text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI nextQuestText;

	/// <summary>
	/// info of the quests that are available to player
	/// </summary>
	private Quest[] questInfos;

	/// <summary>
	/// the created quest objects
	/// </summary>
	private GameObject[] uiQuests;

	/// <summary>
	/// Opens window
	/// </summary>
	public override void Open()
	{
		base.Open();

		SoundManager.PlayUISound ("popup_quest_in");

		header.text = TranslationManager.GetTranslation ("Quests");

		// start setting up the quests.
		SetQuests();

		QuestManager.OpenedQuestWindow = true;
		UIMainTop.Hide();
	}

	/// <summary>
	/// Closes window and refreshes the quest board.
	/// </summary>
	public override void OnClickClose()
	{
		SoundManager.PlayUISound ("popup_quest_out");

		UIMainTop.Show();
		QuestManager.Instance.SetQuestBoard();
		base.OnClickClose();
	}

	/// <summary>
	/// removes old quests from board 
	/// </summary>
	private void ClearBoard()
	{
		// Destroy only takes effect at the end of the frame, so childCount does not shrink while
		// looping and every old card gets removed. Old cards stay in the hierarchy until then,
		// alongside the new ones.
		for (int i = 0; i < signParent.childCount; i++)
		{
			Destroy(signParent.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// sets up the quests based on quest infos
	/// </summary>
	public void SetQuests()
	{
		this.questInfos = QuestManager.GetQuests();

		this.uiQuests = new GameObject[questInfos.Length];

		int price = QuestManager.CalculateDoublePrice();
		ClearBoard();
		for (int i = 0; i < questInfos.Length; i++)
		{
			// Each card is built fresh from the prefab, so the RemoveAllListeners calls below only
			// matter for listeners the prefab itself carries.
			GameObject questObject = Instantiate(questPrefab);
			questObject.transform.SetParent(signParent, false);
			GUIQuestParts parts = questObject.GetComponent<GUIQuestParts>();
			uiQuests[i] = questObject;

			// The loop variable is copied so each lambda captures its own index and not the final
			// value of i.
			int tempIndex = i;
			parts.DoubleButton.onClick.RemoveAllListeners();
			parts.FinishButton.onClick.RemoveAllListeners();

			//set up quest description
			parts.QuestDescription.text = string.Empty;

			// seet up quest depending on its state.
			if (!questInfos[i].Solved)
			{
				parts.ExpObject.SetActive(false);
				parts.ExpAmountCenter.gameObject.SetActive(false);
				parts.ExpAmountCorner.gameObject.SetActive(true);
				parts.ExpAmountCorner.text = questInfos[i].ExpReward.ToString();
				parts.ExpCornerImage.SetActive(true);
				parts.ChangeImage.sprite = GetQuestSprite(questInfos[i]);
				parts.DoubleButton.gameObject.SetActive(false);
				parts.FinishButton.gameObject.SetActive(false);
				parts.InfoButton.interactable = true;

				parts.InfoButton.onClick.AddListener(() => ShowQuestInfo(tempIndex));

				parts.FillbarBackground.gameObject.SetActive(true);
				// Progress fraction, for example 3 of 4 gives 0.75. A GoalAmount of zero gives a
				// float division result of NaN or infinity, with no exception.
				parts.FillbarImage.fillAmount = (float)questInfos[i].CountAmount / (float)questInfos[i].GoalAmount;
				parts.FillbarText.text = $"{questInfos[i].CountAmount} / {questInfos[i].GoalAmount}";
				parts.SolvedImage.SetActive(false);
			}
			else if (questInfos[i].Solved && !questInfos[i].Collected)
			{
				parts.ExpObject.SetActive(true);
				parts.ExpAmountCenter.gameObject.SetActive(true);
				parts.ExpAmountCorner.gameObject.SetActive(false);
				parts.ExpCornerImage.SetActive(false);

				// giant number fix
				if (parts.ExpAmountCenter.text.Length > 5)
				{
					parts.ExpObject.GetComponent<Image>().SetNativeSize();
				}

				if (questInfos[i].Doubled)
				{
					// A doubled reward is shown at twice ExpReward, for example 150 becomes 300,
					// and the double button is hidden.
					parts.ExpAmountCenter.text = (questInfos[i].ExpReward * 2).ToString();
					parts.DoubleButton.gameObject.SetActive(false);
				}
				else if (!questInfos[i].Doubled)
				{
					parts.ExpAmountCenter.text = questInfos[i].ExpReward.ToString();
					// With a price of zero the diamond count is left blank and the exp icon is
					// moved to sit alone on the button.
					if (price == 0)
					{
						parts.DoubleButtonText.text = string.Empty;
						parts.DoubleButtonExpImage.localPosition = new Vector3(0, 2, 0);
					}
					else
					{
						parts.DoubleButtonText.text = price.ToString();
						parts.DoubleButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_c");
						parts.DoubleButton.spriteState = new SpriteState()
						{
							pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_pressed_c")
						};
					}

					// same code in case player doesnt have enough gems
					if (price <= PlayerManager.Premium)
					{
						parts.DoubleButton.gameObject.SetActive(true);
						parts.DoubleButton.onClick.RemoveAllListeners();
						parts.DoubleButton.onClick.AddListener(() => QuestManager.DoubleReward(questInfos[tempIndex], price));

						// SetQuests is added here and again after the branch, so an affordable
						// double rebuilds the board twice per click.
						parts.DoubleButton.onClick.AddListener(() => SetQuests());
					}
					else
					{
						parts.DoubleButton.gameObject.SetActive(true);
						parts.DoubleButton.onClick.RemoveAllListeners();
						parts.DoubleButton.onClick.AddListener(() => PremiumPayPopUp.AskToOpenPremiumWindow(SetQuests));
					}
				}

				parts.ChangeImage.gameObject.SetActive(false);
				parts.InfoButton.interactable = false;
				parts.FinishButton.gameObject.SetActive(true);
				parts.FinishButton.onClick.RemoveAllListeners();
				parts.FinishButton.onClick.AddListener(() => QuestManager.FinishQuest(questInfos[tempIndex], parts.FinishButton.transform.position));
				parts.FinishButtonText.text = TranslationManager.GetTranslation("collect");
				// Collect and double both rebuild the whole board, since the quest state they
				// change decides which of the three layouts each card gets.
				parts.DoubleButton.onClick.AddListener(SetQuests);
				parts.FinishButton.onClick.AddListener(SetQuests);
				parts.DoubleButton.onClick.AddListener(delegate
				{
					SoundManager.PlayUISound ("button_diamond");
				});
				parts.FinishButton.onClick.AddListener(delegate
				{
					SoundManager.PlayUISound ("button_blue");
				});
				parts.FillbarBackground.gameObject.SetActive(false);
				parts.SolvedImage.SetActive(false);
			}
			else
			{
				parts.ExpObject.SetActive(false);
				parts.ExpAmountCenter.gameObject.SetActive(false);
				parts.ExpAmountCorner.gameObject.SetActive(false);
				parts.ExpAmountCorner.text = string.Empty;
				parts.ExpCornerImage.SetActive(false);
				parts.ChangeImage.gameObject.SetActive(false);
				parts.DoubleButton.gameObject.SetActive(false);
				parts.FinishButton.gameObject.SetActive(false);
				parts.InfoButton.interactable = false;
				parts.FillbarBackground.gameObject.SetActive(false);
				parts.FillbarText.text = string.Empty;
				parts.SolvedImage.SetActive(true);
			}
		}

		string newQuestSign = TranslationManager.GetTranslation("new_quests_in");
		// Shows hours as the absolute distance from UTC hour 22. For example, 20 gives 2, and 23
		// gives 1, because the result stays positive.
		nextQuestText.text = newQuestSign.Replace("%%time%%", Mathf.Abs(DateTime.UtcNow.Hour - 22).ToString());

		// this makes the "out of 20 quests" the first batch to be hilighted
		if (!QuestManager.SecondBatch)
		{
			nextQuestText.text += "\r\n" + TranslationManager.GetTranslation("new_quests_in_addendum");
			nextQuestText.fontSize = 26;
		}
	}

	/// <summary>
	/// trigger when info button is selected
	/// </summary>
	/// <param name="questIndex">index of the quest</param>
	private void ShowQuestInfo(int questIndex)
	{
		string questDescription = TranslationManager.GetTranslation(questInfos[questIndex].QuestName.ToString ());
		questDescription = questDescription.Replace ("%%number%%", questInfos[questIndex].GoalAmount.ToString ());

		if (questInfos[questIndex].QuestName == Quests.produceX) {
			questDescription = questDescription.Replace ("%%item%%", TranslationManager.GetTranslation (ConfigManager.GetItem (questInfos[questIndex].toProduce).NAME));
		} else if (questInfos[questIndex].QuestName == Quests.summonSpecificFellie) {
			// toProduce packs two digits here: tens are the portal ID and units the fellie ID. For
			// example, 23 gives portal 2 and fellie 3.
			int portalID = questInfos[questIndex].toProduce / 10;
			int fellieID = questInfos[questIndex].toProduce % 10;
			questDescription = questDescription.Replace ("%%color%%", TranslationManager.GetTranslation(ConfigManager.GetFellie (portalID, fellieID).COLOR));
			questDescription = questDescription.Replace ("%%type%%", TranslationManager.GetTranslation(ConfigManager.GetFellie (portalID, fellieID).TYPE));
		} else if (questInfos [questIndex].QuestName == Quests.buildSpecificBuilding) {
			questDescription = questDescription.Replace ("%%building%%", TranslationManager.GetTranslation (ConfigManager.GetBuilding (questInfos [questIndex].toProduce).NAME));
		} else if (questInfos [questIndex].QuestName == Quests.buildSpecificEnclosure) {
			questDescription = questDescription.Replace ("%%type%%", TranslationManager.GetTranslation (ConfigManager.GetBuilding (questInfos [questIndex].toProduce).NAME));
		}

		// The info button toggles between description and image. Each handler swaps in the other
		// one so the next click reverses it.
		uiQuests[questIndex].GetComponent<GUIQuestParts>().ExpAmountCenter.text = String.Empty;
		uiQuests[questIndex].GetComponent<GUIQuestParts>().QuestDescription.text = questDescription;
		// The image is hidden by making it fully transparent, so the text shows through while the
		// object stays active.
		uiQuests[questIndex].GetComponent<GUIQuestParts>().ChangeImage.color = new Color(0,0,0,0);
		uiQuests[questIndex].GetComponent<GUIQuestParts>().InfoButton.onClick.RemoveAllListeners();
		uiQuests [questIndex].GetComponent<GUIQuestParts> ().InfoButton.onClick.AddListener (() => ShowQuestImage (questIndex));
	}

	/// <summary>
	/// trigger when info windows is selected
	/// </summary>
	/// <param name="questIndex">index of the quest</param>
	private void ShowQuestImage(int questIndex)
	{
		uiQuests[questIndex].GetComponent<GUIQuestParts> ().QuestDescription.text = String.Empty;
		uiQuests[questIndex].GetComponent<GUIQuestParts> ().ExpAmountCenter.text = String.Empty;
		uiQuests[questIndex].GetComponent<GUIQuestParts> ().ChangeImage.color = new Color (1, 1, 1, 1);
		uiQuests[questIndex].GetComponent<GUIQuestParts> ().InfoButton.onClick.RemoveAllListeners();
		uiQuests [questIndex].GetComponent<GUIQuestParts> ().InfoButton.onClick.AddListener(() => ShowQuestInfo (questIndex));
	}

	/// <summary>
	/// gets sprite of a given quest
	/// </summary>
	private Sprite GetQuestSprite(Quest quest)
	{
		switch (quest.QuestName)
		{
		case Quests.activateDeco:
			return SpriteTool.GetSprite("UI/Canvas Space/QuestImages/q_activate_deco");

		case Quests.produceX:
			// The sprite path is built from toProduce, so every produced item id needs a matching
			// icon asset.
			return SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + quest.toProduce.ToString());

		case Quests.buyDecos:
			return SpriteTool.GetSprite("UI/Canvas Space/QuestImages/q_buy_deco");

		case Quests.serveCustomers:
			return SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/customer");

		case Quests.summonFellies:
			return SpriteTool.GetSprite("UI/Canvas Space/QuestImages/q_summon_fellies");

		case Quests.summonSpecificFellie:
			return SpriteTool.GetSprite("UI/Canvas Space/QuestImages/q_summon_fellie_" + quest.toProduce.ToString());

		case Quests.buildSpecificBuilding:
			return SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + quest.toProduce.ToString());

		case Quests.buildSpecificEnclosure:
			return SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + quest.toProduce.ToString());

		// Unknown quest types fall back to the missing-icon sprite.
		default:
			return SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_Missing");
		}
	}
}
