using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;
using UnityEngine.Advertisements;

/// <summary>
/// Production window for one building. It lists the recipes of that building type in pages of six
/// sorted by level, and shows up to four production slots, each free, running, finished or an
/// upgrade offer. It can also step through every building of the same type.
/// </summary>
public class GUIProductionWindow : GUIBaseWindow
{

    [SerializeField] private GameObject[] productionButtonBases;                            //the base of the 6 possible production buttons
    [SerializeField] private Button[] changeableButtons;                                    //the 6 possible production buttons
    [SerializeField] private Image[] changeableImages;                                      //the images of the 6 possible production buttons
    [SerializeField] private TextMeshProUGUI[] changeableTexts;                             //the text of the 6 possible production buttons
    [SerializeField] private GameObject aboveButtonBlockStuff, belowButtonBlockStuff;
    [SerializeField] private GameObject fieldButtonParent;

    private GameObject[] blockStuff;
    private int currentIconSet;                                                             //current set of the production pictures (you can switch sets with the arrows left and right
    private bool enoughPremium, enoughResources;                                            //are enough of resource x and premium in resource needed dict

    [SerializeField] private Sprite finishedProductionSprite;

    [SerializeField] private Button nextProductButton, previousProductButton, nextButton, previousButton;

    private List<productionButtonSpecs> productions;
    [SerializeField] private GameObject productionSlot;
    [SerializeField] private RectTransform productionSlotParent;
    private TextMeshProUGUI[] progresstexts;
    public BaseBuilding SelectedBuilding;
    private ProductionSlotParts[] slots;
    [SerializeField] private GameObject upgradeSlot;

    private int productionInfoSlot;

    private int currentBuildingIndex;
    private List<BaseBuilding> buildings = new List<BaseBuilding>();
    public bool freeSlots;
    public bool anotherFreeProduction;                                                                                      //true if there is a free production of the same type somewhere
    public int goToIndex;
    public int SlotToUpgrade;

	/// <summary>
	/// Shows the production infos.
	/// </summary>
	/// <param name="producedResource">Produced resource.</param>
	public void ShowProductionInfos(int producedResource)
	{
		//search first free production field
		int firstFree = BuildingManager.Instance.GetFirstFreeSlot();

		//if there is no slot free, we dont show anything
		if(firstFree == -1) return;

        // Stage 1 is the preview look for a free slot while a recipe is being considered.
        EnableBackgroundImage(firstFree, 1);          //material for free field
		
		//get Production time
		int prod_time = ConfigManager.GetCraftingRecipe(producedResource).DURATION;

		//get Production size
		int prod_size = ConfigManager.GetCraftingRecipe(producedResource).OUTPUT;

		//get experience xp
		int prod_xp = ConfigManager.GetItem(producedResource).HARVEST_XP;

		//get corresponding slot
		ProductionSlotParts currentSlot = this.slots[firstFree];

		//activate it
		currentSlot.productionInfos.SetActive(true);
		
		//set as text
        currentSlot.TimeInfo.text = (prod_time / 60).ToString() + ":" + ((prod_time % 60).ToString()).PadLeft(2, '0');
        // The time text above splits the duration into m:ss, so 125 gives 2:05.
        currentSlot.ResourceInfo.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" +  producedResource.ToString());
        currentSlot.ResourceInfoText.text = prod_size.ToString();
        currentSlot.ExpInfoText.text = prod_xp.ToString();

        // Remembered so that hiding affects the same slot the preview was shown in.
        productionInfoSlot = firstFree;
    }

	/// <summary>
	/// Hides the production infos.
	/// </summary>
	public void HideProductionInfos()
	{
        // The background goes back to the free image only if the slot is still free. A slot that
        // started running meanwhile keeps its own background.
        if (SelectedBuilding.ProductionSlots[productionInfoSlot] == 0) EnableBackgroundImage(productionInfoSlot, 0);

        slots[productionInfoSlot].productionInfos.SetActive(false);
	}

    /// <summary>
    /// Enables the production slot / turns it into a progress-bar process.
    /// </summary>
    /// <param name="slotIndex">Slot index.</param>
    /// <param name="producedResource">Produced resource.</param>
    public void EnableProduction(int slotIndex, int producedResource)
	{
        EnableDisableProgressBar(slotIndex, true);
        slots[slotIndex].AbortButton.gameObject.SetActive(true);

		slots[slotIndex].ProductionParts.SetActive(true);

		slots[slotIndex].productionInfos.SetActive(false);
		// Stored so that timer updates can write into this slot's text.
		progresstexts[slotIndex] = slots[slotIndex].GetComponentInChildren<TextMeshProUGUI>();

		EnableBackgroundImage(slotIndex, 2);

		slots[slotIndex].ResourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + producedResource.ToString());

