/*
 * Shows the production state of the selected building's first production slot and lets the player
 * fast-forward it, skip time by watching a rewarded ad, or harvest it. Open reads the building
 * from BuildingManager and fills the slot UI. It then builds previous/next buttons that cycle with
 * wrap-around through all buildings of the same type. Switching rebuilds the slot and buttons for
 * the new building and restarts the camera rotation. Slot state 1 wires fast-forward handlers to
 * the progress bar, while state 2 wires harvest handlers that restart production and return the
 * slot to state 1.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GUITreeProductionWindow : GUIBaseWindow
{
    [SerializeField]
    private ProductionSlotParts productionSlot;

    // =====================================================

    [SerializeField]
    private GameObject progressBar;

    [SerializeField]
    private Image resourceImage;

    // =====================================================

    private BaseBuilding selectedBuilding;

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private TextMeshProUGUI remainingCyclesText;

    // =====================================================

    [SerializeField]
    private Button previousButton;

    [SerializeField]
    private Button nextButton;

    /// <summary>
    /// Position of selectedBuilding inside buildings, or -1 when it is not found there.
    /// </summary>
    int currentBuildingIndex;
    /// <summary>
    /// Fetched from the progress bar's children in EnableProduction; ShowFoodProductionTimes writes
    /// the countdown into it.
    /// </summary>
    TextMeshProUGUI progressText;

    /// <summary>
    /// Every building sharing the selected building's type; filled once in Open and not refreshed
    /// when switching buildings.
    /// </summary>
    List<BaseBuilding> buildings;
    /// <summary>
    /// selectedBuilding must be read first because every later step uses it. buildings must be
    /// filled before GetCurrentBuildingIndex, whose result SetPreviousNextBuildingButtons needs.
    /// Only slot 0 is shown.
    /// </summary>
    public override void Open()
    {
        base.Open();
        selectedBuilding = BuildingManager.Instance.selectedProductionBuilding;
        BuildingManager.Instance.EnableDisableBuildingAnimation(selectedBuilding, true);
        SetButtonImage();
        SetProductionSlot(selectedBuilding.ProductionSlots[0], 0);
        SetCycleText();

        buildings = BuildingManager.GetBuildingsOfType(ConfigManager.GetBuilding(selectedBuilding.BuildingID).BUILDING_TYPE);
        currentBuildingIndex = GetCurrentBuildingIndex();
        SetPreviousNextBuildingButtons();
        CameraManager.RotateAround(5f, selectedBuilding.transform.position);
    }

    private void SetCycleText()
    {
        descriptionText.text = TranslationManager.GetTranslation("remaining_cycles");
        remainingCyclesText.text = ProductionManager.Instance.GetRemainingCycles(selectedBuilding.UniqueBuildingID).ToString();
    }

    /// <summary>
    /// Every item produced by this building overwrites the sprite, so the last match in ItemData
    /// wins; with no match the sprite stays unchanged.
    /// </summary>
    private void SetButtonImage()
    {
        for (int i = 0; i < ProductionManager.ItemData.Count; i++)
        {
            if (ProductionManager.ItemData[i].BUILDING_ID == selectedBuilding.BuildingID)
            {
                resourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + ProductionManager.ItemData[i].ID);
            }
        }
    }

    /// <summary>
    /// State 1 means producing and 2 means finished; any other value leaves the slot UI untouched.
    /// </summary>
    public void SetProductionSlot(byte slotState, int slotIndex)
    {
        int resourceID = ProductionManager.Instance.GetProducedResourceInsideBuilding(slotIndex);
        if (slotState == 1)
        {
            EnableProduction(slotIndex, resourceID);
        }
        else if (slotState == 2)
        {
            EnableFinishedState(slotIndex, resourceID);
        }
    }

    public void EnableProduction(int slotIndex, int producedResource)
    {
        productionSlot.sparkles.gameObject.SetActive(false);
        progressBar.SetActive(true);
        progressText = progressBar.GetComponentInChildren<TextMeshProUGUI>();

        productionSlot.ProductionParts.SetActive(true);
        productionSlot.productionInfos.SetActive(false);

        EnableBackgroundImage(slotIndex, (int)ResourceStates.ProducingNotFinished);
        productionSlot.ResourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + producedResource);

        // The old listeners are cleared first, so each button holds exactly one fast-forward
        // handler while the slot is producing.
        productionSlot.MainButton.onClick.RemoveAllListeners();
        productionSlot.ProgressBar.onClick.RemoveAllListeners();
        productionSlot.MainButton.onClick.AddListener(() => FastForwardProductionPopUp(slotIndex));
        productionSlot.ProgressBar.onClick.AddListener(() => FastForwardProductionPopUp(slotIndex));

        // The video skip button is shown only outside the tutorial, with network reachable and an
        // ad ready.
        if (!TutorialManager.tutorialRunning && Application.internetReachability != NetworkReachability.NotReachable && Advertisement.IsReady())   // Video button for skip feature
        {
            productionSlot.VideoButton.gameObject.SetActive(true);
            productionSlot.VideoButton.onClick.RemoveAllListeners();
            // AssignSkipMethod is added before ShowRewardedAd, so the success callback is already
            // set when the ad starts.
            productionSlot.VideoButton.onClick.AddListener(() => AssignSkipMethod(slotIndex));
            productionSlot.VideoButton.onClick.AddListener(() => AdManager.Instance.ShowRewardedAd());
        }
        else
        {
            productionSlot.VideoButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clearing succedMethod first leaves exactly one skip callback, so repeated clicks don't stack
    /// skips. The production is looked up when the ad succeeds, not at click time.
    /// </summary>
    private void AssignSkipMethod(int slotIndex)
    {
        AdManager.Instance.succedMethod = null;
        AdManager.Instance.succedMethod += () => SkipTenMinutesOfProduction(ProductionManager.Instance.GetProductionInsideBuilding(slotIndex));
    }

    /// <summary>
    /// Takes the configured minutes off both the counter and the total time; for example, a value
    /// of 10 removes 600 seconds. A null production changes nothing, and float.Parse throws if the
    /// config value is not numeric.
    /// </summary>
    private void SkipTenMinutesOfProduction(BasicProduction production)
    {
        if (production == null)
        {
            return;
        }
        else if (production != null)
        {
            production.ProductionCounter -= (float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")) * 60d);
            production.ProductionTime -= (float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")) * 60d);
        }
    }

    private void EnableFinishedState(int slotIndex, int producedResource)
    {
        productionSlot.MainButton.onClick.RemoveAllListeners();
        productionSlot.VideoButton.gameObject.SetActive(false);

        progressBar.SetActive(false);
        Animator slotAnimator;
        if ((slotAnimator = productionSlot.GetComponent<Animator>()) != null)
        {
            slotAnimator.SetBool("selected", true);
        }
        
        EnableBackgroundImage(slotIndex, (int)ResourceStates.FinishedProducing);
        productionSlot.ResourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + producedResource);

        // Set the Storage Capacity before harvesting !
        ProductionManager.Instance.CheckStorageFullness(true, ConfigManager.GetItem(producedResource).HARVEST_OUTPUT);

        if (ProductionManager.StorageFull)
        {
            productionSlot.MainButton.onClick.AddListener(() => WindowManager.OpenWindow<StorageFullPopUp>().SetStorageFullPopUp(true));
        }
        else // Only Harvest if Capacities are not full
        {
            // Listeners run in the order added: restart production, reset the slot to producing,
            // add XP, then collect the resources. xpToGain is read now, when the finished state is
            // set up.
            productionSlot.MainButton.onClick.AddListener(() => StartNewProductionInsideBuilding());
            productionSlot.MainButton.onClick.AddListener(() => ResetYourself(slotIndex));
            int xpToGain = ConfigManager.GetItem(producedResource).HARVEST_XP;
            productionSlot.MainButton.onClick.AddListener(() => PlayerManager.AddExperience(xpToGain));
            productionSlot.MainButton.onClick.AddListener(() => ProductionManager.Instance.GetResourcesInsideBuilding(selectedBuilding.UniqueBuildingID, slotIndex));
        }

        productionSlot.productionInfos.SetActive(false);
        productionSlot.sparkles.gameObject.SetActive(true);
        productionSlot.sparkles.Play();
    }

    /// <summary>
    /// Always reads slot 0. With 3 remaining cycles, production restarts with 2; with 1 cycle, 1 -
    /// 1 = 0 and nothing restarts.
    /// </summary>
    private void StartNewProductionInsideBuilding()
    {
        int cycles = ProductionManager.Instance.GetRemainingCycles(selectedBuilding.UniqueBuildingID);
        int producedResourceID = ProductionManager.Instance.GetProducedResourceInsideBuilding(0);
        if (cycles - 1 > 0)
            ProductionManager.Instance.StartProduction(producedResourceID, selectedBuilding, 0, true, cycles - 1);
    }

    /// <summary>
    /// The building's slot data is set to 1 before the UI is redrawn, so data and display agree.
    /// Then the selected animation and the sparkles are turned off.
    /// </summary>
    private void ResetYourself(int slotIndex)
    {
        selectedBuilding.ProductionSlots[slotIndex] = 1;
        SetProductionSlot(1, slotIndex);
        SetCycleText();

        Animator slotAnimator;
        if ((slotAnimator = productionSlot.GetComponent<Animator>()) != null)
        {
            slotAnimator.SetBool("selected", false);
        }
        productionSlot.sparkles.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing while the bar is hidden. For example, 3725 seconds shows 01:02:05, while 125
    /// seconds drops the hours and shows 02:05.
    /// </summary>
    public void ShowFoodProductionTimes(BasicProduction production)
    {
        if (progressBar.activeInHierarchy)
        {
            TimeSpan t = TimeSpan.FromSeconds(production.ProductionCounter);
            if (t.Hours > 0)
                progressText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
            else
                progressText.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
        }
    }

    /// <summary>
    /// Exactly one background, the one at index productionStage, stays active. BackgroundImages
    /// needs at least BackgroundImagesAmount entries.
    /// </summary>
    private void EnableBackgroundImage(int slotIndex, int productionStage)
    {
        for (int i = 0; i < (int)ResourceStates.BackgroundImagesAmount; i++)
        {
            if (i != productionStage)
                productionSlot.BackgroundImages[i].SetActive(false);
            else
                productionSlot.BackgroundImages[i].SetActive(true);
        }
    }

    private void FastForwardProductionPopUp(int slotIndex)
    {
        BasicProduction prod = ProductionManager.Instance.GetProductionInsideBuilding(slotIndex);
        int price = ProductionManager.Instance.CalculateFastForwardPrice(prod);
        // The same computed price is passed for both price arguments.
        WindowManager.OpenWindow<PremiumPayPopUp>().SetFastForwardPopUp(prod.ProducedResource, price, prod, price);
    }

    #region Next/Previous button handling

    /// <summary>
    /// Returns -1 for a null selection, an empty list, or a building that is not in the list;
    /// otherwise the index of the first match.
    /// </summary>
    private int GetCurrentBuildingIndex()
    {
        if (selectedBuilding == null || buildings.Count == 0)
        {
            return -1;
        }

        int index = -1;
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i] == selectedBuilding)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Listeners are cleared before the -1 return, so a building that isn't found leaves both
    /// buttons inert. The index lambdas read currentBuildingIndex at click time, but the camera
    /// transforms are looked up now.
    /// </summary>
    private void SetPreviousNextBuildingButtons()
    {
        previousButton.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();
        if (currentBuildingIndex == -1)
        {
            return;
        }

        // The count is queried again from BuildingManager rather than taken from buildings; one or
        // fewer buildings hides both buttons.
        if (BuildingManager.GetBuildingsOfType(ConfigManager.GetBuilding(selectedBuilding.BuildingID).BUILDING_TYPE).Count <= 1)
        {
            previousButton.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(false);
            return;
        }

        // With 3 buildings at index 0, previous goes to index 2 and next to (0 + 1) % 3 = 1; at
        // index 2, next wraps to 3 % 3 = 0.
        if (currentBuildingIndex == 0)
        {
            previousButton.onClick.AddListener(() => SetWindowToNewBuilding(buildings.Count - 1));
            Transform camTransform = buildings[buildings.Count - 1].transform.Find("Cam Transform");
            previousButton.onClick.AddListener(() => MoveCameraToPoint(camTransform));
        }
        else
        {
            previousButton.onClick.AddListener(() => SetWindowToNewBuilding(currentBuildingIndex - 1));
            Transform camTransform = buildings[currentBuildingIndex - 1].transform.Find("Cam Transform");
            previousButton.onClick.AddListener(() => MoveCameraToPoint(camTransform));
        }

        nextButton.onClick.AddListener(() => SetWindowToNewBuilding((currentBuildingIndex + 1) % buildings.Count));
        Transform nextCamTransform = buildings[(currentBuildingIndex + 1) % buildings.Count].transform.Find("Cam Transform");
        nextButton.onClick.AddListener(() => MoveCameraToPoint(nextCamTransform));
    }

    /// <summary>
    /// Both this and SetWindowToNewBuilding are bound to the same click, and they share the same
    /// two-finger check, so either both run or neither does.
    /// </summary>
    private void MoveCameraToPoint(Transform transform)
    {
        // this is used for moving from one building to the next/previous -> check for multi touch input while changing so the camera
        // keeps locked on to its original set orientation
        if (Input.touchCount >= 2)
        {
            return;
        }
        CameraManager.MoveToPoint(transform.position, transform.rotation, 1f, true, 28.9f);
    }

    private void SetWindowToNewBuilding(int index)
    {
        // this is used for setting a new index for the next window state -> check for multi touch input while changing so the camera
        // keeps locked on to its original set orientation
        if (Input.touchCount >= 2)
        {
            return;
        }
        // The old building gets a small collider and the new one a large one.
        BuildingManager.Instance.EnableDisableBuildingAnimation(selectedBuilding, false);
        BuildingManager.Instance.SetBoxColliderSize(selectedBuilding, 0.1f);
        selectedBuilding = buildings[index];
        BuildingManager.Instance.SetBoxColliderSize(selectedBuilding, 10f);
        BuildingManager.Instance.selectedProductionBuilding = selectedBuilding;
        SetCycleText();
        // Recomputed before the buttons are rebuilt, because their targets depend on it.
        currentBuildingIndex = GetCurrentBuildingIndex();
        SetProductionSlot(selectedBuilding.ProductionSlots[0], 0);
        SetPreviousNextBuildingButtons();
        BuildingManager.Instance.EnableDisableBuildingAnimation(selectedBuilding, true);
        CameraManager.StopRotating();
        // CancelInvoke drops any pending rotation, so quick repeated switches schedule only one.
        // The rotation restarts 0.1 seconds after StopRotating.
        CancelInvoke();
        Invoke("InvokeNewRotation", 0.1f);
    }

    private void InvokeNewRotation()
    {
        CameraManager.RotateAround(5f, selectedBuilding.transform.position);
    }

    #endregion

    public override void OnClickClose()
    {
        // makes sure you cant exit the window in multi-touch input
        if (Input.touchCount >= 2)
        {
            return;
        }
        base.OnClickClose();
        // Shrinks the collider and stops the animation of whichever building is selected at close
        // time, then returns the camera to its stored position.
        BuildingManager.Instance.SetBoxColliderSize(selectedBuilding, 0.1f);
        BuildingManager.Instance.EnableDisableBuildingAnimation(selectedBuilding, false);
        CameraManager.MoveToStoredPosition(1);
    }
}
