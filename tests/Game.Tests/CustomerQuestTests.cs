/*
 * Drives a game loaded from a save made after the tutorial through scripted "click", "tap" and
 * "wait" commands, then checks the shared static managers against the text that game.Screen()
 * dumps. Each test starts from Start, and most set state directly before touching the UI so that
 * the expected numbers are fixed. That state includes quests, customer orders, the diamond balance
 * and achievement counters. Three tests quit and reopen the game on the same DataPath to check
 * what a restart restores.
 */
using System;
using System.Linq;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Decos, customers, quests, achievements and presents, played on from a game saved
    /// after the tutorial.
    /// </summary>
    public class CustomerQuestTests
    {
        // A returning player meets the starter package, the daily login and the time challenge.
        private static TestGame Start() => CloseWindows(TestGame.AfterTutorial().Run("wait 3"));

        /// <summary>Closes the open windows; none may be left.</summary>
        private static TestGame CloseWindows(TestGame game)
        {
            // A string joined from no names is empty, so the assertion passes only when no window
            // is left, and a failure prints the names of the windows still open.
            game.CloseWindows();
            Assert.Equal("", string.Join(",", WindowManager.Instance.ActiveWindows.Select(w => w.name)));
            return game;
        }

        private static Customer WaitForCustomer(TestGame game)
        {
            // RunUntil polls for up to 400 game seconds; without a customer by then the test fails
            // here rather than on an index error in the next line.
            Assert.True(game.RunUntil(() => CustomerManager.GetCustomerListForSmoothCameraMovement().Count > 0, 400f));
            return CustomerManager.GetCustomerListForSmoothCameraMovement()[0];
        }

        /// <summary>
        /// Looked up again on every read, so it follows whatever DecoPin is in the scene at that
        /// moment.
        /// </summary>
        private static DecoPin Pin => Object.FindObjectOfType<DecoPin>();

        /// <summary>
        /// Joins the visible, non-empty texts under the pin with spaces; an empty result means the
        /// pin shows no text at all, as after the last cycle.
        /// </summary>
        private static string PinText => string.Join(" ", Pin.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => UiScreen.Visible(t.gameObject) && t.text != "").Select(t => t.text));

        private static Quest NewQuest(Quests name, int goal, int item = 0)
        {
            // An experience reward of 1 keeps the sums in the quest tests easy to trace; item is
            // left at 0 for quests that name no product.
            return new Quest { QuestName = name, GoalAmount = goal, toProduce = item, ExpReward = 1, date = DateTime.Now.ToShortDateString() };
        }

        /// <summary>
        /// Walks a deco through a full run, with the only parking space taken so that the customer
        /// wait moves only when a cycle is collected.
        /// </summary>
        [Fact]
        public void DecoIsActivatedCountsDownShortensTheWaitBreaksAndIsRepaired()
        {
            using TestGame game = Start();
            // While the only parking space is taken the wait stands still; each collected cycle takes 60 seconds off.
            Customer customer = WaitForCustomer(game);
            // Read while a customer holds the space, so the timer stays still during the following
            // wait and the whole drop comes from the collection.
            double wait = CustomerManager.NextCustomerTimer;
            game.Run("click NonRunningPin", "wait 1");
            Assert.Equal(wait - 60, CustomerManager.NextCustomerTimer);
            Assert.Equal("1", PinText);

            // The second click starts a new cycle; half a second in, the countdown must read 00:10
            // to 00:19.
            game.Run("click NonRunningPin", "wait 0.5");
            Assert.Matches(@"^00:1\d$", PinText);
            // After 21 seconds the cycle has ended, yet it stays uncollectable while the customer
            // still holds the space.
            game.Run("wait 21");
            Assert.False(Pin.getable);
            // A freed space makes the finished cycle collectable; the wait counts down again.
            CustomerManager.Instance.SendCustomerAway(customer);
            // Sending the customer away makes the cycle collectable at once, without any wait, and
            // shows the main button.
            Assert.True(Pin.getable && Pin.mainButton.gameObject.activeSelf);

            // The last cycle is collected: the deco breaks, and its repair costs 20 % of its 60 coins.
            wait = CustomerManager.NextCustomerTimer;
            game.Run("click NonRunningPin", "wait 1");
            // The space is free now, so the timer also runs during the one-second wait: the drop
            // lies between 60 and 62 seconds.
            Assert.InRange(CustomerManager.NextCustomerTimer, wait - 62, wait - 60);
            Assert.Equal("", PinText);
            int money = PlayerManager.Money;
            // A click on the broken deco asks for the repair instead of starting a cycle.
            game.Run("click NonRunningPin", "wait 1");
            Assert.Contains("\"This decoration is broken. Repair it?\"", game.Screen());
            game.Run("click Right Button", "wait 1");
            // 20 % of 60 coins is 12, taken on confirming with the right button.
            Assert.Equal(money - 12, PlayerManager.Money);
            Assert.Equal("2", PinText);
        }

        /// <summary>
        /// Fast-forwarding with no diamonds must open the shop prompt and leave the cycle running;
        /// paying afterwards must take the price.
        /// </summary>
        [Fact]
        public void RunningDecoIsFastForwardedForPremiumOnlyWhenItCanBePaid()
        {
            using TestGame game = Start();
            // Collect the ready cycle, then start a new one so that there is a running production
            // to fast-forward.
            game.Run("click NonRunningPin", "wait 1", "click NonRunningPin", "wait 0.3");
            int premium = PlayerManager.Premium;
            // Adding the negated balance leaves exactly 0 diamonds.
            PlayerManager.AddPremium(-premium);
            game.Run("click FastForwardButton", "wait 0.5", "click Left Button", "wait 0.5");
            Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
            // The refused payment leaves the one production still running.
            Assert.Equal(1, DecoManager.GetRunningProductionAmount());

            // With the diamonds back, closing the shop prompt prices the pop-up again: one diamond per started 10 minutes.
            PlayerManager.AddPremium(premium);
            // The remaining time is far below ten minutes, so the price is a single diamond.
            game.Run("click OneButtonPopUp(Clone)/CloseButton", "wait 0.5", "click Left Button", "wait 0.5");
            Assert.Equal(premium - 1, PlayerManager.Premium);
            Assert.True(Pin.getable && Pin.mainButton.gameObject.activeSelf);
        }

        /// <summary>
        /// Serves a fixed order from the storage and checks the window, the payment, the storage,
        /// the quest, the achievement and the restarted wait.
        /// </summary>
        [Fact]
        public void CustomerLandsShowsItsOrderAndIsServedFromTheStorage()
        {
            using TestGame game = Start();
            Customer customer = WaitForCustomer(game);
            // At level 3 an order has one or two lines of the ice creams up to level 2, as many as a fellie makes in 18 to 36 seconds.
            Assert.InRange(customer.Order.Length, 1, 2);
            // Each line is an { item, amount } pair: item 148 to 150, amount 2 to 4.
            Assert.All(customer.Order, l => Assert.True(l[0] >= 148 && l[0] <= 150 && l[1] >= 2 && l[1] <= 4));
            customer.Order = new[] { new[] { 149, 2 } }; // small enough not to reach the next level
            // Adding the order to the storage makes it servable; stored records the stock after
            // that, so each line must end at stored minus its amount.
            foreach (int[] line in customer.Order) ProductionManager.AddToStorages(line[0], line[1]);
            var stored = customer.Order.ToDictionary(l => l[0], l => ProductionManager.FellieStorage[l[0]]);
            // Quest slot 3 becomes a one-customer quest, so this single sale must solve it.
            QuestManager.GetQuests()[3] = NewQuest(Quests.serveCustomers, 1);
            int served = AchievementManager.GetCurrentAchievementCounter("alien_host");
            // Taken before the sale; the assertions below use element 0 as the experience and
            // element 1 as the coins.
            int[] rewards = CustomerManager.CalculateRewards(customer);
            int money = PlayerManager.Money, experience = PlayerManager.Experience;
            double wait = CustomerManager.NextCustomerTimer;

            game.Run("tap parkingSpace(Clone)/customer(Clone)", "wait 2");
            string screen = game.Screen();
            Assert.Contains("GUICustomerWindow", screen);
            // Every order line is shown as "in storage/needed", for example "5/2".
            foreach (int[] line in customer.Order) Assert.Contains($"\"{stored[line[0]]}/{line[1]}\"", screen);
            Assert.Contains($"\"{rewards[0]}\"", screen);
            Assert.Contains($"\"{rewards[1]}\"", screen);

            // Selling needs a confirmation before anything is paid.
            game.Run("click sellButton", "wait 1", "click AcceptButton", "wait 1");
            Assert.Equal(money + rewards[1], PlayerManager.Money);
            Assert.Equal(experience + rewards[0], PlayerManager.Experience);
            foreach (int[] line in customer.Order) Assert.Equal(stored[line[0]] - line[1], ProductionManager.FellieStorage[line[0]]);
            Assert.Empty(CustomerManager.GetCustomerListForSmoothCameraMovement());
            Assert.False(WindowManager.IsWindowOpen<GUICustomerWindow>());
            Assert.True(QuestManager.GetQuests()[3].Solved);
            Assert.Equal(served + 1, AchievementManager.GetCurrentAchievementCounter("alien_host"));

            // The space is free again: the wait, stopped while it was taken, counts down.
            game.Run("wait 2");
            // Two to four seconds off, counting the waits after the accept and after the tap that
            // still ran.
            Assert.InRange(CustomerManager.NextCustomerTimer, wait - 4, wait - 2);
        }

        /// <summary>
        /// Buys the missing part of an order for diamonds, then turns the next customer away.
        /// </summary>
        [Fact]
        public void MissingItemsAreBoughtForPremiumAndTheNextCustomerIsSentAway()
        {
            using TestGame game = Start();
            Customer customer = WaitForCustomer(game);
            // Two lines, 3 of item 148 and 2 of item 150, so that more than one item may be
            // bought.
            customer.Order = new[] { new[] { 148, 3 }, new[] { 150, 2 } };
            // The method's result is negated, so price is the positive sum that the button shows
            // and that leaves the balance.
            int price = -ProductionManager.Instance.GetRemainingRecipeResourcesPremiumPrice(CustomerManager.CheckOrder(customer.Order));
            // What the storage must hold after the sale: stock minus need, floored at 0; with 1 in
            // stock for a need of 3, the expected amount is 0 and 2 are bought.
            var expected = customer.Order.ToDictionary(l => l[0], l => Math.Max(0, ProductionManager.Instance.GetStorageAmount(l[0]) - l[1]));
            int premium = PlayerManager.Premium;
            game.Run("tap parkingSpace(Clone)/customer(Clone)", "wait 2", "click sellButton", "wait 1");
            Assert.Contains($"\"{price}\"", game.Screen());
            // The right button confirms the purchase for diamonds.
            game.Run("click Right Button", "wait 1");
            Assert.Equal(premium - price, PlayerManager.Premium);
            foreach (int[] line in customer.Order) Assert.Equal(expected[line[0]], ProductionManager.FellieStorage[line[0]]);
            Assert.Empty(CustomerManager.GetCustomerListForSmoothCameraMovement());

            WaitForCustomer(game);
            int money = PlayerManager.Money, experience = PlayerManager.Experience;
            // Sending a customer away asks for a confirmation first, shown by the AcceptButton on
            // the screen.
            game.Run("tap parkingSpace(Clone)/customer(Clone)", "wait 2", "click sendAwayButton", "wait 1");
            Assert.Contains("AcceptButton", game.Screen());
            game.Run("click AcceptButton", "wait 1");
            Assert.Empty(CustomerManager.GetCustomerListForSmoothCameraMovement());
            // A turned-away customer pays neither coins nor experience.
            Assert.Equal(money, PlayerManager.Money);
            Assert.Equal(experience, PlayerManager.Experience);
        }

        /// <summary>
        /// Tapping a flyby that can really be tapped on screen must take 30 seconds off the wait.
        /// </summary>
        [Fact]
        public void TappedFlybyShortensTheWaitByATenthOfTheInterval()
        {
            using TestGame game = Start();
            // With the only parking space taken the wait stands still; a tenth of the 300-second interval is 30.
            WaitForCustomer(game);
            // Captured by the local function, so after the search it holds the screen point of the
            // collider that was accepted.
            Vector2 point = Vector2.zero;
            bool Tappable(BoxCollider flyby)
            {
                // A flyby counts only when its collider is enabled and tagged FlybyCustomer, and
                // its centre lies inside 100–1820 × 250–950 of the screen. A ray from that point
                // on the building layer must also hit this same collider first, so that nothing
                // covers it.
                point = Camera.main.WorldToScreenPoint(flyby.bounds.center);
                return flyby.enabled && flyby.CompareTag("FlybyCustomer") && point.x > 100 && point.x < 1820 && point.y > 250 && point.y < 950
                    && Physics.Raycast(Camera.main.ScreenPointToRay(point), out RaycastHit hit, 1000f, BuildingManager.Instance.BuildingLayer) && hit.collider == flyby;
            }
            BoxCollider target = null;
            // The assignment inside the lambda leaves target set to the first tappable flyby once
            // RunUntil succeeds, within 300 game seconds.
            Assert.True(game.RunUntil(() => (target = Object.FindObjectsOfType<BoxCollider>().FirstOrDefault(Tappable)) != null, 300f));
            double wait = CustomerManager.NextCustomerTimer;
            // Invariant formatting keeps the decimal point a dot whatever the culture, so the
            // command parses.
            game.Run(FormattableString.Invariant($"tap {point.x} {point.y}"));
            // A tapped flyby's collider is switched off, so it cannot be tapped twice.
            Assert.False(target.enabled);
            Assert.Equal(wait - 30, CustomerManager.NextCustomerTimer);
        }

        /// <summary>
        /// Checks that the time while the game was closed counts towards the next customer, both
        /// within one interval and across more than one.
        /// </summary>
        [Fact]
        public void CustomerArrivesForTheTimeTheGameWasClosed()
        {
            // No using: this game is quit and disposed by hand before its save folder is reopened.
            TestGame game = Start().Run("wait 9");
            // Clearing the space lets the next customer land as soon as the wait runs out.
            foreach (Customer customer in CustomerManager.GetCustomerListForSmoothCameraMovement()) CustomerManager.Instance.SendCustomerAway(customer);
            game.Run("wait 1");
            // The int cast truncates, and the timer is left about 4 seconds from zero.
            CustomerManager.DecreaseWaitingTime((int)CustomerManager.NextCustomerTimer - 4);
            game.Quit();
            game.Dispose();
            // Six real seconds while closed are more than the 4 seconds that are left.
            Thread.Sleep(6000);

            // Without the closed time counted the next customer would still be 4 seconds away.
            TestGame again = new TestGame(game.DataPath);
            // One second after the load is too short for the wait alone; the customer is the
            // parking space's first child.
            Assert.True(again.RunUntil(() => GameObject.Find("parkingSpace(Clone)") is GameObject space && space.transform.GetChild(0).CompareTag("Customer"), 1f));
            // Above 290 means a fresh 300-second interval began when that customer arrived.
            Assert.True(CustomerManager.NextCustomerTimer > 290);

            // Closed for more than an interval, the wait is what is left of the current one: 400 s of 300 s leave 200, not 100.
            foreach (Customer customer in CustomerManager.GetCustomerListForSmoothCameraMovement()) CustomerManager.Instance.SendCustomerAway(customer);
            // Subscribed before the quit, so the save written then carries a wait of 300 seconds
            // that started 400 seconds ago.
            GameManager.OnSave += () => SaveManager.Module.Set("satisfactionData", Newtonsoft.Json.JsonConvert.SerializeObject(
                new CustomerManager.SatisfactionSystemData { NextCustomer = 300, LastTime = DateTime.UtcNow.AddSeconds(-400).ToString() }));
            again.Quit();
            again.Dispose();
            using var third = new TestGame(game.DataPath).Run("wait 1");
            // 200 seconds less up to about 12 for the wait and the load.
            Assert.InRange(CustomerManager.NextCustomerTimer, 188, 200);
        }

        /// <summary>
        /// Destroys the parking space that holds the customer, then checks that the next start
        /// gives that customer to the remaining space.
        /// </summary>
        [Fact]
        public void ACustomerWhoseSpaceWasDestroyedIsReplacedOnTheNextStart()
        {
            TestGame game = Start();
            WaitForCustomer(game);
            // Buys and places a second parking space, then, in building mode, selects the space
            // holding the customer and destroys it.
            game.Run("click shopButton", "wait 1", "click parking_space", "wait 1", "click Right Button", "wait 2", "click deactivateBuildingModusButton", "wait 2",
                "click buildingModusButton", "wait 1", "tap parkingSpace(Clone)/customer(Clone)", "wait 1", "click destroyBuildingButton", "wait 1", "click Right Button", "wait 1");
            Assert.Null(GameObject.Find("parkingSpace(Clone)/customer(Clone)"));
            game.Quit();
            game.Dispose();

            using var again = new TestGame(game.DataPath);
            // The log is the failure message, so a load problem shows in the test output.
            Assert.True(again.RunUntil(() => CustomerManager.GetCustomerListForSmoothCameraMovement().Count == 1, 20f), again.Log.ToString());
            Assert.Same(GameObject.Find("parkingSpace(Clone)").GetComponent<BaseBuilding>(), CustomerManager.GetCustomerListForSmoothCameraMovement()[0].ReferenceBuilding);
            // Saving must still be allowed after the reload.
            Assert.True(ExceptionManager.SavingAllowed);
        }

        /// <summary>
        /// Sets three quests, fulfils each through the UI and collects one of them.
        /// </summary>
        [Fact]
        public void QuestBoardCountsProducingActivatingAndBuyingAndPaysTheCollectedQuest()
        {
            using TestGame game = Start();
            Quest[] quests = QuestManager.GetQuests();
            // Produce 4 of item 36.
            quests[0] = NewQuest(Quests.produceX, 4, 36);
            quests[1] = NewQuest(Quests.activateDeco, 1);
            quests[4] = NewQuest(Quests.buyDecos, 1);
            game.Run("tap questboard", "wait 1");
            string board = game.Screen();
            // The board lists six quests, counted by their info buttons.
            Assert.Equal(6, board.Split("[InfoButton").Length - 1);
            Assert.Contains("\"0 / 4\"", board);
            game.Run("click GUIQuestWindow(Clone)/Close Button", "wait 1");

            // Runs the production for quest 0 in Building22 and collects it.
            game.Run("tap Building22(Clone)", "wait 2", "click Production 0", "wait 11", "click MainButton", "wait 1", "click Close Button", "wait 2");
            // Buys and places a rose bed, for the quest to buy a deco.
            game.Run("click shopButton", "wait 1", "click DecoBuildingsButton", "wait 1", "click flower_roses_1", "wait 1", "click Right Button", "wait 2", "click deactivateBuildingModusButton", "wait 2");
            // Collecting and restarting a deco counts as an activation for quest 1.
            game.Run("click NonRunningPin", "wait 1", "click NonRunningPin", "wait 1");
            Assert.Equal((true, true, true), (quests[0].Solved, quests[1].Solved, quests[4].Solved));

            int experience = PlayerManager.Experience;
            game.Run("tap questboard", "wait 1");
            // One finish button for each of the three solved quests.
            Assert.Equal(3, game.Screen().Split("[FinishButton]").Length - 1);
            // The first finish button belongs to quest slot 4, which pays its reward of 1
            // experience.
            game.Run("click FinishButton", "wait 1");
            Assert.True(quests[4].Collected);
            Assert.Equal(experience + 1, PlayerManager.Experience);
        }

        /// <summary>
        /// Doubles quests until the diamonds run out, then collects the whole board.
        /// </summary>
        [Fact]
        public void DoublingCostsMoreEachTimeAndAFullyCollectedBoardBringsASecondBatchAtHalfExperience()
        {
            using TestGame game = Start();
            Quest[] quests = QuestManager.GetQuests();
            for (int i = 0; i < 6; i++)
            {
                // All six are solved at once, so each can be doubled and finished.
                quests[i] = NewQuest(Quests.activateDeco, 1);
                quests[i].Solved = true;
            }
            // Zero doubles so far, so the prices start at the first step.
            QuestManager.QuestsDoubled = 0;
            AchievementManager.Achievement solver = AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.solveQuests);
            // Counting from zero, the six collections may or may not raise the achievement; the
            // experience check allows for both.
            solver.CurrentAmount = 0;
            int premium = PlayerManager.Premium, experience = PlayerManager.Experience, level = solver.Level;
            game.Run("tap questboard", "wait 1", "click DoubleButton", "wait 0.5", "click DoubleButton", "wait 0.5");
            // Doubling starts with the last slot and moves up.
            Assert.True(quests[5].Doubled && quests[4].Doubled);
            // The first two doubles cost 5 diamonds together.
            Assert.Equal(premium - 5, PlayerManager.Premium);

            // The third double costs 10 diamonds: with 9 the shop prompt opens and nothing is doubled.
            PlayerManager.AddPremium(9 - PlayerManager.Premium);
            game.Run("click GUIQuestWindow(Clone)/Close Button", "wait 1", "tap questboard", "wait 1", "click DoubleButton", "wait 0.5");
            Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
            Assert.False(quests[3].Doubled);
            Assert.Equal(9, PlayerManager.Premium);
            game.Run("click OneButtonPopUp(Clone)/CloseButton", "wait 0.5");

            for (int i = 0; i < 6; i++) game.Run("click FinishButton", "wait 0.5");
            // Six quests of 1 experience, two of them doubled to 2 each: 4 + 4 = 8, plus the
            // achievement's reward if its level rose.
            Assert.Equal(experience + 8 + (solver.Level > level ? ConfigManager.GetAchievement(solver.Name, level).REWARD_EXP : 0), PlayerManager.Experience);
            // Level 3: (100 - 50) / 4 quests per level, times 1, 1.5 and 2 by difficulty, halved.
            Assert.True(QuestManager.SecondBatch);
            Assert.All(quests, q => Assert.False(q.Solved));
            // 50 / 4 = 12.5 per quest; halved and cut to whole numbers: 1 × 12.5 → 6, 1.5 × 12.5 →
            // 9, 2 × 12.5 → 12.
            Assert.Equal(new[] { 6, 6, 6, 9, 9, 12 }, quests.Select(q => q.ExpReward));
        }

        /// <summary>
        /// Brings two achievements to their targets and checks the payment, the next level and the
        /// paged list.
        /// </summary>
        [Fact]
        public void AchievementReachedShowsAndPaysItsRewardStartsTheNextLevelAndIsListedByPage()
        {
            using TestGame game = Start();
            AchievementManager.Achievement decos = AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.activateDecos);
            // One short, so the next activation reaches the target.
            decos.CurrentAmount = decos.TargetAmount - 1;
            int money = PlayerManager.Money, premium = PlayerManager.Premium, experience = PlayerManager.Experience;
            // Collect and restart: one activation.
            game.Run("click NonRunningPin", "wait 1", "click NonRunningPin", "wait 1");
            string screen = game.Screen();
            Assert.Contains("\"You have earned the achievement Deco lover (Bronze)!\"", screen);
            Assert.Contains("\"50\"", screen);
            // The bronze reward: 50 coins, 2 diamonds and 10 experience.
            Assert.Equal((money + 50, premium + 2, experience + 10), (PlayerManager.Money, PlayerManager.Premium, PlayerManager.Experience));
            // Now at level 2 with a target of 10, and the counter reads 3.
            Assert.Equal((2, 10, 3), (decos.Level, decos.TargetAmount, decos.CurrentAmount));
            // A second one reached while the window is open gets a window of its own and is paid too.
            AchievementManager.Achievement hosts = AchievementManager.Achievements.Find(a => a.Task == AchievementManager.TaskType.serveXCustomers);
            // Counts up by exactly the missing amount, in one call.
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.serveXCustomers, hosts.TargetAmount - hosts.CurrentAmount);
            Assert.Equal(2, WindowManager.Instance.ActiveWindows.Count(w => w is GUIAchievement));
            // The two rewards make 100 coins in all.
            Assert.Equal((money + 100, 2), (PlayerManager.Money, hosts.Level));
            // Counted past the target it pays nothing more.
            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.activateDecos);
            Assert.Equal(money + 100, PlayerManager.Money);

            game.Run("click GUIAchievement(Clone)/Close Button", "wait 1");
            // After the closed window, the list shows page 1 of 5.
            Assert.Contains("\"1 / 5\"", game.Screen());
            game.Run("click NextPageButton", "wait 0.5");
            screen = game.Screen();
            Assert.Contains("\"2 / 5\"", screen);
            Assert.Contains("\"Deco lover (Silver)\"", screen);
            // The extra count shows on the silver level as 4 of 10.
            Assert.Contains("4 / 10", screen);
        }

        /// <summary>
        /// Adds one present of each of four types, then redeems them, keeps one and gets one back
        /// from a removed building.
        /// </summary>
        [Fact]
        public void PresentsLightTheCrateAndAreRedeemedOrKeptWhileThereIsNoRoom()
        {
            using TestGame game = Start();
            GameObject sparkle = Object.FindObjectOfType<CrateParticles>().Particles;
            Assert.False(sparkle.activeSelf);
            PresentManager.AddPresent(presentType.Fellie, 13, 1);
            PresentManager.AddPresent(presentType.Resource, 36, 100);
            PresentManager.AddPresent(presentType.Building, 147, 1);
            PresentManager.AddPresent(presentType.Currency, 0, 100);
            game.Run("wait 0.5");
            // A new present opens its info window and lights the crate.
            Assert.True(WindowManager.IsWindowOpen<GUIPresentInfo>() && sparkle.activeSelf);
            game.Run("click GUIPresentInfo(Clone)/Close Button", "wait 1", "tap crate", "wait 1");
            string screen = game.Screen();
            Assert.Contains("\"Green Ice Fellie\"", screen);
            Assert.Contains("\"100 Fireberries\"", screen);
            Assert.Contains("\"Candy lamp\"", screen);
            // Opening the crate puts the light out.
            Assert.False(sparkle.activeSelf);

            int money = PlayerManager.Money;
            Redeem(game, "100 Coins");
            Assert.Equal(money + 100, PlayerManager.Money);
            // The food storage holds 50: the fireberries stay in the crate.
            Redeem(game, "100 Fireberries");
            Assert.True(WindowManager.IsWindowOpen<StorageFullPopUp>());
            // Only the coins left the crate; the fireberries stay with the other two.
            Assert.Equal(3, PresentManager.Presents.Count);
            game.Run("click StorageFullPopUp(Clone)/CloseButton", "wait 1");
            Redeem(game, "Green Ice Fellie");
            // Within 20 seconds the fellie with ID 3 lives in the first enclosure.
            Assert.True(game.RunUntil(() => FellieManager.FellieEnclosures[0].ActiveFellies.Any(f => f.Data.ID == 3), 20f));

            // A placed deco that the shop does not sell comes back as a present when it is removed.
            CloseWindows(game).Run("tap crate", "wait 1");
            Redeem(game, "Candy lamp");
            // The lamp is placed, and one present is left.
            Assert.Equal(1, BuildingManager.Instance.GetSpecificBuildingAmount(147));
            Assert.Single(PresentManager.Presents);
            // The destroy button acts on the lamp just placed; confirming removes it.
            game.Run("click destroyBuildingButton", "wait 1", "click Right Button", "wait 1");
            Assert.Equal(0, BuildingManager.Instance.GetSpecificBuildingAmount(147));
            // The removed lamp comes back as the newest present, with the window and the light.
            Assert.Equal(presentType.Building, PresentManager.Presents.Last().Type);
            Assert.True(WindowManager.IsWindowOpen<GUIPresentInfo>() && sparkle.activeSelf);
        }

        /// <summary>
        /// Finds the visible present with the given title, renames its redeem button so that the
        /// command can click it by that title, and clicks it; First throws if no such present is
        /// shown.
        /// </summary>
        private static void Redeem(TestGame game, string present)
        {
            PresentParts parts = Object.FindObjectsOfType<PresentParts>().First(p => UiScreen.Visible(p.gameObject) && p.PresentName.text == present);
            parts.RedeemButton.name = present;
            game.Run("click " + present, "wait 1");
        }
    }
}
