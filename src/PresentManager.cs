/*
 * Keeps a list of presents, each a type, an ID and an amount, which the rest of the game adds
 * through AddPresent and the crate window hands back through RedeemPresent. Redeeming credits the
 * player, spawns buildings or fellies, or fills storages, then removes the present from the list
 * unless a branch returns early. The list is serialized into the save module on GameManager.OnSave
 * and appended to on GameManager.OnLoad. Crate particles follow whether the list holds anything.
 * Clicks on the crate open its window once the grid has loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Alvario.Modules.SaveLoad;

/// <summary>
/// Class to hold present variables/variables
/// </summary>
public class Present
{
    /// <summary>
    /// The presents type like money or building
    /// </summary>
    public presentType Type;

    /// <summary>
    /// The ID of the present
    /// </summary>
    public int ID;

    /// <summary>
    /// The amount of present items
    /// </summary>
    public int Amount;
}

/// <summary>
/// Scene singleton: the static members all go through Instance, so Awake must have run before any
/// of them is used.
/// </summary>
public class PresentManager : MonoBehaviour
{
    /// <summary>
    /// The instance of PresentManager
    /// </summary>
    public static PresentManager Instance;

    /// <summary>
    /// contains all presents
    /// </summary>
    List<Present> presents;

    /// <summary>
    /// Ray from the mouse position
    /// </summary>
    Ray mouseRay;

    /// <summary>
    /// Raycast Hit
    /// </summary>
    RaycastHit hit;

    /// <summary>
    /// Getter for present list
    /// </summary>
    /// <value>The presents.</value>
    public static List<Present> Presents
    {
        get
        {
            // Hands out the live list, not a copy, so callers that change it change what is saved
            // and what IsSomethingInCrate sees.
            return PresentManager.Instance.presents;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // Created here so that LoadPresents, which only appends, always has a list to fill.
        presents = new List<Present>();

        // Each subscription is removed before it is added, so running Awake again leaves one
        // handler per event instead of two.
        GameManager.OnSave -= SavePresents;
        GameManager.OnSave += SavePresents;

        GameManager.OnLoad -= LoadPresents;
        GameManager.OnLoad += LoadPresents;

        // Click handling and particle state wait for the grid, because OpenCrateWindow raycasts
        // against placed buildings.
        GridManagerV2.OnGridLoaded -= Initialize;
        GridManagerV2.OnGridLoaded += Initialize;
    }

    void Initialize()
    {
        InputManager.Click -= OpenCrateWindow;
        InputManager.Click += OpenCrateWindow;

        // Sets the particles from the current list, so a crate holding saved presents shows them
        // from the start.
        IsSomethingInCrate();
    }

    void OnDisable()
    {
        // Removes every subscription made in Awake and Initialize, so a disabled manager no longer
        // reacts to clicks, saves or loads.
        InputManager.Click -= OpenCrateWindow;

        GameManager.OnSave -= SavePresents;
        GameManager.OnLoad -= LoadPresents;

        GridManagerV2.OnGridLoaded -= Initialize;
    }

    /// <summary>
    /// Checks if something is in the crate
    /// </summary>
    public static void IsSomethingInCrate()
    {
        // if crate is empty disable particles, otherwise enable
        if (Instance.presents.Count > 0)
        {
            // Particles are on while at least one present is waiting and off when the list is
            // empty.
            CrateParticles.SetParticles(true);
        }
        else
        {
            CrateParticles.SetParticles(false);
        }
    }

    /// <summary>
    /// Enables the crate particles
    /// </summary>
    public static void EnableCrateParticles()
    {
        CrateParticles.SetParticles(true);
    }

    /// <summary>
    /// Disables the crate particles
    /// </summary>
    public static void DisableCrateParticles()
    {
        CrateParticles.SetParticles(false);
    }

    /// <summary>
    /// Method to add a present to the crate
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="id">Identifier.</param>
    /// <param name="amount">Amount.</param>
    public static void AddPresent(presentType type, int id, int amount)
    {
        // Duplicates are allowed: the same type and ID added twice become two separate entries.
        PresentManager.Instance.presents.Add(new Present() { Type = type, ID = id, Amount = amount });

        EnableCrateParticles();

        // CancelInvoke clears every pending Invoke on this component, so several presents added
        // within 0.1 seconds open the info window only once.
        Instance.CancelInvoke();
        Instance.Invoke("OpenPresentInfoWindow", 0.1f);
    }

    /// <summary>
    /// Opens the present info window
    /// </summary>
    void OpenPresentInfoWindow()
    {
        WindowManager.OpenWindow<GUIPresentInfo>(
                    ignoreSimilarAction: true, closeAllWindows: false,
                    openOverEverything: true, shouldBlur: false, withFoodButtons: false, animated: true);
    }

    /// <summary>
    /// Opens the crate window when clicking at the present
    /// </summary>
    public void OpenCrateWindow(Vector3 mousePosition)
    {
        // Clicks are ignored while the building manager is active, so placing a building never
        // opens the crate.
        if (BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active)
        {
            return;
        }

        mouseRay = CameraManager.GameCamera.ScreenPointToRay(mousePosition);

        // Only colliders on the building layer within 1000 units are hit, and among them only one
        // tagged "Crate" opens the window.
        if (Physics.Raycast(mouseRay, out hit, 1000f, (int)BuildingManager.Instance.BuildingLayer))
        {
            if (hit.collider.tag == "Crate")
            {
                WindowManager.OpenWindow<GUICrateWindow>(
                    ignoreSimilarAction: true, closeAllWindows: false,
                    openOverEverything: true, shouldBlur: false, withFoodButtons: false, animated: true);
            }
        }
    }

    /// <summary>
    /// Method for redeeming presents
    /// </summary>
    /// <param name="present">Present.</param>
    public void RedeemPresent(Present present, RectTransform uiPosition)
    {
        // With two or more fingers on the screen the call does nothing and the present stays in
        // the list.
        if (Input.touchCount >= 2)
        {
            return;
        }

        switch (present.Type)
        {
            // for currency presents
            case presentType.Currency:
                GameObject moneyObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);

                // The ID picks the target: 0 money, 1 premium, 2 experience, 3 a shorter customer
                // waiting time. Each also flies an effect toward its UI counter.
                switch (present.ID)
                {
                    case 0:
                        PlayerManager.AddMoney(present.Amount);
                        moneyObject.GetComponent<FlyingResources>().SetParticleEffect(
                            uiPosition.position,
                            UIMainTop.TransformMoney.position,
                            0,
                            (short)present.Amount,
                            true
                        );
                        break;
                    case 1:
                        // AddPremium also asks GameManager to save, and with a positive amount
                        // that request is made with true.
                        PlayerManager.AddPremium(present.Amount);
                        moneyObject.GetComponent<FlyingResources>().SetParticleEffect(
                            uiPosition.position,
                            UIMainTop.TransformPremium.position,
                            1,
                            (short)present.Amount,
                            true
                        );
                        break;
                    case 2:
                        // AddExperience can raise the level, which fires the level-changed event
                        // and opens the level-up window.
                        PlayerManager.AddExperience(present.Amount);
                        moneyObject.GetComponent<FlyingResources>().SetParticleEffect(
                            uiPosition.position,
                            UIMainTop.TransformExperience.position,
                            (int)Currency.Experience,
                            (short)present.Amount,
                            true
                        );
                        break;
                    case 3:
                        CustomerManager.DecreaseWaitingTime(present.Amount);
                        moneyObject.GetComponent<FlyingResources>().SetParticleEffect(
                            uiPosition.position,
                            UIMainTop.TransformVisitors.position,
                            3,
                            (short)present.Amount,
                            true
                        );
                        break;
                    default:
                        // An unknown currency ID returns before the removal at the end, so that
                        // present stays in the crate.
                        return;
                }

                break;

            // for building presents
            case presentType.Building:
                ConfigSchemes.DataBuilding buildingData = ConfigManager.GetBuilding(present.ID);
                // Snapshots money and premium, so PlayerManager.SetToPrePurchase can put both back
                // to these values.
                PlayerManager.SavePrePurchaseValues();

                // Amount is counted down once per spawned building. If space runs out partway, the
                // early return leaves the present in the list holding only the copies not yet
                // placed.
                for (; present.Amount > 0; present.Amount--)
                {
                    // Each branch below spawns only when the FindFreeSpace entry it checks, or the
                    // free-cell position for 1x1, has a y other than -10000. The first branch that
                    // passes wins.
                    Vector3[] nextData = GridManagerV2.Instance.FindFreeSpace();
                    Vector2 sizeXY = new Vector2(buildingData.SIZE_X, buildingData.SIZE_Y);               

                    if (buildingData.SIZE_Y == 6 && nextData[0].y != -10000 || nextData[1].y != -10000)
                    {
                        BuildingManager.Instance.SpawnBuilding(buildingData.SHOP_CATEGORY, sizeXY, buildingData.ID);
                        WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
                    }
                    else if (buildingData.SIZE_Y == 3 && nextData[2].y != -10000)
                    {
                        BuildingManager.Instance.SpawnBuilding(buildingData.SHOP_CATEGORY, sizeXY, buildingData.ID);
                        WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
                    }
                    else if (buildingData.SIZE_Y == 2 && nextData[3].y != -10000)
                    {
                        BuildingManager.Instance.SpawnBuilding(buildingData.SHOP_CATEGORY, sizeXY, buildingData.ID);
                        WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
                    }
                    else if (buildingData.SIZE_X == 2 && buildingData.SIZE_Y == 1 && nextData[4].y != -10000)
                    {
                        BuildingManager.Instance.SpawnBuilding(buildingData.SHOP_CATEGORY, sizeXY, buildingData.ID);
                        WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
                    }
                    else if (buildingData.SIZE_X == 1 && buildingData.SIZE_Y == 2 && nextData[5].y != -10000)
                    {
                        BuildingManager.Instance.SpawnBuilding(buildingData.SHOP_CATEGORY, sizeXY, buildingData.ID);
                        WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
                    }
                    else if (buildingData.SIZE_X == 1 && buildingData.SIZE_Y == 1 &&
                            GridManagerV2.Instance.GetFreeCellPosition().y != -10000)
                    {
                        BuildingManager.Instance.SpawnBuilding(buildingData.SHOP_CATEGORY, sizeXY, buildingData.ID);
                        WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
                    }
                    else
                    {
                        // When no branch passes, the not-enough-space popup opens for this
                        // building ID and the method returns without removing the present.
                        WindowManager.OpenWindow<NotEnoughSpacePopUp>(
                            ignoreSimilarAction: true, closeAllWindows: false,
                            openOverEverything: true, shouldBlur: false, withFoodButtons: false, animated: true)
                            .SetAsNotEnoughSpaceIslandExtensionPopUp(null, buildingData.ID);
                        return;
                    }
                }

                break;

            case presentType.Fellie:

                // The ID packs two values: the last digit is the fellie and the rest, minus one,
                // is the enclosure. For example, 23 gives fellie 3 in enclosure 1.
                int fellieID = present.ID % 10;
                int enclosureID = (present.ID / 10) - 1;

                // Every enclosure whose data ID matches gets a new level 1 idle fellie. The
                // present's Amount is not used here.
                for (int i = 0; i < FellieManager.FellieEnclosures.Count; i++)
                {
                    if (enclosureID == FellieManager.FellieEnclosures[i].Data.ID)
                    {
                        FellieData fellieData = new FellieData();
                        fellieData.EnclosureID = enclosureID;
                        fellieData.PortalID = FellieManager.FellieEnclosures[i].Data.PortalData.PortalID;
                        fellieData.ID = fellieID;
                        fellieData.Level = 1;
                        fellieData.StateOfProduction = FellieData.FellieDataState.Idle;

                        FellieManager.ActivateEnclosureAndSpawnFellie(enclosureID, fellieData, FellieEnclosure.FellieSpawnSequenceState.Init, true);
                    }
                }

                break;

            case presentType.Resource:

                ConfigSchemes.DataItem data = ConfigManager.GetItem(present.ID);

                // Items made by "harvest" or "produce" go to the main storage. Any other
                // production type goes to the fellie storage.
                if (data.PRODUCTION_TYPE == "harvest" ||
                        data.PRODUCTION_TYPE == "produce")
                {
                    // Passing the amount lets the check judge fullness including this present
                    // before StorageFull is read.
                    ProductionManager.Instance.CheckStorageFullness(true, present.Amount);

                    if (ProductionManager.StorageFull)
                    {
                        WindowManager.OpenWindow<StorageFullPopUp>(
                            ignoreSimilarAction: true, closeAllWindows: false,
                            openOverEverything: true, shouldBlur: false, withFoodButtons: false, animated: true)
                            .SetStorageFullPopUp(true);
                        // A full storage shows the popup and returns, so the present stays in the
                        // crate to be redeemed later.
                        return;
                    }

                    ProductionManager.AddToStorages(present.ID, present.Amount);

                    GameObject resourceObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
                    resourceObject.GetComponent<FlyingResources>().SetParticleEffect(
                        uiPosition.position,
                        BuildingManager.Storage.transform.position,
                        present.ID,
                        (short)present.Amount,
                        true
                    );
                }
                else
                {
                    ProductionManager.Instance.CheckStorageFullness(false, present.Amount);

                    if (ProductionManager.FellieStorageFull)
                    {
                        WindowManager.OpenWindow<StorageFullPopUp>(
                            ignoreSimilarAction: true, closeAllWindows: false,
                            openOverEverything: true, shouldBlur: false, withFoodButtons: false, animated: true)
                            .SetStorageFullPopUp(false);
                        return;
                    }

                    ProductionManager.AddToStorages(present.ID, present.Amount);

                    GameObject fellieResourceObject = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
                    fellieResourceObject.GetComponent<FlyingResources>().SetParticleEffect(
                        uiPosition.position,
                        BuildingManager.FellieStorage.transform.position,
                        present.ID,
                        (short)present.Amount,
                        true
                    );
                }
                break;

            default:
                break;

        }

        // Reached only when the case did not return early. Removal goes by reference, so only this
        // entry leaves the list, even if an equal present exists.
        presents.Remove(present);
    }

    /// <summary>
    /// Method for saving present list
    /// </summary>
    void SavePresents()
    {
        // Keys are the list positions 0 to Count minus 1, which LoadPresents depends on when it
        // reads them back in order.
        Dictionary<int, Present> data = new Dictionary<int, Present>();

        for (int i = 0; i < presents.Count; i++)
        {
            data.Add(i, presents[i]);
        }

        // The whole dictionary is stored as one JSON string under "presentData", replacing the
        // previous one.
        SaveManager.Module.Set<string>("presentData", JsonConvert.SerializeObject(data));
    }

    /// <summary>
    /// Method for loading the present list
    /// </summary>
    void LoadPresents()
    {
        // With nothing saved, the list from Awake stays as it is.
        if (SaveManager.Module.Get<string>("presentData") == null)
            return;

        Dictionary<int, Present> data = JsonConvert.DeserializeObject<Dictionary<int, Present>>(SaveManager.Module.Get<string>("presentData"));

        // Reads keys 0 through Count minus 1 in turn, so list order is kept. Entries are appended,
        // not substituted, so anything already in the list stays in front of them.
        for (int i = 0; i < data.Count; i++)
        {
            presents.Add(data[i]);
        }
    }
}
