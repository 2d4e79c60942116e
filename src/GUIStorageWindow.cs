/*
 * Shows one of two storages, food or fellie, as a grid of item buttons with a fill bar measured
 * against that storage's capacity. Open creates the item list, so SpawnFoodItems or
 * SpawnProductItems must run after it. Each spawn call destroys the previous buttons and rebuilds
 * the grid, which lets one window switch between the two views. Item buttons open a donation popup
 * for their item, and the expansion button opens an upgrade popup when a next storage level is
 * configured. Closing refreshes the slots of an open production window.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIStorageWindow : GUIBaseWindow
{
    [SerializeField]
    private Image fillBar;
    [SerializeField]
    private TextMeshProUGUI fillBarText;
    [SerializeField]
    private GameObject scrollRect;
    [SerializeField]
    private GameObject scrollBar;
    [SerializeField]
    private GameObject storageButton;
    [SerializeField]
    private GameObject emptyStorageButton;
    [SerializeField]
    private Button expansionButton;
    [SerializeField]
    private TextMeshProUGUI StorageTypeText;

    /// <summary>
    /// Holds every button from the last spawn call, stocked and empty alike, so DestroyItems can
    /// remove all of them.
    /// </summary>
    private List<GameObject> storedItems;

    private int size;
    /// <summary>
    /// resourceCounter counts item kinds with stock above zero, and amountCount sums their units.
    /// </summary>
    private int resourceCounter;
    private int amountCount;

    private bool enoughMoney;
    private bool enoughPremium;

    public override void Open()
    {
        base.Open();
        storedItems = new List<GameObject>();
        SoundManager.PlayUISound("popup_open", 1.0f);
    }

    public override void OnClickClose()
    {
        base.OnClickClose();
        SoundManager.PlayUISound("popup_close", 0.8f);
        if (WindowManager.IsWindowOpen<GUIProductionWindow>() == true)
        {
            WindowManager.GetActiveWindow<GUIProductionWindow>().SetProductionSlots();
        }
    }

    public void SpawnFoodItems()
    {
        if (storedItems.Count > 0)
        {
            DestroyItems();
        }
        ProductionManager.Instance.CheckStorageFullness(true);
        resourceCounter = 0;
        amountCount = 0;
        StorageTypeText.text = TranslationManager.GetTranslation("food_storage");
        // Only entries with a positive count get a button. Each lambda captures its own item, so
        // each button opens the donation popup for its own key, with true marking the food
        // storage.
        foreach (KeyValuePair<int, int> item in ProductionManager.Storage)
        {
            if (item.Value > 0)
            {
                var storedItem = Instantiate(storageButton);
                storedItem.transform.SetParent(scrollRect.transform, false);
                storedItem.GetComponent<Button>().onClick.AddListener(() => {
                    WindowManager.OpenWindow<ProductDonationPopUp>(true, false, true, false).SetWindow(item.Key, true, this);
                });
                storedItem.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + item.Key);
                storedItem.GetComponentInChildren<TextMeshProUGUI>().text = item.Value.ToString();
                storedItems.Add(storedItem);
                resourceCounter++;
                amountCount += item.Value;
            }
        }
        float capacityPerLevel;
        float.TryParse(ConfigManager.GetGlobalValue("storage_per_extension_slots"), out capacityPerLevel);
        // Capacity is the upgrade level times the per-level config value truncated to int. For
        // example, level 3 with "50" gives 150, so 90 stored shows "90/150" and a fill of 0.6. A
        // value that does not parse leaves capacityPerLevel at 0, so maxCapacity is 0.
        float maxCapacity = BuildingManager.Storage.UpgradeLevel * (int)capacityPerLevel;
        fillBarText.text = amountCount.ToString() + "/" + maxCapacity;
        fillBar.fillAmount = amountCount / maxCapacity;

        // Empty slots pad the grid up to ten: 4 stocked kinds add 6 empty buttons, and ten or more
        // add none.
        if (resourceCounter < 10)
        {
            for (int i = resourceCounter; i < 10; i++)
            {
                var storedItem = Instantiate(emptyStorageButton);
                storedItem.transform.SetParent(scrollRect.transform, false);
                storedItems.Add(storedItem);
            }
        }

        // The expansion button shows only when the config has an upgrade for the next storage
        // level.
        if (ConfigManager.GetBuildingUpgrade(BuildingManager.Storage.BuildingID, BuildingManager.Storage.UpgradeLevel + 1) != null)
        {
            expansionButton.gameObject.SetActive(true);
            SetExpansionButton(true);
        }
        else
        {
            expansionButton.gameObject.SetActive(false);
        }
    }

    public void DestroyItems()
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            Destroy(storedItems[i]);
        }
        // Clearing after destroying keeps destroyed objects out of the list, so the next spawn
        // starts from empty.
        storedItems.Clear();
    }

    /// <summary>
    /// Mirrors SpawnFoodItems for the fellie storage, using FellieStorage, the fellie capacity key
    /// and the fellie storage building, and passes false to the donation and upgrade popups.
    /// </summary>
    public void SpawnProductItems()
    {
        if (storedItems.Count > 0)
        {
            DestroyItems();
        }

        ProductionManager.Instance.CheckStorageFullness(false);
        resourceCounter = 0;
        amountCount = 0;
        StorageTypeText.text = TranslationManager.GetTranslation("fellie_storage");
        foreach (KeyValuePair<int, int> item in ProductionManager.FellieStorage)
        {
            if (item.Value > 0)
            {
                var storedItem = Instantiate(storageButton);
                storedItem.transform.SetParent(scrollRect.transform, false);
                storedItem.GetComponent<Button>().onClick.AddListener(() => {
                    WindowManager.OpenWindow<ProductDonationPopUp>(true, false, true, false).SetWindow(item.Key, false, this);
                });
                storedItem.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + item.Key);
                storedItem.GetComponentInChildren<TextMeshProUGUI>().text = item.Value.ToString();
                storedItems.Add(storedItem);
                resourceCounter++;
                amountCount += item.Value;
            }
        }
        float capacityPerLevel;
        float.TryParse(ConfigManager.GetGlobalValue("fellie_storage_per_extension_slots"), out capacityPerLevel);
        float maxCapacity = BuildingManager.FellieStorage.UpgradeLevel * (int)capacityPerLevel;
        fillBarText.text = amountCount.ToString() + "/" + maxCapacity;
        fillBar.fillAmount = amountCount / maxCapacity;

        if (resourceCounter < 10)
        {
            for (int i = resourceCounter; i < 10; i++)
            {
                var storedItem = Instantiate(emptyStorageButton);
                storedItem.transform.SetParent(scrollRect.transform, false);
                storedItems.Add(storedItem);
            }
        }

        if (ConfigManager.GetBuildingUpgrade(BuildingManager.FellieStorage.BuildingID, BuildingManager.FellieStorage.UpgradeLevel + 1) != null)
        {
            expansionButton.gameObject.SetActive(true);
            SetExpansionButton(false);
        }
        else
        {
            expansionButton.gameObject.SetActive(false);
        }
    }

    private void SetExpansionButton(bool foodOrFellie)
    {
        // Every spawn reconfigures the same button, so earlier listeners are removed first;
        // otherwise switching views would open one upgrade popup per past spawn.
        expansionButton.onClick.RemoveAllListeners();
        expansionButton.onClick.AddListener(() =>
        {
            WindowManager.OpenWindow<UpgradePopUp>(true, false, true, false).SetStorageUpgradePopUp(foodOrFellie, this);
        });
    }
}
