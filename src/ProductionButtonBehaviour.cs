/*
 * Runs a press-and-drag production button: pressing reads the recipe for ProducedResourceID, works
 * out which ingredients are short and what premium covers them, shows the ingredients in an arc,
 * and makes Update spawn an icon that follows the pointer. Releasing clears the arc and decides
 * from where the pointer was let go whether to target a building in the world or a slot in the UI,
 * then hands off to field spawning for food buildings or to plain production otherwise. Each
 * target path starts production directly, opens a buy popup, jumps to another building or shows a
 * no-slot popup. OnPointerUp relies on the fields OnPointerDown filled, so a press must come
 * before its release.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class ProductionButtonBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{

    /// <summary>
    /// Resource ID used for the recipe lookup, the drag icon's sprite path and every
    /// StartProduction call.
    /// </summary>
    public int ProducedResourceID;
    /// <summary>
    /// Set on press so Update spawns the drag icon on one frame only, then cleared.
    /// </summary>
    private bool onlyOnce;
    /// <summary>
    /// While true, Update keeps the drag icon under the pointer; once false, Update destroys it.
    /// </summary>
    private bool pressed;

    [SerializeField]
    private GameObject infoTextPrefab;
    /// <summary>
    /// False after a press when any ingredient's availability value is negative.
    /// </summary>
    private bool enoughResources;
    private bool enoughPremium;
    /// <summary>
    /// Sum of premium prices for all short ingredients; it is cast to int for the buy popup, so
    /// 12.7 arrives as 12.
    /// </summary>
    private float premiumToSpend;
    private Dictionary<int, int> recipeResourcesNeeded;
    /// <summary>
    /// Keyed by resource ID, as returned by CheckResourceAvailability; a negative value marks a
    /// shortfall of that size.
    /// </summary>
    private Dictionary<int, int> resourcesAvailable;
    /// <summary>
    /// When true, a press sets no state and spawns no drag icon.
    /// </summary>
    public bool LevelRestricted;

    [SerializeField]
    private Sprite notEnoughResourceOverlay;
    private Sprite[] resourceNeededSprites;

    [SerializeField]
    private GameObject resourceAvailable, resourceNotAvailable;

    /// <summary>
    /// Ingredient icons and their count texts from ShowResourcesUsed, kept so DestroyHoverIcons can
    /// remove them on release.
    /// </summary>
    private List<GameObject> hoveringResources = new List<GameObject>();

    /// <summary>
    /// The drag icon; OnPointerUp and all three target methods do nothing while it is null.
    /// </summary>
    [SerializeField]
    private GameObject underPointerResource;

    private float timePressStarted;
    /// <summary>
    /// Window whose freeSlots, anotherFreeProduction and goToIndex decide which branch a release
    /// takes.
    /// </summary>
    private GUIProductionWindow parentWindow;

    // Use this for initialization
    void Awake()
    {
        // GetComponentInParent checks this object first, then its ancestors.
        parentWindow = GetComponentInParent<GUIProductionWindow>();
    }

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!this.LevelRestricted)
		{
			// Reset before the loop so one negative entry is enough to flip it, and so a previous
			// press leaves nothing behind.
			this.enoughResources = true;
			// Reset, or prices would add up across presses.
			this.premiumToSpend = 0f;
			this.timePressStarted = Time.time;
			// Both flags together make the next Update create the drag icon.
			this.onlyOnce = true;
			this.pressed = true;
			this.recipeResourcesNeeded = ProductionManager.Instance.ResourcesNeeded(this.ProducedResourceID);
			this.resourcesAvailable = ProductionManager.Instance.CheckResourceAvailability(this.recipeResourcesNeeded);
            foreach (KeyValuePair<int, int> keyValuePair in this.resourcesAvailable)
            {
                // Example: availability {3: 2, 5: -4} leaves resource 3 alone, sets
                // enoughResources false and adds the price of resource 5 for -4.
                if (keyValuePair.Value < 0)
                {
                    this.enoughResources = false;
                    this.premiumToSpend += ProductionManager.Instance.GetResourcePremiumPrice(keyValuePair.Key, keyValuePair.Value);
                }
            }
            // A premium exactly equal to the cost counts as enough.
            if (this.premiumToSpend > PlayerManager.Premium)
            {
                this.enoughPremium = false;
            }
            else
            {
                this.enoughPremium = true;
            }

            this.ShowResourcesUsed();
            if (WindowManager.GetActiveWindow<GUIProductionWindow>() != null)
            {
                WindowManager.GetActiveWindow<GUIProductionWindow>().ShowProductionInfos(ProducedResourceID);
            }
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (BuildingManager.Instance.selectedProductionBuilding != null && WindowManager.IsWindowOpen<GUIProductionWindow>() && underPointerResource != null)
		{

			this.DestroyHoverIcons();
			// Takes the first touch's finger ID to ask the event system whether the release is
			// over UI.
			int fingerId = Input.touches[0].fingerId;
			bool releasedOverUI = EventSystem.current.IsPointerOverGameObject(fingerId);
			// A release over the world, or any release while the tutorial runs, takes the
			// world-raycast path (slotTrigger false); a release over UI outside the tutorial takes
			// the UI-slot path (slotTrigger true).
			if (!releasedOverUI || TutorialManager.tutorialRunning)
			{
				// Buildings in the Food shop category get a field planted; other buildings just
				// start production.
				if (BuildingManager.Instance.selectedProductionBuilding.ShopCategory == (int)shopCategory.Food)
				{
					this.SpawnFarmInFreeField(eventData, false);
				}
				else
				{
					this.InitiateProductionFromResource(eventData, false);
				}
			}
			else
			{
				if (!TutorialManager.tutorialRunning)
				{
					if (BuildingManager.Instance.selectedProductionBuilding.ShopCategory == (int)shopCategory.Food)
					{
						this.SpawnFarmInFreeField(eventData, true);
					}
					else
					{
						this.InitiateProductionFromResource(eventData, true);
					}
				}
			}
			// Cleared only after the target method has run, since those methods return early once
			// underPointerResource is gone.
			pressed = false;
			onlyOnce = false;
			// Destroyed at once rather than at frame end, with asset destruction allowed.
			DestroyImmediate(underPointerResource, true);
            WindowManager.GetActiveWindow<GUIProductionWindow>().HideProductionInfos();
        }
	}

    void DestroyHoverIcons()
    {
        // Destroy is deferred to the end of the frame; clearing the list drops the references
        // straight away.
        for (int i = 0; i < hoveringResources.Count; i++)
        {
            Destroy(hoveringResources[i]);
        }

        hoveringResources.Clear();
    }


    private void InitiateProductionFromResource(PointerEventData eventData, bool slotTrigger = false)
    {
        // Fills results with the UI elements under the release point; only the slotTrigger branch
        // reads them.
        GraphicRaycaster graphicsRaycaster = GetComponentInParent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        graphicsRaycaster.Raycast(eventData, results);

        if (underPointerResource == null)
            return;

        Ray mouseRay = CameraManager.GameCamera.ScreenPointToRay(Input.mousePosition);
        // The slot is chosen before any hit test and captured by the buy popup's action below.
        int slotToProduce = BuildingManager.Instance.GetFirstFreeSlot();

        // Every collider on the building layer within 10000 units along the camera ray, not only
        // the nearest.
        RaycastHit[] mouseHits = Physics.RaycastAll(mouseRay, 10000, BuildingManager.Instance.BuildingLayer);
        // World hits are used only for a world release; a UI release goes to the results scan
        // instead.
        if (mouseHits.Length != 0 && !slotTrigger)
        {
            for (int i = 0; i < mouseHits.Length; i++)
            {
                // The branch runs once for each hit carrying this tag.
                if (mouseHits[i].collider.tag == "FoodProduction")
                {
                    // With a free slot, production starts or the buy popup opens; with none, the
                    // player is sent to goToIndex when another building can produce, or else shown
                    // the no-slot popup.
                    if (parentWindow.freeSlots)
                    {
                        if (enoughResources)
                        {
                            ProductionManager.Instance.StartProduction(ProducedResourceID,
                                BuildingManager.Instance.selectedProductionBuilding, slotToProduce, true);

                            parentWindow.SetProductionButtons();
                        }
                        else if (!enoughResources)
                        {
                            // Production is handed to the popup as an action together with a
                            // button refresh, so nothing starts unless the popup invokes them.
                            parentWindow.OpenResourceBuyPopUp(resourcesAvailable, (int) premiumToSpend, new UnityAction(()=> { ProductionManager.Instance.StartProduction(ProducedResourceID,
                                BuildingManager.Instance.selectedProductionBuilding, slotToProduce, true); }),
                                new UnityAction(WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionButtons));
                        }
                    }
                    else if (!parentWindow.freeSlots && parentWindow.anotherFreeProduction)
                    {
                        parentWindow.GoToBuilding(parentWindow.goToIndex);
                    }
                    else if (!parentWindow.freeSlots && !parentWindow.anotherFreeProduction)
                    {
                        WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsNoProductionSlotPopUp(parentWindow, parentWindow.SelectedBuilding, parentWindow.SlotToUpgrade);
                    }
                }
            }
        }
        else if (results.Count >= 0 && slotTrigger)
        {
            for (int i = 0; i < results.Count; i++)
            {
                // UI elements named Info or Idle count as slot targets.
                if (results[i].gameObject.name == "Info" || results[i].gameObject.name == "Idle")
                {
                    if (parentWindow.freeSlots)
                    {
                        if (enoughResources)
                        {
                            ProductionManager.Instance.StartProduction(ProducedResourceID,
                                BuildingManager.Instance.selectedProductionBuilding, slotToProduce, true);

                            parentWindow.SetProductionButtons();
                        }
                        else if (!enoughResources)
                        {
                            parentWindow.OpenResourceBuyPopUp(resourcesAvailable, (int)premiumToSpend, new UnityAction(() => { ProductionManager.Instance.StartProduction(ProducedResourceID,
                                BuildingManager.Instance.selectedProductionBuilding, slotToProduce, true); }),
                                new UnityAction(WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionButtons));
                        }
                    }
                    else if (!parentWindow.freeSlots && parentWindow.anotherFreeProduction)
                    {
                        parentWindow.GoToBuilding(parentWindow.goToIndex);
                    }
                    else if (!parentWindow.freeSlots && !parentWindow.anotherFreeProduction)
                    {
                        WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsNoProductionSlotPopUp(parentWindow, parentWindow.SelectedBuilding, parentWindow.SlotToUpgrade);
                    }
                }
            }
        } 

    }

    private void ShowResourcesUsed()
    {
        // When the selected building's ID is 22, no ingredient arc is shown.
        if (BuildingManager.Instance.selectedProductionBuilding.BuildingID == 22)
        {
            return;
        }

        GameObject hoverResource;

        // Centres the arc on 90 degrees, straight up: with 3 ingredients it starts at 130, so
        // icons sit at 130, 90 and 50 degrees.
        int startingPosition = (recipeResourcesNeeded.Count-1) * 20 + 90;
        int i = 0;

        foreach (KeyValuePair<int, int> resourceNeed in recipeResourcesNeeded)
        {
            // Picks the available or not-available prefab by comparing the stored amount with the
            // amount the recipe needs.
            if (ProductionManager.Instance.GetStorageAmount(resourceNeed.Key, true) >= resourceNeed.Value)
            {
                hoverResource = Instantiate(resourceAvailable, this.transform);
            }
            else
            {
                hoverResource = Instantiate(resourceNotAvailable, this.transform);
            }

            // The second Image the search returns gets the ingredient icon, so both prefabs need
            // at least two Image components.
            hoverResource.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + resourceNeed.Key);
            hoverResource.transform.SetAsLastSibling();
            hoverResource.transform.localScale = Vector3.one;
            hoveringResources.Add(hoverResource);

            // Unit vector at startingPosition minus 40 degrees per ingredient already placed.
            Vector3 arcDirection = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (-i * 40 + startingPosition)), Mathf.Sin(Mathf.Deg2Rad * (-i * 40 + startingPosition)), 0);
            // Icons sit Screen.height/12 from the button; on a 1200-pixel screen that is 100
            // pixels.
            hoverResource.transform.position = this.transform.position + arcDirection * Screen.height / 12;

            GameObject text = Instantiate(infoTextPrefab, this.transform);
            text.transform.localScale = Vector3.one;
            // Shows stored amount over the amount listed in the crafting recipe, e.g. "3/5".
            text.GetComponent<TextMeshProUGUI>().text = ProductionManager.Instance.GetStorageAmount(resourceNeed.Key, true) + "/" + ConfigManager.GetCraftingRecipe(ProducedResourceID).INGREDIENTS[resourceNeed.Key];
            // Same direction, but Screen.height/8.5 away, so each count lies just outside its
            // icon.
            text.transform.position = this.transform.position + arcDirection * Screen.height / 8.5f;
            hoveringResources.Add(text);
            // Moved under the button's parent with its world position kept and drawn last; it
            // stays in hoveringResources so the release still removes it.
            text.transform.SetParent(this.transform.parent, true);
            text.transform.SetAsLastSibling();

            i++;
        }
    }


    /// <summary>
    /// Variant that plants into the exact empty field the pointer was released on, using the hit's
    /// sibling index as the field index.
    /// </summary>
    private void SpawnFarmFromResource(PointerEventData eventData)
    {
        GraphicRaycaster graphicsRaycaster = GetComponentInParent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        graphicsRaycaster.Raycast(eventData, results);

        if (underPointerResource == null)
            return;

        Ray mouseRay = CameraManager.GameCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] mouseHits = Physics.RaycastAll(mouseRay, 10000, BuildingManager.Instance.BuildingLayer);
        if (mouseHits.Length != 0)
        {

            for (var i = 0; i < mouseHits.Length; i++)
            {
                // Only colliders named blank_field are treated as empty fields.
                if (mouseHits[i].collider.name == "blank_field")
                {
                    if (parentWindow.freeSlots)
                    {
                        if (enoughResources)
                        {
                            BuildingManager.Instance.SpawnFieldFromDrag(mouseHits[i].collider.GetComponentInParent<BaseBuilding>(),
                                                        mouseHits[i].transform.GetSiblingIndex(), ProducedResourceID);

                            ProductionManager.Instance.StartProduction(ProducedResourceID,
                                BuildingManager.Instance.selectedProductionBuilding, mouseHits[i].transform.GetSiblingIndex(), true);

                            parentWindow.SetProductionButtons();
                        }
                        else if (!enoughResources)
                        {
                            // Copied into a local so the lambdas capture this hit rather than the
                            // loop variable.
                            RaycastHit hit = mouseHits[i];
                            // Spawning, production and the button refresh are passed as three
                            // separate actions for the popup to run.
                            parentWindow.OpenResourceBuyPopUp(resourcesAvailable, (int) premiumToSpend,new UnityAction(()=> {BuildingManager.Instance.SpawnFieldFromDrag(hit.collider.GetComponentInParent<BaseBuilding>(), hit.transform.GetSiblingIndex(),ProducedResourceID);}),
                                new UnityAction(()=> {ProductionManager.Instance.StartProduction(ProducedResourceID, BuildingManager.Instance.selectedProductionBuilding, hit.transform.GetSiblingIndex(), true);}),
                                new UnityAction(()=> {WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionButtons();}));
                        }

                    }
                    else if(!parentWindow.freeSlots && parentWindow.anotherFreeProduction)
                    {
                        parentWindow.GoToBuilding(parentWindow.goToIndex);
                    }
                    else if (!parentWindow.freeSlots && !parentWindow.anotherFreeProduction)
                    {
                        WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsNoProductionSlotPopUp(parentWindow, parentWindow.SelectedBuilding, parentWindow.SlotToUpgrade);
                    }
                    
                }
            }

        }
        else if (results.Count >= 0)

        {

            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].gameObject.name == "Info")
                {
                    if (BuildingManager.Instance.selectedProductionBuilding != null)
                    {
                       
                        // Maps the Info element's position among its siblings to a field index;
                        // with 6 siblings, sibling index 4 gives 3 - (4 - 4) = 3 and index 1 gives
                        // 0.
                        int fieldIndex = 3 - ((results[i].gameObject.transform.parent.childCount - 2) - results[i].gameObject.transform.GetSiblingIndex());

                        BaseBuilding building = BuildingManager.Instance.selectedProductionBuilding;

                        Debug.Log(fieldIndex);
                        // Only a field whose ID is -1 gets planted.
                        if (building.FieldIDs[fieldIndex] == -1)
                        {
                            if (parentWindow.freeSlots)
                            {
                                if (enoughResources)
                                {
                                    BuildingManager.Instance.SpawnFieldFromDrag(building, fieldIndex,
                                                           ProducedResourceID);

                                    ProductionManager.Instance.StartProduction(ProducedResourceID, building, fieldIndex, true);

                                    parentWindow.SetProductionButtons();
                                }
                                else if (!enoughResources)
                                {
                                    parentWindow.OpenResourceBuyPopUp(resourcesAvailable, (int)premiumToSpend, new UnityAction(() => { BuildingManager.Instance.SpawnFieldFromDrag(building, fieldIndex, ProducedResourceID); }),
                                        new UnityAction(() => { ProductionManager.Instance.StartProduction(ProducedResourceID, building, fieldIndex, true); }),
                                        new UnityAction(() => { WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionButtons(); }));
                                }
                            }
                            else if (!parentWindow.freeSlots && parentWindow.anotherFreeProduction)
                            {
                                parentWindow.GoToBuilding(parentWindow.goToIndex);
                            }
                            else if (!parentWindow.freeSlots && !parentWindow.anotherFreeProduction)
                            {
                                WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true).SetAsNoProductionSlotPopUp(parentWindow, parentWindow.SelectedBuilding, parentWindow.SlotToUpgrade);
                            }
                        }
                        
                    }
                }
            }
        }
    }

    /// <summary>
    /// Food-building target: a world release onto any empty field, or a UI release on a slot
    /// element, plants in the next free field rather than the one hit.
    /// </summary>
    public void SpawnFarmInFreeField(PointerEventData eventData, bool slotTrigger = false)
    {
        GraphicRaycaster graphicsRaycaster = GetComponentInParent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        graphicsRaycaster.Raycast(eventData, results);

        if (underPointerResource == null)
            return;

        Ray mouseRay = CameraManager.GameCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] mouseHits = Physics.RaycastAll(mouseRay, 10000, BuildingManager.Instance.BuildingLayer);
        if (mouseHits.Length != 0 && !slotTrigger)
        {

            for (var i = 0; i < mouseHits.Length; i++)
            {
                // Any blank field hit is enough; the break below keeps it to a single planting.
                if (mouseHits[i].collider.name == "blank_field")
                {
                    // The index is read before SpawnFieldInNextFreeField runs, and it is the index
                    // StartProduction receives.
                    int freeFieldIndex = BuildingManager.Instance.FindFreeField(BuildingManager.Instance.selectedProductionBuilding);

                    if (parentWindow.freeSlots)
                    {
                        if (enoughResources)
                        {
                            BuildingManager.Instance.SpawnFieldInNextFreeField(BuildingManager.Instance.selectedProductionBuilding ,ProducedResourceID);
                            ProductionManager.Instance.StartProduction(ProducedResourceID,               
                            BuildingManager.Instance.selectedProductionBuilding, freeFieldIndex, true);

                            parentWindow.SetProductionButtons();
                        }
                        else if (!enoughResources)
                        {
                            WindowManager.GetActiveWindow<GUIProductionWindow>().OpenResourceBuyPopUp(resourcesAvailable, (int)premiumToSpend, new UnityAction(() => { BuildingManager.Instance.SpawnFieldInNextFreeField(BuildingManager.Instance.selectedProductionBuilding, ProducedResourceID); }),
                                new UnityAction(() => { ProductionManager.Instance.StartProduction(ProducedResourceID, BuildingManager.Instance.selectedProductionBuilding, freeFieldIndex, true); }),
                                new UnityAction(WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionButtons));
                        }

                    }
                    else if (!parentWindow.freeSlots && parentWindow.anotherFreeProduction)
                    {
                        parentWindow.GoToBuilding(parentWindow.goToIndex);
                    }
                    else if (!parentWindow.freeSlots && !parentWindow.anotherFreeProduction)
                    {
                        // This path uses the window's own no-production popup instead of
                        // OneButtonPopUp.
                        parentWindow.OpenNoProductionPopUp(parentWindow.SlotToUpgrade);
                    }
                    break;
                }
            }

        }
        else if (results.Count >= 0 && slotTrigger)
        {

            for (int i = 0; i < results.Count; i++)
            {
                // Info, Idle and FieldButton all count as slot targets here; with no break, each
                // matching element runs the branch.
                if (results[i].gameObject.name == "Info" || results[i].gameObject.name == "Idle" || results[i].gameObject.name == "FieldButton")
                {
                    if (BuildingManager.Instance.selectedProductionBuilding != null)
                    {
                        int freeFieldIndex = BuildingManager.Instance.FindFreeField(BuildingManager.Instance.selectedProductionBuilding);

                        if (parentWindow.freeSlots)
                        {
                            if (enoughResources)
                            {
                                BuildingManager.Instance.SpawnFieldInNextFreeField(BuildingManager.Instance.selectedProductionBuilding, ProducedResourceID);
                                ProductionManager.Instance.StartProduction(ProducedResourceID,
                                BuildingManager.Instance.selectedProductionBuilding, freeFieldIndex, true);

                                parentWindow.SetProductionButtons();
                            }
                            else if (!enoughResources)
                            {
                                WindowManager.GetActiveWindow<GUIProductionWindow>().OpenResourceBuyPopUp(resourcesAvailable, (int)premiumToSpend, new UnityAction(() => { BuildingManager.Instance.SpawnFieldInNextFreeField(BuildingManager.Instance.selectedProductionBuilding, ProducedResourceID); }),
                                    new UnityAction(() => { ProductionManager.Instance.StartProduction(ProducedResourceID, BuildingManager.Instance.selectedProductionBuilding, freeFieldIndex, true); }),
                                    new UnityAction(WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionButtons));
                            }

                        }
                        else if (!parentWindow.freeSlots && parentWindow.anotherFreeProduction)
                        {
                            parentWindow.GoToBuilding(parentWindow.goToIndex);
                        }
                        else if (!parentWindow.freeSlots && !parentWindow.anotherFreeProduction)
                        {
                          var thisPopUp=  WindowManager.OpenWindow<OneButtonPopUp>(true, false, true, false, false, true);
                            // OpenWindow may return null, in which case the popup is not filled
                            // in.
                            if (thisPopUp!=null)
                            {
                                thisPopUp.SetAsNoProductionSlotPopUp(parentWindow, parentWindow.SelectedBuilding, parentWindow.SlotToUpgrade);

                            }
                            
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns the cursor objekts, which moves the ressource picture where the cursor goes
    /// </summary>
    void SpawnResource()
    {
        // Parented to the button's grandparent and moved to last sibling so it draws above the
        // window's contents.
        underPointerResource = new GameObject();
        underPointerResource.AddComponent<Image>().sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + ProducedResourceID);
        // Not a raycast target, so the icon under the pointer does not register as the UI hit when
        // the pointer is released.
        underPointerResource.GetComponent<Image>().raycastTarget = false;
        underPointerResource.transform.parent = this.transform.parent.parent;
        underPointerResource.transform.SetAsLastSibling();
    }

    void Update()
    {
        // Update drives the drag icon; OnPointerDown and OnPointerUp only set the flags.
        if (pressed)
        {
            if (onlyOnce)
            {
                this.SpawnResource();
                onlyOnce = false;
            }

            if (underPointerResource != null)
            {
                // Uses screen pixels directly as the position, which lines up with a screen-space
                // overlay canvas.
                underPointerResource.transform.position = Input.mousePosition;
            }

        }
        else
        {
            if (underPointerResource != null)
            {
                Destroy(underPointerResource);
            }
        }
    }
}