        slots[slotIndex].MainButton.onClick.RemoveAllListeners();
        slots[slotIndex].AbortButton.onClick.RemoveAllListeners();
        slots[slotIndex].ProgressBar.onClick.RemoveAllListeners();
        slots[slotIndex].MainButton.onClick.AddListener(() =>
        {
            SoundManager.PlayUISound("button_02", 1);
        });

        slots[slotIndex].MainButton.onClick.AddListener(() => FastForwardProductionPopUp(slotIndex));  
		slots[slotIndex].AbortButton.onClick.AddListener(()=>ProductionManager.Instance.CancelProduction(slotIndex));
		slots[slotIndex].AbortButton.onClick.AddListener(()=>SetProductionButtons());

        slots[slotIndex].ProgressBar.onClick.AddListener(() => FastForwardProductionPopUp(slotIndex));

        // The video button only appears outside the tutorial, with a network connection and an ad
        // ready.
        if (!TutorialManager.tutorialRunning && Application.internetReachability != NetworkReachability.NotReachable && Advertisement.IsReady())
        {
            slots[slotIndex].VideoButton.gameObject.SetActive(true);
            slots[slotIndex].VideoButton.onClick.RemoveAllListeners();
            slots[slotIndex].VideoButton.onClick.AddListener(() => AssignSkipMethod(slotIndex));
            slots[slotIndex].VideoButton.onClick.AddListener(()=>AdManager.Instance.ShowRewardedAd());
        }
        else slots[slotIndex].VideoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Assigns the skip method.
    /// </summary>
    /// <param name="slotIndex">Slot index.</param>
    private void AssignSkipMethod(int slotIndex)
    {
        // The handler is cleared first so that a rewarded ad only ever skips time on the slot
        // whose video button was pressed last.
        AdManager.Instance.succedMethod = null;
        // The production is looked up when the ad reward fires, not when the button was pressed.
        // If the slot has been harvested or cancelled by then, the lookup may give null, which the
        // skip method ignores.
        AdManager.Instance.succedMethod += () => SkipTenMinutesOfProduction(ProductionManager.Instance.GetProductionInsideBuilding(slotIndex));
    }

    /// <summary>
    /// Skips the production counter for the given production.
    /// </summary>
    /// <param name="skippedProduction"></param>
    private void SkipTenMinutesOfProduction(BasicProduction skippedProduction)
    {
        if (skippedProduction == null) return;

        // Counter and total time drop by the same amount, so the remaining share of the progress
        // stays consistent. With "video_skip_minutes" set to 10, both lose 600 seconds. The config
        // string is parsed with the current culture.
        skippedProduction.ProductionCounter -= float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")) * 60d;
        skippedProduction.ProductionTime -= float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")) * 60d;
    }

    private void EnableBackgroundImage (int slotIndex, int productionStage)
    {
        // A slot background has four stages: 0 free, 1 recipe preview, 2 running, 3 finished.
        // Exactly one of them is active afterwards.
        for (int i = 0; i < 4; i++)
        {
            if (i != productionStage) slots[slotIndex].BackgroundImages[i].SetActive(false);
            else slots[slotIndex].BackgroundImages[i].SetActive(true);
        }
    }

    public override void OnClickClose()
	{
        //return if two fingers are on the screen
        if (Input.touchCount >= 2) return;

        // The collider is shrunk here. It is enlarged to 10 while a building is selected.
        BuildingManager.Instance.EnableDisableBuildingAnimation(SelectedBuilding, false);
        BuildingManager.Instance.SetBoxColliderSize(SelectedBuilding, 0.1f);

        PlayerManager.OnPlayerLevelChanged -= SetProductionButtons;
        PlayerManager.OnPlayerPremiumChanged -= SetProductionButtons;

        CameraManager.MoveToStoredPosition(1, false);

        base.OnClickClose();
	}

