/*
 * Drives the game from a save taken right after its tutorial with scripted input (clicks, taps,
 * drags, waits) and checks how production buildings, fields and trees change the shared static
 * state: ProductionManager's storage and active productions, each building's ProductionSlots and
 * FieldIDs, the player's premium and experience, and the open windows. Every test starts through
 * Play and disposes its TestGame with a using block. Buy and OpenFactory place and open the
 * buildings, and Stock and Running read the results. The asserts read slot states as 0 free, 1
 * running, 2 finished and 3 locked.
 */
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Production buildings, fields and trees, played from a game right after its tutorial
    /// (level 3, 31 premium, 19 fireberries, 8 snowberries).
    /// </summary>
    public class ProductionTests
    {
        /// <summary>
        /// All counts in the tests are read after this point and compared with later values, so the
        /// exact start amounts never need to match the class summary.
        /// </summary>
        private static TestGame Play()
        {
            // The start's windows (starter package, daily reward, time challenge) closed.
            return TestGame.AfterTutorial().Run("wait 5").CloseWindows().Run("wait 1");
        }

        private static void Buy(TestGame game, string tab)
        {
            // Opens the shop, picks the tab, takes the first building button of that tab, confirms
            // the placement with Right Button and leaves building mode. The tests that follow
            // expect the production tab to place Building23(Clone) and the food tab to place
            // Building30(Clone).
            game.Run("click shopButton", "wait 1", "click " + tab, "wait 1", "click BuildingButtonPrefab(Clone)", "wait 1",
                "click Right Button", "wait 2", "click deactivateBuildingModusButton", "wait 3");
        }

        /// <summary>Buys the juice factory (slot 0 free, 1-3 locked) and opens it.</summary>
        private static BaseBuilding OpenFactory(TestGame game)
        {
            Buy(game, "ProductionBuildingsButton");
            game.Run("tap Building23(Clone)", "wait 2");
            return Building("Building23(Clone)");
        }

        private static BaseBuilding Building(string name)
        {
            // GameObject.Find returns null for an unknown or destroyed name, so a wrong name ends
            // in a NullReferenceException here rather than in a failed assert.
            return GameObject.Find(name).GetComponent<BaseBuilding>();
        }

        private static int Stock(int item)
        {
            // An item that was never stored counts as 0 rather than throwing, so the tests can
            // compare before and after amounts for any item.
            return ProductionManager.Storage.TryGetValue(item, out int amount) ? amount : 0;
        }

        private static BasicProduction Running(BaseBuilding building, int slot)
        {
            // Matches on the building's unique id and the slot index and returns null for an idle
            // slot, which the tests check with Assert.Null or through ?. .
            return ProductionManager.Instance.ActiveProductions.FirstOrDefault(p => p.ProductionBuildingID == building.UniqueBuildingID && p.productionSlot == slot);
        }

        [Fact]
        public void TappingAProductionBuildingOpensItsRecipesAndSlots()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                GUIProductionWindow window = WindowManager.GetActiveWindow<GUIProductionWindow>();
                Assert.Same(factory, window.SelectedBuilding);
                string screen = game.Screen();
                // The factory offers exactly two recipes: there is no third entry and no button to
                // page on to more.
                Assert.Contains("[Production 0]", screen);
                Assert.Contains("[Production 1]", screen);
                Assert.DoesNotContain("[Production 2]", screen);
                Assert.DoesNotContain("nextProductButton", screen);
                Transform slots = window.transform.Find("productionSlotParent");
                // One usable production slot followed by three locked upgrade slots, matching the
                // free slot 0 and locked slots 1 to 3 of the new factory.
                Assert.Equal(new[] { "Production Slot(Clone)", "Upgrade Slot(Clone)", "Upgrade Slot(Clone)", "Upgrade Slot(Clone)" },
                    Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).name));

                // Tapping the building again while its window is open opens nothing more.
                game.Run("tap Building23(Clone)", "wait 1");
                // Only the production window is open, so the second tap did not stack another
                // window.
                Assert.Single(WindowManager.Instance.ActiveWindows);
            }
        }

        [Fact]
        public void StartingAProductionTakesItsIngredientsAndCountsDown()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                int berries = Stock(36);
                game.Run("click Production 0", "wait 1");
                // Item 36 is the fireberry, and juice costs two of them, taken as soon as the
                // production starts.
                Assert.Equal(berries - 2, Stock(36));
                Assert.Equal(1, factory.ProductionSlots[0]);
                BasicProduction juice = Running(factory, 0);
                // Item 60 is the juice that the factory's first recipe produces.
                Assert.Equal(60, juice.ProducedResource);
                double left = juice.ProductionCounter;
                game.Run("wait 3");
                // The counter falls by about the 3 s that passed, with 0.2 s allowed either way
                // for frame timing.
                Assert.InRange(juice.ProductionCounter, left - 3.2, left - 2.8);
                // The timer is shown as hh:mm:ss, so "00:00:1" means 10 to 19 seconds are left.
                Assert.Contains("\"00:00:1", game.Screen());

                // No free slot: the no-slot pop-up, and nothing is spent.
                game.Run("click Production 0", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
                Assert.Contains("No free slot", game.Screen());
                Assert.Equal(berries - 2, Stock(36));
                // Still a single production for this building, so the refused click started
                // nothing new.
                Assert.Single(ProductionManager.Instance.ActiveProductions, p => p.ProductionBuildingID == factory.UniqueBuildingID);
            }
        }

        [Fact]
        public void DraggingARecipeOntoASlotOrOntoTheFieldsStartsIt()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                // Pressing on the recipe, moving onto the Info object and releasing counts as a
                // drop on the free slot.
                game.Run("down Production 0", "move Info", "up", "wait 1");
                Assert.Equal(60, Running(factory, 0)?.ProducedResource);

                game.Run("click Close Button", "wait 3", "tap Building22(Clone)", "wait 2");
                BaseBuilding field = Building("Building22(Clone)");
                // On a field building the drop target is the blank field itself, and planting
                // records the recipe's resource in FieldIDs.
                game.Run("down Production 1", "move blank_field", "up", "wait 1");
                Assert.Equal(37, Running(field, 0)?.ProducedResource);
                Assert.Equal(37, field.FieldIDs[0]);
                Assert.Single(ProductionManager.Instance.ActiveProductions, p => p.ProductionBuildingID == field.UniqueBuildingID);
            }
        }

        [Fact]
        public void AFinishedProductionShowsAPinThatCollectsItWithItsExperienceAndQuestProgress()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                game.Run("click Production 0", "click Close Button");
                // Waits until slot 0 turns to 2 (finished), giving up after 25. The window is
                // already closed, so the pin can appear.
                Assert.True(game.RunUntil(() => factory.ProductionSlots[0] == 2, 25));
                game.Run("wait 2");
                Assert.Contains("[Simple Pin(Clone)]", game.Screen());

                Quest quest = QuestManager.GetQuests()[0];
                // Points the first quest at juice so that collecting counts toward it.
                quest.toProduce = 60;
                int count = quest.CountAmount, juice = Stock(60), xp = PlayerManager.Experience;
                game.Run("click Simple Pin(Clone)", "wait 2");
                // Collecting one juice gives one juice to storage, 3 experience and one quest
                // count, and it frees the slot.
                Assert.Equal(juice + 1, Stock(60));
                Assert.Equal(xp + 3, PlayerManager.Experience);
                Assert.Equal(count + 1, quest.CountAmount);
                Assert.Equal(0, factory.ProductionSlots[0]);
                Assert.DoesNotContain("[Simple Pin(Clone)]", game.Screen());
            }
        }

        [Fact]
        public void ProductionsThatFinishWhileTheWindowIsOpenShowTheirPinOnceItCloses()
        {
            using (TestGame game = Play())
            {
                BaseBuilding field = Building("Building22(Clone)");
                // Two productions fill slots 0 and 1. The wait is for slot 1, so both have
                // finished by then.
                game.Run("tap Building22(Clone)", "wait 2", "click Production 0", "click Production 0");
                Assert.True(game.RunUntil(() => field.ProductionSlots[1] == 2, 15));
                // While the production window is open, a finished production gets no pin.
                Assert.Null(field.Pin);
                game.Run("click Close Button", "wait 2");
                Assert.Contains("[Simple Pin(Clone)]", game.Screen());
            }
        }

        [Fact]
        public void AFullStorageShowsTheStorageFullPopUpInsteadOfCollecting()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                game.Run("click Production 0", "click Close Button");
                Assert.True(game.RunUntil(() => factory.ProductionSlots[0] == 2, 25));
                // Fills the storage to its capacity, taken as 50 per storage upgrade level. For
                // example, level 1 with 40 items held adds 10 fireberries, leaving no room for the
                // juice.
                ProductionManager.AddToStorages(36, BuildingManager.Storage.UpgradeLevel * 50 - ProductionManager.Storage.Values.Sum());
                int juice = Stock(60);
                game.Run("wait 2", "click Simple Pin(Clone)", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<StorageFullPopUp>());
                Assert.Equal(juice, Stock(60));
                // The production stays finished in its slot, so it can be collected once there is
                // room.
                Assert.Equal(2, factory.ProductionSlots[0]);

                // The pop-up's right button leads to the storage window.
                game.Run("click Right Button", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIStorageWindow>());
            }
        }

        [Fact]
        public void CancellingARunningProductionGivesTheIngredientsBackAndFreesTheSlot()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                int berries = Stock(36);
                game.Run("click Production 0", "wait 1", "click AbortButton", "wait 1");
                // The refund is the full 2 fireberries that the start took.
                Assert.Equal(berries, Stock(36));
                Assert.Equal(0, factory.ProductionSlots[0]);
                Assert.Null(Running(factory, 0));
                Assert.DoesNotContain("[AbortButton]", game.Screen());
            }
        }

        [Fact]
        public void FastForwardingFinishesOneOrAllProductionsForPremium()
        {
            using (TestGame game = Play())
            {
                BaseBuilding field = Building("Building22(Clone)");
                // Three productions take field slots 0 to 2, started one after another, so slot 2
                // finishes last.
                game.Run("tap Building22(Clone)", "wait 2", "click Production 0", "click Production 0", "click Production 0", "wait 1");
                int premium = PlayerManager.Premium;

                // Without premium the pay pop-up offers the premium shop; once it is bought, the shop
                // pop-up's close shows the pay pop-up again. The last running slot: "current" costs 1
                // (a started 10 minutes), "all" 1 per running production.
                PlayerManager.AddPremium(-premium);
                game.Run("click ProgressBar", "wait 1", "click Left Button", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<OneButtonPopUp>());
                // The failed payment finished nothing: slot 2 is still running.
                Assert.Equal(1, field.ProductionSlots[2]);
                PlayerManager.AddPremium(premium);
                game.Run("click OneButtonPopUp(Clone)/CloseButton", "wait 1");
                PremiumPayPopUp popUp = WindowManager.GetActiveWindow<PremiumPayPopUp>();
                Assert.Equal("1", popUp.YellowLeftAmount.text);
                Assert.Equal("3", popUp.YellowRightAmount.text);
                game.Run("click Left Button", "wait 1");
                Assert.Equal(premium - 1, PlayerManager.Premium);
                // Only the clicked slot, the last one started, became finished. The other two keep
                // running.
                Assert.Equal(new byte[] { 1, 1, 2, 0 }, field.ProductionSlots);

                game.Run("click ProgressBar", "wait 1", "click Right Button", "wait 1");
                // Three were spent in all: 1 for the single slot, then 2 for "all" with two
                // productions still running.
                Assert.Equal(premium - 3, PlayerManager.Premium);
                Assert.Equal(new byte[] { 2, 2, 2, 0 }, field.ProductionSlots);
            }
        }

        [Fact]
        public void MissingIngredientsAreBoughtForPremiumAndTheProductionStarts()
        {
            using (TestGame game = Play())
            {
                // Two fireberries: juice needs two, and one seed is kept back, so one is missing.
                ProductionManager.Storage[36] = 2;
                BaseBuilding factory = OpenFactory(game);
                int premium = PlayerManager.Premium;
                game.Run("click Production 0", "wait 1");
                MissingResourcePopUp popUp = WindowManager.GetActiveWindow<MissingResourcePopUp>();
                // One fireberry is missing, and it is offered for 1 premium.
                Assert.Equal("1", popUp.YellowRightAmount.text);
                Assert.Null(Running(factory, 0));

                game.Run("click Right Button", "wait 1");
                Assert.Equal(premium - 1, PlayerManager.Premium);
                // Trace: 2 held plus 1 bought, minus the 2 the juice uses, leaves the 1 that is
                // kept back.
                Assert.Equal(1, Stock(36));
                Assert.Equal(60, Running(factory, 0)?.ProducedResource);
            }
        }

        [Fact]
        public void ALockedSlotIsUnlockedAtTheBuildingUpgradePrice()
        {
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                int money = PlayerManager.Money;
                // The second click finds no free slot. The right button of that pop-up goes on to
                // the upgrade pop-up, which must be open before the purchase.
                game.Run("click Production 0", "click Production 0", "wait 1", "click Right Button", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<UpgradePopUp>());
                game.Run("click Right Button", "wait 1");
                Assert.Equal(money - ConfigManager.GetBuildingUpgrade(23, 2).PRICE_MONEY, PlayerManager.Money);
                // Unlocking opens slot 1 as free (0) and raises the building to level 2, while
                // slots 2 and 3 stay locked.
                Assert.Equal(new byte[] { 1, 0, 3, 3 }, factory.ProductionSlots);
                Assert.Equal(2, factory.UpgradeLevel);

                game.Run("click Production 0", "wait 1");
                // With slot 0 busy, the next production goes into the newly freed slot 1.
                Assert.Equal(60, Running(factory, 1)?.ProducedResource);
            }
        }

        [Fact]
        public void AFieldIsPlantedWithASeedAndHarvestedFromTheWindowKeepingOneSeedBack()
        {
            using (TestGame game = Play())
            {
                BaseBuilding field = Building("Building22(Clone)");
                int seeds = Stock(36);
                game.Run("tap Building22(Clone)", "wait 2");
                // The recipe's amount label shows one seed fewer than the stock, because one seed
                // is kept back.
                Assert.Equal((seeds - 1).ToString(), Commands.Find("Production 0/Amount", true).GetComponent<TextMeshProUGUI>().text);
                game.Run("click Production 0", "click Production 0", "wait 1");
                Assert.Equal(seeds - 2, Stock(36));
                // Each planted field records the seed's item id, and unused fields hold -1.
                Assert.Equal(new[] { 36, 36, -1, -1 }, field.FieldIDs);

                // Cancelling the second one clears its field.
                game.Run("click AbortButton", "wait 1");
                Assert.Equal(new[] { 36, -1, -1, -1 }, field.FieldIDs);
                // The cancelled seed comes back: seeds - 2 + 1.
                Assert.Equal(seeds - 1, Stock(36));

                Assert.True(game.RunUntil(() => field.ProductionSlots[0] == 2, 15));
                // A grown field's id changes from the seed's 36 to 336, which the wait above
                // relies on.
                Assert.Equal(336, field.FieldIDs[0]);
                int xp = PlayerManager.Experience;
                game.Run("click MainButton", "wait 1");
                // The harvest gives 4 seeds, so the stock goes from seeds - 1 to seeds + 3, and
                // every field is cleared.
                Assert.Equal(seeds - 1 + 4, Stock(36));
                Assert.Equal(xp + 1, PlayerManager.Experience);
                Assert.Equal(new[] { -1, -1, -1, -1 }, field.FieldIDs);
                Assert.Equal(0, field.ProductionSlots[0]);
            }
        }

        [Fact]
        public void ATreeIsHarvestedOncePerCycleAndItsLastHarvestLeavesAnObstacle()
        {
            using (TestGame game = Play())
            {
                Buy(game, "FoodBuildingsButton");
                BaseBuilding tree = Building("Building30(Clone)");
                uint id = tree.UniqueBuildingID;
                // A new tree starts with two harvest cycles.
                Assert.Equal(2, ProductionManager.Instance.GetRemainingCycles(id));
                int apples = Stock(80);

                game.Run("tap Building30(Clone)", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUITreeProductionWindow>());
                Assert.True(game.RunUntil(() => tree.ProductionSlots[0] == 2, 20));
                game.Run("click MainButton", "wait 1");
                // Each harvest gives 3 apples (item 80) and uses up one cycle.
                Assert.Equal(apples + 3, Stock(80));
                Assert.Equal(1, ProductionManager.Instance.GetRemainingCycles(id));

                game.Run("click Close Button", "wait 1");
                Assert.True(game.RunUntil(() => tree.ProductionSlots[0] == 2, 20));
                game.Run("wait 2", "click Simple Pin(Clone)", "wait 1");
                Assert.Equal(apples + 6, Stock(80));
                // Unity's overloaded == treats a destroyed object as null: after its last harvest
                // the tree object is gone.
                Assert.True(tree == null);
                // The obstacle left behind keeps the tree's unique building id.
                Assert.Contains(BuildingManager.GetBuildingsOfType("obstacle"), b => b.UniqueBuildingID == id);
            }
        }

        [Fact]
        public void ProductionsKeepCountingWhileTheGameIsPausedOrClosed()
        {
            string folder;
            double left;
            using (TestGame game = Play())
            {
                BaseBuilding factory = OpenFactory(game);
                game.Run("click Production 0", "wait 1");
                BasicProduction juice = Running(factory, 0);
                left = juice.ProductionCounter;
                game.Run("pause", "wait 2", "resume");
                // The counter kept falling through the 2 s pause, with a wider tolerance than a
                // plain wait because of the pause and resume.
                Assert.InRange(juice.ProductionCounter, left - 2.6, left - 1.95);
                left = juice.ProductionCounter;
                game.Quit();
                // The data path outlives the disposed game, so the reload below reads the save
                // that Quit wrote.
                folder = game.DataPath;
            }
            // Closed for 4 s. The load counts from the start's wall clock, which the unpaced frames of the
            // first "wait 1" ran ahead of by about a second, so at least 2 s of it must show.
            System.Threading.Thread.Sleep(4000);
            using (TestGame game = new TestGame(folder))
            {
                game.Run("wait 3");
                // After the reload the test finds the production by its resource, since the
                // building object is new.
                BasicProduction juice = ProductionManager.Instance.ActiveProductions.Single(p => p.ProducedResource == 60);
                // The counter has dropped by at least the 2 s that must show from the closed time
                // plus the 3 s waited, and it has not yet finished.
                Assert.InRange(juice.ProductionCounter, 0.5, left - 2 - 3);
            }
        }
    }
}
