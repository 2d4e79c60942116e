/*
 * Runs a timed reward on a treehouse: a countdown in seconds ticks down in Update, and once it is
 * ripe a click on the treehouse collider grants gold or a stored item, then starts a longer
 * countdown. Awake loads the counter and iteration from the save module, or computes a fresh
 * counter, and only then builds the pin that shows the timer. The reward table is rebuilt at start
 * and on each level change, and the counter and iteration are written back whenever the game
 * saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

public class TreehouseEvents : MonoBehaviour
{
    private Ray mouseRay;
    private RaycastHit hit;

    private float rewardTimer;
    /// <summary>
    /// Seconds until the reward is ripe; Update decrements it every frame, so it goes negative
    /// while a reward waits. Awake always overwrites this starting value.
    /// </summary>
    private float rewardCounter = 5000f;
    private int timerIteration;
    /// <summary>
    /// -100 means no reward is picked yet; a pick is kept across clicks until the reward is
    /// actually delivered.
    /// </summary>
    private int rewardIndex = -100;
    private TextMeshProUGUI timerText;
    private CanvasGroup pinCanvasGroup;
    /// <summary>
    /// Maps reward type to amount: key 0 is gold, other keys are item IDs from
    /// ProductionManager.ItemData.
    /// </summary>
    private Dictionary<int, int> rewards = new Dictionary<int, int>();

    private Pin treePin;

    [SerializeField] private GameObject particles;
    [SerializeField] private Transform pinTransform;

    #region Private Classes
    private class TimerData
    {
        public float currentCounter;
        public int currentIteration;
    }
    #endregion

    #region Setup
    private void Awake()
    {
        LoadTimerData();
    }

    /// <summary>
    /// Runs right after Awake and again whenever the tree is enabled after OnDisable removed the
    /// handlers. Removing before adding keeps each handler subscribed once.
    /// </summary>
    private void OnEnable()
    {
        InputManager.Click -= OnTreeClick;
        InputManager.Click += OnTreeClick;

        GameManager.OnSave -= SaveTimerData;
        GameManager.OnSave += SaveTimerData;

        PlayerManager.OnPlayerLevelChanged -= SetRewards;
        PlayerManager.OnPlayerLevelChanged += SetRewards;
    }

    private void OnDisable()
    {
        InputManager.Click -= OnTreeClick;

        GameManager.OnSave -= SaveTimerData;

        PlayerManager.OnPlayerLevelChanged -= SetRewards;
    }

    private void Initialize()
    {
        // The timer text and canvas group come from the pin's children, so Update stays idle until
        // this has run.
        treePin = Instantiate(CachedResources.Load<Pin>("UI/Canvas Space/Pins/Treepin"));
        treePin.ObjectTransform = pinTransform;
        PinManager.SignPinToPinlist(treePin);

        timerText = treePin.GetComponentInChildren<TextMeshProUGUI>();
        pinCanvasGroup = treePin.GetComponentInChildren<CanvasGroup>();

        SetRewards();
        ShowTimer();
    }

    private void SaveTimerData()
    {
        TimerData data = new TimerData() { currentCounter = rewardCounter, currentIteration = timerIteration };
        SaveManager.Module.Set("treeTimer", JsonConvert.SerializeObject(data));
    }

    private void LoadTimerData()
    {
        // Read first, because the counter of a game with no save is calculated from it.
        rewardTimer = float.Parse(ConfigManager.GetGlobalValue("tree_timer"));
        // A missing save entry means the counter starts at its iteration-0 value.
        if (SaveManager.Module.Get<string>("treeTimer") != null)
        {
            TimerData data = JsonConvert.DeserializeObject<TimerData>(SaveManager.Module.Get<string>("treeTimer"));

            rewardCounter = data.currentCounter;
            timerIteration = data.currentIteration;
        }
        else
        {
            CalculateRewardCounter();
        }
        Initialize();
    }

    private void SetRewards()
    {
        rewards.Clear();

        // Parsed as float, then truncated, so a config value of 250.7 gives 250 gold.
        var treeGold = (int)float.Parse(ConfigManager.GetGlobalValue("tree_gold"));
        rewards.Add(0, treeGold);

        List<ConfigSchemes.DataItem> data = ProductionManager.ItemData;
        for (int i = 0; i < data.Count; i++)
        {
            // An item qualifies when one gold payout could buy it, the player has reached its
            // level and it is not a fellie_product; its amount is how many the gold buys, e.g. 100
            // gold at a price of 30 gives 3.
            if (data[i].PRICE_MONEY <= treeGold && data[i].MINIMUM_LEVEL <= PlayerManager.Level && data[i].CATEGORY != "fellie_product")
                rewards.Add(data[i].ID, Mathf.FloorToInt(treeGold / data[i].PRICE_MONEY));
        }
    }
    #endregion

    #region Input, Timer, and Rewards
    private void OnTreeClick(Vector3 mousePosition)
    {

        
        if (BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active)
            return;
        
        mouseRay = Camera.main.ScreenPointToRay(mousePosition);
        // Casts up to 1000 units against the building layer only and needs the Treehouse tag; a
        // ripe reward is granted, otherwise the click toggles the timer pin.
        if (Physics.Raycast(mouseRay, out hit, 1000, (int)BuildingManager.Instance.BuildingLayer) && hit.collider.tag == "Treehouse")
        {
            if(rewardCounter < 0)
            {
                GenerateReward();
            }
            else
            {
                ShowTimer();
            }
        }
    }

    private void GenerateReward()
    {
        Vector3 targetPos = Vector3.zero;

        if (rewardIndex == -100)
            rewardIndex = UnityEngine.Random.Range(0, rewards.Count);

        int rewardType = rewards.ElementAt(rewardIndex).Key;
        int amount = rewards.ElementAt(rewardIndex).Value;

        ProductionManager.Instance.CheckStorageFullness(true, amount);

        if (rewardType == 0)
        {
            targetPos = UIMainTop.TransformMoney.position;
            PlayerManager.AddMoney(amount);
        }
        else
        {
            // With storage full an item reward only opens a popup: nothing is added, and since the
            // reset below is skipped, the same pick and counter remain for the next click.
            if (ProductionManager.StorageFull)
            {
                var storageFullPopUp = WindowManager.OpenWindow<StorageFullPopUp>(true, false, true, false, false, true);
                storageFullPopUp.SetStorageFullPopUp(true);
            }
            else
            {
                targetPos = BuildingManager.Storage.transform.position;
                ProductionManager.AddToStorages(rewardType, amount);
            }            
        }

        // Gold is delivered whatever the storage state; on delivery the iteration advances and a
        // new, longer countdown starts.
        if (rewardType == 0 || !ProductionManager.StorageFull)
        {
            var newFlyingRevenue = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
            var flyingResources = newFlyingRevenue.GetComponent<FlyingResources>();
            flyingResources.SetParticleEffect(transform.position, targetPos, rewardType, (short)amount, false);

            timerIteration++;

            CalculateRewardCounter();
            EnableDisableSparkles(false);
            ShowTimer();
            rewardIndex = -100;
        }
    }

    private void CalculateRewardCounter()
    {
        // Grows quadratically: with a tree_timer of 60, iteration 0 gives 60^2/3 = 1200 seconds
        // and iteration 1 gives 61^2/3 ≈ 1240.3.
        rewardCounter = (Mathf.Pow(timerIteration + rewardTimer, 2) / 3);
    }

    private void ShowTimer()
    {
        // When hidden, the pin appears and starts a fade-out after 10 seconds lasting 3; when
        // visible, a click hides it at once and stops every coroutine on this component, including
        // the fade.
        if (pinCanvasGroup.alpha == 0)
        {
            pinCanvasGroup.alpha = 1;
            StartCoroutine(FadeOutTimer(3, 10));
        }
        else
        {
            StopAllCoroutines();
            pinCanvasGroup.alpha = 0;
        }
    }

    private IEnumerator FadeOutTimer(float duration, float waitingTime)
    {
        // Both phases hide the pin and turn the sparkles on as soon as the counter reaches zero.
        while (waitingTime > 0)
        {
            timerText.text = rewardCounter.ToString();
            waitingTime -= Time.deltaTime;

            if (rewardCounter <= 0)
            {
                pinCanvasGroup.alpha = 0;
                EnableDisableSparkles(true);
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }

        float startTime = Time.time;
        float timeElapsed = 0f;
        while (timeElapsed < duration)
        {
            if (rewardCounter <= 0)
            {
                pinCanvasGroup.alpha = 0;
                EnableDisableSparkles(true);
                yield break;
            }

            timeElapsed = Time.time - startTime;
            float normalisedTime = Mathf.Clamp(timeElapsed / duration, 0f, 1f);

            pinCanvasGroup.alpha = Mathf.Lerp(1, 0, normalisedTime);
            yield return null;
        }
    }

    private void EnableDisableSparkles(bool onOff)
    {        
        particles.SetActive(onOff);
    }
    #endregion

    #region Update
    private void Update()
    {
        if (pinCanvasGroup == null)
            return;

        rewardCounter -= Time.deltaTime;

        // Shown as hours:minutes:seconds, e.g. 3725 seconds gives 01:02:05.
        if (pinCanvasGroup.alpha > 0)
            timerText.text = string.Format("{0:00}:{1:00}:{2:00}", Mathf.FloorToInt(rewardCounter / 3600), Mathf.FloorToInt((rewardCounter % 3600) / 60), Mathf.FloorToInt(rewardCounter % 60));

        // Re-enabled every frame while the reward is ripe; GenerateReward turns the sparkles off
        // on delivery.
        if (rewardCounter <= 0)
        {
            EnableDisableSparkles(true);
        }
    }
    #endregion
}