	public override void Open()
	{
        base.Open();

		//sound
		SoundManager.PlayUISound("popup_semicircle", 1);

		SelectedBuilding = BuildingManager.Instance.selectedProductionBuilding;
        slots = new ProductionSlotParts[SelectedBuilding.ProductionSlots.Length];
        progresstexts = new TextMeshProUGUI[slots.Length];

        // Each of the six recipe buttons can own two lock overlays, one above and one below.
        // Button i stores them at i*2 and i*2+1, so button 5 uses entries 10 and 11.
        blockStuff = new GameObject[12];

        GetProductionStats();

        buildings = BuildingManager.GetBuildingsOfType(ConfigManager.GetBuilding(SelectedBuilding.BuildingID).BUILDING_TYPE);
        currentBuildingIndex = GetBuildingIndex(SelectedBuilding);
        SetPreviousNextBuildingButtons();

        SetProductionButtonResources();
        SetProductionButtons();
        SetNextPreviousProductionsButtons();

        //eventual destruction of harvest popup (shown in 2D to player)
        if (SelectedBuilding.BuildingID != 22) fieldButtonParent.SetActive(false);

        SpawnProductionSlots();

        // The handler is removed before it is added, so opening the window again never subscribes
        // it twice. Close and OnDisable remove it again.
        PlayerManager.OnPlayerLevelChanged -= SetProductionButtons;
		PlayerManager.OnPlayerLevelChanged += SetProductionButtons;
		PlayerManager.OnPlayerPremiumChanged -= SetProductionButtons;
		PlayerManager.OnPlayerPremiumChanged += SetProductionButtons;

        BuildingManager.Instance.EnableDisableBuildingAnimation(SelectedBuilding, true);

        CameraManager.RotateAround(5, SelectedBuilding.transform.position);
        Destroy(GetComponentInChildren<GUIBlocker>().gameObject);
    }

    /// <summary>
    /// Unsubscribing here too keeps level or premium changes from redrawing a window that is
    /// disabled without OnClickClose.
    /// </summary>
    private void OnDisable()
    {
		PlayerManager.OnPlayerLevelChanged -= SetProductionButtons;
		PlayerManager.OnPlayerPremiumChanged -= SetProductionButtons;
    }

    private void SetWindowToNewBuilding(int index)
    {
        BuildingManager.Instance.EnableDisableBuildingAnimation(SelectedBuilding, false);
        BuildingManager.Instance.SetBoxColliderSize(SelectedBuilding, 0.1f);
        SelectedBuilding = buildings[index];
        BuildingManager.Instance.selectedProductionBuilding = SelectedBuilding;
        BuildingManager.Instance.SetBoxColliderSize(SelectedBuilding, 10);
        currentBuildingIndex = GetBuildingIndex(SelectedBuilding);
        SetPreviousNextBuildingButtons();
        DestroyProductionSlots();
        SpawnProductionSlots();
        GetProductionStats();
        SetProductionButtonResources();
        SetProductionButtons();
        EnableDisableNextPreviousButtons();
        BuildingManager.Instance.EnableDisableBuildingAnimation(SelectedBuilding, true);
        CameraManager.StopRotating();
        // This drops a rotation still pending from a quick earlier building switch, so only one
        // delayed rotation runs.
        CancelInvoke();
        // The orbit restarts 0.1 seconds after the switch, around the newly selected building.
        Invoke("InvokeNewRotation", 0.1f);
    }

    private void InvokeNewRotation()
    {
        CameraManager.RotateAround(5, SelectedBuilding.transform.position);
    }

	public void RefreshWindow()
	{
		SetProductionButtons();

        DestroyCurrentSlots();
        SpawnProductionSlots();
	}

	/// <summary>
	/// Sets the Images of the Buttons to the set ones in the productionbuttonspecs list.
	/// </summary>
	public void SetProductionButtonResources(int iconSet = 0)
	{
        currentIconSet = iconSet;

        for (int i = 0; i < changeableButtons.Length; i++)
        {
            // The recipe index is the page times six plus the button, so page 1, button 2 shows
            // recipe 8. Buttons past the end of the list get no sprite and are hidden.
            if (6 * iconSet + i < productions.Count)
            {                         
                changeableImages[i].enabled = true;
                changeableImages[i].sprite = productions[6*iconSet + i].image;
            }
            else
            {
                changeableImages[i].sprite = null;
                changeableImages[i].enabled = false;
            }
        }
    }

	/// <summary>
	/// Gets the production of the right slot and resets the slot afterwards.
	/// </summary>
	/// <param name="slotIndex">Slot index.</param>
	public void GetProduction(int slotIndex)
	{
        //check whether slot is really filled
        if (SelectedBuilding.ProductionSlots[slotIndex] != 2) return;

        //we have to get the produced resource before we get the stuff to get the right xp tho
        int producedResource = ProductionManager.Instance.GetProducedResourceInsideBuilding(slotIndex);
        // The resource and its harvest size are read before collecting, while the slot still holds
        // the production.
        int productionSize = ConfigManager.GetItem(ProductionManager.Instance.GetProducedResourceInsideBuilding(slotIndex)).HARVEST_OUTPUT;

        // Storage is checked against the full harvest size. When it would overflow, nothing is
        // collected and the slot stays finished.
        ProductionManager.Instance.CheckStorageFullness(true, productionSize);

        if (ProductionManager.StorageFull) WindowManager.OpenWindow<StorageFullPopUp>().SetStorageFullPopUp(true);
        else
        {
            //first go over to source storage                      
            ProductionManager.Instance.GetResourcesInsideBuilding(SelectedBuilding.UniqueBuildingID, slotIndex);

            // Resetting also removes the slot's click listeners, so the same harvest cannot be
            // collected twice.
            ResetYourself(slotIndex);

            //give first time harvest xp
            int xpToGain = (ConfigManager.GetItem(producedResource)).HARVEST_XP;
            PlayerManager.AddExperience(xpToGain);

            SetProductionSlots();
        }

        if (TutorialManager.tutorialRunning)
        {
            // During the tutorial the harvested field button is renamed so it is no longer found
            // under its old name.
            fieldButtonParent.transform.GetChild(slotIndex).gameObject.name = "NoName";
        }
    }

