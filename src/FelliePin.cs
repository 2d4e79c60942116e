/*
 * Drives a world-space pin for a Fellie's production cycle, showing one of four containers:
 * requesting items, starting, running or finished production. FixedUpdate polls UpdatePin, which
 * maps the Fellie's production state to a pin state and refreshes sprites, counts and the timer.
 * SetNewState then starts a coroutine that fades the old container out and the new one in. While
 * that coroutine runs, UpdatePin does nothing and currentState keeps its old value until the fade
 * ends. The click handlers hand work to FellieManager or open popups, then refresh the pin, and
 * Initialize must supply the Fellie before polling starts.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class FelliePin : Pin
{
    public enum PinState
    {
        RequestItems,
        StartProduction,
        RunningProduction,
        FinishedProduction,
        None
    }

    public CanvasGroup containerRequestItems;
    [SerializeField]
    ParticleSystem particles;

    #region Containers
    [SerializeField]
    Image requestedItemImage;

    [SerializeField]
    Image startProductionItemImage;

    [SerializeField]
    Image producedItemImage;

    [SerializeField]
    Image collectItemImage;

    [SerializeField]
    TMPro.TextMeshProUGUI requestedItemCount;

    [SerializeField]
    TMPro.TextMeshProUGUI textTimer;
    
    [SerializeField]
    CanvasGroup containerStartProduction;

    [SerializeField]
    CanvasGroup containerRunningProduction;

    [SerializeField]
    CanvasGroup containerFinishedProduction;

    [SerializeField]
    Button videoButton;
    #endregion

    /// <summary>
    /// Pin state whose container is fully shown; it is updated only at the end of StateAnimation.
    /// </summary>
    private PinState currentState = PinState.None;
    public PinState CurrentState { get { return currentState; } }

    /// <summary>
    /// Target of the running fade, or None when no fade runs; it lets SetNewState ignore repeated
    /// requests for the same target.
    /// </summary>
    private PinState currentAnimationCoroutineState = PinState.None;
    /// <summary>
    /// True while StateAnimation runs; UpdatePin returns early during that time.
    /// </summary>
    private bool stateAnimationCoroutine;

    private Fellie fellie;

    private bool initialized;
    /// <summary>
    /// Becomes true after the first transition finishes, which turns on the three second delay
    /// before the running-production container is shown.
    /// </summary>
    private bool firstLoaded;

    /// <summary>
    /// Starts at one, so the first poll comes about a second after Initialize; later polls run
    /// every 0.1 seconds.
    /// </summary>
    private float updateTimer = 1;
    public override void Awake()
    {
        base.Awake();
        IgnoreGlobalShowHide = true;

        // All containers start hidden and transparent so the first transition fades in from
        // nothing.
        containerFinishedProduction.gameObject.SetActive(false);
        containerRequestItems.gameObject.SetActive(false);
        containerStartProduction.gameObject.SetActive(false);
        containerRunningProduction.gameObject.SetActive(false);

        containerFinishedProduction.alpha = 0;
        containerRequestItems.alpha = 0;
        containerRunningProduction.alpha = 0;
        containerStartProduction.alpha = 0;
    }

    public void Initialize(Fellie connectedFellie)
    {
        this.fellie = connectedFellie;

        initialized = true;
    }
    #region OnClickMethods   
    public void OnClickButtonRequestItem()
    {
        // Takes the smaller of the stored amount and the requested count. For example, 3 stored
        // against a request of 5 gives 3 and opens the purchase popup, while 8 stored gives 5 and
        // starts production directly.
        int resourcesAvailable = ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, true) <= fellie.Data.RequestedItemCount ? ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, true) : fellie.Data.RequestedItemCount;

        if (resourcesAvailable < fellie.Data.RequestedItemCount)
        {
            System.Collections.Generic.Dictionary<int, int> required = new System.Collections.Generic.Dictionary<int, int>();
            // For a harvest item already in storage, one more than the requested count is asked
            // for.
            if(ConfigManager.GetItem(fellie.Data.RequestedItemID).PRODUCTION_TYPE == "harvest" && ProductionManager.Storage.ContainsKey(fellie.Data.RequestedItemID) && ProductionManager.Storage[fellie.Data.RequestedItemID] > 0)
            {
                required.Add(fellie.Data.RequestedItemID, fellie.Data.RequestedItemCount + 1);
            }
            else
            {
                required.Add(fellie.Data.RequestedItemID, fellie.Data.RequestedItemCount);
            }

            System.Collections.Generic.Dictionary<int, int> missingResources =
                ProductionManager.Instance.CheckResourceAvailability(required);

            // The missing amounts are priced in premium currency and shown in a
            // MissingResourcePopUp.
            int premiumPrice = ProductionManager.Instance.GetRemainingRecipeResourcesPremiumPrice(missingResources);

            MissingResourcePopUp popUp =
                WindowManager.OpenWindow<MissingResourcePopUp>(true, false, true, false, false, true);

            // After payment the popup closes, FellieManager fills storage and starts production,
            // and the request container stops taking clicks; the final true is passed as
            // foodOrFellie.
            popUp.SetResourceBuyPopUp(missingResources,premiumPrice , new UnityEngine.Events.UnityAction[]
            {
                () =>
                {
                    popUp.OnClickClose();
                },
                () =>
                {
                    FellieManager.FellieFillStorageAndStartProduction(fellie);
                },
                SetContainerRequestItemsNonInteractable
            },true);
        }
        else
        {
            FellieManager.FellieStartProduction(fellie);
            SetContainerRequestItemsNonInteractable();
        }
        // Refreshes the pin at once instead of waiting for the next poll.
        UpdatePin();
    }

    private void SetContainerRequestItemsNonInteractable()
    {
        containerRequestItems.interactable = false;
    }

    public void OnClickButtonSkipProduction()
    {
        WindowManager.OpenWindow<GUIFelliePremiumPopup>(true, false, true, false, false, true).
            Initialize(fellie, GUIFelliePremiumPopup.FelliePremiumPopupAction.SkipTime);
    }

    public void OnClickButtonCollectProduction()
    {
        FellieManager.FellieCollectProduction(fellie);
        // Makes the request container clickable again for the next cycle, while the finished
        // container stops taking clicks.
        containerRequestItems.interactable = true;
        containerFinishedProduction.interactable = false;
        UpdatePin();
    }
    #endregion
    #region PinMethods
    private void UpdatePin()
    {
        // Skipped before Initialize and while a fade runs, since currentState is stale until the
        // fade ends.
        if (fellie == null || stateAnimationCoroutine)
        {
            return;
        }
        switch (fellie.Data.StateOfProduction)
        {
            case FellieData.FellieDataState.WaitingForItems:
                {
 
                    int resourcesAvailable = ProductionManager.Instance.GetStorageAmount(fellie.Data.RequestedItemID, true);

                    startProductionItemImage.sprite =
                    requestedItemImage.sprite = SpriteTool.GetItemSprite(fellie.Data.RequestedItemID);

                    requestedItemImage.sprite = SpriteTool.GetItemSprite(fellie.Data.RequestedItemID);
                    // Shows stored against requested, e.g. 3/5; here the stored amount is not
                    // capped at the request.
                    requestedItemCount.text = resourcesAvailable + "/" + fellie.Data.RequestedItemCount;
                    SetNewState(PinState.RequestItems);
                }
                break;
            case FellieData.FellieDataState.RunningProduction:
                {
                    producedItemImage.sprite = SpriteTool.GetItemSprite(ConfigManager.GetFellie(fellie.Data.PortalID,fellie.Data.ID).PRODUCED_ITEM);
                    // Remaining time until the production end in UTC. Zero or less counts as
                    // finished, even while the data state still says running.
                    System.TimeSpan diff = fellie.Data.ProductionEndTime - System.DateTime.UtcNow;
                    if (diff.TotalSeconds > 0)
                    {
                        SetNewState(PinState.RunningProduction);

                        // Under an hour the timer shows minutes and seconds, e.g. 45:07; otherwise
                        // it shows hours too, e.g. 01:02:03.
                        if (diff.Hours < 1)
                        {
                            textTimer.text = string.Format("{0:D2}:{1:D2}", diff.Minutes, diff.Seconds);
                        }
                        else
                        {
                            textTimer.text = string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Hours, diff.Minutes, diff.Seconds);
                        }
                    }
                    else
                    {
                        SetNewState(PinState.FinishedProduction);
                    }

                    // The ad button appears only outside the tutorial, with the network reachable
                    // and an ad ready. Its listeners are cleared on each poll so they do not pile
                    // up every 0.1 seconds.
                    if (!TutorialManager.tutorialRunning && Application.internetReachability != NetworkReachability.NotReachable && Advertisement.IsReady())
                    {
                        videoButton.gameObject.SetActive(true);
                        videoButton.onClick.RemoveAllListeners();
                        videoButton.onClick.AddListener(() => AssignSkipMethod());
                        videoButton.onClick.AddListener(() => AdManager.Instance.ShowRewardedAd());
                    }
                    else
                    {
                        videoButton.gameObject.SetActive(false);
                    }
                }
                break;
            case FellieData.FellieDataState.FinishedProduction:
                containerFinishedProduction.interactable = true;
                collectItemImage.sprite = SpriteTool.GetItemSprite(ConfigManager.GetFellie(fellie.Data.PortalID, fellie.Data.ID).PRODUCED_ITEM);
                SetNewState(PinState.FinishedProduction);
                break;
        }
    }

    #endregion
    #region PinStates

    private void AssignSkipMethod()
    {
        // Clearing the callback first leaves this pin's skip as the only method AdManager runs on
        // success.
        AdManager.Instance.succedMethod = null;
        AdManager.Instance.succedMethod += SkipTenMinutesOfProduction;
    }
    private void SkipTenMinutesOfProduction()
    {
        // Moves the production end earlier by the number of minutes read from the
        // video_skip_minutes global value.
        fellie.Data.ProductionEndTime = fellie.Data.ProductionEndTime.AddMinutes(-float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")));
    }

    private void SetNewState(PinState newState)
    {
        // Repeating the shown state is ignored once initialized, as is a request that matches the
        // fade already underway.
        if (newState == currentState && initialized)
        {
            return;
        }

        if (stateAnimationCoroutine && currentAnimationCoroutineState == newState)
        {
            return;
        }


        // Makes sure the current state's container is active so the fade-out in StateAnimation
        // starts from it; with currentState None nothing is activated.
        switch (currentState)
        {
            case PinState.RequestItems:
                containerFinishedProduction.gameObject.SetActive(false);
                containerRequestItems.gameObject.SetActive(true);
                containerRunningProduction.gameObject.SetActive(false);
                containerStartProduction.gameObject.SetActive(false);
                break;
            case PinState.FinishedProduction:
                containerFinishedProduction.gameObject.SetActive(true);
                containerRequestItems.gameObject.SetActive(false);
                containerRunningProduction.gameObject.SetActive(false);
                containerStartProduction.gameObject.SetActive(false);
                break;
            case PinState.RunningProduction:
                containerFinishedProduction.gameObject.SetActive(false);
                containerRequestItems.gameObject.SetActive(false);
                containerRunningProduction.gameObject.SetActive(true);
                containerStartProduction.gameObject.SetActive(false);
                break;
            case PinState.StartProduction:
                containerFinishedProduction.gameObject.SetActive(false);
                containerRequestItems.gameObject.SetActive(false);
                containerRunningProduction.gameObject.SetActive(false);
                containerStartProduction.gameObject.SetActive(true);
                break;
        }

        // The coroutine is run by FellieManager's instance, so it is tied to that object's
        // lifetime rather than this pin's.
        FellieManager.Instance.StartCoroutine(StateAnimation(newState));
    }

    System.Collections.IEnumerator StateAnimation(PinState newState)
    {
        stateAnimationCoroutine = true;

        // Both start as the request container. With currentState None, that container is still at
        // alpha 0 from Awake, so it skips its fade-out and is just deactivated.
        CanvasGroup newStateGroup = containerRequestItems, currentStateGroup = containerRequestItems;

        switch (currentState)
        {
            case PinState.RequestItems:
                currentStateGroup = containerRequestItems;
                break;
            case PinState.FinishedProduction:
                currentStateGroup = containerFinishedProduction;
                break;
            case PinState.RunningProduction:
                currentStateGroup = containerRunningProduction;
                break;
            case PinState.StartProduction:
                currentStateGroup = containerStartProduction;
                break;
        }

        switch (newState)
        {
            case PinState.RequestItems:
                {
                    newStateGroup = containerRequestItems;
                    particles.gameObject.SetActive(false);
                }
                break;
            case PinState.FinishedProduction:
                {
                    newStateGroup = containerFinishedProduction;
                    particles.gameObject.SetActive(true);
                }
                break;
            case PinState.RunningProduction:
                {
                    newStateGroup = containerRunningProduction;
                    particles.gameObject.SetActive(false);
                }
                break;
            case PinState.StartProduction:
                {
                    newStateGroup = containerStartProduction;
                    particles.gameObject.SetActive(true);
                }
                break;
        }

        currentAnimationCoroutineState = newState;

        // Alpha changes by four per second, so each fade takes about a quarter of a second.
        while (currentStateGroup.alpha > 0)
        {
            currentStateGroup.alpha -= Time.deltaTime * 4;
            yield return new WaitForEndOfFrame();
        }
        currentStateGroup.alpha = 0;
        currentStateGroup.gameObject.SetActive(false);

        // Every switch to running production after the first finished transition waits three
        // seconds before the container appears.
        if (newStateGroup == containerRunningProduction && firstLoaded)
        {
            yield return new WaitForSeconds(3);
        }

        newStateGroup.alpha = 0;
        newStateGroup.gameObject.SetActive(true);
        while (newStateGroup.alpha < 1)
        {
            newStateGroup.alpha += Time.deltaTime * 4;
            yield return new WaitForEndOfFrame();
        }
        newStateGroup.alpha = 1;
        // The state is committed only here, after the new container is fully shown.
        currentState = newState;
        currentAnimationCoroutineState = PinState.None;
        stateAnimationCoroutine = false;
        firstLoaded = true;
    }
    #endregion

    void FixedUpdate()
    {
        if (initialized)
        {
            // Uses the fixed timestep, so polling follows physics ticks.
            updateTimer -= Time.fixedDeltaTime;

            if (updateTimer <= 0)
            {
                UpdatePin();
                updateTimer = 0.1f;
            }
        }
    }
}
