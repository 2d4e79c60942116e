/*
 * Shows one customer's order as a row of tiles with stock and required counts, its exp and money
 * rewards, and buttons to sell, send the customer away or step to the previous or next customer.
 * SetCustomerWindow is the entry point: it refreshes the customer list from CustomerManager, finds
 * the customer's index, wires the previous and next buttons to wrap around that list and move the
 * camera, and rebuilds the tiles and button listeners. A complete order is sold through a
 * confirmation sub popup, while an incomplete one opens MissingResourcePopUp with a premium price.
 * Open must run before the sub popup is shown, because it stores the base height used to size it.
 * Closing restores the camera, the top bar and the HUD.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class GUICustomerWindow : GUIBaseWindow
{
    [SerializeField]
    private GameObject leftTile;
    [SerializeField]
    private GameObject middleTile;
    [SerializeField]
    private GameObject rightTile;
    [SerializeField]
    private Transform orderParent;
    [SerializeField]
    private TextMeshProUGUI expReward;
    [SerializeField]
    private TextMeshProUGUI moneyReward;
    [SerializeField]
    private Button nextButton;
    [SerializeField]
    private Button previousButton;
    [SerializeField]
    private Button sendAwayButton;
    [SerializeField]
    private Button sellButton;

    [SerializeField]
    private GameObject subPopUp;
    [SerializeField]
    private Button acceptButton;
    [SerializeField]
    private Button declineButton;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private TextMeshProUGUI PopUpText;

    /// <summary>
    /// Base height of the sub popup, stored in Open; the text's preferred height is added to it
    /// when the popup opens.
    /// </summary>
    private float subPopUpYSize;

    /// <summary>
    /// Tiles created for the shown customer, destroyed at the start of the next SetCustomerWindow
    /// call.
    /// </summary>
    private List<GameObject> exchangeableObjects = new List<GameObject>();
    private List<Customer> customers = new List<Customer>();
    /// <summary>
    /// -1 means the shown customer is not in the list, and then the previous and next buttons get
    /// no listeners.
    /// </summary>
    private int currentCustomerIndex = -1;

    public override void Open()
    {
        base.Open();
        subPopUpYSize = subPopUp.GetComponent<RectTransform>().sizeDelta.y;
        SoundManager.PlayUISound("popup_semicircle", 1f);
    }

    private void DestroyChangeableObjects()
    {
        if (exchangeableObjects == null || exchangeableObjects.Count == 0)
        {
            return;
        }

        foreach (var item in exchangeableObjects)
        {
            Destroy(item);
        }
    }

    private void SetPreviousNextButtons()
    {
        // Listeners are removed first so each call replaces the wiring instead of stacking it.
        previousButton.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();

        if (currentCustomerIndex == -1)
        {
            return;
        }

        // At index 0 the previous button wraps to the last customer; with four customers, index 0
        // goes back to index 3 and forward to index 1.
        if (currentCustomerIndex == 0)
        {
            previousButton.onClick.AddListener(() =>
            {
                SetCustomerWindow(customers[customers.Count - 1]);
            });
            // The camera target is looked up now, as the alien's child named "CamTransform", while
            // the window switch reads currentCustomerIndex when clicked.
            Transform camTransform = customers[customers.Count - 1].ReferenceAlien.transform.Find("CamTransform");
            previousButton.onClick.AddListener(() =>
            {
                MoveCameraToPoint(camTransform);
            });
        }
        else
        {
            previousButton.onClick.AddListener(() =>
            {
                SetCustomerWindow(customers[currentCustomerIndex - 1]);
            });
            Transform camTransform = customers[currentCustomerIndex - 1].ReferenceAlien.transform.Find("CamTransform");
            previousButton.onClick.AddListener(() =>
            {
                MoveCameraToPoint(camTransform);
            });
        }

        nextButton.onClick.AddListener(() =>
        {
            // The modulo wraps forward, so with four customers index 3 moves to index 0.
            SetCustomerWindow(customers[(currentCustomerIndex + 1) % customers.Count]);
        });
        Transform nextCamTransform = customers[(currentCustomerIndex + 1) % customers.Count].ReferenceAlien.transform.Find("CamTransform");
        nextButton.onClick.AddListener(() =>
        {
            MoveCameraToPoint(nextCamTransform);
        });
    }

    private void MoveCameraToPoint(Transform transform)
    {
        // Ignored during multi-touch, as in the other click handlers.
        if (Input.touchCount >= 2)
        {
            return;
        }

        // Moves the camera to the target's position and rotation.
        CameraManager.MoveToPoint(transform.position, transform.rotation, 1f, true, 28.9f, false);
    }

    public override void OnClickClose()
    {
        if (Input.touchCount >= 2)
        {
            return;
        }

        base.OnClickClose();
        // Undoes what SetCustomerWindow changed: the camera returns to its stored position, the
        // top bar is shown and the HUD window opens.
        CameraManager.MoveToStoredPosition(1f, false);
        UIMainTop.Show();
        WindowManager.OpenMenu<GUIHUDWindow>(true, false);
    }

    /// <summary>
    /// Linear search comparing with ==; returns -1 for an empty list or when the customer is
    /// absent.
    /// </summary>
    private int GetCurrentCustomerIndex(Customer customer)
    {
        if (customers == null || customers.Count == 0)
        {
            return -1;
        }

        int index = -1;

        for (int i = 0; i < customers.Count; i++)
        {
            if (customers[i] == customer)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    public void SetCustomerWindow(Customer customer)
    {
        if (Input.touchCount >= 2)
        {
            return;
        }

        // Hidden while the window shows a customer; OnClickClose shows it again.
        UIMainTop.Hide();

        DestroyChangeableObjects();

        CloseSubPopUp();

        // Refreshed on every call, so the index and the wrap-around refer to the current list.
        customers = CustomerManager.GetCustomerListForSmoothCameraMovement();
        currentCustomerIndex = GetCurrentCustomerIndex(customer);

        if (CustomerManager.AnyMoreCustomers())
        {
            SetPreviousNextButtons();
        }
        else
        {
            previousButton.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(false);
        }


        GameObject tile;

        // The first tile uses the left prefab, the last the right prefab and any others the middle
        // prefab; a one-item order gets just a left tile because index 0 is checked first, and
        // three items give left, middle, right.
        for (int i = 0; i < customer.Order.Length; i++)
        {
            if (i == 0)
            {
                tile = Instantiate(leftTile);
                // Passing false keeps the prefab's local layout values under the new parent.
                tile.transform.SetParent(orderParent, false);
            }
            else if (i == customer.Order.Length - 1)
            {
                tile = Instantiate(rightTile);
                tile.transform.SetParent(orderParent, false);
            }
            else
            {
                tile = Instantiate(middleTile);
                tile.transform.SetParent(orderParent, false);
            }

            exchangeableObjects.Add(tile);

            OrderTileParts otp = tile.GetComponent<OrderTileParts>();
            // Each order entry holds the resource ID at index 0 and the required amount at index
            // 1.
            otp.resourceImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + customer.Order[i][0].ToString());

            // Shows stock against requirement, for example "3/5".
            otp.amountText.text = ProductionManager.Instance.GetStorageAmount(customer.Order[i][0], true) + "/" + customer.Order[i][1].ToString();
        }

        // Index 0 holds the exp reward and index 1 the money reward.
        int[] rewards = CustomerManager.CalculateRewards(customer);
        expReward.text = rewards[0].ToString();
        moneyReward.text = rewards[1].ToString();

        if (TutorialManager.tutorialRunning)
        {
            // During the tutorial both rewards become 10, and because the listeners capture this
            // same array, FinishOrder receives the overridden values.
            rewards[0] = 10;
            rewards[1] = 10;
            expReward.text = rewards[0].ToString();
            moneyReward.text = rewards[1].ToString();
        }

        // An empty result means nothing is missing; the pop-up copy negates each value, so a value
        // of 2 becomes -2.
        Dictionary<int, int> checkOrderResult = CustomerManager.CheckOrder(customer.Order);
        Dictionary<int, int> popUpNumbers = new Dictionary<int, int>();

        foreach (KeyValuePair<int, int> kvp in checkOrderResult)
        {
            popUpNumbers.Add(kvp.Key, -kvp.Value);
        }

        // Cleared so repeated calls for other customers do not leave old customers' actions
        // attached.
        sellButton.onClick.RemoveAllListeners();
        sendAwayButton.onClick.RemoveAllListeners();

        if (checkOrderResult.Count == 0)
        {
            //sell button listener when GUI has no missing resources
            sellButton.onClick.AddListener(
                () => {
                    OpenSubPopUp(() =>
                    {
                        CustomerManager.Instance.FinishOrder(customer, rewards);
                    }, "finish_order");
                });
        }
        else
        {
            //sell button listener when GUI has missing resources
            int price = ProductionManager.Instance.GetRemainingRecipeResourcesPremiumPrice(checkOrderResult);

            sellButton.onClick.AddListener(
                () => {
                    // The missing-resource popup receives the negated amounts, the negated price
                    // and FinishOrder as its action.
                    WindowManager.OpenWindow<MissingResourcePopUp>(showChangeUI: false).
                    SetResourceBuyPopUp(popUpNumbers, -price,
                    new UnityAction[] { new UnityAction(() => {
                        CustomerManager.Instance.FinishOrder(customer, rewards);
                    })}, false);
                });
        }

        //sendAwayButton button listener
        sendAwayButton.onClick.AddListener(
            () => {
                // Sending away goes through the same confirmation sub popup as a complete sale.
                OpenSubPopUp(() =>
                {
                    CustomerManager.Instance.SendCustomerAway(customer);
                }, "send_away");
            });
    }

    private void OpenSubPopUp(UnityAction validationAction, string translationKey)
    {
        // While the sub popup is visible a second request is ignored, so accept keeps the first
        // action.
        if (subPopUp.activeInHierarchy)
        {
            return;
        }

        subPopUp.SetActive(true);

        // Cleared so accept runs only the action passed in this call.
        acceptButton.onClick.RemoveAllListeners();
        declineButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();

        acceptButton.onClick.AddListener(validationAction);
        declineButton.onClick.AddListener(CloseSubPopUp);
        closeButton.onClick.AddListener(CloseSubPopUp);

        PopUpText.text = TranslationManager.GetTranslation(translationKey);

        Vector2 vec = PopUpText.GetPreferredValues();
        // The height is the base height plus the text's preferred height; a base of 200 and text
        // of 80 give 280.
        subPopUp.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, subPopUpYSize + vec.y);
    }

    private void CloseSubPopUp()
    {
        subPopUp.SetActive(false);
    }

}