    /// <summary>
    /// SetProductionSlotstate visually. 0, 1 & 2
    /// </summary>
    /// <param name="SlotState"></param>
    /// <param name="SlotIndex"></param>
    public void SetProductionSlot(byte slotState, int slotIndex)
    {
        int producedResource = ProductionManager.Instance.GetProducedResourceInsideBuilding(slotIndex);

        //if slotstate == 0, we set it to no production state
        if (slotState == 0) 
        {
            EnableBackgroundImage(slotIndex, 0);                                                        //material for free field
            slots[slotIndex].ProductionParts.SetActive(false);
            EnableDisableProgressBar(slotIndex, false);
            slots[slotIndex].productionInfos.SetActive(false);
            slots[slotIndex].sparkles.gameObject.SetActive(false);
        }
        else if (slotState == 1) //production is active
        {
            EnableProduction(slotIndex, producedResource);
        }
        //if slotstate == 2, we set it finished
        else if (slotState == 2)
        {
            SetFinishedState(slotIndex, producedResource);
        }
        else
        {
            SetUpgradeSlot(slotIndex);
        }
    }

    /// <summary>
    /// Shows the time (in seconds) inside the production icon.
    /// </summary>
    /// <param name="production">Production.</param>
    public void ShowProductionTimes(BasicProduction production)
	{
		// Shown as hh:mm:ss. For example, 3725 seconds gives 01:02:05 and 125 seconds gives
		// 00:02:05.
		TimeSpan t = TimeSpan.FromSeconds(production.ProductionCounter);
            
        // The text only exists once the slot has been put into its running state.
        if (progresstexts[production.productionSlot] != null)
        {
			if (t.Hours < 1) progresstexts[production.productionSlot].text = string.Format("00:{0:D2}:{1:D2}", t.Minutes, t.Seconds);
			else progresstexts[production.productionSlot].text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
		}
	}

    /// <summary>
    /// Changes the upgrade slot to a production slot.
    /// </summary>
    public void ChangeToProductionSlot(int slotIndex)
    {
        GameObject o = Instantiate(productionSlot, transform);
        o.transform.position = slots[slotIndex].transform.position;

        //delete the old upgrade parts and swap in the new slot
        DestroyImmediate(slots[slotIndex].gameObject);
        slots[slotIndex] = o.GetComponent<ProductionSlotParts>();

        // The slot becomes free (state 0), so the refresh spawns a normal production slot in its
        // place.
        SelectedBuilding.ProductionSlots[slotIndex] = 0;

        //the reason this works is that the upgrade slot is in the last place
        SelectedBuilding.UpgradeLevel++;

        RefreshWindow();
    }

    private void DestroyBlockStuff()
    {
        //destroy blockstuff on buttons
        foreach(GameObject g in blockStuff)
        {
            if (g != null) Destroy(g);
        }
    }

    private void DestroyCurrentSlots()
    {
        for (int i = 0; i < 4; i++)
        {
            Destroy(slots[i].gameObject);
        }
    }

    /// <summary>
    /// Disables or enables (in case of too few pictures) the next and previous buttons inside the production popup 
    /// </summary>
    void EnableDisableNextPreviousButtons()
    {
        // Both arrows hide when everything fits on the first page. With 6 recipes, 6 - 6 = 0 so
        // both are hidden; with 7, the next arrow appears.
        if (currentIconSet == 0 && productions.Count - (currentIconSet + 1) * 6 <= 0)
        {
            previousProductButton.gameObject.SetActive(false);
            nextProductButton.gameObject.SetActive(false);
        }
        else if (currentIconSet == 0)
        {
            previousProductButton.gameObject.SetActive(false);
            nextProductButton.gameObject.SetActive(true);
        }
        else if (productions.Count - (currentIconSet + 1) * 6 <= 0)
        {
            previousProductButton.gameObject.SetActive(true);
            nextProductButton.gameObject.SetActive(false);
        }
        else
        {
            previousProductButton.gameObject.SetActive(true);
            nextProductButton.gameObject.SetActive(true);
        }
    }

