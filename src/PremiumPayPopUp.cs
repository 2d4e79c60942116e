/*
 * Configures a two-button pay pop-up for fast-forwarding productions, leveling a fellie and
 * removing obstacles, and opens related single-button pop-ups for currency purchases. Each Set
 * method styles the left and right buttons as money (blue), premium (yellow) or plain buttons and
 * compares prices against PlayerManager.Premium or PlayerManager.Money. An affordable button gets
 * the action listeners. An unaffordable one opens a not-enough-premium pop-up whose refresh
 * callback re-runs the same setup. Fast-forward can also offer a rewarded video: productionToSkip
 * and AdManager.succedMethod carry the state from the ad to SkipTenMinutesOfProduction, and
 * OnClickClose clears that state together with checkList.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class PremiumPayPopUp : GUIBaseWindow
{
    public Button LeftButton;
    public Button RightButton;
    public Button CloseButton;

    public Image ChangeableImage;
    public TextMeshProUGUI HeaderText;
    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI DescriptionTextAboveResource;
    public GameObject Scrollview;
    public RectTransform ResourceBar;
    public Scrollbar Scrollbar;
    public GameObject ResourcePrefab;

    /// <summary>
    /// Each button has a yellow and a blue pair of description and amount texts; the button setters
    /// fill one pair and empty the other, so only one colour's text shows.
    /// </summary>
    public TextMeshProUGUI YellowLeftDescription;
    public TextMeshProUGUI BlueLeftDescription;
    public TextMeshProUGUI YellowLeftAmount;
    public TextMeshProUGUI BlueLeftAmount;
    public Image LeftButtonImage;

    public TextMeshProUGUI YellowRightDescription;
    public TextMeshProUGUI BlueRightDescription;
    public TextMeshProUGUI YellowRightAmount;
    public TextMeshProUGUI BlueRightAmount;
    public Image RightButtonImage;

    /// <summary>
    /// Filled with the productions of current buildings by SetFastForwardPopUp for non-deco
    /// fast-forward, and emptied only in OnClickClose. Its count decides whether the "all" button
    /// is shown.
    /// </summary>
    [HideInInspector]
    public List<BasicProduction> checkList = new List<BasicProduction>();

#pragma warning disable 0108, 0649

    [SerializeField]
    TextMeshProUGUI fastForwardVideoText;
    [SerializeField]
    UnityEngine.UI.Button videoButton;
    [SerializeField]
    TextMeshProUGUI videoButtonText;

#pragma warning restore 0108, 0649

    /// <summary>
    /// Since the variable is only needed in this setPopUp, we don't want to attach it to every object which visually open the popup.
    /// ffButton -> SetFastforward -> SkipTenMinutes -> return from Ad -> SetFastForward with new values -> if still time left, user have to click ffButton again but all the needed informations are still available.
    /// </summary>
    BasicProduction productionToSkip;

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// The open sound plays after the base window has opened.
    /// </summary>
    public override void Open()
    {
        base.Open();
        SoundManager.PlayUISound("popup_open", 1f);
    }

    /// <summary>
    /// Clearing succedMethod stops a later rewarded ad from calling SkipTenMinutesOfProduction for
    /// this closed pop-up. The base close runs before checkList is emptied.
    /// </summary>
    public override void OnClickClose()
    {
        this.productionToSkip = null;
        AdManager.Instance.succedMethod = null;
        SoundManager.PlayUISound("popup_close", 0.8f); //Closing windows because of some use will always lead to this method.
        DecoManager.FastForwardPopUpOpen = false;
        base.OnClickClose();
        checkList.Clear();
    }

    /// <summary>
    /// leftOrRight true styles the left button and false the right. A sound listener is appended on
    /// each call and is not removed here, so callers that reconfigure the button clear its
    /// listeners first. With a description, the amount shifts 35 units right to sit beside it; with
    /// an empty description it is centred.
    /// </summary>
    internal void SetButtonAsMoneyButton(bool leftOrRight, string buttonDescription, string amount)
    {
        if (leftOrRight)
        {
            LeftButton.onClick.AddListener(delegate { SoundManager.PlayUISound("button_blue", 1f); });
            LeftButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_blue_c");
            LeftButton.spriteState = new SpriteState()
            {
                pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_blue_pressed_c")
            };
            BlueLeftDescription.text = buttonDescription;
            YellowLeftDescription.text = string.Empty;
            BlueLeftAmount.text = amount;
            YellowLeftAmount.text = string.Empty;
            if (buttonDescription == string.Empty)
            {
                BlueLeftAmount.transform.localPosition = Vector3.zero;
            }
            if (buttonDescription == string.Empty)
            {
                BlueLeftAmount.transform.localPosition = Vector3.zero;
            }
            else
            {
                BlueLeftAmount.transform.localPosition = new Vector3(35, 0, 0);
            }
        }
        else
        {
            RightButton.onClick.AddListener(delegate { SoundManager.PlayUISound("button_blue", 1f); });
            RightButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_blue_c");
            RightButton.spriteState = new SpriteState()
            {
                pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_blue_pressed_c")
            };
            BlueRightDescription.text = buttonDescription;
            YellowRightDescription.text = string.Empty;
            BlueRightAmount.text = amount;
            YellowRightAmount.text = string.Empty;
            if (buttonDescription == string.Empty)
            {
                BlueRightAmount.transform.localPosition = Vector3.zero;
            }
            if (buttonDescription == string.Empty)
            {
                BlueRightAmount.transform.localPosition = Vector3.zero;
            }
            else
            {
                BlueRightAmount.transform.localPosition = new Vector3(35, 0, 0);
            }
        }
    }

    /// <summary>
    /// Money price without a description, on the right button of a single-button pop-up or, with
    /// isNotDefaultMoneyWindow, on the left button of a money-or-premium pop-up.
    /// </summary>
    internal void SetButtonAsMoneyButton(string resource, bool isNotDefaultMoneyWindow = false)
    {
        SetButtonAsMoneyButton(isNotDefaultMoneyWindow, string.Empty, resource);
    }

    /// <summary>
    /// Same layout rules as the money variant, but with yellow sprites and texts. An empty
    /// description gets the plain yellow sprite. A non-empty one gets the "display" sprite, which
    /// leaves room for the description next to the amount.
    /// </summary>
    internal void SetButtonAsPremiumButton(bool leftOrRight, string buttonDescription, string amount)
    {
        if (leftOrRight)
        {
            LeftButton.onClick.AddListener(delegate { SoundManager.PlayUISound("button_diamond", 1f); });
            if (buttonDescription == string.Empty)
            {
                LeftButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_c");
                LeftButton.spriteState = new SpriteState()
                {
                    pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_pressed_c")
                };
            }
            else
            {
                LeftButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_display_yellow");
                LeftButton.spriteState = new SpriteState()
                {
                    pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_display_yellow_pressed")
                };
            }
            BlueLeftDescription.text = string.Empty;
            YellowLeftDescription.text = buttonDescription;
            BlueLeftAmount.text = string.Empty;
            YellowLeftAmount.text = amount;
            if (buttonDescription == string.Empty)
            {
                YellowLeftAmount.transform.localPosition = Vector3.zero;
            }
            else
            {
                YellowLeftAmount.transform.localPosition = new Vector3(35, 0, 0);
            }
        }
        else
        {
            RightButton.onClick.AddListener(delegate { SoundManager.PlayUISound("button_diamond", 1f); });
            if (buttonDescription == string.Empty)
            {
                RightButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_c");
                RightButton.spriteState = new SpriteState()
                {
                    pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_pressed_c")
                };
            }
            else
            {
                RightButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_display_yellow");
                RightButton.spriteState = new SpriteState()
                {
                    pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_display_yellow_pressed")
                };
            }
            BlueRightDescription.text = string.Empty;
            YellowRightDescription.text = buttonDescription;
            BlueRightAmount.text = string.Empty;
            YellowRightAmount.text = amount;
            if (buttonDescription == string.Empty)
            {
                YellowRightAmount.transform.localPosition = Vector3.zero;
            }
            else
            {
                YellowRightAmount.transform.localPosition = new Vector3(35, 0, 0);
            }
        }
    }

    /// <summary>
    /// Premium price without a description on the right button, the one a single-button pop-up
    /// shows.
    /// </summary>
    internal void SetButtonAsPremiumButton(string resource)
    {
        SetButtonAsPremiumButton(false, string.Empty, resource);
    }

    /// <summary>
    /// call when you dont have enough premium to afford something
    /// </summary>
    public static void AskToOpenPremiumWindow(UnityEngine.Events.UnityAction refreshMethod, PremiumPayPopUp window = null)
    {
        // The pop-up opened here is a separate single-button window, not this instance. The
        // resource list, scrollbar and changeable image are hidden, and the big picture shows the
        // not-enough-premium art instead.
        var popUp = WindowManager.OpenWindow<OneButtonPopUp>(onClickClose: false, noFaderClick: false, bigPicture: true, openPremiumWindow: false, asHighestPriority: false, startFadein: true);
        popUp.DescriptionTextAboveResource.gameObject.SetActive(false);
        popUp.ResourceBar.transform.parent.parent.gameObject.SetActive(false);//Scrollview
        popUp.Scrollbar.gameObject.SetActive(false);
        popUp.ChangeableImage.gameObject.SetActive(false);

        popUp.bigPicture.sprite = SpriteTool.GetSprite("UI/Canvas Space/PopUpParts/NotEnoughPremium");

        popUp.HeaderText.text = TranslationManager.GetTranslation("open_premium_shop_headline");
        popUp.DescriptionText.text = TranslationManager.GetTranslation("open_premium_shop");
        // refreshMethod runs when this pop-up is closed with the close button, so the caller can
        // rebuild its own window with the current premium.
        popUp.CloseButton.onClick.AddListener(refreshMethod);

        popUp.RightButton.onClick.AddListener(delegate {
            // The shop receives refreshMethod as well, so after a purchase the original pop-up can
            // be set up again with the new balance.
            WindowManager.OpenWindow<GUIPremiumShop>(onClickClose: true, noFaderClick: false, bigPicture: true, openPremiumWindow: false, asHighestPriority: false, startFadein: true).SetPremiumShopWindow(refreshMethod);
        }); //click for premium store
        // Added after the shop listener, so the shop opens first and this pop-up closes
        // afterwards.
        popUp.RightButton.onClick.AddListener(popUp.OnClickClose);
        // The right button becomes a plain yellow "buy" button with no price, and the amount text
        // is emptied.
        popUp.SetButtonAsNonCurrencyType(false, TranslationManager.GetTranslation("buy"));
        popUp.YellowRightAmount.text = string.Empty;

        // Shrinks the description only once, by 2 points; a text that still overflows is left as
        // it is.
        if (popUp.DescriptionText.isTextOverflowing)
            popUp.DescriptionText.fontSize -= 2;
    }

    public void OpenMoneyPremiumPayPopUp(UnityEngine.Events.UnityAction[] afterValidationMethods, float moneyAmount, string action)
    {
        // Configures the newly opened single-button window, not this instance. The money shortfall
        // is converted into a premium price.
        var popUp = WindowManager.OpenWindow<OneButtonPopUp>(onClickClose: false, noFaderClick: false, bigPicture: true, openPremiumWindow: false, asHighestPriority: false, startFadein: true);
        int premiumAmount = 0;
        Dictionary<int, int> neededResource = new Dictionary<int, int>();

        popUp.ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PopUpParts/WarningLabel");
        neededResource.Add(1, (int) -moneyAmount);
        float.TryParse(ConfigManager.GetGlobalValue("money_premium_exchange"), out float premiumToMoney);
        // Rounds up so the premium never covers less than the money. For example, 250 money at an
        // exchange value of 100 gives 2.5, which becomes 3 premium.
        premiumAmount = Mathf.CeilToInt(moneyAmount / premiumToMoney);
        popUp.SetAsCurrencyBuyPopUp(neededResource, premiumAmount, afterValidationMethods, action);
    }

    /// <summary>
    /// Plain yellow button with a description and no amount. Unlike the money and premium setters,
    /// it adds no sound listener.
    /// </summary>
    internal void SetButtonAsNonCurrencyType(bool leftOrRight, string buttonDescription)
    {
        if (leftOrRight)
        {
            LeftButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow");
            LeftButton.spriteState = new SpriteState()
            {
                pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_pressed")
            };
            BlueLeftDescription.text = string.Empty;
            YellowLeftDescription.text = buttonDescription;
            BlueLeftAmount.text = string.Empty;
            YellowLeftAmount.text = string.Empty;
        }
        else
        {
            RightButtonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow");
            RightButton.spriteState = new SpriteState()
            {
                pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_yellow_pressed")
            };
            BlueRightDescription.text = string.Empty;
            YellowRightDescription.text = buttonDescription;
            BlueRightAmount.text = string.Empty;
            YellowRightAmount.text = string.Empty;
        }
    }

    /// <summary>
    /// Workflow of Fast Forward Popup
    /// 1. determine finishFastForward price dependening on production (completion percentage)
    /// 2. determine completeFastForward price dependening on list size (ingame building counter)
    /// 3. set eventhandler for left button: determind if fastforward shows current and display all for no enough premium
    /// 4. set eventhandler for right button: determind if fastforward shows current and display all for no enough premium
    /// 5. determine left and right button text
    /// 6. remove jobs with 1 job (button method and popup interface needed)
    /// 7. remove jobs with 1 job which are at an resource (multipliers)
    /// 8. check if add free ad is available and video button is activated. Add event handler to video button which calls this method after ad
    /// </summary>
    public void SetFastForwardPopUp(int resourceID, int singleFFPrice, BasicProduction production, int completeFFPrice, bool isDeco = false)
    {
        // Without a production there is nothing to fast-forward, so the pop-up closes at once.
        if (production == null)
        {
            OnClickClose();
            return;
        }

        // Fast-forward shows no resource list, so the list, its scroll view and the scrollbar are
        // hidden.
        DescriptionTextAboveResource.gameObject.SetActive(false);
        ResourceBar.transform.parent.parent.gameObject.SetActive(false);//Scrollview
        Scrollbar.gameObject.SetActive(false);
        // Listeners are cleared because this method is re-run, after an ad or a premium purchase,
        // on the same window. Without this, clicks would fire the previous setup's actions too.
        LeftButton.onClick.RemoveAllListeners();
        RightButton.onClick.RemoveAllListeners();
        int decoProductionDisplayAmount = 0;
        if (!isDeco) //checkList is for resources with multipliers
        {
            // For deco, checkList stays untouched and the count of running deco productions is
            // used instead.
            checkList.AddRange(ProductionManager.Instance.GetProductionsOfCurrentBuildings());
        }
        else
        {
            decoProductionDisplayAmount = DecoManager.GetRunningProductionAmount();
        }

        //Section is too nasty to put in a method. We are setting variable listeners of a button.
        #region SetEventHandlerForLeftButton
        if (singleFFPrice <= PlayerManager.Premium)
        {
            // Reached when the single price is affordable: the left button fast-forwards only the
            // given production, through ProductionManager or DecoManager depending on isDeco, and
            // then closes. Otherwise it opens the premium prompt, whose refresh callback rebuilds
            // this pop-up with the same arguments so the prices are checked again against the new
            // balance.
            if (!isDeco)
            {
                LeftButton.onClick.AddListener(delegate { ProductionManager.Instance.FastForwardProduction(production); });
                LeftButton.onClick.AddListener(delegate { OnClickClose(); });
            }
            else
            {
                LeftButton.onClick.AddListener(delegate { DecoManager.Instance.FastForward(production); });
                LeftButton.onClick.AddListener(delegate { OnClickClose(); });
            }
        }
        else
            LeftButton.onClick.AddListener(delegate { AskToOpenPremiumWindow(delegate { SetFastForwardPopUp(resourceID, singleFFPrice, production, completeFFPrice, isDeco); }, this); });

        // Same rule for the right "all" button, compared with completeFFPrice. Its close listener
        // is shared by both branches and added after the fast-forward call.
        if (completeFFPrice <= PlayerManager.Premium)
        {
            if (!isDeco)
            {
                RightButton.onClick.AddListener(delegate { ProductionManager.Instance.FastForwardAllProductions(); });
            }
            else
            {
                RightButton.onClick.AddListener(delegate { DecoManager.Instance.FastForwardAllDecoProductions(); });
            }

            RightButton.onClick.AddListener(delegate { OnClickClose(); });
        }
        else
            RightButton.onClick.AddListener(delegate { AskToOpenPremiumWindow(delegate { SetFastForwardPopUp(resourceID, singleFFPrice, production, completeFFPrice, isDeco); }, this); }); //RightButton should be yellow and completePrice bigger than Premium
        #endregion

        #region SetAppearance
        if (!isDeco)
        {
            // Production icons and deco shop icons come from different sprite folders, each keyed
            // by resourceID.
            ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + resourceID);
        }
        else
        {
            ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + resourceID);
            RectTransform myTransform = (RectTransform)ChangeableImage.rectTransform.transform;
            UnityEngine.Rect rect = myTransform.rect;
            rect.Set(myTransform.position.x, myTransform.position.y, 250, 250);
            // For deco, closing or pressing either button also calls DecoManager.StartFadingAgain.
            CloseButton.onClick.AddListener(delegate { DecoManager.Instance.StartFadingAgain(); });
            LeftButton.onClick.AddListener(delegate { DecoManager.Instance.StartFadingAgain(); });
            RightButton.onClick.AddListener(delegate { DecoManager.Instance.StartFadingAgain(); });
        }

        // The "all" button is hidden when only one production could be fast-forwarded, or for a
        // deco-category building with production cycles left. The left button then moves to the
        // centre at y -300.
        if (checkList.Count == 1 || decoProductionDisplayAmount == 1 || (production.ProductionCycles > 0 && production.ReferenceBuilding.ShopCategory == ShopCategories.Deco))
        {
            RightButton.gameObject.SetActive(false);
            LeftButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -300);
        }

        HeaderText.text = TranslationManager.GetTranslation("fast_forward");
        DescriptionText.text = TranslationManager.GetTranslation("fast_forward_description");
        // These premium setters run after the action listeners were added, so each click plays its
        // sound after the actions.
        SetButtonAsPremiumButton(leftOrRight: true, buttonDescription: TranslationManager.GetTranslation("current"), amount: singleFFPrice.ToString());
        SetButtonAsPremiumButton(leftOrRight: false, buttonDescription: TranslationManager.GetTranslation("all"), amount: completeFFPrice.ToString());
        #endregion

        #region VideoButtonStuff
        // The video offer needs no running tutorial, network reachability and a ready ad.
        if (!TutorialManager.tutorialRunning 
            && Application.internetReachability != NetworkReachability.NotReachable 
            && UnityEngine.Advertisements.Advertisement.IsReady())
        {
            // The window grows to a height of 520 to make room for the video text and button.
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 520);
            fastForwardVideoText.gameObject.SetActive(true);
            fastForwardVideoText.text = TranslationManager.GetTranslation("video_skip_description");
            videoButtonText.gameObject.SetActive(true);
            videoButtonText.text = TranslationManager.GetTranslation("watch_video");
            videoButton.gameObject.SetActive(true);
            // Stored in a field because the ad callback reaches SkipTenMinutesOfProduction later,
            // and that method reads the production from here.
            this.productionToSkip = production;

            // Resetting to null before adding means only this pop-up's callback runs after the ad,
            // not ones from earlier setups.
            AdManager.Instance.succedMethod = null;
            AdManager.Instance.succedMethod += delegate { SkipTenMinutesOfProduction(resourceID, singleFFPrice, production, completeFFPrice, isDeco); };
            videoButton.onClick.RemoveAllListeners();
            // The video button's listeners are replaced so one click shows exactly one rewarded
            // ad.
            videoButton.onClick.AddListener(delegate { AdManager.Instance.ShowRewardedAd(); });
        }
        #endregion
    }

    /// <summary>
    /// Is only called once because of a successful video ad
    /// </summary>
    private void SkipTenMinutesOfProduction(int resourceID, int singleFFPrice, BasicProduction production, int completeFFPrice, bool isDeco = false)
    {
        // Config minutes are converted to seconds; for example, 10 minutes takes 600 off both the
        // counter and the time.
        productionToSkip.ProductionCounter -= float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")) * 60d;
        productionToSkip.ProductionTime -= float.Parse(ConfigManager.GetGlobalValue("video_skip_minutes")) * 60d;
        var freePremiumSection = 0;
        if (isDeco)
        {
            // For deco, the discount is 600 divided by the config value times 60. A config value
            // of 2 gives 600 / 120 = 5 premium.
            freePremiumSection = (int) (600f / (float.Parse(ConfigManager.GetGlobalValue("deco_fast_forward_premium")) * 60)); //10 for 10 min
        }
        else
        {
            freePremiumSection = (int) float.Parse(ConfigManager.GetGlobalValue("premium_per_10_min"));
        }

        // Rebuilds the pop-up with both prices lowered by the discount. That also registers a
        // fresh ad callback when a video is still available.
        SetFastForwardPopUp(resourceID, singleFFPrice - freePremiumSection, production, completeFFPrice - freePremiumSection, isDeco);
        // If the skip already covered the remaining time, the counter is negative and the pop-up
        // closes; otherwise the player must press a button again.
        if (productionToSkip.ProductionCounter < 0)
        {
            OnClickClose();
        }
    }

    public void SetAsLevelFelliePopUp(Fellie fellie, int oneLevelPrice, int allLevelAmount, int allLevelPrice, FellieInfoButton infos)
    {
        // Cleared first so that reopening this window does not stack listeners from an earlier
        // setup.
        LeftButton.onClick.RemoveAllListeners();
        RightButton.onClick.RemoveAllListeners();

        Scrollview.SetActive(false);
        Scrollbar.gameObject.SetActive(false);

        DescriptionTextAboveResource.gameObject.SetActive(false);

        // The icon index combines portal and fellie IDs; PortalID 2 with ID 3 gives Icon_23.
        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + (fellie.Data.PortalID * 10 + fellie.Data.ID));

        HeaderText.text = TranslationManager.GetTranslation("level_fellie");
        DescriptionText.text = TranslationManager.GetTranslation("level_fellie_description");
        // Shows the upgrade graphic child found by name under this window.
        transform.Find("UpgradeImageParent").gameObject.SetActive(true);
        SetButtonAsMoneyButton(leftOrRight: false, buttonDescription: "1 " + TranslationManager.GetTranslation("level"), amount: oneLevelPrice.ToString());

        // Fellie leveling uses only the right button, a money button for one level.
        LeftButton.gameObject.SetActive(false);

        // Affordable case: the money is taken first, then the fellie gains a level, the info panel
        // refreshes and the pop-up closes, in the order the listeners were added.
        if (PlayerManager.Money >= oneLevelPrice)
        {
            RightButton.onClick.AddListener(delegate { PlayerManager.AddMoney(-oneLevelPrice); });
            RightButton.onClick.AddListener(delegate { FellieManager.LevelFellie(fellie, 1); });
            RightButton.onClick.AddListener(delegate { infos.RefreshInfos(false); });
            RightButton.onClick.AddListener(delegate { OnClickClose(); });
        }
        else
        {
            // Reassigns oneLevelPrice to its premium price, rounded up; 450 money at an exchange
            // value of 100 gives 5. The delegate below captures this converted value.
            oneLevelPrice = Mathf.CeilToInt(oneLevelPrice / float.Parse(ConfigManager.GetGlobalValue("money_premium_exchange")));
            Dictionary<int, int> neededResource = new Dictionary<int, int>();
            neededResource.Add((int)ResourceOrderValues.Money, oneLevelPrice - PlayerManager.Money);
            // The buy window gets its own action list; it takes the premium itself, and this popup
            // is closed last.
            RightButton.onClick.AddListener(delegate { WindowManager.OpenWindow<OneButtonPopUp>(onClickClose: true, noFaderClick: false, bigPicture: true, openPremiumWindow: false, asHighestPriority: false, startFadein: true).SetAsCurrencyBuyPopUp(neededResource,
                oneLevelPrice, new UnityEngine.Events.UnityAction[] {
                delegate { FellieManager.LevelFellie(fellie, 1); },
                delegate { infos.RefreshInfos(false); },
                OnClickClose }, action: "level_fellie"); });
        }
    }

    /// <summary>
    /// clickedObstacle is removed by the left button and every entry of allObstacles by the right
    /// button. Each pays its own premium price after the destruction call and then closes the
    /// pop-up.
    /// </summary>
    public void SetAsRemoveObstaclePopUp(BaseBuilding clickedObstacle, List<BaseBuilding> allObstacles, int price, int completePrice)
    {
        LeftButton.onClick.RemoveAllListeners();
        RightButton.onClick.RemoveAllListeners();

        Scrollview.SetActive(false);
        Scrollbar.gameObject.SetActive(false);
        DescriptionTextAboveResource.gameObject.SetActive(false);
        
        HeaderText.text = TranslationManager.GetTranslation("remove_obstacle");
        DescriptionText.text = TranslationManager.GetTranslation("remove_obstacle_description");
        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/PopUpParts/WarningLabel");
        SetButtonAsPremiumButton(leftOrRight: true, buttonDescription: TranslationManager.GetTranslation("this"), amount: price.ToString());
        SetButtonAsPremiumButton(leftOrRight: false, buttonDescription: TranslationManager.GetTranslation("all"), amount: completePrice.ToString());

        if (price <= PlayerManager.Premium)
        {
            LeftButton.onClick.AddListener(delegate { BuildingManager.Instance.DestroyBuilding(clickedObstacle); });
            LeftButton.onClick.AddListener(delegate { PlayerManager.AddPremium(-price); });
            LeftButton.onClick.AddListener(delegate { OnClickClose(); });
        }
        else
        {
            // The refresh callback re-runs this setup with the same arguments, so after buying
            // premium both prices are compared with the new balance again.
            LeftButton.onClick.AddListener(delegate { AskToOpenPremiumWindow(delegate { SetAsRemoveObstaclePopUp(clickedObstacle, allObstacles, price, completePrice); }); });
        }

        if (completePrice <= PlayerManager.Premium)
        {
            // The list is copied to an array for the multi-building DestroyBuilding overload.
            RightButton.onClick.AddListener(delegate { BuildingManager.Instance.DestroyBuilding(allObstacles.ToArray()); });
            RightButton.onClick.AddListener(delegate { PlayerManager.AddPremium(-completePrice); });
            RightButton.onClick.AddListener(delegate { OnClickClose(); });
        }
        else
        {
            RightButton.onClick.AddListener(delegate { AskToOpenPremiumWindow(delegate { SetAsRemoveObstaclePopUp(clickedObstacle, allObstacles, price, completePrice); }); });
        }
    }
}
