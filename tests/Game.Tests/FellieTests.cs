/*
 * Plays the fellie features of a game started from a copy of the post-tutorial save, driving it
 * with the player's typed commands ("tap", "click", "wait") and then checking the game's static
 * managers and the screen listing. Each test builds its own game through Start, which closes the
 * start pop-ups and fails if any window is left open. The using block disposes the game, which
 * waits for a background save and resets the engine before the next test runs. StockRequests and
 * OpenAndFeed put the storage and the pen into a state from which feeding succeeds. Because the
 * checked state is static, the tests depend on the assembly-wide switch in TestGame that turns off
 * parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The pen, its fellies' productions, info and level-up, the portal's wheel and summons,
    /// and the tree house, each played from a game right after its tutorial (one ice pen, fellie 1.1).
    /// </summary>
    public class FellieTests
    {
        /// <summary>
        /// Read again on every access, so it always refers to the enclosure of the game that is
        /// currently running. The tests take the first enclosure to be the pen with building ID 9,
        /// which the first test asserts.
        /// </summary>
        private static FellieEnclosure Pen => FellieManager.FellieEnclosures[0];

        /// <summary>
        /// Returns null when no active fellie has the id. The summon tests rely on this and wait
        /// for FellieOf(2) != null.
        /// </summary>
        private static Fellie FellieOf(int id) => Pen.ActiveFellies.Find(f => f.Data.ID == id);

        /// <summary>The game after its tutorial, with the pop-ups of its start closed.</summary>
        private static TestGame Start()
        {
            // Only the first call in the process plays the tutorial; every later call copies that
            // saved folder, so each test starts from the same data.
            TestGame game = TestGame.AfterTutorial();
            // Lets the start pop-ups appear before the clicks that close them.
            game.Run("wait 3");
            // Only the top pop-up takes the click, and their order varies.
            for (int i = 0; i < 3; i++)
            {
                // Within a round, the click aimed at whichever pop-up is on top at that moment
                // closes it. Each round therefore closes at least one pop-up, and three rounds
                // clear all three whatever their stacking order.
                game.Run("click GUIStartPackage(Clone)/Close Button", "click GUIDailyLogin(Clone)/button", "click GUITimeChallenge(Clone)/Close Button");
            }
            game.Run("wait 1");
            if (WindowManager.Instance.ActiveWindows.Count > 0)
            {
                // Assert.Fail throws before the game is returned, so the caller's using block
                // never receives it. The game has to be disposed here, or its engine state would
                // carry into the next test.
                game.Dispose();
                Assert.Fail("pop-ups left open:\n" + game.Log);
            }
            return game;
        }

        /// <summary>Puts what the fellies ask for in the storage, plus one (a field's kept seed).</summary>
        private static void StockRequests(params Fellie[] fellies)
        {
            // Two separate passes matter when fellies ask for the same item. For example, requests
            // of 2 and 3 of one item give 1 + 2 + 3 = 6, whereas a single pass would let the
            // second assignment wipe out the first fellie's count.
            foreach (Fellie f in fellies) ProductionManager.Storage[f.Data.RequestedItemID] = 1;
            foreach (Fellie f in fellies) ProductionManager.Storage[f.Data.RequestedItemID] += f.Data.RequestedItemCount;
        }

        /// <summary>Opens the pen and feeds its one fellie through its pin, then lets the pin show the running production.</summary>
        private static void OpenAndFeed(TestGame game, Fellie fellie)
        {
            StockRequests(fellie);
            // The tap opens the pen view and "wait 3" lets the window and camera settle. Clicking
            // the pin's request container feeds the fellie, and "wait 4" lets the pin change over
            // to the running production.
            game.Run("tap enclosure_9(Clone)", "wait 3", "click containerRequestItems", "wait 4");
            Assert.Equal(FellieData.FellieDataState.RunningProduction, fellie.Data.StateOfProduction);
        }

        /// <summary>
        /// Returns 0 for an item that is not yet in the storage, where the Dictionary indexer would
        /// throw KeyNotFoundException. This makes it usable for baselines taken before anything is
        /// stored.
        /// </summary>
        private static int Count(Dictionary<int, int> storage, int item) => storage.TryGetValue(item, out int n) ? n : 0;

        [Fact]
        public void TappingThePenOpensItsViewClosingReturnsTheCameraAndAProducingFellieWanders()
        {
            using (TestGame game = Start())
            {
                // The "enclosure_9(Clone)" taps used throughout these tests only reach this pen if
                // its building ID is 9.
                Assert.Equal(9, Pen.BuildingID);
                Fellie fellie = FellieOf(1);
                // The camera position is taken before the pen opens. The test expects the camera
                // to move more than 10 units away and to come back within 0.1 of this point.
                Vector3 camera = Camera.main.transform.position;
                StockRequests(fellie);
                game.Run("tap enclosure_9(Clone)", "wait 3");
                Assert.True(WindowManager.IsWindowOpen<GUIFellieEnclosure>());
                Assert.Same(Pen, FellieManager.Instance.SelectedEnclosure);
                Assert.Equal(Fellie.FelliMovementState.IdleInRoot, fellie.CurrentMovementState);
                Assert.True(Vector3.Distance(camera, Camera.main.transform.position) > 10f);
                Assert.Contains("[containerRequestItems]", game.Screen());

                // Feeding starts the production, and closing the view lets the producing fellie
                // leave its idle spot.
                game.Run("click containerRequestItems", "wait 1", "click Close Button", "wait 2");
                Assert.False(WindowManager.IsWindowOpen<GUIFellieEnclosure>());
                Assert.True(Vector3.Distance(camera, Camera.main.transform.position) < 0.1f);
                Vector3 start = fellie.transform.position;
                // RunUntil steps frames at 1/30 s of game time and stops as soon as the fellie is
                // more than 5 units from where it stood, or after 10 s.
                Assert.True(game.RunUntil(() => Vector3.Distance(start, fellie.transform.position) > 5f, 10f), "the fellie does not wander");
            }
        }

        [Fact]
        public void AFedFellieProducesEndsHappyAndItsProductIsCollectedWithExperienceQuestAndAchievement()
        {
            using (TestGame game = Start())
            {
                Fellie fellie = FellieOf(1);
                Assert.Equal(FellieData.FellieDataState.WaitingForItems, fellie.Data.StateOfProduction);
                int item = fellie.Data.RequestedItemID;
                OpenAndFeed(game, fellie);
                // Only the one extra item from StockRequests is left, which shows that feeding
                // took exactly the requested count.
                Assert.Equal(1, ProductionManager.Storage[item]);
                // Ice (item 148) takes DURATION 20 s at speed 100 %.
                Assert.InRange((fellie.Data.ProductionEndTime - DateTime.UtcNow).TotalSeconds, 10, 20);
                Assert.Contains("[containerRunningProduction]", game.Screen());

                int premium = PlayerManager.Premium;
                // Clicking the running production opens the premium pop-up. Its Left Button
                // finishes the production at once for 1 premium.
                game.Run("click containerRunningProduction", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIFelliePremiumPopup>());
                game.Run("click Left Button", "wait 1");
                Assert.Equal(premium - 1, PlayerManager.Premium);
                Assert.Equal(FellieData.FellieDataState.FinishedProduction, fellie.Data.StateOfProduction);
                Assert.True(fellie.GetComponent<Animator>().GetBool("Happy"));

                // Uses the first non-null quest among the first three slots. It is pointed at item
                // 148 so that collecting ice moves its count.
                Quest quest = QuestManager.GetQuests().Take(3).First(q => q != null);
                quest.toProduce = 148;
                int questCount = quest.CountAmount;
                var ice = AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.produceIce);
                // Baselines are taken before collecting. FellieStorage may not hold ice yet, which
                // is why Count is used instead of the indexer.
                int iceMade = ice.CurrentAmount, stored = Count(ProductionManager.FellieStorage, 148), experience = PlayerManager.Experience;
                // The wait lets the pin show the finished production. Collecting is expected to
                // give 2 ice, 3 player experience and +2 on the quest and the achievement, and to
                // put the fellie back to waiting.
                game.Run("wait 4", "click containerFinishedProduction", "wait 1");
                Assert.Equal(stored + 2, Count(ProductionManager.FellieStorage, 148));
                Assert.Equal(experience + 3, PlayerManager.Experience);
                Assert.Equal(questCount + 2, quest.CountAmount);
                Assert.Equal(iceMade + 2, ice.CurrentAmount);
                Assert.Equal(FellieData.FellieDataState.WaitingForItems, fellie.Data.StateOfProduction);
            }
        }

        [Fact]
        public void InfoShowsLevelAndExperienceAndAReadyFellieIsLevelledAtItsPrice()
        {
            using (TestGame game = Start())
            {
                Fellie fellie = FellieOf(1);
                // A level 1 fellie with no experience shows "0/10" and no level button. The
                // request container is hidden while the info is showing.
                game.Run("tap enclosure_9(Clone)", "wait 3", "click Info Button", "wait 1");
                string screen = game.Screen();
                Assert.Contains("\"0/10\"", screen);
                Assert.DoesNotContain("[LevelButton]", screen);
                Assert.DoesNotContain("[containerRequestItems]", screen);
                // A second click on Info toggles back to the pin's request view.
                game.Run("click Info Button");
                Assert.Contains("[containerRequestItems]", game.Screen());

                // A duplicate's experience makes it ready (10 of 10); the trainer achievement is
                // taken as already earned, so only the price moves the money.
                game.Run("click Close Button", "wait 2");
                FellieManager.FellieAddExperience(fellie);
                AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.levelXFellies).CurrentAmount = 1;
                // The info shown a second time: its level button still opens one pop-up.
                game.Run("tap enclosure_9(Clone)", "wait 3", "click Info Button", "wait 1", "click Info Button", "click Info Button", "wait 1");
                Assert.Contains("\"10/10\"", game.Screen());
                int money = PlayerManager.Money;
                // The level button first opens a pay pop-up. SavingAllowed is checked before
                // confirming, so an exception caught while the pop-up opened fails the test with
                // the log attached.
                game.Run("click LevelButton", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<PremiumPayPopUp>());
                Assert.True(ExceptionManager.SavingAllowed, game.Log.ToString());
                game.Run("click Right Button", "wait 1");
                // Confirming spends the 10 experience on level 2 and costs 50 coins.
                Assert.Equal(2, fellie.Data.Level);
                Assert.Equal(0, fellie.Data.Experience);
                Assert.Equal(money - 50, PlayerManager.Money);
            }
        }

        [Fact]
        public void ExperienceForEveryLevelIsLevelledUpToTheHighestWhereTheInfoShowsAFullBar()
        {
            using (TestGame game = Start())
            {
                // 100 experience pays for the four levels up to the highest, level 5.
                Fellie fellie = FellieOf(1);
                // Experience is set directly, and 1000 coins are added so that the money covers
                // all four level prices.
                fellie.Data.Experience = 100;
                AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.levelXFellies).CurrentAmount = 1;
                PlayerManager.AddMoney(1000);
                game.Run("tap enclosure_9(Clone)", "wait 3", "click Info Button", "wait 1");
                // Each round opens the pay pop-up and confirms it. The level is checked after
                // every step, so the failing step can be seen.
                for (int level = 2; level <= 5; level++)
                {
                    game.Run("click LevelButton", "wait 1", "click Right Button", "wait 1");
                    Assert.Equal(level, fellie.Data.Level);
                }
                Assert.Equal(0, fellie.Data.Experience);
                Assert.True(ExceptionManager.SavingAllowed, game.Log.ToString());
                // At level 5 there is no level button, and the manager reports no pen with a
                // fellie ready to level.
                Assert.DoesNotContain("[LevelButton]", game.Screen());
                Assert.False(FellieManager.CheckForLevelableFellie(out int pen));

                // The view is closed and reopened so that the progress bar is drawn fresh for the
                // top level.
                game.Run("click Info Button", "click Close Button", "wait 2", "tap enclosure_9(Clone)", "wait 3", "click Info Button", "wait 1");
                // Single picks the one info part that is active in the hierarchy, and it throws if
                // none or more than one is active.
                Assert.Equal(1f, UnityEngine.Object.FindObjectsOfType<FellieInfoParts>().Single(p => p.gameObject.activeInHierarchy).Progressbar.fillAmount);
                Assert.True(ExceptionManager.SavingAllowed, game.Log.ToString());
            }
        }

        [Fact]
        public void ALevelShortOfMoneyCostsTheShownPremiumOnce()
        {
            using (TestGame game = Start())
            {
                Fellie fellie = FellieOf(1);
                FellieManager.FellieAddExperience(fellie);
                AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.levelXFellies).CurrentAmount = 1;
                // AddMoney with the difference sets the money to exactly 10 coins, which is short
                // of the 50-coin price.
                PlayerManager.AddMoney(10 - PlayerManager.Money);
                game.Run("tap enclosure_9(Clone)", "wait 3", "click Info Button", "wait 1", "click LevelButton", "wait 1", "click Right Button", "wait 1");
                string offer = game.Screen();
                Assert.Contains("\"Not enough coins\"", offer);
                Assert.Contains("to level up the fellie", offer);
                Assert.Contains("\"5\"", offer); // 50 coins at 10 per diamond
                int premium = PlayerManager.Premium;
                // The pop-up path is given because the pay pop-up underneath also has a Right
                // Button.
                game.Run("click OneButtonPopUp(Clone)/Right Button", "wait 1");
                Assert.Equal(2, fellie.Data.Level);
                // The premium paid matches the 5 the offer showed, so the shortfall is charged
                // once.
                Assert.Equal(premium - 5, PlayerManager.Premium);
            }
        }

        [Fact]
        public void SpinningPaysTheRoundsItemsAndSummonsTheChosenSlotsNewFellie()
        {
            using (TestGame game = Start())
            {
                FelliePortalData portal = Pen.Data.PortalData;
                int item = portal.RequestedItemID, round = portal.CurrentRound;
                Assert.True(portal.RequestedItemCount > 0);
                // The storage is set to three more than the round needs, so exactly 3 should
                // remain once the round is paid.
                ProductionManager.Storage[item] = portal.RequestedItemCount + 3;
                // All the odds are put on the slot at index 1, so the spin summons that slot's
                // fellie, which is expected to be new with id 2.
                portal.SlotChances = new List<float> { 0f, 1f, 0f, 0f, 0f, 0f };
                game.Run("tap Portal", "wait 2");
                Assert.True(WindowManager.IsWindowOpen<GUIFelliePortal>());
                // The portal shows the stored amount against the round's request as "have/need".
                Assert.Contains("\"" + ProductionManager.Instance.GetStorageAmount(item) + "/" + portal.RequestedItemCount + "\"", game.Screen());

                game.Run("click buttonStart", "wait 1");
                Assert.Equal(round + 1, portal.CurrentRound);
                // The summon is given up to 30 s of game time, both for fellie 2 to appear and for
                // the summoning flag to clear.
                Assert.True(game.RunUntil(() => FellieOf(2) != null && !FellieManager.Summoning, 30f), "the summon does not end:\n" + game.Log);
                Assert.Equal(3, ProductionManager.Storage[item]);
                Assert.True(WindowManager.IsWindowOpen<GUIFellieEnclosure>());
                Assert.Equal(2, Pen.ActiveFellies.Count);
                Assert.True(FellieOf(2).gameObject.activeSelf);
                Assert.NotNull(FellieOf(2).Pin);
                Assert.Equal(1, FellieOf(2).Data.Level);
                // Fellie 1 gained no experience, which shows that a new fellie is not merged into
                // it.
                Assert.Equal(0, FellieOf(1).Data.Experience);
                Assert.True(portal.SlotChances[0] > 0f); // the odds are set back after the spin
            }
        }

        [Fact]
        public void ADuplicateSummonMergesIntoItsTwinAndTheCooldownIsSkippedForPremium()
        {
            using (TestGame game = Start())
            {
                FelliePortalData portal = Pen.Data.PortalData;
                ProductionManager.Storage[portal.RequestedItemID] = portal.RequestedItemCount + 1;
                // All the odds are put on slot 0, whose fellie is expected to duplicate fellie 1.
                portal.SlotChances = new List<float> { 1f, 0f, 0f, 0f, 0f, 0f };
                game.Run("tap Portal", "wait 2", "click buttonStart");
                // This waits for the summon to begin first. Summoning starts out false, so the end
                // condition on the next line would hold at once without it.
                Assert.True(game.RunUntil(() => FellieManager.Summoning, 10f));
                Assert.True(game.RunUntil(() => FellieManager.CurrentFellieSpawning == null && !FellieManager.Summoning, 40f), "the merge does not end:\n" + game.Log);
                Assert.Single(Pen.ActiveFellies);
                // The merge gives the twin 10 experience, and only one Fellie object remains in
                // the scene.
                Assert.Equal(10, FellieOf(1).Data.Experience);
                Assert.Single(UnityEngine.Object.FindObjectsOfType<Fellie>());
                Assert.True(FellieOf(1).gameObject.activeSelf);

                // The next spin waits for the cooldown: the start button offers to skip it.
                game.Run("click Close Button", "wait 2", "tap Portal", "wait 2", "click buttonStart", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIPortalPremiumPopup>());
                Assert.True(portal.NextRoundStartTime > DateTime.UtcNow);
                int premium = PlayerManager.Premium;
                // Skipping the cooldown costs 2 premium and moves the next round's start to the
                // present or earlier.
                game.Run("click buttonConfirm", "wait 1");
                Assert.Equal(premium - 2, PlayerManager.Premium);
                Assert.True(portal.NextRoundStartTime <= DateTime.UtcNow);
                Assert.False(WindowManager.IsWindowOpen<GUIPortalPremiumPopup>());
            }
        }

        [Fact]
        public void TheTreehouseRewardsWhenItsTimerHasRunOutAndOtherwiseShowsTheTimer()
        {
            using (TestGame game = Start())
            {
                // The tree house's Particles child stands for a reward that is ready. Wealth adds
                // the coins to every storage count, so any kind of reward raises it.
                GameObject sparkles = GameObject.Find("treehouse").transform.Find("Particles").gameObject;
                CanvasGroup pin = GameObject.Find("Treepin(Clone)").GetComponentInChildren<CanvasGroup>();
                Func<int> wealth = () => PlayerManager.Money + ProductionManager.Storage.Values.Sum();
                // The reward timer is given up to 60 s of game time to run out.
                Assert.True(game.RunUntil(() => sparkles.activeSelf, 60f), "the tree house timer does not run out");
                int before = wealth();
                game.Run("tap treehouse");
                Assert.True(wealth() > before, "no reward");
                Assert.False(sparkles.activeSelf);
                // After collecting, the pin is fully visible and shows the new timer.
                Assert.Equal(1f, pin.alpha);

                // The timer runs again: taps toggle its pin and give nothing.
                before = wealth();
                game.Run("tap treehouse");
                Assert.Equal(0f, pin.alpha);
                game.Run("tap treehouse", "wait 1");
                Assert.Equal(1f, pin.alpha);
                // The pin's text is read as the seconds left on the timer, which must be between 1
                // and 60.
                float left = float.Parse(GameObject.Find("Treepin(Clone)").GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.InRange(left, 1f, 60f);
                // Tapping while the timer runs gives no reward.
                Assert.Equal(before, wealth());
            }
        }

        [Fact]
        public void CollectingIntoAFullFellieStorageShowsThePopupAndKeepsTheProduct()
        {
            using (TestGame game = Start())
            {
                Fellie fellie = FellieOf(1);
                OpenAndFeed(game, fellie);
                // The production is finished for premium, and the wait lets the pin show it as
                // finished.
                game.Run("click containerRunningProduction", "click Left Button", "wait 4");
                ProductionManager.FellieStorage[148] = 30; // capacity 30 at storage level 1
                int experience = PlayerManager.Experience;
                game.Run("click containerFinishedProduction", "wait 1");
                // With the storage full, collecting opens the pop-up. It changes neither the
                // storage nor the player's experience, and the fellie keeps its finished product.
                Assert.True(WindowManager.IsWindowOpen<StorageFullPopUp>());
                Assert.Equal(30, ProductionManager.FellieStorage[148]);
                Assert.Equal(experience, PlayerManager.Experience);
                Assert.Equal(FellieData.FellieDataState.FinishedProduction, fellie.Data.StateOfProduction);
            }
        }

        [Fact]
        public void MissingItemsAreBoughtForPremiumOnlyWhenThePremiumSuffices()
        {
            using (TestGame game = Start())
            {
                Fellie fellie = FellieOf(1);
                int item = fellie.Data.RequestedItemID;
                // A single stored item: the test expects the request to need more, so the click
                // opens the missing-resource pop-up.
                ProductionManager.Storage[item] = 1;
                game.Run("tap enclosure_9(Clone)", "wait 3");

                // Without premium the buy button only offers the premium shop.
                int premium = PlayerManager.Premium;
                // Adding the negative of the premium leaves the player with none.
                PlayerManager.AddPremium(-premium);
                game.Run("click containerRequestItems", "wait 1", "click Right Button", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
                Assert.Equal(FellieData.FellieDataState.WaitingForItems, fellie.Data.StateOfProduction);
                // The shop offer is on top, so it is closed before the missing-resource pop-up
                // beneath it.
                game.Run("click OneButtonPopUp(Clone)/CloseButton", "click MissingResourcePopUp(Clone)/CloseButton", "wait 1");

                // The premium is restored so that the same purchase can succeed.
                PlayerManager.AddPremium(premium);
                game.Run("click containerRequestItems", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<MissingResourcePopUp>());
                game.Run("click Right Button", "wait 1");
                Assert.True(PlayerManager.Premium < premium);
                Assert.Equal(FellieData.FellieDataState.RunningProduction, fellie.Data.StateOfProduction);
                // A field's request is bought with its kept seed on top.
                Assert.Equal(ConfigManager.GetItem(item).PRODUCTION_TYPE == "harvest" ? 1 : 0, ProductionManager.Storage[item]);
            }
        }

        [Fact]
        public void FastForwardingAllChargesEachRunningProductionAndLeavesAWaitingFellie()
        {
            using (TestGame game = Start())
            {
                // Two more fellies join while the pen is open, as summoned ones do.
                game.Run("tap enclosure_9(Clone)", "wait 3");
                // These add the fellies that the test later looks up as 2 and 3, while the pen
                // view is open.
                FellieManager.AddFellie(0, 1, 2);
                FellieManager.AddFellie(0, 1, 3);
                // The closing clicks cover the windows listed, ending with the pen view itself.
                game.Run("wait 1", "click GUIAchievement(Clone)/Close Button", "click GUISettingsWindow(Clone)/Close Button",
                    "click GUIFellieEnclosure(Clone)/Close Button", "wait 2");
                // The pins are renamed so that later clicks can reach each fellie's pin by its
                // path.
                FellieOf(1).Pin.name = "Pin 1";
                FellieOf(2).Pin.name = "Pin 2";
                // Only fellies 1 and 2 are stocked, so fellie 3 stays waiting.
                StockRequests(FellieOf(1), FellieOf(2));
                game.Run("tap enclosure_9(Clone)", "wait 3", "click Pin 1/containerRequestItems", "click Pin 2/containerRequestItems", "wait 4");
                int premium = PlayerManager.Premium;
                // Fast-forwarding from one pin charges for both running productions, 1 premium
                // each as in the single-production test, and finishes both.
                game.Run("click Pin 2/containerRunningProduction", "wait 1", "click Right Button", "wait 1");
                Assert.Equal(premium - 2, PlayerManager.Premium);
                Assert.Equal(FellieData.FellieDataState.FinishedProduction, FellieOf(1).Data.StateOfProduction);
                Assert.Equal(FellieData.FellieDataState.FinishedProduction, FellieOf(2).Data.StateOfProduction);
                Assert.Equal(FellieData.FellieDataState.WaitingForItems, FellieOf(3).Data.StateOfProduction);
            }
        }

        [Fact]
        public void AMoneyRoundShortOfMoneyIsFilledUpWithPremiumAndSpins()
        {
            using (TestGame game = Start())
            {
                FelliePortalData portal = Pen.Data.PortalData;
                portal.RequestedItemID = 0; // a money round, as every third round is
                portal.RequestedItemCount = 0;
                // AddMoney with the difference sets the money to exactly 5 coins, against the
                // round's price of 20.
                PlayerManager.AddMoney(5 - PlayerManager.Money);
                game.Run("tap Portal", "wait 2");
                Assert.Contains("\"20\"", game.Screen());
                game.Run("click buttonStart", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
                int premium = PlayerManager.Premium;
                game.Run("click Right Button");
                Assert.Equal(premium - 2, PlayerManager.Premium); // ceil(15 / 10)
                Assert.True(game.RunUntil(() => FellieManager.Summoning, 10f));
                // The 5 coins the player had are spent along with the premium that makes up the
                // rest.
                Assert.Equal(0, PlayerManager.Money);
                Assert.True(game.RunUntil(() => !FellieManager.Summoning, 40f));
            }
        }

        [Fact]
        public void RaisingASlotsChanceCostsItsPremiumAndKeepsTheOddsWhole()
        {
            using (TestGame game = Start())
            {
                // ToList copies the odds, so the comparisons below still see the values from
                // before the raise even if the list is changed in place.
                List<float> before = Pen.Data.PortalData.SlotChances.ToList();
                game.Run("tap Portal", "wait 2", "click Slot 2/theButton", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIPortalPremiumPopup>());
                int premium = PlayerManager.Premium;
                game.Run("click buttonConfirm", "wait 1");
                List<float> after = Pen.Data.PortalData.SlotChances;
                Assert.Equal(premium - 1, PlayerManager.Premium);
                // Slot 2 sits at index 1. Its chance rises by 0.1, compared to 3 decimals, and
                // slot 0's chance falls so that the odds still sum to 1.
                Assert.Equal(before[1] + 0.1f, after[1], 3);
                Assert.True(after[0] < before[0]);
                Assert.Equal(1f, after.Sum(), 3);

                // Too little premium: the premium shop is offered and the odds stay.
                PlayerManager.AddPremium(-PlayerManager.Premium);
                game.Run("click Slot 2/theButton", "wait 1", "click buttonConfirm", "wait 1");
                // Slot 2 keeps the chance from the first raise, and the shop pop-up is open
                // instead.
                Assert.Equal(before[1] + 0.1f, Pen.Data.PortalData.SlotChances[1], 3);
                Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
            }
        }
    }
}
