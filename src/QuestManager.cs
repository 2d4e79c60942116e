/*
 * Keeps six daily quests in a static array (slots 0 to 2 easy, 3 and 4 medium, 5 hard), builds
 * them from config and player progress, counts progress that other managers report, and pays
 * experience when a solved quest is collected. Awake subscribes to game events. Once buildings
 * load, Initialize caches production data and the board's Animator, then LoadQuests restores or
 * regenerates quests by date, while LoadLevelQuests fills the per-level hard-quest token strings
 * on game load. Progress calls raise CountAmount, CheckQuestFulfillment marks quests solved and
 * refreshes the board animation, and FinishQuest collects rewards, consumes used level-quest
 * tokens and may start a half-reward second batch. Quests, level tokens and the doubling state are
 * written on each game save.
 */
using System;
using System.Collections.Generic;
using static ConfigSchemes;
using UnityEngine;
using Newtonsoft.Json;

public class QuestManager : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Set in Awake; the static members reach instance state and methods through it, so they need a
    /// QuestManager that has already woken.
    /// </summary>
    public static QuestManager Instance;

    /// <summary>
    /// While true, SetQuestBoard keeps the board's "openQuest" animation off even when unsolved
    /// quests remain.
    /// </summary>
    public static bool OpenedQuestWindow = false;
    /// <summary>
    /// Number of rewards doubled on the current day; it raises the next doubling price and is reset
    /// to zero when the saved doubling date lies in the past.
    /// </summary>
    public static int QuestsDoubled;

    /// <summary>
    /// Shape of the "questsDoubled" save entry; the date is written as a short date string in the
    /// current culture.
    /// </summary>
    private class QuestData
    {
        public int questsDoubled;
        public string questDoubleDate;
        public bool secondBatch;
    }

    /// <summary>
    /// This is the simple list, which contains the daily quests for displaying and checking them
    /// </summary>
    static Quest[] quests = new Quest[6];

    /// <summary>
    /// The date the doubled quests belong to
    /// </summary>
    DateTime questsDoubledDate;

    private string date;

    /// <summary>
    /// This will be true when the secondBatch of quests tody was generated 
    /// </summary>
    bool secondBatch = true;

    /// <summary>
    /// Reads through Instance. It is true before LoadQuests runs, because the field starts true,
    /// and true once today's second batch exists.
    /// </summary>
    public static bool SecondBatch
    {
        get { return Instance.secondBatch; }
    }

    /// <summary>
    /// Get from/set in Json, with level number as keys and the different quest types separated by & and |
    /// </summary>
    Dictionary<int, string> levelQuests = new Dictionary<int, string>();

    /// <summary>
    /// The production possibilities for resources
    /// </summary>
    int[][] productionPossibilities = null;

    /// <summary>
    /// Found by the "QuestBoard" tag in Initialize and used by SetQuestBoard, so quests can only be
    /// checked or finished after Initialize has run.
    /// </summary>
    Animator questBoardAnimator;
    #endregion

    #region Functions
    /// <summary>
    /// The price doubles with each doubling already made today, e.g. a premium of 10 gives 10 at
    /// count 1, 20 at count 2 and 40 at count 3; at count 0 it is free. The config value is parsed
    /// as a float and then truncated.
    /// </summary>
    public static int CalculateDoublePrice()
    {
        int price = 0;

        if (QuestsDoubled > 0)
        {
            price = (int)float.Parse(ConfigManager.GetGlobalValue("quest_xp_double_premium"));
            price *= (int)Mathf.Pow(2, QuestsDoubled - 1);
        }

        return price;
    }

    /// <summary>
    /// Only the three easy slots are matched, by the id they must produce.
    /// </summary>
    public static void CheckAndUpdateEasyProductions(int producedResource, int plusAmount)
    {
        for(int i = 0; i < 3; i++)
        {
            if (quests[i].toProduce == producedResource)
            {
                quests[i].CountAmount += plusAmount;
                CheckQuestFulfillment(quests[i]);
            }
        }
    }

    public static void DEBUGGenerateQuests()
    {
        Instance.GenerateDailyQuests();
    }

    /// <summary>
    /// Charges the given price and bumps the daily count before flagging the quest. A quest that is
    /// already doubled is not flagged again, but it is still charged and counted.
    /// </summary>
    public static void DoubleReward(Quest quest, int price)
    {
        QuestsDoubled++;

        PlayerManager.AddPremium(-price);

        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i] == quest && !quests[i].Doubled)
            {
                quests[i].Doubled = true;
            }
        }
    }

    /// <summary>
    /// Collects a solved quest: it grants its experience, counts the achievement, plays the
    /// flying-experience effect from the given screen position, and may refill the slot.
    /// </summary>
    public static void FinishQuest(Quest quest, Vector3 position)
    {

        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i] == quest)
            {
                quests[i].Collected = true;

                // Doubling changes the stored reward itself, so the granted amount and the effect
                // both use the doubled value.
                if (quests[i].Doubled)
                {
                    quests[i].ExpReward *= 2;
                }

                // Only the hard slot consumes level-quest tokens, so a built or summoned target is
                // not offered again.
                if (i == 5)
                {
                    Instance.CheckAndSetLevelQuests(quest);
                }

                PlayerManager.AddExperience(quests[i].ExpReward);
                AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.solveQuests, 1);
                GameObject effectPrefab = Instantiate((GameObject)CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab"));
                effectPrefab.GetComponent<FlyingResources>().SetParticleEffect(position, UIMainTop.TransformExperience.position, (int)Currency.Experience, (short)quests[i].ExpReward, true);
                
                // LoadQuests sets this on quests carried over from an earlier day. Collecting such
                // a quest frees its slot for a fresh quest of the same tier, and that new quest
                // cannot be carried over again.
                if (quests[i].SecondSolvableToday)
                {
                    if(i < 3)
                    {
                        quests[i] = Instance.GenerateEasyQuest();
                    }
                    else if( i < 5)
                    {
                        quests[i] = Instance.GenerateMediumQuest();
                    }
                    else
                    {
                        quests[i] = Instance.GenerateHardQuest();
                    }

                    quests[i].SecondSolvableToday = false;
                }
            }
        }

        // These calls run after the slot loop, so the board and the all-collected check see any
        // replaced quest.
        Instance.SetQuestBoard();
        Instance.CheckForAndCreateSecondBatchOfQuests();
    }

    /// <summary>
    /// Will create new quests, when all are fulfilled and reduce the xp-gain
    /// </summary>
    void CheckForAndCreateSecondBatchOfQuests()
    {
        // Allows at most one extra batch per day. Only LoadQuests clears this flag, on a new day
        // or when it generates quests, and it stays true once set here.
        if(secondBatch)
        {
            return;
        }

        // Any unsolved or uncollected slot stops the batch.
        for (int i = 0; i < quests.Length; i++)
        {
            if(!quests[i].Solved || !quests[i].Collected)
            {
                return;
            }
        }

        secondBatch = true;

        GenerateDailyQuests();
        for (int i = 0; i < quests.Length; i++)
        {
            // Integer halving, e.g. 151 becomes 75. It is applied after generation because the
            // generators compute the full reward.
            quests[i].ExpReward /= 2;
        }
    }

    /// <summary>
    /// Returns the array reference itself, so callers see and can change the live quests.
    /// </summary>
    public static Quest[] GetQuests()
    {
        return quests;
    }

    /// <summary>
    /// Only the easy slots can hold deco-activation quests, so only they are checked.
    /// </summary>
    public static void UpdateDecoActivationQuest()
    {
        for (int i = 0; i < 3; i++)
        {
            if (quests[i].QuestName == Quests.activateDeco)
            {
                quests[i].CountAmount++;
                CheckQuestFulfillment(quests[i]);
            }
        }
    }

    /// <summary>
    /// Called by productionManager. The array holds the hard quest id, the produced id and the amount
    /// </summary>
    /// <param name="quest"></param>
    public static void UpdateHardQuests(int[] quest)
    {
        if (quests[5] == null)
        {
            return;
        }

        // An unmatched type means the report belongs to a different kind of hard quest.
        Quests questName = Instance.GetHardQuestName(quest[0]);
        if (quests[5].QuestName != questName)
        {
            return;
        }

        // A produceX quest counts the reported amount; the other types count one per report. For
        // example, [3, 7, 5] on a produceX quest for id 7 adds 5, while [1, 7, 5] on an enclosure
        // quest for id 7 adds 1.
        if (quest[1] == quests[5].toProduce)
        {
            if (questName != Quests.produceX)
            {
                quests[5].CountAmount++;
            }
            else
            {
                quests[5].CountAmount += quest[2];
            }
        }

        // This also runs when the id did not match, which then only refreshes the board.
        CheckQuestFulfillment(quests[5]);
    }

    /// <summary>
    /// Called by uiCashRegister for serving customers and by economyManager, when an object is purchased
    /// </summary>
    /// <param name="questType"></param>
    public static void UpdateMediumQuests(Quests questType)
    {
        // Both medium slots are read below, so if either one is empty the update is skipped.
        if (quests[3] == null)
        {
            return;
        }

        if (quests[4] == null)
        {
            return;
        }

        for (int i = 3; i < 5; i++)
        {
            if (quests[i].QuestName == questType)
            {
                quests[i].CountAmount++;
                CheckQuestFulfillment(quests[i]);
            }
        }
    }

    /// <summary>
    /// Each handler is removed before it is added, so a repeated Awake does not register it twice.
    /// Initialize waits for the buildings because it reads their production data and the board
    /// object.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        BuildingManager.OnBuildingsLoaded -= Initialize;
        BuildingManager.OnBuildingsLoaded += Initialize;

        GameManager.OnLoad -= LoadLevelQuests;
        GameManager.OnLoad += LoadLevelQuests;

        GameManager.OnSave -= SaveQuests;
        GameManager.OnSave += SaveQuests;

        GameManager.OnSave -= SaveLevelQuests;
        GameManager.OnSave += SaveLevelQuests;

        InputManager.Click -= OpenQuestWindow;
        InputManager.Click += OpenQuestWindow;
    }

    /// <summary>
    /// Ignored while the building manager is active. Otherwise a 10000-unit ray on the building
    /// layer opens the quest window when it hits a collider tagged "QuestBoard".
    /// </summary>
    public void OpenQuestWindow(Vector3 mousePosition)
    {
        if (BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.active)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 10000, BuildingManager.Instance.BuildingLayer))
        {
            if (hit.collider.tag == "QuestBoard")
            {
                WindowManager.OpenWindow<GUIQuestWindow>(true, false, true, false, false, true);
            }
        }
    }

    /// <summary>
    /// Both animator flags are cleared first, so the board only shows states that still apply.
    /// Every slot must be filled, because each one is read.
    /// </summary>
    public void SetQuestBoard()
    {
        questBoardAnimator.SetBool("collectableQuest", false);
        questBoardAnimator.SetBool("openQuest", false);

        int openedQuests = 0;
        int collectableQuests = 0;
        for (int i = 0; i < quests.Length; i ++)
        {
            if (!quests[i].Solved)
            {
                openedQuests++;
            }
            else if (quests[i].Solved && !quests[i].Collected)
            {
                collectableQuests++;
            }
        }

        if (collectableQuests > 0)
        {
            questBoardAnimator.SetBool("collectableQuest", true);
        }

        if (openedQuests > 0 && !OpenedQuestWindow)
        {
            questBoardAnimator.SetBool("openQuest", true);
        }
    }

    /// <summary>
    /// To check if all goals are reached for the given quests. Also updates the quest board.
    /// </summary>
    static void CheckQuestFulfillment(Quest quest)
    {
        // Solved is never cleared here, so progress past the goal keeps the quest solved.
        if (quest.CountAmount >= quest.GoalAmount)
        {
            quest.Solved = true;
        }

        Instance.SetQuestBoard();
    }

    /// <summary>
    /// Activates deco quest with some new values
    /// </summary>
    /// <param name="newQuest"></param>
    void ActivateDeco(Quest newQuest)
    {
        newQuest.QuestName = Quests.activateDeco;
        // The goal comes from the config of the player's current level.
        newQuest.GoalAmount = ConfigManager.GetLevel(PlayerManager.Level).DECOS_TO_ACTIVATE;
    }

    void BuyXDecos(Quest newQuest)
    {
        newQuest.QuestName = Quests.buyDecos;
        newQuest.GoalAmount = ConfigManager.GetLevel(PlayerManager.Level).DECOS_TO_BUY;
    }

    /// <summary>
    /// Calculates the amount of xp which will be gained by fulfilling and collecting this quest
    /// </summary>
    /// <param name="difficulty"></param>
    int CalculateExpReward(Questdifficulty difficulty)
    {
        // The experience gap to the next level, divided by the level's QUESTS_TO_LEVEL_UP and
        // scaled by the difficulty's numeric value over ten. For example, a gap of 1000 with 10
        // quests gives 100 per quest, and a difficulty value of 15 then gives 150.
        return (int) ((ConfigManager.GetLevel(PlayerManager.Level + 1).EXPERIENCE - ConfigManager.GetLevel(PlayerManager.Level).EXPERIENCE)
            / ConfigManager.GetLevel(PlayerManager.Level).QUESTS_TO_LEVEL_UP * ((int)difficulty / 10f));
    }

    /// <summary>
    /// Checks if the level quest is marked as fulfilled and remove it/set it to null
    /// </summary>
    /// <param name="quest"></param>
    void CheckAndSetLevelQuests(Quest quest)
    {
        int questIndex = -1;
        // The reverse of GetHardQuestName; produceX and other names have no token and return
        // early.
        switch(quest.QuestName)
        {
            case Quests.summonSpecificFellie:
                questIndex = 0;
                break;

            case Quests.buildSpecificEnclosure:
                questIndex = 1;
                break;

            case Quests.buildSpecificBuilding:
                questIndex = 2;
                break;

            default:
                questIndex = -1;
                break;
        }

        if (questIndex == -1)
        {
            return;
        }

        // Builds the "type|id" token format used in levelQuests, e.g. an enclosure with id 9 gives
        // "1|9".
        string questNumber = questIndex.ToString() + "|" + quest.toProduce.ToString();
        // The token is removed from every level up to the player's level, because the same token
        // can appear in several levels.
        for (int i = 1; i < PlayerManager.Level + 1; i++)
        {
            // Contains is only a substring prefilter: "1|9" is found inside "1|90", but the exact
            // match below leaves "1|90" untouched.
            if (levelQuests[i].Contains(questNumber))
            {
                levelQuests[i] = RemoveLevelQuestToken(levelQuests[i], questNumber);
            }
        }
    }

    /// <summary>
    /// Empties every "&" separated entry that equals the token exactly and keeps the separators
    /// </summary>
    private string RemoveLevelQuestToken(string levelQuest, string token)
    {
        // For example, "0|3&1|9&2|4" with token "1|9" becomes "0|3&&2|4". The empty entry is kept,
        // and the readers skip empty entries.
        string[] parts = levelQuest.Split('&');
        for (int k = 0; k < parts.Length; k++)
        {
            if (parts[k] == token)
            {
                parts[k] = string.Empty;
            }
        }

        return string.Join("&", parts);
    }

    /// <summary>
    /// Removes the new Production from the productPool, if it is the same as a productpool from an already existing quest
    /// </summary>
    /// <param name="resourceID">The id, which should be controlled</param>
    /// <param name="productPool">the pool of the possible productions</param>
    /// <returns>False, when it is fine to produce that resource; true if it should be reproduced</returns>
    bool CheckForProductionDoubles(int resourceID, List<int> productPool)
    {
        // All six slots are checked, including the slot being replaced. Only one occurrence of the
        // id is removed from the pool per call.
        for (int i = 0; i < 6; i++)
        {
            if (quests[i] != null && quests[i].toProduce == resourceID)
            {
                productPool.Remove(resourceID);
                return true;
            }
        }

        return false;
    }

    bool CheckForQuestDoubles(Quests questName)
    {
        // Only the medium slots are compared, since only medium quests pick among named types.
        for(int i = 3; i < 5; i++)
        {
            if(quests[i] != null && quests[i].QuestName == questName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Generates a new set of daily quests
    /// </summary>
    void GenerateDailyQuests()
    {
        // Slots are filled in order, so each generator sees the quests already placed in this call
        // plus the old quests still left in later slots.
        quests[0] = GenerateEasyQuest();
        quests[1] = GenerateEasyQuest();
        quests[2] = GenerateEasyQuest();
        quests[3] = GenerateMediumQuest();
        quests[4] = GenerateMediumQuest();
        quests[5] = GenerateHardQuest();
    }

    /// <summary>
    /// Generates an easy quest
    /// </summary>
    Quest GenerateEasyQuest()
    {
        int version = 0;
        int deco = 0;
        int produceX = 0;

        // Counts the current easy quests by type, including the one in the slot about to be
        // replaced.
        for (int i = 0; i < 3; i++)
        {
            if(quests[i] != null && quests[i].QuestName == Quests.activateDeco)
            {
                deco++;
            }

            else if (quests[i] != null && quests[i].QuestName == Quests.produceX)
            {
                produceX++;
            }
        }

        // If an easy slot holds a deco quest, version 0 is forced. With one slot taken by deco,
        // produceX is at most 2, so the result is a production quest.
        if (deco > 0)
        {
            version = 0;
        }
        else
        {
            // The int overload excludes the upper bound, so this yields 0 or 1.
            version = UnityEngine.Random.Range(0, 2);
        }

        Quest newQuest = new Quest();

        newQuest.Difficulty = Questdifficulty.Easy;
        newQuest.date = DateTime.UtcNow.ToLocalTime().ToShortDateString();
        newQuest.ExpReward = CalculateExpReward(Questdifficulty.Easy);
        newQuest.CountAmount = 0;
        newQuest.Solved = false;
        newQuest.Collected = false;
        newQuest.Doubled = false;

        switch (version)
        {
            case 0:
                // Below level 4, fresh non-easy production data is used. A deco quest is made only
                // when all three easy slots already hold produceX.
                if (PlayerManager.Level < 4)
                {
                    if(produceX <= 2)
                    {
                        ProduceX(newQuest, false);
                    }
                    else
                    {
                        ActivateDeco(newQuest);
                    }
                    
                } 
                else
                {
                    // From level 4 up, the cached easy production data is used.
                    ProduceX(newQuest);
                }

                break;

            case 1:
                ActivateDeco(newQuest);
                break;
        }

        return newQuest;
    }

    /// <summary>
    /// Generates a hard quest
    /// </summary>
    Quest GenerateHardQuest()
    {
        Quest newQuest = new Quest();

        newQuest.Difficulty = Questdifficulty.Hard;
        // Stored as a local short date string that IsDateFromToday later parses.
        newQuest.date = DateTime.UtcNow.ToLocalTime().ToShortDateString();
        newQuest.ExpReward = CalculateExpReward(Questdifficulty.Hard);
        newQuest.CountAmount = 0;
        newQuest.Solved = false;
        newQuest.Collected = false;
        newQuest.Doubled = false;

        List<string> pool = GenerateHardQuestPool();
        // Empty entries left by earlier token removals are dropped. The first usable token decides
        // the quest.
        while (pool.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, pool.Count);
            if (pool[index] == string.Empty)
            {
                pool.RemoveAt(index);
                continue;
            }
            string[] temp = pool[index].Split('|');
            int[] toProduce = new int[2];

            // An unparseable part leaves 0, which GetHardQuestName maps to summonSpecificFellie.
            int.TryParse(temp[0], out toProduce[0]);
            int.TryParse(temp[1], out toProduce[1]);

            newQuest.QuestName = GetHardQuestName(toProduce[0]);
            newQuest.toProduce = toProduce[1];
            // A hard level quest needs a single summon or build.
            newQuest.GoalAmount = 1;
            break;
        }

        // Only reached with an empty pool, because a chosen token breaks out of the loop while
        // entries remain.
        if(pool.Count == 0)
        {
            ProduceX(newQuest, false);
        }

        return newQuest;
    }

    /// <summary>
    /// Generates a pool for the possible hard quests
    /// </summary>
    List<string> GenerateHardQuestPool()
    {
        List<string> pool = new List<string>();

        // During the tutorial the pool holds only the enclosure-type token "1|9", so solvability
        // checks are skipped.
        if (TutorialManager.tutorialRunning)
        {
            pool.Add("1|9");
            return pool;
        }

        // Levels 1 through the player's level are read, so levelQuests needs a key for each of
        // them. Empty level strings are skipped.
        for (int i = 1; i < PlayerManager.Level + 1; i++)
        {
            if (levelQuests[i] != string.Empty)
            {
                string[] toCheck = levelQuests[i].Split('&');
                string[] checkResult = CheckForSolvability(toCheck, i);

                if(checkResult != null)
                {
                    pool.AddRange(checkResult);
                }
            }
        }

        return pool;
    }

    /// <summary>
    /// Drops tokens that can no longer be completed, writing the change back into levelQuests. It
    /// returns the rewritten entries, null if the level string became empty, or the input
    /// unchanged. Types other than 1 and 2 are never dropped.
    /// </summary>
    string[] CheckForSolvability(string[] toCheck, int levelQuestIndex)
    {
        bool changed = false;
        for (int i = 0; i < toCheck.Length; i++)
        {
            if(toCheck[i] == string.Empty)
            {
                continue;
            }

            string[] temp = toCheck[i].Split('|');
            int[] toProduce = new int[2];

            int.TryParse(temp[0], out toProduce[0]);
            int.TryParse(temp[1], out toProduce[1]);

            if (toProduce[0] == 1)
            {
                // An enclosure token is dropped once one more purchase would exceed the building's
                // MAX_PURCHASE.
                if (BuildingManager.Instance.GetSpecificBuildingAmount(toProduce[1]) + 1 > ConfigManager.GetBuilding(toProduce[1]).MAX_PURCHASE)
                {
                    levelQuests[levelQuestIndex] = RemoveLevelQuestToken(levelQuests[levelQuestIndex], toProduce[0] + "|" + toProduce[1]);
                    changed = true;
                }
            } 
            else if (toProduce[0] == 2)
            {
                // A building token is allowed one copy per MINIMUM_LEVEL entry below the player's
                // level. For example, entries {1, 5, 10} at level 6 give 2, so owning 2 already
                // drops the token.
                int[] minLevel = ConfigManager.GetBuilding(toProduce[1]).MINIMUM_LEVEL;
                int amount = 0;
                for (int j = 0; j < minLevel.Length; j++)
                {
                    if (PlayerManager.Level > minLevel[j])
                    {
                        amount++;
                    }
                }

                if (BuildingManager.Instance.GetSpecificBuildingAmount(toProduce[1]) + 1 > amount)
                {
                    levelQuests[levelQuestIndex] = RemoveLevelQuestToken(levelQuests[levelQuestIndex], toProduce[0] + "|" + toProduce[1]);
                    changed = true;
                }
            }
        }

        if (changed)
        {
            if (levelQuests[levelQuestIndex] != string.Empty)
            {
                string[] newArray = levelQuests[levelQuestIndex].Split('&');
                return newArray;
            } else
            {
                return null;
            }
        } 
        else
        {
            return toCheck;
        }
        
    }

    /// <summary>
    /// Generates a medium quest
    /// </summary>
    Quest GenerateMediumQuest()
    {
        Quest newQuest = new Quest();

        newQuest.Difficulty = Questdifficulty.Medium;
        newQuest.date = DateTime.UtcNow.ToLocalTime().ToShortDateString();
        newQuest.ExpReward = CalculateExpReward(Questdifficulty.Medium);
        newQuest.CountAmount = 0;
        newQuest.Solved = false;
        newQuest.Collected = false;
        newQuest.Doubled = false;

        int version = 0;
        version = UnityEngine.Random.Range(0, 3);

        // The tutorial starts from version 2, but the doubles check below may still reroll it.
        if (TutorialManager.tutorialRunning)
        {
            version = 2;
        }

        // The type checked is the Quests value version + 2, so keeping the medium slots distinct
        // depends on that enum order matching the switch below. Two slots can block at most two of
        // the three versions, so the loop can always find one.
        while (CheckForQuestDoubles((Quests)(version + 2)))
        {
            version = UnityEngine.Random.Range(0, 3);
        }

        switch (version)
        {
            case 0:
                ServeXCustomers(newQuest);
                break;

            case 1:
                SummonXFellies(newQuest);
                break;

            case 2:
                BuyXDecos(newQuest);
                break;
        }

        return newQuest;
    }

    /// <summary>
    /// When a newBatch of Quests is be initialised
    /// </summary>
    /// <param name="index"></param>
    Quest GenerateNewQuest(int index)
    {
        // Index ranges follow the slot layout: below 3 easy, 3 and 4 medium, otherwise hard.
        Quest newQuest;

        if (index < 3)
        {
            newQuest = GenerateEasyQuest();
        }
        else if (index < 5)
        {
            newQuest = GenerateMediumQuest();
        }
        else
        {
            newQuest = GenerateHardQuest();
        }

        newQuest.SecondSolvableToday = false;

        return newQuest;
    }

    /// <summary>
    /// Maps a hard type id to its quest name; any id other than 0, 1 or 2 means produceX.
    /// </summary>
    Quests GetHardQuestName(int hardQuestID)
    {
        Quests name = Quests.produceX;
        switch (hardQuestID)
        {
            case 0:
                name = Quests.summonSpecificFellie;
                break;

            case 1:
                name = Quests.buildSpecificEnclosure;
                break;

            case 2:
                name = Quests.buildSpecificBuilding;
                break;

            default:
                name = Quests.produceX;
                break;
        }

        return name;
    }

    /// <summary>
    /// The Animator must be found before LoadQuests, because LoadQuests ends with SetQuestBoard.
    /// </summary>
    void Initialize()
    {
        // Easy production data is cached here and refreshed on every level change.
        productionPossibilities = BuildingManager.Instance.GetProductionPower(true);
        PlayerManager.OnPlayerLevelChanged -= RenewProductionPossibilities;
        PlayerManager.OnPlayerLevelChanged += RenewProductionPossibilities;

        questBoardAnimator = GameObject.FindGameObjectWithTag("QuestBoard").GetComponent<Animator>();

        LoadQuests();
    }

    /// <summary>
    /// True for today or a later date. A date that cannot be parsed becomes DateTime.MinValue and
    /// counts as a past day.
    /// </summary>
    bool IsDateFromToday(Quest quest)
    {
        DateTime today = DateTime.UtcNow.ToLocalTime().Date;
        DateTime dailyQuestDate;

        DateTime.TryParse(quest.date, out dailyQuestDate);

        if(DateTime.Compare(dailyQuestDate, today.Date) < 0)
        {
            return false;
        }
        return true;

    }

    /// <summary>
    /// Saved token strings take precedence. Otherwise each config level i gets key i + 1 with its
    /// HARD_QUESTS string.
    /// </summary>
    void LoadLevelQuests()
    {
        if (SaveManager.Module.Get<string>("levelQuests") != null)
        {
            levelQuests = JsonConvert.DeserializeObject<Dictionary<int, string>>(SaveManager.Module.Get<string>("levelQuests"));
        }
        else
        { 
            List<DataLevel> dataLevel = ConfigManager.GetLevels();
            for(int i = 0; i < dataLevel.Count; i++)
            {
                levelQuests.Add(i+1, dataLevel[i].HARD_QUESTS);
            }
        }
    }

    /// <summary>
    /// Keys 0 to 5 match what SaveQuests writes, one per slot.
    /// </summary>
    void LoadQuests()
    {
        if (SaveManager.Module.Get<string>("questData") != null)
        {
            Dictionary<int, Quest> gottenQuests = JsonConvert.DeserializeObject<Dictionary<int, Quest>>(SaveManager.Module.Get<string>("questData"));
            for (int i = 0; i < gottenQuests.Count; i++)
            {
                if (gottenQuests[i] != null)
                {
                    // A quest solved on an earlier day but not collected is kept, and marked so
                    // that collecting it refills the slot.
                    if (gottenQuests[i].Solved && !gottenQuests[i].Collected && !IsDateFromToday(gottenQuests[i]))
                    {
                        quests[i] = gottenQuests[i];

                        if (quests[i].Doubled)
                        {
                            QuestsDoubled++;
                        }

                        quests[i].SecondSolvableToday = true;
                    } 
                    else if (gottenQuests[i].Solved && !gottenQuests[i].Collected || IsDateFromToday(gottenQuests[i]))
                    {
                        quests[i] = gottenQuests[i];

                        if (quests[i].Doubled)
                        {
                            QuestsDoubled++;
                        }
                    } 
                    else
                    {
                        // A collected or unsolved quest from an earlier day is replaced, and the
                        // day's second batch becomes possible again.
                        questsDoubledDate = DateTime.UtcNow.ToLocalTime().Date;
                        quests[i] = GenerateNewQuest(i);
                        secondBatch = false;
                    }
                }
                else
                {
                    quests[i] = GenerateNewQuest(i);
                    secondBatch = false;
                }
            }
        }
        else
        {
            // Without saved quests, a full set is generated and a second batch is still possible.
            GenerateDailyQuests();
            secondBatch = false;
        }

        SetQuestBoard();

        // The doubling entry sets QuestsDoubled and secondBatch last, so it decides their final
        // values.
        if (SaveManager.Module.Get<string>("questsDoubled") != null)
        {
            QuestData saveData = JsonConvert.DeserializeObject<QuestData>(SaveManager.Module.Get<string>("questsDoubled"));
            // Saved in the device's culture; a date that it doesn't read is tried in the invariant
            // one, else it counts as a past day.
            if (!DateTime.TryParse(saveData.questDoubleDate, out questsDoubledDate))
                DateTime.TryParse(saveData.questDoubleDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out questsDoubledDate);

            DateTime today = DateTime.UtcNow.ToLocalTime().Date;

            // A past doubling date resets the doubling count and the second-batch flag for the new
            // day.
            if(DateTime.Compare(questsDoubledDate.Date, today.Date) < 0)
            {
                QuestsDoubled = 0;
                Instance.secondBatch = false;
                questsDoubledDate = today;
            } 
            else
            {
                QuestsDoubled = saveData.questsDoubled;
                Instance.secondBatch = saveData.secondBatch;
            }
        } 
        else
        {
            Instance.secondBatch = false;
            QuestsDoubled = 0;
            questsDoubledDate = DateTime.UtcNow.ToLocalTime().Date;
        }

    }

    /// <summary>
    /// Removes every subscription made in Awake and Initialize, so a disabled manager receives no
    /// callbacks.
    /// </summary>
    private void OnDisable()
    {
        BuildingManager.OnBuildingsLoaded -= Initialize;
        GameManager.OnLoad -= LoadLevelQuests;
        GameManager.OnSave -= SaveQuests;
        GameManager.OnSave -= SaveLevelQuests;
        InputManager.Click -= OpenQuestWindow;
        PlayerManager.OnPlayerLevelChanged -= RenewProductionPossibilities;
    }

    /// <summary>
    /// Keeps the cached easy production data in step with the player's level.
    /// </summary>
    void RenewProductionPossibilities()
    {
        productionPossibilities = BuildingManager.Instance.GetProductionPower(true);
    }

    /// <summary>
    /// Uses the productionPossibility array to create a fitting production quest
    /// </summary>
    /// <param name="newQuest"></param>
    void ProduceX(Quest newQuest, bool easyType = true)
    {
        // Each productionPossibilities entry is read as [building id, production power].
        newQuest.QuestName = Quests.produceX;
        if (!easyType)
        {
            // Non-easy quests replace the cached array, which later easy quests then reuse until
            // the next level change or Initialize.
            productionPossibilities = BuildingManager.Instance.GetProductionPower(easyType);
        }

        int randomIndex = UnityEngine.Random.Range(0, productionPossibilities.Length);
        // Picks a random duration in hours between the level's two configured bounds.
        float hours = UnityEngine.Random.Range(ConfigManager.GetLevel(PlayerManager.Level).PRODUCTION_HOUR_RANGE_QUEST[0], ConfigManager.GetLevel(PlayerManager.Level).PRODUCTION_HOUR_RANGE_QUEST[1]);


        List<int> productPool = new List<int>();
        // Collects the unlocked items made by any listed building. An item is added once per
        // matching entry, so duplicate building entries weight it more.
        for (int j = 0; j < ProductionManager.ItemData.Count; j++)
        {
            for (int i = 0; i < productionPossibilities.Length; i++)
            {
                if (ProductionManager.ItemData[j].BUILDING_ID == productionPossibilities[i][0]
                  && ProductionManager.ItemData[j].MINIMUM_LEVEL <= PlayerManager.Level)
                {
                    productPool.Add(ProductionManager.ItemData[j].ID);
                }
            }
        }

        int randomResource = UnityEngine.Random.Range(0, productPool.Count);
        int attemptCounter = 0;
        List<int> fullPool = new List<int>(productPool);

        // Each reroll may remove a used id. If the pool runs empty, the full pool is used again.
        while (productPool.Count > 0 && CheckForProductionDoubles(productPool[randomResource], productPool))
        {
            randomResource = UnityEngine.Random.Range(0, productPool.Count);
            attemptCounter++;
            if(attemptCounter > 100)
            {
                Debug.Log("it would run endlessly");
                break;
            }
        }

        // When every candidate is already used by another quest, duplicates are allowed again.
        if (productPool.Count == 0)
        {
            productPool = fullPool;
            randomResource = UnityEngine.Random.Range(0, productPool.Count);
        }

        // With no producible item at all, the quest becomes a deco activation.
        if (productPool.Count == 0)
        {
            ActivateDeco(newQuest);
            return;
        }

        newQuest.toProduce = productPool[randomResource];

        // The goal is scaled by the production power of the building that makes the product.
        int producerID = ConfigManager.GetItem(newQuest.toProduce).BUILDING_ID;
        // The goal uses the production power of the last entry for the item's building. If no
        // entry matches, the random index from above stays.
        for (int i = 0; i < productionPossibilities.Length; i++)
        {
            if (productionPossibilities[i][0] == producerID)
            {
                randomIndex = i;
            }
        }

        if (ConfigManager.GetItem(productPool[randomResource]).CATEGORY == "fellie_product")
        {
            // Goal is the output per DURATION seconds over the chosen hours, times production
            // power, rounded up. For example, output 1, 0.5 hours (1800 s), power 2 and duration
            // 600 give 6; the branch for other categories multiplies by 4 and gives 24.
            newQuest.GoalAmount = Mathf.CeilToInt(ConfigManager.GetItem(productPool[randomResource]).HARVEST_OUTPUT 
                * (hours * 60.0f * 60.0f) * productionPossibilities[randomIndex][1] / ConfigManager.GetItem(productPool[randomResource]).DURATION);
        } 
        else if (ConfigManager.GetItem(productPool[randomResource]).CATEGORY == "tree")
        {
            newQuest.GoalAmount = Mathf.CeilToInt(ConfigManager.GetItem(productPool[randomResource]).HARVEST_OUTPUT 
                * (hours * 60.0f * 60.0f) * productionPossibilities[randomIndex][1] / ConfigManager.GetItem(productPool[randomResource]).DURATION);
        }
        else
        {
            newQuest.GoalAmount = Mathf.CeilToInt(ConfigManager.GetItem(productPool[randomResource]).HARVEST_OUTPUT 
                * (hours * 60.0f * 60.0f) * productionPossibilities[randomIndex][1] * 4 / ConfigManager.GetItem(productPool[randomResource]).DURATION);
        }

        // A MAX_WANTED of -1 means no cap.
        if(ConfigManager.GetItem(productPool[randomResource]).MAX_WANTED != -1 
            && newQuest.GoalAmount > ConfigManager.GetItem(productPool[randomResource]).MAX_WANTED)
        {
            newQuest.GoalAmount = ConfigManager.GetItem(productPool[randomResource]).MAX_WANTED;
        }
    }

    void SaveLevelQuests()
    {
        SaveManager.Module.Set("levelQuests", JsonConvert.SerializeObject(levelQuests));
    }

    /// <summary>
    /// Writes the slots under keys 0 to 5 and the doubling state under its own key. LoadQuests
    /// reads both back.
    /// </summary>
    void SaveQuests()
    {
        Dictionary<int, Quest> dict = new Dictionary<int, Quest>();

        for (int i = 0; i < quests.Length; i++)
        {
            dict.Add(i, quests[i]);
        }

        SaveManager.Module.Set("questData", JsonConvert.SerializeObject(dict));

        QuestData saveData = new QuestData();
        saveData.questsDoubled = QuestsDoubled;
        // Written as a culture-specific short date, which LoadQuests parses back with an
        // invariant-culture fallback.
        saveData.questDoubleDate = questsDoubledDate.ToShortDateString();
        saveData.secondBatch = Instance.secondBatch;

        SaveManager.Module.Set("questsDoubled", JsonConvert.SerializeObject(saveData));
    }

    /// <summary>
    /// Sets the quest to serve X Customers
    /// </summary>
    void ServeXCustomers(Quest newQuest)
    {
        // The goal is derived from the length of building 0's MINIMUM_LEVEL list and from the
        // player's level compared with its entries.
        newQuest.QuestName = Quests.serveCustomers;
        int[] minLevel = ConfigManager.GetBuilding(0).MINIMUM_LEVEL;
        for (int i = 0; i < minLevel.Length; i++)
        {
            if (PlayerManager.Level < minLevel[i])
            {
                newQuest.GoalAmount = i - 1;
            }
            else
            {
                newQuest.GoalAmount = minLevel.Length;
            }
        }
    }

    void SummonXFellies(Quest newQuest)
    {
        newQuest.QuestName = Quests.summonFellies;

        string multiplier = ConfigManager.GetGlobalValue("summon_fellie_multiplier");
        float floatMultiplier;
        float.TryParse(multiplier, out floatMultiplier);

        // Counts buildings 9 to 14 in order until one is still locked, then multiplies that count
        // by the config multiplier and truncates. For example, three unlocked buildings with 1.5
        // give 4. If the multiplier cannot be parsed, it is 0.
        for (int i = 0; i < 6; i ++)
        {
            if (PlayerManager.Level >= ConfigManager.GetBuilding(i+9).MINIMUM_LEVEL[0])
            {
                newQuest.GoalAmount = (int)((i+1) * floatMultiplier);
            }
            else
            {
                break;
            }
        }
    }

    #endregion
}
