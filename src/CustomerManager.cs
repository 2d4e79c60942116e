/*
 * Runs the customer loop for parking-space buildings. A countdown creates a customer with a random
 * type and a generated order, and the customer lands on the first free parking space. Serving or
 * dismissing a customer frees the space, pays any rewards and raises the parking events. Occupancy
 * is read from the tag of each parking building's first child, so landing code makes each alien
 * the first child and leaving code detaches it. The customer and parking lists are static and
 * shared through Instance. Start-up waits for both a fellie-loaded and a language-loaded event,
 * then restores saved customers and timers, spawns customers for time spent offline and starts the
 * countdown in Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Newtonsoft.Json;
using System.Globalization;

public class CustomerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; every static member below dereferences it, so none of them can run before this
    /// object has woken.
    /// </summary>
    public static CustomerManager Instance;
    /// <summary>
    /// Holds only customers that have finished landing or were restored from a save; SpawnCustomer
    /// adds a customer after its landing coroutine ends. It is static, and OnDisable clears it.
    /// </summary>
    private static List<Customer> customers = new List<Customer>();
    /// <summary>
    /// Registered through AddParkingSpace and RemoveParkingSpace; list order decides which free
    /// space a new customer lands on, because spawning takes the first free one.
    /// </summary>
    private static List<BaseBuilding> parkingSpaces = new List<BaseBuilding>();
    public delegate void ParkingSpace();
    /// <summary>
    /// Raised when a space is freed or added, and once after loading when a space is free.
    /// </summary>
    public static ParkingSpace OnFreeingParkingSpace;
    /// <summary>
    /// Raised when a space is removed, after loading when none is free, and when offline arrivals
    /// exceed the free spaces.
    /// </summary>
    public static ParkingSpace OnLessParkingSpace;
    /// <summary>
    /// When false, OpenCustomerWindow ignores taps.
    /// </summary>
    public static bool allowedToZoom = true;
    [SerializeField]
    private AnimationCurve xAxisMovement, yAxisMovement, zAxisMovement;
    private Vector3 currentVelocity;
    /// <summary>
    /// Config fellie list, filled in Initializing and searched by GetFellieProductionStats.
    /// </summary>
    private List<ConfigSchemes.DataFellies> fellieData;
    /// <summary>
    /// Gates the countdown in Update and the OnFreeingParkingSpace call in AddParkingSpace. It
    /// becomes true at the end of LoadSatisfactionSystemData, and StartCounting and StopCounting
    /// toggle it.
    /// </summary>
    private bool finishedLoading = false;
    /// <summary>
    /// Initialize is subscribed to two load events; the first call only flips this flag, so
    /// Initializing runs on the second call.
    /// </summary>
    private bool allOthersloaded = false;

    private Vector3 flyingAwayVelocity;
    /// <summary>
    /// UTC time of the last save, as written by DateTime.ToString.
    /// </summary>
    private string lastTime;
    /// <summary>
    /// Seconds until the next customer. The buffer holds seconds that overshot zero;
    /// CalculateNewCustomerTimer subtracts it from the next interval.
    /// </summary>
    private double nextCustomerTimer = 0, nextCustomerTimerBuffer = 0;
    /// <summary>
    /// Drives how long the interval between customers is, and is saved with the timers.
    /// </summary>
    private int servedCustomers = 0;

    /// <summary>
    /// Seconds until the next flyby wave. Initializing replaces this starting value with the
    /// configured flyby timer.
    /// </summary>
    private double flybyCounter = 5000;
    /// <summary>
    /// Rows of [chance, itemID], rebuilt for each customer by GenerateOrderPool and consumed by
    /// CreateOrder, which zeroes every row it picks.
    /// </summary>
    private float[][] orderPool;
    private bool parkingSpaceAvailable;
    /// <summary>
    /// Three customer types by six fellie slots, parsed from global config in GetTypeChances.
    /// </summary>
    private float[][] typeChances;
    /// <summary>
    /// Count of pool rows with zero chance. GenerateOrderPool sets it and CreateOrder raises it, so
    /// that Length minus this is the number of rows still drawable.
    /// </summary>
    private int zeroAmount;

    /// <summary>
    /// Screen positions the reward effects fly to, read once in Initializing.
    /// </summary>
    private Vector3 moneyUIPosition, expUIPosition;
    private float flybyCustomerPoints, flybyTimer;
    private int flybyAmount;

    /// <summary>
    /// Set when focus is lost and read when focus returns.
    /// </summary>
    private DateTime toBackgroundTime;
    /// <summary>
    /// Makes OnApplicationFocus skip its first callback, so toBackgroundTime is only read after a
    /// focus loss has set it.
    /// </summary>
    private bool freshStart = true;
    public static double NextCustomerTimer
    {
        get { return Instance.nextCustomerTimer; }
    }
    public static bool ParkingSpaceAvailable
    {
        get { return Instance.parkingSpaceAvailable; }
    }
    /// <summary>
    /// Removing each handler before adding it keeps it registered at most once for this instance on
    /// these events.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        FellieManager.OnFelliesLoaded -= Initialize;
        FellieManager.OnFelliesLoaded += Initialize;
        GameManager.OnSave -= SaveCustomers;
        GameManager.OnSave += SaveCustomers;
        GameManager.OnSave -= SaveSatisfactionSystemData;
        GameManager.OnSave += SaveSatisfactionSystemData;

        InputManager.Click -= OpenCustomerWindow;
        InputManager.Click += OpenCustomerWindow;
    }
    /// <summary>
    /// Initialize also listens here, so the two-call gate in Initialize needs both this event and
    /// FellieManager.OnFelliesLoaded before setup runs.
    /// </summary>
    void Start()
    {
        Alvario.Modules.Translation.TranslationModule.OnLanguageLoaded -= Initialize;
        Alvario.Modules.Translation.TranslationModule.OnLanguageLoaded += Initialize;
    }
    /// <summary>
    /// Converts time spent offline into a number of arrivals, using the current interval for every
    /// one of them. Calling CalculateNewCustomerTimer also clears or uses the buffer and can spawn
    /// customers when the buffer exceeds an interval.
    /// </summary>
    private int CalculateOfflineChanges(double timeDif)
    {
        double currentCustomerTimer = CalculateNewCustomerTimer();
        int newCustomers = Mathf.FloorToInt((float)timeDif / (float)currentCustomerTimer);

        if (newCustomers > 0)
        {
            // The timer becomes the remaining part of the current interval. Example: 1000 s offline
            // with a 300 s interval gives 3 customers and a timer of 200.
            nextCustomerTimer = currentCustomerTimer - timeDif % currentCustomerTimer;
        }
        else
        {
            // Less than one interval passed, so the saved timer just runs down; if it goes
            // negative, the next countdown in Update spawns a customer.
            nextCustomerTimer -= timeDif;

        }

        return newCustomers;
    }

    /// <summary>
    /// Predicts one arrival per free parking space as cumulative offsets. The first uses the
    /// running timer and the later ones use fresh intervals. Example: timer 120, interval 300 and
    /// three free spaces give 120, 420 and 720 seconds. Each CalculateNewCustomerTimer call also
    /// rewrites nextCustomerTimerBuffer.
    /// </summary>
    public static List<TimeSpan> GetCustomerArrivalTimes()
    {
        List<TimeSpan> arrivalTimes = new List<TimeSpan>();
        double currentArrivalTime = 0;
        double tempArrivalSeed = Instance.nextCustomerTimer;
        for (int i = Instance.GetFreeParkingSpaceAmount(); i > 0; i--)
        {
            currentArrivalTime += tempArrivalSeed;
            TimeSpan t = TimeSpan.FromSeconds(currentArrivalTime);

            arrivalTimes.Add(t);
            tempArrivalSeed = Instance.CalculateNewCustomerTimer();
        }
        return arrivalTimes;
    }

    private int GetFreeParkingSpaceAmount()
    {
        int freeSpaces = 0;
        for (int i = 0; i < parkingSpaces.Count; i++)
        {
            // A space counts as free unless its first child is tagged Customer, which is how
            // landed aliens are placed.
            if(parkingSpaces[i].transform.GetChild(0).tag != "Customer")
            {
                freeSpaces++;
            }
        }
        return freeSpaces;
    }

    /// <summary>
    /// Order amount is how much the item's fellie makes in a random number of hours at its current
    /// level, rounded up, so any positive result asks for at least one.
    /// </summary>
    private int CalculateOrderAmount(int itemID)
    {
        float fellieProductionAmount = 0;

        float productionHours = UnityEngine.Random.Range(ConfigManager.GetLevel(PlayerManager.Level).PRODUCTION_HOUR_RANGE_CUSTOMER[0], //from
            ConfigManager.GetLevel(PlayerManager.Level).PRODUCTION_HOUR_RANGE_CUSTOMER[1]);//to
        float[] speedAndOutput = GetFellieProductionStats(itemID);

        // Hours become seconds, then harvest cycles of DURATION, scaled by the level speed and the
        // output percentage. Example: 2 hours, DURATION 600, speed 100, HARVEST_OUTPUT 1, amount
        // 100 gives 7200/600 × 1 × 1 × 1 = 12. With the default stats of 1 and 1 the factors 100
        // and 0.01 cancel.
        fellieProductionAmount = productionHours * 60 * 60 // in seconds
            / ConfigManager.GetItem(itemID).DURATION
            * (100 / speedAndOutput[0]) * ConfigManager.GetItem(itemID).HARVEST_OUTPUT
            * (speedAndOutput[1] / 100);

        // A MAX_WANTED of -1 means no cap.
        if (ConfigManager.GetItem(itemID).MAX_WANTED != -1 && fellieProductionAmount > ConfigManager.GetItem(itemID).MAX_WANTED)
        {
            fellieProductionAmount = ConfigManager.GetItem(itemID).MAX_WANTED;
        }

        return Mathf.CeilToInt(fellieProductionAmount);

    }

    /// <summary>
    /// Closes an open customer window after a customer leaves.
    /// </summary>
    private void CheckCustomerWindowNecessity()
    {
        if (!WindowManager.IsWindowOpen<GUICustomerWindow>())
            return;
        WindowManager.GetActiveWindow<GUICustomerWindow>().OnClickClose();
    }

    /// <summary>
    /// Finds the first free space; on none, the UI counter stops and availability turns false.
    /// </summary>
    private void CheckParkingSpaceAvailability()
    {
        bool wasAvailable = parkingSpaceAvailable;
        for (int i = 0; i < parkingSpaces.Count; i++)
        {
            if (parkingSpaces[i].transform.GetChild(0).tag != "Customer")
            {
                parkingSpaceAvailable = true;
                if (wasAvailable != parkingSpaceAvailable)
                {
                    // Runs only on a change from full to free. The result is not kept, but the
                    // call still resets or uses the buffer and may spawn a customer.
                    CalculateNewCustomerTimer();
                }
                return;
            }
        }
        UIMainTop.StopCustomerCounterCoroutine();
        parkingSpaceAvailable = false;
    }

    /// <summary>
    /// Draws items by roulette over orderPool until the last slot holds an item or 50 draws have
    /// failed. MIN_MAX_AMOUNT[0] must be at least 1, because the loop condition reads the last
    /// slot.
    /// </summary>
    private int[][] CreateOrder(int type)
    {
        int[] minMaxAmount = ConfigManager.GetLevel(PlayerManager.Level).MIN_MAX_AMOUNT;
        // Integer Random.Range excludes its upper bound, so +1 makes the maximum order size
        // reachable.
        int orderSize = UnityEngine.Random.Range(minMaxAmount[0], minMaxAmount[1] + 1);
        int[][] order = new int[orderSize][];
        for (int i = 0; i < orderSize; i++)
        {
            order[i] = new int[2];
        }
        int filledSlots = 0;
        int attempts = 0;
        while (order[orderSize - 1][0] == 0)
        {
            attempts++;
            // Bounded because every pool chance may already be zero, or the chances may add up to
            // less than 1. The slots left unfilled are cut off after the loop.
            if (attempts > 50)
            {
                UnityEngine.Debug.Log("it would run forever");
                break;
            }
            float rng = UnityEngine.Random.Range(0f, 1f);
            float sum = 0;
            for (int i = 0; i < orderPool.Length; i++)
            {
                sum += orderPool[i][0];
                // Roulette pick: the first row whose running chance total exceeds rng wins;
                // zero-chance rows can never win, so an item is not picked twice from the same
                // row.
                if (rng < sum)
                {
                    order[filledSlots][0] = (int)orderPool[i][1];
                    order[filledSlots][1] = CalculateOrderAmount((int)orderPool[i][1]);
                    filledSlots++;
                    zeroAmount++;
                    //spread the chance of the chosen item over the remaining items
                    float takenChance = orderPool[i][0];
                    orderPool[i][0] = 0;
                    // The picked chance is shared among the rows still drawable. Example: chances
                    // 0.4, 0.3, 0.3, 0 with zeroAmount 1; picking 0.4 makes zeroAmount 2 and
                    // addedChance 0.4/(4-2) = 0.2, leaving 0.5 and 0.5.
                    float addedChance = takenChance / ((float)orderPool.Length - (float)zeroAmount);
                    for (int j = 0; j < orderPool.Length; j++)
                    {
                        if (orderPool[j][0] != 0)
                        {
                            orderPool[j][0] += addedChance;
                        }
                    }
                    break;
                }
            }
        }
        // Item 0 is no config item, so an order never keeps slots that were not filled.
        if (filledSlots < orderSize)
        {
            Array.Resize(ref order, filledSlots);
        }
        return order;
    }

    /// <summary>
    /// Moving the timer to or below zero stores the overshoot in the buffer, and the timer stays
    /// negative. Example: timer 100, minus 250, gives timer -150 and buffer +150. The next
    /// countdown with a free space spawns a customer, and the following interval is 150 seconds
    /// shorter.
    /// </summary>
    public static void DecreaseWaitingTime(int seconds)
    {
        Instance.nextCustomerTimer -= seconds;
        if (Instance.nextCustomerTimer <= 0)
        {
            Instance.nextCustomerTimerBuffer += Instance.nextCustomerTimer * -1;
        }
    }
    /// <summary>
    /// Interval in seconds is round(served^2.5 × 0.1 + 5) minutes minus the buffer. Example: 0
    /// served gives 300, and 4 served gives round(8.2) = 8 minutes, or 480. The result is capped at
    /// 43200 seconds.
    /// </summary>
    private double CalculateNewCustomerTimer()
    {
        double customerTime = 0;
        customerTime = Mathf.Round(Mathf.Pow(servedCustomers, 2.5f) * 0.1f + 5f) * 60 - nextCustomerTimerBuffer;

        if (customerTime > 43200)
        {
            customerTime = 43200;
        }

        // When the buffer exceeds an interval, a customer is spawned and the call repeats with the
        // buffer shrunk by one interval. Example: buffer 700 and interval 300 give -400, then
        // -100, so two customers arrive and 200 is returned. With no free space, the negative
        // value is returned.
        if (customerTime < 0)
        {
            nextCustomerTimerBuffer = customerTime * -1;
            CreateNewCustomer();
            if (parkingSpaceAvailable)
            {
                customerTime = CalculateNewCustomerTimer();
            }
        }
        else
        {
            nextCustomerTimerBuffer = 0;
        }

        return customerTime;
    }

    /// <summary>
    /// The parking event is held back until loading has finished; LoadSatisfactionSystemData raises
    /// the right event itself at that point.
    /// </summary>
    public static void AddParkingSpace(BaseBuilding building)
    {
        parkingSpaces.Add(building);
        Instance.CheckParkingSpaceAvailability();
        if (OnFreeingParkingSpace != null && Instance.finishedLoading)
        {
            OnFreeingParkingSpace();
        }
    }

    /// <summary>
    /// True only when at least two customers are present.
    /// </summary>
    public static bool AnyMoreCustomers()
    {
        if (customers.Count > 1)
        {
            return true;
        }
        return false;
    }

    /// <returns>int[0] is Exp int[1] is money</returns>
    public static int[] CalculateRewards(Customer customer)
    {
        int[] rewards = new int[2];
        for (int i = 0; i < customer.Order.Length; i++)
        {
            ConfigSchemes.DataItem item = ConfigManager.GetItem(customer.Order[i][0]);
            rewards[0] += (int)((float)item.HARVEST_XP * (float)customer.Order[i][1] * customer.ExpReward);
            rewards[1] += (int)((float)item.PRICE_MONEY * (float)customer.Order[i][1] * customer.MoneyReward);
        }
        return rewards;
    }

    /// <summary>
    /// //calculates the missing amount to fullfill the order
    /// </summary>
    /// <param name="order"></param>
    /// <returns>Dictionary with the keyword itemID and the amount want to return</returns>
    public static Dictionary<int, int> CheckOrder(int[][] order)
    {
        Dictionary<int, int> missingItems = new Dictionary<int, int>();
        for (int i = 0; i < order.Length; i++)
        {
            if (ProductionManager.FellieStorage.ContainsKey(order[i][0]))
            {
                if (ProductionManager.FellieStorage[order[i][0]] < order[i][1])
                {
                    // Missing amount is wanted minus stock. Example: stock 2 and wanted 5 record
                    // 3. Items absent from FellieStorage count in full.
                    missingItems.Add(order[i][0], Mathf.Abs(ProductionManager.FellieStorage[order[i][0]] - order[i][1]));
                }
            }
            else
            {
                missingItems.Add(order[i][0], order[i][1]);
            }
        }
        return missingItems;
    }


    public static List<Customer> GetCustomerListForSmoothCameraMovement()
    {
        // Sorted by z from high to low, then by x from low to high.
        return customers.OrderByDescending(c => c.ReferenceAlien.transform.position.z).ThenBy(c => c.ReferenceAlien.transform.position.x).ToList();
    }



    /// <summary>
    /// Unlike AddParkingSpace, this raises its event even before loading has finished.
    /// </summary>
    public static void RemoveParkingSpace(BaseBuilding building)
    {
        parkingSpaces.Remove(building);
        Instance.CheckParkingSpaceAvailability();
        if (OnLessParkingSpace != null)
        {
            OnLessParkingSpace();
        }
    }


    /// <summary>
    /// Does nothing when no space is free. The type picks a reward-multiplier band, and a higher
    /// type gets a higher band. A type outside 0–2 leaves the multipliers as the new Customer holds
    /// them. The pool must be built from the type before the order is drawn from it.
    /// </summary>
    public void CreateNewCustomer()
    {
        if (!parkingSpaceAvailable)
            return;
        Customer customer = new Customer();
        customer.Type = GetCustomerType();

        switch (customer.Type)//calculate random money reward
        {
            case 0:
                customer.MoneyReward = UnityEngine.Random.Range(1f, 1.2f);
                customer.ExpReward = UnityEngine.Random.Range(1f, 1.2f);
                break;
            case 1:
                customer.MoneyReward = UnityEngine.Random.Range(1.2f, 1.4f);
                customer.ExpReward = UnityEngine.Random.Range(1.2f, 1.4f);
                break;
            case 2:
                customer.MoneyReward = UnityEngine.Random.Range(1.4f, 1.6f);
                customer.ExpReward = UnityEngine.Random.Range(1.4f, 1.6f);
                break;
        }
        GenerateOrderPool(customer.Type);
        customer.Order = CreateOrder(customer.Type);
        // normally 8f arrival time!
        StartCoroutine(SpawnCustomer(8, customer));
    }
    /// <summary>
    /// Fixed one-line order with the default type and a 3-second landing, and no order pool.
    /// </summary>
    public void CreateTutorialCustomer()//after the fish processing is unlocked
    {
        if (!parkingSpaceAvailable)
            return;
        Customer customer = new Customer();
        customer.Order = new int[1][];
        customer.Order[0] = new int[] { 148, 1 };
        StartCoroutine(SpawnCustomer(3, customer));
    }
    /// <summary>
    /// Takes the ordered items from storage, pays rewards with flying effects, counts quest and
    /// achievement progress, then frees the space. The alien must be detached before
    /// CheckParkingSpaceAvailability, because that check reads the building's first child.
    /// servedCustomers++ lengthens every later interval.
    /// </summary>
    public void FinishOrder(Customer customer, int[] rewards)
    {
        for (int i = 0; i < customer.Order.Length; i++)
        {
            ProductionManager.AddToStorages(customer.Order[i][0], -customer.Order[i][1]);
        }
        PlayerManager.AddExperience(rewards[0]);
        PlayerManager.AddMoney(rewards[1]);
        GameObject expReward = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        GameObject moneyReward = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);

        expReward.GetComponent<FlyingResources>().SetParticleEffect(customer.ReferenceAlien.transform.position, expUIPosition, (int)Currency.Experience, (short)rewards[0]);
        moneyReward.GetComponent<FlyingResources>().SetParticleEffect(customer.ReferenceAlien.transform.position, moneyUIPosition, (int)Currency.Money, (short)rewards[1]);

        QuestManager.UpdateMediumQuests(Quests.serveCustomers);
        AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.serveXCustomers, 1);

        customers.Remove(customer);
        customer.ReferenceAlien.transform.SetParent(null);
        SetParkingSpaceParticles(false, customer);
        StartCoroutine(FlyAway(customer.ReferenceAlien, 8));
        servedCustomers++;
        CheckCustomerWindowNecessity();
        CheckParkingSpaceAvailability();
        if (OnFreeingParkingSpace != null)
        {
            OnFreeingParkingSpace();
        }
    }
    /// <summary>
    /// //this allows for multiple customers to arrive at the same time
    /// </summary>
    /// <param name="customer"></param>
    /// <returns></returns>
    public bool IsCustomerServicable(out Customer customer)
    {
        for (int i = 0; i < customers.Count; i++)
        {
            int correctItemAmount = 0;
            for (int j = 0; j < customers[i].Order.Length; j++)
            {
                if (ProductionManager.Instance.GetStorageAmount(customers[i].Order[j][0], true) >= customers[i].Order[j][1])
                {
                    correctItemAmount++;
                }
            }
            //all orderItems are available in the storage, order can be fullfilled, send back the customer
            if (correctItemAmount == customers[i].Order.Length)
            {
                customer = customers[i];
                return true;
            }
        }
        customer = null;
        return false;
    }
    /// <summary>
    /// //generates a pool of all items and how possible the customer somehow wants them ignoring null values
    /// </summary>
    /// <param name="type"></param>
    public void GenerateOrderPool(int type)
    {
        //get amount of kitchens
        int kitchenAmount = 0;
        int[] itemsFound = new int[6];
        bool[] isNewestItem = new bool[6];
        // Counts the building configs 9 to 14 whose first MINIMUM_LEVEL is at or below the player
        // level; they are treated as kitchens 1 onward.
        for (int i = 0; i < 6; i++)
        {
            if(ConfigManager.GetBuilding(i+9).MINIMUM_LEVEL[0] <= PlayerManager.Level)
            {
                kitchenAmount++;
            }
        }

        // Level 1 checks level 1, levels 2–5 check one level lower, and level 6 and up check their
        // own level. Example: level 3 only offers items of level 2 or lower.
        int playerLevelToCheck;
        if (PlayerManager.Level == 1)
        {
            playerLevelToCheck = 1;
        }
        else if (PlayerManager.Level < 6)
        {
            playerLevelToCheck = PlayerManager.Level - 1;
        }
        else
        {
            playerLevelToCheck = PlayerManager.Level;
        }

        zeroAmount = 0;
        orderPool = new float[kitchenAmount * 6][];
        for (int i = 0; i < kitchenAmount; i++)//each kitchen
        {
            for (int j = 0; j < 6; j++)//each fellie
            {
                if (ConfigManager.GetItem(ConfigManager.GetFellie(i + 1, j + 1).PRODUCED_ITEM).MINIMUM_LEVEL < playerLevelToCheck)
                {
                    orderPool[i * 6 + j] = new float[2];
                    orderPool[i * 6 + j][0] = typeChances[type][j];
                    orderPool[i * 6 + j][1] = ConfigManager.GetFellie(i + 1, j + 1).PRODUCED_ITEM;
                    itemsFound[j] += 1;
                    if(typeChances[type][j] == 0)
                    {
                        zeroAmount++;
                    }
                    continue;
                }
                // Items exactly at the check level mark their slot as newest, which the second
                // pass reads for every kitchen in that slot.
                if (ConfigManager.GetItem(ConfigManager.GetFellie(i + 1, j + 1).PRODUCED_ITEM).MINIMUM_LEVEL == playerLevelToCheck)
                {
                    orderPool[i * 6 + j] = new float[2];
                    orderPool[i * 6 + j][0] = typeChances[type][j];//take value from specific type of customer
                    orderPool[i * 6 + j][1] = ConfigManager.GetFellie(i + 1, j + 1).PRODUCED_ITEM;
                    isNewestItem[j] = true;
                    itemsFound[j] += 1;
                    if (typeChances[type][j] == 0)
                    {
                        zeroAmount++;
                    }
                    continue;
                }
                //when level of item is too high skip it
                orderPool[i * 6 + j] = new float[2];
                zeroAmount++;
            }
        }

        for (int i = 0; i < kitchenAmount; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                //only change non zero values
                if (orderPool[i * 6 + j][0] > 0)
                {
                    // From check level 6 onward, a slot with a newest item gives the last kitchen
                    // a fifth of a third of the slot chance, and the other kitchens share the
                    // rest. Example: chance 0.3 with 3 kitchens gives 0.02 to the last kitchen and
                    // (0.3 − 0.02)/2 = 0.14 to each of the others.
                    if (isNewestItem[j] && playerLevelToCheck > 5)
                    {
                        if (i == kitchenAmount -1)
                        {
                            //take completely possibility away from first fellie //divide by 6 then multiply with 0.2f to get 20%
                            orderPool[i * 6 + j][0] = typeChances[type][j] / 3f * 0.2f;
                        }
                        else
                        {
                            //divide the rest on even amount of possibilities
                            orderPool[i * 6 + j][0] = (typeChances[type][j] - typeChances[type][j]/3f * 0.2f)/ (itemsFound[j]-1);
                        }
                        continue;
                    }
                    //divide all even, because possibilty is distributed by buildings in general
                    orderPool[i * 6 + j][0] = orderPool[i * 6 + j][0] / itemsFound[j];
                }
            }
        }
    }

    /// <summary>
    /// //send customer to stand-alone customer that waits before getting eaten
    /// </summary>
    /// <param name="customer"></param>
    public void SendCustomerAway(Customer customer)
    {
        customers.Remove(customer);
        customer.ReferenceAlien.transform.SetParent(null);
        SetParkingSpaceParticles(false, customer);
        StartCoroutine(FlyAway(customer.ReferenceAlien, 8));// normally 8f!!!
        CheckCustomerWindowNecessity();
        CheckParkingSpaceAvailability();
        if (OnFreeingParkingSpace != null)
        {
            OnFreeingParkingSpace();
        }
    }
    /// <summary>
    /// Plays the landing path backwards: time runs from 1 to 0 with start and target swapped, from
    /// the parking space to a random point at height 250. Aliens missing an Animator or alien_rings
    /// are destroyed at once.
    /// </summary>
    private IEnumerator FlyAway(GameObject alien, float landingTime)
    {
        // Integer Random.Range gives a radius of 100–299, and insideUnitCircle can place the point
        // anywhere inside that radius.
        Vector2 rngPoint = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(100, 300);
        Vector3 targetPosition = new Vector3(rngPoint.x, 250, rngPoint.y);
        Vector3 startPosition = alien.transform.position;
        if(alien.GetComponent<Animator>() == null || alien.transform.Find("alien_rings") == null)
        {
            Destroy(alien);
            yield break;
        }

        alien.GetComponent<Animator>().SetBool("moving", true);
        alien.GetComponent<Animator>().applyRootMotion = true; //not a good a way to create custom movement, but when I take it off it just doesnt move and nothing disappears

        float currentLandingTime = 0;
        alien.transform.Find("alien_rings").gameObject.SetActive(true);
        SoundManager.PlayWorldSound(alien, "alien_04");
        while (landingTime > currentLandingTime)
        {
            currentLandingTime += Time.deltaTime;
            float currentTimePosition = 1f - currentLandingTime / landingTime;
            alien.transform.position = CalculateLandingPosition(currentTimePosition, targetPosition, startPosition);

            yield return null;
        }

        alien.GetComponent<Animator>().SetBool("moving", false);
        alien.GetComponent<Animator>().applyRootMotion = false;
        Destroy(alien);
        yield break;
    }
    /// <summary>
    /// Roulette over the level's type chances. If rng is not below the total, the last type is
    /// used. Example: chances 0.6, 0.3, 0.1 and rng 0.75 give type 1.
    /// </summary>
    private int GetCustomerType()
    {
        float[] customerTypeChances = ConfigManager.GetLevel(PlayerManager.Level).CUSTOMER_TYPE_CHANCES;
        float rng = UnityEngine.Random.Range(0f, 1f);
        float sum = 0;
        for (int i = 0; i < customerTypeChances.Length; i++)
        {
            sum += customerTypeChances[i];
            if (rng < sum)
            {
                return i;
            }
        }
        return customerTypeChances.Length - 1;
    }
    private Customer GetCustomerWithAlien(GameObject alien)
    {
        for (int i = 0; i < customers.Count; i++)
        {
            if (customers[i].ReferenceAlien == alien)
            {
                return customers[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Returns {speed, amount} from the level of the fellie producing the item, found by splitting
    /// FELLIE_PORTAL_ID at the dot into portal and fellie IDs. If several fellies match, the last
    /// one wins. With no match, {1, 1} is returned, which CalculateOrderAmount treats as neutral.
    /// </summary>
    private float[] GetFellieProductionStats(int itemID)
    {
        float[] speedAndOutput = new float[] { 1, 1 };
        for (int i = 0; i < fellieData.Count; i++)
        {
            if (fellieData[i].PRODUCED_ITEM == itemID)
            {
                //get speed and output of concrete kitchen
                string[] fellieCoordinates = fellieData[i].FELLIE_PORTAL_ID.Split('.');
                float.TryParse(fellieCoordinates[0], out float portalID);
                float.TryParse(fellieCoordinates[1], out float fellieID);
                int fellieLevel = FellieManager.FellieGetLevel((int)portalID, (int)fellieID);
                speedAndOutput[0] = ConfigManager.GetFellieLevelUpgrade(fellieLevel).PRODUCTION_SPEED;
                speedAndOutput[1] = ConfigManager.GetFellieLevelUpgrade(fellieLevel).PRODUCTION_AMOUNT;
            }
        }
        return speedAndOutput;
    }
    private BaseBuilding GetFirstOccupiedParkingSpace()
    {
        for (int i = 0; i < parkingSpaces.Count; i++)
        {
            if (parkingSpaces[i].transform.GetChild(0).tag == "Customer")
            {
                return parkingSpaces[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Reads three global strings split on '|' or space into six slots each, with the invariant
    /// culture; a token that fails to parse stores 0.
    /// </summary>
    private void GetTypeChances()
    {
        typeChances = new float[3][];//ordinary, nutritious, exeption
        for (int i = 0; i < 3; i++)
        {
            typeChances[i] = new float[6];
            string typeAsString = ConfigManager.GetGlobalValue("customer_type_" + i);
            string[] chances = typeAsString.Split('|', ' ');
            for (int j = 0; j < chances.Length; j++)
            {
                float.TryParse(chances[j], NumberStyles.Float, CultureInfo.InvariantCulture, out typeChances[i][j]);
            }
        }
    }
    /// <summary>
    /// Setup needs both load events, in either order; the first call only flips the gate.
    /// </summary>
    private void Initialize()
    {
        if (!allOthersloaded)
        {
            allOthersloaded = true;
            return;
        }
        Initializing();
    }
    /// <summary>
    /// Order matters here. UI positions and fellie data come first, and customers load before the
    /// timers, so offline arrivals only take spaces that restored customers left free.
    /// </summary>
    private void Initializing()
    {
        moneyUIPosition = UIMainTop.TransformMoney.position;
        expUIPosition = UIMainTop.TransformExperience.position;
        fellieData = ConfigManager.GetFellies();

        //set fellie order chances; LoadCustomers may make a new customer, whose orders read them
        GetTypeChances();

        LoadCustomers();

        LoadSatisfactionSystemData();

        flybyCustomerPoints = float.Parse(ConfigManager.GetGlobalValue("cp_per_flyby_customer"), CultureInfo.InvariantCulture);
        flybyTimer = float.Parse(ConfigManager.GetGlobalValue("flyby_timer"), CultureInfo.InvariantCulture);
        flybyCounter = flybyTimer;
        flybyAmount = (int)float.Parse(ConfigManager.GetGlobalValue("flyby_amount"), CultureInfo.InvariantCulture);

    }

    /// <summary>
    /// Rebuilds each saved customer on its building by unique ID. It reads keys 0 to n−1 in order,
    /// as SaveCustomers writes them. Each alien is placed as the building's first child, standing
    /// 20 units above it, idle, with rings hidden and a looping sound.
    /// </summary>
    private void LoadCustomers()
    {
        if (SaveManager.Module.Get<string>("customerData") != null)
        {
            Dictionary<int, Customer> customersDict = JsonConvert.DeserializeObject<Dictionary<int, Customer>>(SaveManager.Module.Get<string>("customerData"));

            for (int i = 0; i < customersDict.Count; i++)
            {
                try
                {
                    customersDict[i].ReferenceBuilding = BuildingManager.Instance.GetUniqueBuilding(customersDict[i].parkingSpaceId);
                    customers.Add(customersDict[i]);
                    GameObject customer3D = Instantiate(CachedResources.Load("World/Customer/customer") as GameObject);
                    customer3D.transform.position = customersDict[i].ReferenceBuilding.transform.position + new Vector3(0, 20, 0);

                    customer3D.transform.SetParent(customersDict[i].ReferenceBuilding.transform);
                    customer3D.transform.SetAsFirstSibling();
                    customersDict[i].ReferenceAlien = customer3D;

                    customer3D.GetComponent<Animator>().SetInteger("type", customersDict[i].Type);
                    customer3D.GetComponent<Animator>().SetBool("moving", false);
                    customer3D.GetComponent<Animator>().applyRootMotion = false;

                    ActivateAlienAccordingToType(customer3D, customersDict[i].Type);
                    SetParkingSpaceParticles(true, customersDict[i]);
                    customer3D.transform.Find("alien_rings").gameObject.SetActive(false);

                    SoundManager.PlayWorldSound(customer3D, "alien_03", -1, .75f, getPitchValue(i), true, .75f); 
                }
                catch(NullReferenceException)//if someone try to downgrade the cheat version
                {
                    // Removes the customer added in this pass only when it is the list's last
                    // element, then requests a fresh customer in its place.
                    if(customers.Count-1 == i)
                    {
                        customers.RemoveAt(customers.Count-1);//removes the last created element and move on

                    }
                    CreateNewCustomer();
                }
            }
            // Recomputes availability now that restored aliens occupy their spaces.
            CheckParkingSpaceAvailability();
        }
    }

    /// <summary>
    /// Returns 1 for any index.
    /// </summary>
    private float getPitchValue(int index)
    {
        return 1;
    }

    /// <summary>
    /// Restores counters and timers and turns the gap since the last save into offline arrivals. If
    /// the saved time fails to parse, the gap runs from DateTime.MinValue; SpawnOfflineCustomers
    /// then limits arrivals to the free spaces. Without saved data the timer starts from the
    /// formula with 0 served, which is 300 seconds.
    /// </summary>
    private void LoadSatisfactionSystemData()
    {
        if (SaveManager.Module.Get<string>("satisfactionData") != null)
        {
            var satisfactionData = JsonConvert.DeserializeObject<SatisfactionSystemData>(SaveManager.Module.Get<string>("satisfactionData"));

            servedCustomers = satisfactionData.ServedCustomers;
            nextCustomerTimer = satisfactionData.NextCustomer;
            nextCustomerTimerBuffer = satisfactionData.NextCustomerBuffer;
            lastTime = satisfactionData.LastTime;

            DateTime lastTimeInDataTime;
            DateTime.TryParse(lastTime, out lastTimeInDataTime);
            TimeSpan timeDifference = DateTime.UtcNow.Subtract(lastTimeInDataTime);
            int newCustomers = CalculateOfflineChanges(timeDifference.TotalSeconds);

            SpawnOfflineCustomers(newCustomers);

        }
        else
        {
            servedCustomers = 0;
            nextCustomerTimerBuffer = 0;
            nextCustomerTimer = CalculateNewCustomerTimer();
        }

        CheckParkingSpaceAvailability();
        if (parkingSpaceAvailable)
        {
            if (OnFreeingParkingSpace != null)
            {
                OnFreeingParkingSpace();
            }
        }
        else
        {
            if (OnLessParkingSpace != null)
            {
                OnLessParkingSpace();
            }
        }

        // From here Update counts the customer and flyby timers down.
        finishedLoading = true;
    }

    private void OnDestroy()
    {
        Alvario.Modules.Translation.TranslationModule.OnLanguageLoaded -= Initialize;
    }

    /// <summary>
    /// Clears the static lists and events, so a later instance starts from an empty state.
    /// </summary>
    private void OnDisable()
    {
        FellieManager.OnFelliesLoaded -= Initialize;
        GameManager.OnSave -= SaveCustomers;
        InputManager.Click -= OpenCustomerWindow;
        GameManager.OnSave -= SaveSatisfactionSystemData;
        OnFreeingParkingSpace = null;
        OnLessParkingSpace = null;
        parkingSpaces.Clear();
        customers.Clear();
    }
    /// <summary>
    /// Any blocking condition ignores the tap and resets NoZooming. A hit on a landed customer
    /// moves the camera to its CamTransform child and opens its window.
    /// </summary>
    public void OpenCustomerWindow(Vector3 mousePosition)
    {
        if (WindowManager.IsAnyWindowOpen() || !allowedToZoom || BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active || InputManager.NoZooming || Input.touchCount > 1)
        {
            InputManager.NoZooming = false;
            return;
        }
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        RaycastHit hit;
        // The collider hit must belong to the alien object stored in ReferenceAlien, or
        // GetCustomerWithAlien finds nobody.
        if (Physics.Raycast(ray, out hit, 1000f, BuildingManager.Instance.BuildingLayer) && hit.collider.tag == "Customer")//building layer contains customers this is why it can work
        {
            Customer customer;
            if ((customer = GetCustomerWithAlien(hit.collider.gameObject)) != null)
            {
                CameraManager.StorePosition();
                Transform positionTransform = hit.transform.Find("CamTransform");
                CameraManager.MoveToPoint(positionTransform.position, positionTransform.rotation, 1f, true, 28.9f, false);
                var window = WindowManager.OpenWindow<GUICustomerWindow>(true, false, true, true, false, true);
                window.SetCustomerWindow(customer);
            }
        }
        else if (Physics.Raycast(ray, out hit, 1000f, BuildingManager.Instance.BuildingLayer) && hit.collider.tag == "FlybyCustomer")
        {
            // Disabling the collider makes each flyby alien pay only once.
            hit.collider.GetComponent<BoxCollider>().enabled = false;
            // Reward is the current interval times the configured points, in seconds. Example: 300
            // × 0.05 gives 15 seconds off the wait. The call also subtracts and clears any pending
            // buffer.
            int pointsRewarded = Mathf.CeilToInt((float)CalculateNewCustomerTimer() * flybyCustomerPoints);
            DecreaseWaitingTime(pointsRewarded);

            GameObject flyingVisitorPoints = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
            flyingVisitorPoints.GetComponent<FlyingResources>().SetParticleEffect(hit.point, UIMainTop.TransformVisitors.position, 3, (short)pointsRewarded);
        }
    }
    /// <summary>
    /// Keys run 0 to n−1, as LoadCustomers reads them; customers still landing are not in the list,
    /// so they are not saved.
    /// </summary>
    private void SaveCustomers()
    {
        Dictionary<int, Customer> customersDict = new Dictionary<int, Customer>();
        for (int i = 0; i < customers.Count; i++)
        {
            customersDict.Add(i, customers[i]);
        }
        SaveManager.Module.Set<string>("customerData", JsonConvert.SerializeObject(customersDict));
    }

    private void SaveSatisfactionSystemData()
    {
        SatisfactionSystemData satisfactionData = new SatisfactionSystemData();
        satisfactionData.ServedCustomers = servedCustomers;
        satisfactionData.NextCustomer = nextCustomerTimer;
        satisfactionData.NextCustomerBuffer = nextCustomerTimerBuffer;
        // Written with DateTime.ToString and read back with DateTime.TryParse in
        // LoadSatisfactionSystemData.
        satisfactionData.LastTime = DateTime.UtcNow.ToString();
        SaveManager.Module.Set<string>("satisfactionData", JsonConvert.SerializeObject(satisfactionData));

    }
    /// <summary>
    /// //very slow arrival, just set the alien to spawn farther away
    /// </summary>
    /// <param name="landingTime"></param>
    /// <param name="customer"></param>
    /// <returns></returns>
    private IEnumerator SpawnCustomer(float landingTime, Customer customer)
    {
        Vector3 targetPosition = Vector3.zero;
        int pitchIndex = 0;
        for (int i = 0; i < parkingSpaces.Count; i++) // get first free parking space to land on
        {
            if (parkingSpaces[i].transform.GetChild(0).tag != "Customer")
            {
                targetPosition = parkingSpaces[i].transform.position + new Vector3(0, 20, 0);
                customer.parkingSpaceId = parkingSpaces[i].UniqueBuildingID;
                customer.ReferenceBuilding = parkingSpaces[i];
                pitchIndex = i;
                break;
            }
        }
        if (targetPosition == Vector3.zero)
            yield break;
        GameObject customer3D = Instantiate(CachedResources.Load("World/Customer/customer") as GameObject);
        Vector2 rngPoint = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(100, 300);
        customer3D.transform.position = targetPosition + new Vector3(rngPoint.x, 250, rngPoint.y);
        customer.ReferenceAlien = customer3D;

        // The occupancy checks compare the tag of the building's first child with "Customer", so
        // making the alien the first child marks this space taken. Later spawns in the same frame
        // therefore pick another space.
        customer3D.transform.SetParent(customer.ReferenceBuilding.transform);
        customer3D.transform.SetAsFirstSibling();

        customer3D.GetComponent<Animator>().SetInteger("type", customer.Type);
        customer3D.GetComponent<Animator>().SetBool("moving", true);
        customer3D.GetComponent<Animator>().applyRootMotion = true;

        CheckParkingSpaceAvailability();
        ActivateAlienAccordingToType(customer3D, customer.Type);

        Vector3 startPosition = customer3D.transform.position;
        float currentLandingTime = 0;
        SoundManager.PlayWorldSound(customer3D, "alien_01");
        while (landingTime > currentLandingTime)
        {
            currentLandingTime += Time.deltaTime;
            float currentTimePosition = currentLandingTime / landingTime;
            customer3D.transform.position = CalculateLandingPosition(currentTimePosition, startPosition, targetPosition);
            // From 70% of the landing on, this runs on every remaining frame.
            if (currentTimePosition >= 0.7f)
            {
                SoundManager.PlayWorldSound(customer3D, "alien_02");
                SetParkingSpaceParticles(true, customer);
            }
            yield return null;
        }

        customer3D.transform.Find("alien_rings").gameObject.SetActive(false);
        customer3D.GetComponent<Animator>().SetBool("moving", false);
        customer3D.GetComponent<Animator>().applyRootMotion = false;
        customers.Add(customer);
        //play along 
        SoundManager.PlayWorldSound(customer3D, "alien_03", -1, .75f, getPitchValue(pitchIndex), true, .75f);
        yield break;
    }
    /// <summary>
    /// x and z follow the lerp only where their curves evaluate to 1. The height is the y curve
    /// times 250 alone, so the start and target heights do not enter it.
    /// </summary>
    private Vector3 CalculateLandingPosition(float currentCurveValue, Vector3 startPosition, Vector3 targetPosition)
    {
        Vector3 standardLanding = Vector3.Lerp(startPosition, targetPosition, currentCurveValue);
        return new Vector3(xAxisMovement.Evaluate(currentCurveValue) * standardLanding.x,
                yAxisMovement.Evaluate(currentCurveValue) * 250,
                zAxisMovement.Evaluate(currentCurveValue) * standardLanding.z);
    }
    /// <summary>
    /// Shows only the alien's child at index type among its first three children; a type outside
    /// 0–2 hides all three.
    /// </summary>
    private void ActivateAlienAccordingToType(GameObject alien3D, int type)
    {
        for (int i = 0; i < 3; i++)
        {
            if (type == i)
            {
                alien3D.transform.GetChild(i).gameObject.SetActive(true);
                continue;
            }
            alien3D.transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    private void SetParkingSpaceParticles(bool onOff, Customer customer)
    {
        // Passing true includes inactive particle systems, so a space whose particles were
        // switched off can switch them on again.
        ParticleSystem[] particleSystems = customer.ReferenceBuilding.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].gameObject.SetActive(onOff);
        }
    }
    /// <summary>
    /// One arrival per free space while any remain. A second pass through the loop is not needed,
    /// because each spawn takes its space in the same frame.
    /// </summary>
    private void SpawnOfflineCustomers(int newCustomers)
    {
        for (int i = 0; i < parkingSpaces.Count; i++)
        {
            if (parkingSpaces[i].transform.GetChild(0).tag != "Customer")
            {
                if (newCustomers > 0)//check if should have a new customer
                {
                    CreateNewCustomer();
                    newCustomers--;
                }
            }
        }
        // Arrivals left over when the spaces run out are dropped; the timer starts a fresh
        // interval and the full-parking event fires.
        if (newCustomers > 0)
        {
            //refund the rest of customers
            nextCustomerTimer = CalculateNewCustomerTimer();
            if (OnLessParkingSpace != null)
            {
                OnLessParkingSpace();
            }
        }
    }
    private void Update()
    {
        if (!finishedLoading)
            return;

        CountDownCustomerTimes(Time.deltaTime);
    }
    public static void StartCounting()
    {
        Instance.finishedLoading = true;
    }
    public static void StopCounting()
    {
        Instance.finishedLoading = false;
    }

    /// <summary>
    /// Time spent unfocused is subtracted in a single step once focus returns.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (freshStart)
        {
            freshStart = false;
            return;
        }

        if (focus == false)//paused
        {
            toBackgroundTime = DateTime.UtcNow;

        }
        else //opened again
        {
            SubtractBackgroundTime();
        }
    }

    private void SubtractBackgroundTime()
    {
        TimeSpan t = DateTime.UtcNow - toBackgroundTime;

        CountDownCustomerTimes(t.TotalSeconds);
    }

    /// <summary>
    /// A long gap still yields at most one customer per call: the timer restarts from a fresh
    /// interval, and the overshoot is not added to the buffer here. Example: timer 100 minus 1000
    /// seconds gives one customer and a new interval. Flybys count down even when no space is free.
    /// </summary>
    private void CountDownCustomerTimes(double toSubtract)
    {
        if (parkingSpaceAvailable)
        {
            nextCustomerTimer -= toSubtract;
            if (nextCustomerTimer < 0)
            {
                CreateNewCustomer();
                nextCustomerTimer = CalculateNewCustomerTimer();
            }
        }

        flybyCounter -= toSubtract;
        if (flybyCounter <= 0)
        {
            flybyCounter = flybyTimer;//this is the cooldown at the same time

            // Integer Random.Range excludes its upper bound, so the wave size is flybyAmount − 1
            // to flybyAmount + 1. Example: 3 gives 2–4.
            int amountOfSpawn = UnityEngine.Random.Range(flybyAmount - 1, flybyAmount + 2);

            for (int i = 0; i < amountOfSpawn; i++)
            {
                StartCoroutine(SpawnFlybyAlien());
            }
        }
    }

    /// <summary>
    /// Returns a point on a circle around the island's middle, using extents ordered as min and max
    /// x, then min and max of the second axis. The radius is twice the distance from the min corner
    /// to the middle. Example: extents 0, 100, 0, 100 give middle (50, 50) and radius about 141.4.
    /// </summary>
    private Vector2 RandomOutsideCircle()
    {
        float[] islandExtends = GridManagerV2.IslandExtends;
        Vector2 gridMiddle = new Vector2(islandExtends[0] + (islandExtends[1] - islandExtends[0]) / 2f, islandExtends[2] + (islandExtends[3] - islandExtends[2]) / 2f);
        float radius = Vector2.Distance(new Vector2(islandExtends[0], islandExtends[2]), gridMiddle) * 2;//x = radius
        //Pick a random angle (in radians)
        float angle = UnityEngine.Random.Range(0, 360);
        //Calculate the point
        float pointX = gridMiddle.x + Mathf.Cos(angle * Mathf.Deg2Rad) * radius;
        float pointY = gridMiddle.y + Mathf.Sin(angle * Mathf.Deg2Rad) * radius;

        return new Vector2(pointX, pointY);
    }

    /// <summary>
    /// generates a npc that is not relevant for the player
    /// </summary>
    public IEnumerator SpawnFlybyAlien()
    {
        if (TutorialManager.tutorialRunning)
        {
            yield break;
        }

        GameObject customer3D = Instantiate(CachedResources.Load("World/Customer/customer") as GameObject);
        Vector2 rngPoint = RandomOutsideCircle();
        customer3D.transform.position = new Vector3(rngPoint.x, -20, rngPoint.y);
        customer3D.GetComponent<BoxCollider>().size *= 1.5f;
        Vector3 startPosition = customer3D.transform.position;
        // The target mirrors the start through the world origin, not through the island's middle.
        Vector3 targetPosition = new Vector3(-rngPoint.x, -20, -rngPoint.y);
        customer3D.tag = "FlybyCustomer";
        SoundManager.PlayWorldSound(customer3D, "alien_01");

        int customerType = UnityEngine.Random.Range(0, 3);

        customer3D.GetComponent<Animator>().SetInteger("type", customerType);
        customer3D.GetComponent<Animator>().SetBool("moving", true);
        customer3D.GetComponent<Animator>().applyRootMotion = true;

        ActivateAlienAccordingToType(customer3D, customerType);
        float currentLandingTime = 0;
        float currentTimePosition = 0;
        float landingTime = Vector3.Distance(startPosition, targetPosition) / 50;

        while (landingTime > currentLandingTime)
        {
            currentLandingTime += Time.deltaTime;
            currentTimePosition = currentLandingTime / landingTime;
            Vector3 standardLanding = Vector3.Lerp(startPosition, targetPosition, currentTimePosition);
            customer3D.transform.position = new Vector3(xAxisMovement.Evaluate(currentTimePosition) * standardLanding.x,
                customer3D.transform.position.y,
                zAxisMovement.Evaluate(currentTimePosition) * standardLanding.z);

            yield return null;
        }

        Destroy(customer3D);
        yield break;
    }
    /// <summary>
    /// JSON form of the timer state: NextCustomer and NextCustomerBuffer are in seconds, and
    /// LastTime is a UTC time string.
    /// </summary>
    [Serializable]
    public class SatisfactionSystemData
    {
        public int ServedCustomers;
        public string LastTime;
        public double NextCustomer;
        public double NextCustomerBuffer;
    }
}