    private void EnableDisableProgressBar(int slotIndex, bool onOff)
    {
        slots[slotIndex].ProgressBar.gameObject.SetActive(onOff);
    }

    /// <summary>
    /// Sets the slot to its finished, harvestable state.
    /// </summary>
    private void SetFinishedState(int slotIndex, int producedResource)
	{
        EnableDisableProgressBar(slotIndex, false);

        //kick out the arrows once production is finished
		Animator slotAnimator;
		if ((slotAnimator = slots[slotIndex].GetComponent<Animator>()) != null)
        {
			slotAnimator.SetBool("selected", true);
		}

		//change material back to busy
        EnableBackgroundImage(slotIndex, 3);

        // Earlier listeners are dropped so a finished slot no longer opens the fast-forward popup.
        slots[slotIndex].MainButton.onClick.RemoveAllListeners();

        //sound
        slots[slotIndex].MainButton.onClick.AddListener(() =>
        {
            SoundManager.PlayUISound("button_02", 1);
        });

        //if the harvest size is bigger than the storage, show it as full (just as it would be in storagewindow)

        int productionSize = ConfigManager.GetItem(ProductionManager.Instance.GetProducedResourceInsideBuilding(slotIndex)).HARVEST_OUTPUT;

        ProductionManager.Instance.CheckStorageFullness(true, productionSize);

        // The storage check runs when the slot is drawn, so the button either collects or only
        // shows the storage-full popup until the slot is redrawn.
        if(ProductionManager.StorageFull)
        {
            slots[slotIndex].MainButton.onClick.AddListener(() => WindowManager.OpenWindow<StorageFullPopUp>().SetStorageFullPopUp(true));
        }
        else
        {
            slots[slotIndex].MainButton.onClick.AddListener(() => ProductionManager.Instance.GetResourcesInsideBuilding(SelectedBuilding.UniqueBuildingID, slotIndex));
            slots[slotIndex].MainButton.onClick.AddListener(() => ResetYourself(slotIndex));

            // The XP is read now and captured by the listener, so it matches this slot's resource.
            int xpToGain = ConfigManager.GetItem(producedResource).HARVEST_XP;

            // The listeners run in the order added: collect, reset, grant XP, redraw slots,
            // tutorial rename.
            slots[slotIndex].MainButton.onClick.AddListener(() => PlayerManager.AddExperience(xpToGain));
            slots[slotIndex].MainButton.onClick.AddListener(() => SetProductionSlots());
            slots[slotIndex].MainButton.onClick.AddListener(() => TutorialRename(slotIndex));
        }

        slots[slotIndex].ResourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + producedResource.ToString());

        slots[slotIndex].AbortButton.gameObject.SetActive(false);
        slots[slotIndex].productionInfos.SetActive(false);
        slots[slotIndex].sparkles.gameObject.SetActive(true);
        slots[slotIndex].sparkles.Play();
    }

    private void TutorialRename(int slotIndex)
    {
        slots[slotIndex].name = "NoName";
    }

    private void FastForwardProductionPopUp(int index)
    {
        BasicProduction production = ProductionManager.Instance.GetProductionInsideBuilding(index);
        int timePrice = ProductionManager.Instance.CalculateFastForwardPrice(production);
        int allPrice = ProductionManager.Instance.CalculateAllFastForwardPrices(SelectedBuilding);

        // The single-slot price and the price for the whole building are both passed, so the popup
        // can offer either.
        WindowManager.OpenWindow<PremiumPayPopUp>().SetFastForwardPopUp(production.ProducedResource, Mathf.CeilToInt(timePrice), production, Mathf.CeilToInt(allPrice));
    }

    void GetProductionStats()
    {
        productions = new List<productionButtonSpecs>();
        for (int i = 0; i < ProductionManager.ItemData.Count; i++)
        {
            if (ProductionManager.ItemData[i].BUILDING_ID == SelectedBuilding.BuildingID)
            {
                var spec = new productionButtonSpecs();
                spec.image = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + ProductionManager.ItemData[i].ID.ToString());
                spec.levelRestriction = ProductionManager.ItemData[i].MINIMUM_LEVEL;
                spec.productID = ProductionManager.ItemData[i].ID;
                productions.Add(spec);
            }
        }

        // Recipes are sorted by minimum level, so the first pages hold the earliest unlocks.
        // List.Sort does not keep the order of equal levels.
        productions.Sort((x, y) => x.levelRestriction.CompareTo(y.levelRestriction));
    }

    bool IsButtonLevelRestricted(Button button, int buttonIndex, productionButtonSpecs specs)
    {
        //block button based on player level
        if (specs.levelRestriction > PlayerManager.Level)
        {
            // The upper overlay is parented to the button and drawn last so it covers the icon. It
            // shows the required level.
            GameObject g = Instantiate(aboveButtonBlockStuff);
            g.transform.position = button.transform.position;
            g.transform.SetParent(button.transform);
            g.transform.localScale = Vector3.one;
            g.transform.SetAsLastSibling();
            g.GetComponentInChildren<TextMeshProUGUI>().text = TranslationManager.GetTranslation("level") + " " + specs.levelRestriction;

            blockStuff[buttonIndex * 2] = g;

            // The lower overlay sits under the button's parent as the first sibling, so it is
            // drawn behind. It is placed at the second child of the upper overlay.
            GameObject g2 = Instantiate(belowButtonBlockStuff);
            g2.transform.SetParent(button.transform.parent);
            g2.transform.localScale = Vector3.one;
            g2.transform.SetAsFirstSibling();
            g2.transform.position = g.transform.GetChild(1).transform.position;


            blockStuff[buttonIndex * 2 + 1] = g2;

            return true;
        }
        else
        {
            return false;
        }
    }

	private void ResetYourself(int slotIndex)
	{
        SelectedBuilding.ProductionSlots[slotIndex] = 0;
        SetProductionSlot(0, slotIndex);

        // remove the callback to prevent the app to get the production twice
        slots[slotIndex].MainButton.onClick.RemoveAllListeners();

        // reset resource and levelrestricion from the slot and the button
        SetProductionButtons();

        // remove animation of slot
        Animator slotAnimator;
		if ((slotAnimator = slots[slotIndex].GetComponent<Animator>()) != null)
        {
			slotAnimator.SetBool("selected", false);
		}

        slots[slotIndex].sparkles.gameObject.SetActive(false);
    }

    void SetNextPreviousProductionsButtons()
	{
		previousProductButton.onClick.AddListener(() => SetPreviousProductions());
		nextProductButton.onClick.AddListener(() => SetNextProductions());

		currentIconSet = 0;
		EnableDisableNextPreviousButtons();
	}

    void SetNextProductions()
    {
        //return if two fingers are on the screen
        if (Input.touchCount >= 2) return;

        currentIconSet++;
		SetProductionButtonResources(currentIconSet);
        SetProductionButtons();
        EnableDisableNextPreviousButtons();
    }

    void SetPreviousProductions()
    {
        //return if two fingers are on the screen
        if (Input.touchCount >= 2) return;

        currentIconSet--;
		SetProductionButtonResources(currentIconSet);
        SetProductionButtons();
        EnableDisableNextPreviousButtons();
    }

    public void SetProductionButtons()
    {
        // Overlays from the previous draw are destroyed first, because every draw creates new ones
        // for locked buttons.
        DestroyBlockStuff();
        SlotToUpgrade = 0;

        // Also reports which slot index can be upgraded when none are free. That index is passed
        // to the no-slot popup.
        freeSlots = BuildingManager.Instance.AreThereFreeProductionSlots(SelectedBuilding, out SlotToUpgrade);

        BaseBuilding freeBuilding;
        // Buildings that are not of type "production" may redirect to any building of the same
        // type. Production buildings only redirect to buildings with the same building ID.
        if (ConfigManager.GetBuilding(SelectedBuilding.BuildingID).BUILDING_TYPE != "production") anotherFreeProduction = BuildingManager.Instance.IsThereAnotherFreeProductionInSameBuildingType(SelectedBuilding, out freeBuilding);
        else anotherFreeProduction = BuildingManager.Instance.IsThereAnotherFreeProductionInSameBuildingType(SelectedBuilding, out freeBuilding, SelectedBuilding.BuildingID);

        for (int i = 0; i < changeableButtons.Length; i++)
        {
            if (6 * currentIconSet + i < productions.Count)
            {
                productionButtonBases[i].SetActive(true);

                int resourceID = productions[6 * currentIconSet + i].productID;
                ProductionButtonBehaviour pb = changeableButtons[i].GetComponent<ProductionButtonBehaviour>();

                //remove all methods that were added before
                changeableButtons[i].onClick.RemoveAllListeners();
                // All old listeners are removed, and the click sound is always the first listener.
                changeableButtons[i].onClick.AddListener(() => SoundManager.PlayUISound("button_01", 1));

                changeableTexts[i].text = ProductionManager.Instance.GetStorageAmount(resourceID).ToString();

                // With no free slot, the click either jumps to a building of the same kind that
                // has a free slot, or offers to upgrade a slot here.
                if (!freeSlots && anotherFreeProduction)
                {
                    // The listener reads the field goToIndex at click time, not a copy, so every
                    // button jumps to the last index stored.
                    goToIndex = GetBuildingIndex(freeBuilding);
                    changeableButtons[i].onClick.AddListener(() => GoToBuilding(goToIndex));
                }
                else if(!freeSlots)
                {
                    changeableButtons[i].onClick.AddListener(()=>OpenNoProductionPopUp(SlotToUpgrade));
                }

                Dictionary<int, int> resources = ProductionManager.Instance.ResourcesNeeded(resourceID);

                enoughResources = ProductionManager.Instance.CheckForEnoughResources(resources);
                Dictionary<int, int> resourcesToBuy = ProductionManager.Instance.CheckResourceAvailability(resources);
                // This is the premium cost of buying the missing ingredients, used both for the
                // buy popup and for enoughPremium.
                int remainingRecipePremiumPrice = ProductionManager.Instance.GetRemainingRecipeResourcesPremiumPrice(resourcesToBuy);

                if (remainingRecipePremiumPrice > PlayerManager.Premium) enoughPremium = false;
                else enoughPremium = true;

                bool blocked = IsButtonLevelRestricted(changeableButtons[i], i, productions[6 * currentIconSet + i]);

                pb.LevelRestricted = blocked;
                pb.ProducedResourceID = resourceID;

                // Category 1 buildings plant fields. A button only gets actions when the recipe is
                // unlocked, a field is free, and a field prefab exists for the resource.
                if (SelectedBuilding.ShopCategory == 1 && !blocked && BuildingManager.Instance.FindFreeField(SelectedBuilding) != -1)
                {
                    GameObject result = CachedResources.Load("World/Food/" + "Building" + (resourceID).ToString()) as GameObject;

                    if (result != null)
                    {
                        if (enoughResources)
                        {
                            // The free field is searched again at click time, and production
                            // starts before the field is spawned there.
                            changeableButtons[i].onClick.AddListener(() => ProductionManager.Instance.StartProduction(resourceID, SelectedBuilding, BuildingManager.Instance.FindFreeField(SelectedBuilding), true));
                            changeableButtons[i].onClick.AddListener(() => BuildingManager.Instance.SpawnFieldInNextFreeField(SelectedBuilding, resourceID));

                            changeableButtons[i].onClick.AddListener(() => SetProductionButtons());
                            changeableButtons[i].onClick.AddListener(() => SetProductionSlots());
                        }
                        else
                        {
                            // When ingredients are missing, the same four actions are handed to
                            // the buy popup and run only after the purchase is confirmed.
                            changeableButtons[i].onClick.AddListener(() => WindowManager.OpenWindow<MissingResourcePopUp>().SetResourceBuyPopUp(resourcesToBuy, remainingRecipePremiumPrice, new UnityAction[] { () => ProductionManager.Instance.StartProduction(resourceID, SelectedBuilding, BuildingManager.Instance.FindFreeField(SelectedBuilding), true), () => BuildingManager.Instance.SpawnFieldInNextFreeField(SelectedBuilding, resourceID), () => SetProductionButtons(), () => SetProductionSlots() }));
                        }
                    }
                }
                else if (SelectedBuilding.ShopCategory == 2 && !blocked)
                {
                    // The free slot is looked up once here and captured. The click starts
                    // production in this slot unless the buttons are redrawn first.
                    int firstFreeSlot = BuildingManager.Instance.GetFirstFreeSlot();

                    if (enoughResources && firstFreeSlot != -1)
                    {
                        changeableButtons[i].onClick.AddListener(() => ProductionManager.Instance.StartProduction(resourceID, SelectedBuilding, firstFreeSlot, true));
                        changeableButtons[i].onClick.AddListener(() => SetProductionButtons());
                        changeableButtons[i].onClick.AddListener(() => SetProductionSlots());
                    }
                    else if (!enoughResources && firstFreeSlot != -1)
                    {
                        changeableButtons[i].onClick.AddListener(() => OpenResourceBuyPopUp(resourcesToBuy, remainingRecipePremiumPrice, new UnityAction[] { () => ProductionManager.Instance.StartProduction(resourceID, SelectedBuilding, firstFreeSlot, true), () => SetProductionButtons(), () => SetProductionSlots() }));
                    }
                }
                else if (blocked)
                {
                    // Locked recipes show no stock count and get no listeners, not even the click
                    // sound.
                    changeableTexts[i].text = string.Empty;
                    changeableButtons[i].onClick.RemoveAllListeners();
                }
            }
            else
            {
                productionButtonBases[i].SetActive(false);
                // Unused buttons are marked restricted so their behaviour treats them as locked.
                changeableButtons[i].GetComponent<ProductionButtonBehaviour>().LevelRestricted = true;
                changeableTexts[i].text = string.Empty;
                changeableButtons[i].onClick.RemoveAllListeners();
            }
        }
    }

    public void OpenNoProductionPopUp(int slotToUpgrade)
    {
        if (SelectedBuilding == null || this == null) return;
        OneButtonPopUp noProduction = WindowManager.OpenWindow<OneButtonPopUp>();
        if (noProduction != null) noProduction.SetAsNoProductionSlotPopUp(this, SelectedBuilding, slotToUpgrade);
    }

    private void SetUpgradeSlot(int slotIndex)
    {
        slots[slotIndex].ResourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + SelectedBuilding.BuildingID.ToString());
        slots[slotIndex].MainButton.onClick.AddListener(() => WindowManager.OpenWindow<UpgradePopUp>().SetUpgradeSlotBuyPopUp(this, SelectedBuilding, slotIndex, null));
        slots[slotIndex].MainButton.onClick.AddListener(() => SoundManager.PlayUISound("button_02", 1));
    }

    //sets resource buy pop up for missing resources of the recipe
    public void OpenResourceBuyPopUp(Dictionary<int, int> resourcesNeeded, int premiumPrice, params UnityAction[] methodsAfterValidation)
    {
        WindowManager.OpenWindow<MissingResourcePopUp>().SetResourceBuyPopUp(resourcesNeeded, premiumPrice, methodsAfterValidation);
    }

    GameObject SpawnCorrectSlot(byte slotState)
    {
        // State 3 is the upgrade offer; every other state uses the normal production slot prefab.
        if (slotState == 3) return Instantiate(upgradeSlot, productionSlotParent);
        else return Instantiate(productionSlot, productionSlotParent);
    }

    void SpawnProductionSlots()
    {
        // fill the production slots game objects
        for (int i = 0; i < 4; i++)
        {
            // Each slot's prefab is chosen from its stored state, then the state is drawn onto it.
            GameObject o = SpawnCorrectSlot(SelectedBuilding.ProductionSlots[i]);

            o.transform.SetParent(productionSlotParent);
            slots[i] = o.GetComponent<ProductionSlotParts>();
            SetProductionSlot(SelectedBuilding.ProductionSlots[i], i);
        }
    }

    void DestroyProductionSlots()
    {
        for (int i = 0; i < 4; i++)
        {
            Destroy(slots[i].gameObject);
        }
    }

    public void SetProductionSlots()
    {
        for (int i = 0; i < 4; i++)
        {
            SetProductionSlot(SelectedBuilding.ProductionSlots[i], i);
        }
    }

    int GetBuildingIndex(BaseBuilding building)
    {
        //to stay inside the list
        if (building == null || buildings.Count == 0) return -1;

        int currentIndex = -1;

        //get index
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i] == building)
            {
                currentIndex = i;
                break;
            }
        }

        return currentIndex;
    }

    public void GoToBuilding(int buildingIndex)
    {
        //return if two fingers are on the screen
        if (Input.touchCount >= 2) return;

        //getting transform of the requested building
        Transform camTransform = buildings[buildingIndex].transform.Find("Cam Transform");

        SetWindowToNewBuilding(buildingIndex);

        CameraManager.MoveToPoint(camTransform.position, camTransform.rotation,1);
    }

    void SetPreviousNextBuildingButtons()
    {
        previousButton.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();

        if (currentBuildingIndex == -1) return;

        // With one building of this type or fewer, both building arrows are hidden.
        if (BuildingManager.GetBuildingsOfType(ConfigManager.GetBuilding(SelectedBuilding.BuildingID).BUILDING_TYPE).Count <= 1)
        {
            previousButton.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(false);
            return;
        }

        // From the first building, the back arrow wraps to the last one.
        if (currentBuildingIndex == 0)
        {
            previousButton.onClick.AddListener(() => GoToBuilding(buildings.Count - 1));

        }
        else
        {
            previousButton.onClick.AddListener(() => GoToBuilding(currentBuildingIndex - 1));
        }

        // The next arrow wraps with modulo. With 3 buildings, index 2 goes to 0.
        nextButton.onClick.AddListener(() => GoToBuilding((currentBuildingIndex + 1) % buildings.Count));
    }

    private class productionButtonSpecs
	{
		public Sprite image;
		public int levelRestriction;
		public int productID;
	}
}
