/*
 * Integration tests drive a running game with typed text commands (click, tap, down/move/up,
 * wait). They then check both the rendered screen text and the static state of the game's
 * managers. Each test starts through Start, which loads a save, closes the greeting windows and
 * confirms that only the HUD is showing. The small helpers read occupied grid cells, building
 * counts by id, achievement progress and the open menu, so each assertion compares a value taken
 * before a command sequence with the value after it. The layout test keeps the save path, quits,
 * and starts a second session from that path to check what was persisted.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The building shop, buying, building mode, destroying, obstacles, island extension and
    /// storage, played with the typed commands from the game saved after the tutorial (level 3, a pen, a
    /// parking space and a rose bed on the starting island).
    /// </summary>
    public class BuildingTests
    {
        /// <summary>The game after the tutorial (or the given save), its greeting windows closed.</summary>
        private static TestGame Start(string dataPath = null)
        {
            // With no path, the tutorial save is used; a given path reloads a save written by an
            // earlier session in the same test.
            TestGame game = dataPath == null ? TestGame.AfterTutorial() : new TestGame(dataPath);
            // Eight seconds lets loading finish before any greeting window is handled.
            game.Run("wait 8");
            // The start package may come twice (on loading and once the store is ready).
            for (int i = 0; i < 4 && WindowManager.IsAnyWindowOpen(); i++)
            {
                // Each pass tries all three greeting windows in turn, so the order they appear in
                // does not matter. The loop stops early once nothing is open and runs at most four
                // passes, which covers a start package that shows up twice.
                game.Run("click GUIStartPackage(Clone)/Close Button", "click GUIDailyLogin(Clone)/button", "click GUITimeChallenge(Clone)/Close Button", "wait 1");
            }
            Assert.Equal("GUIHUDWindow", Menu());
            // The screen dump is the failure message, so a failing start shows which window stayed
            // open.
            Assert.True(WindowManager.Instance.ActiveWindows.Count == 0, game.Screen());
            return game;
        }

        private static void Buy(TestGame game, string tab, string building)
        {
            // Opens the shop, picks the tab and the building, and confirms with the right-hand
            // button. It checks nothing itself: callers assert on money, counts or the pop-up that
            // appeared instead.
            game.Run("click shopButton", "wait 1", "click " + tab, "wait 1", "click " + building, "wait 1", "click Right Button", "wait 2");
        }

        private static void CloseAchievement(TestGame game)
        {
            // Closes the achievement pop-up that an upgrade triggers, then the settings window the
            // test expects behind it.
            game.Run("click GUIAchievement(Clone)/Close Button", "wait 1", "click GUISettingsWindow(Clone)/Close Button", "wait 1");
        }

        private static int Occupied()
        {
            // Counts occupied cells across the whole grid, so a purchase or removal shows up as a
            // difference; for example, a rose bed adds 4.
            return GridManagerV2.Instance.Grid.Count(c => c.currentCellState == CellV2.state.occupied);
        }

        private static int Count(int buildingId)
        {
            // Number of placed buildings with this config id, e.g. 23 for the juice factory and
            // 105 for the obstacle.
            return BuildingManager.Instance.GetSpecificBuildingAmount(buildingId);
        }

        private static int Achieved(AchievementManager.TaskType task)
        {
            // First throws if no achievement has this task, which fails the test rather than
            // returning zero.
            return AchievementManager.Achievements.First(a => a.Task == task).CurrentAmount;
        }

        private static string Menu()
        {
            // Compares menus by type name; null means no menu is open.
            return WindowManager.openMenu == null ? null : WindowManager.openMenu.GetType().Name;
        }

        /// <summary>A world point as the typed commands take screen coordinates.</summary>
        private static string At(Vector3 world)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            // The coordinates are truncated to whole pixels and joined as "x y", the form that
            // move and tap take.
            return (int)p.x + " " + (int)p.y;
        }

        [Fact]
        public void TheShopListsEachTabsBuildingsWithPriceLimitUnlockLevelAndUnseenMark()
        {
            using (TestGame game = Start())
            {
                game.Run("click shopButton", "wait 1");
                Assert.Equal("GUIShopWindow", Menu());
                // The shop opens on the fellie tab, so this dump holds the parking, enclosure and
                // level-locked entries.
                string fellies = game.Screen();
                Assert.Contains("\"Parking space 1 / 3\"", fellies);
                Assert.Contains("\"50\"", fellies);
                Assert.Contains("\"Ice enclosure 1 / 1\"", fellies);
                Assert.Contains("\"Maximum reached\"", fellies);
                Assert.Contains("\"Bonbon enclosure 0 / 0\"", fellies);
                Assert.Contains("\"Level 6\"", fellies);
                // Level 3 unlocked a third parking space, not seen yet.
                Assert.True(GUIShopWindow.Instance.buttonList[0].ExclamationImage.enabled);
                Assert.False(GUIShopWindow.Instance.buttonList[1].ExclamationImage.enabled);

                game.Run("click FoodBuildingsButton", "wait 1");
                string food = game.Screen();
                Assert.Contains("\"Field 1 / 2\"", food);
                Assert.Contains("\"40\"", food);
                Assert.Contains("\"Apple tree 0 / 3\"", food);
                // Switching tabs replaces the list rather than adding to it.
                Assert.DoesNotContain("Parking", food);

                game.Run("click ProductionBuildingsButton", "wait 1");
                string production = game.Screen();
                Assert.Contains("\"Juice factory 0 / 1\"", production);
                Assert.Contains("\"150\"", production);
                Assert.DoesNotContain("storage", production.ToLowerInvariant());

                game.Run("click DecoBuildingsButton", "wait 1");
                // Decorations have no count limit, shown as ∞ instead of "n / m".
                Assert.Contains("\"Rose bed ∞\"", game.Screen());

                // A tab once left counts as seen.
                game.Run("click FellieBuildingsButton", "wait 1");
                // Leaving the tab and coming back clears the mark set at the start of this test.
                Assert.False(GUIShopWindow.Instance.buttonList[0].ExclamationImage.enabled);
            }
        }

        [Fact]
        public void BuyingPlacesPaysCountsAndOpensTheBuildingOverlay()
        {
            using (TestGame game = Start())
            {
                int occupied = Occupied();
                int built = Achieved(AchievementManager.TaskType.buildBuildings);
                // These values are read before buying so the assertions below can check the
                // increments.
                int decosBought = QuestManager.GetQuests().First(q => q.QuestName == Quests.buyDecos).CountAmount;
                int money = PlayerManager.Money;
                Buy(game, "DecoBuildingsButton", "flower_roses_1");

                // The rose bed costs 60 coins, and the count of id 40 goes from the start island's
                // one bed to two.
                Assert.Equal(money - 60, PlayerManager.Money);
                Assert.Equal(2, Count(40));
                // A rose bed occupies 4 cells.
                Assert.Equal(occupied + 4, Occupied());
                Assert.Equal(built + 1, Achieved(AchievementManager.TaskType.buildBuildings));
                Assert.Equal(decosBought + 1, QuestManager.GetQuests().First(q => q.QuestName == Quests.buyDecos).CountAmount);
                // A successful purchase leaves the player in building mode so the new building can
                // be placed.
                Assert.Equal("GUIBuildingModusOverlay", Menu());
            }
        }

        [Fact]
        public void ShortOfMoneyDiamondsOrRoomABuyLeadsToThePopUpsInstead()
        {
            using (TestGame game = Start())
            {
                // Coins short, diamonds cover the rest: 130 coins missing at 10 coins a diamond.
                PlayerManager.AddMoney(20 - PlayerManager.Money);
                int premium = PlayerManager.Premium;
                // The factory costs 150 and only 20 coins are left, so 130 are missing; at 10
                // coins a diamond that is the 13 shown below.
                Buy(game, "ProductionBuildingsButton", "juice_factory");
                string exchange = game.Screen();
                Assert.Contains("\"Not enough coins\"", exchange);
                Assert.Contains("\"13\"", exchange);
                Assert.Equal(0, Count(23));
                // Accepting the exchange spends the 13 diamonds and completes the purchase.
                game.Run("click Right Button", "wait 2");
                Assert.Equal(1, Count(23));
                Assert.Equal(premium - 13, PlayerManager.Premium);
                Assert.Equal("GUIBuildingModusOverlay", Menu());
                game.Run("click deactivateBuildingModusButton", "wait 1");

                // Neither is enough: the exchange offer sends to the premium shop.
                PlayerManager.AddPremium(-PlayerManager.Premium);
                Buy(game, "FoodBuildingsButton", "apple_tree");
                // Accepting the exchange offer now leads to the diamond shortage pop-up, and
                // nothing is built.
                game.Run("click Right Button", "wait 1");
                Assert.Contains("\"Not enough diamonds\"", game.Screen());
                Assert.Equal(0, Count(30));
            }
            // A fresh session, so the money and diamonds changed above do not affect the space
            // check.
            using (TestGame game = Start())
            {
                // No room: something covers the whole island.
                var cover = new GameObject("cover");
                cover.layer = Player.Scene.BuildingLayer;
                // A large collider on the building layer covers the island, so no placement spot
                // is free for the factory.
                cover.AddComponent<BoxCollider>().size = new Vector3(2000f, 20f, 2000f);
                int money = PlayerManager.Money;
                game.Run("click shopButton", "wait 1", "click ProductionBuildingsButton", "wait 1", "click juice_factory", "wait 1");
                Assert.Contains("\"Not enough space\"", game.Screen());
                // Confirming still enters building mode, but no factory is created and no coins
                // are taken.
                game.Run("click Right Button", "wait 1");
                Assert.Equal("GUIBuildingModusOverlay", Menu());
                Assert.Equal(0, Count(23));
                Assert.Equal(money, PlayerManager.Money);
            }
        }

        [Fact]
        public void BuildingModeMovesRotatesAndKeepsTheLayout()
        {
            // Declared outside both sessions so the reloaded game can be compared against the
            // first one.
            string dataPath;
            Vector3 moved;
            using (TestGame game = Start())
            {
                dataPath = game.DataPath;
                Buy(game, "ProductionBuildingsButton", "juice_factory");
                BaseBuilding factory = GameObject.Find("Building23(Clone)").GetComponent<BaseBuilding>();
                MeshRenderer placementBase = factory.transform.Find("BuildingPlacementMesh(Clone)").GetComponent<MeshRenderer>();
                Vector3 start = factory.transform.position;
                int occupied = Occupied();

                // Onto free cells: the base shows green while dragging, the building stays where dropped.
                game.Run("down Building23(Clone)", "move " + At(start + new Vector3(-30f, 0f, 20f)));
                Assert.True(placementBase.enabled);
                Assert.Equal(Color.green, placementBase.material.color);
                game.Run("up");
                moved = factory.transform.position;
                Assert.NotEqual(start, moved);
                // The placement base is shown only while dragging.
                Assert.False(placementBase.enabled);

                // Onto the pen: red, and it goes back.
                game.Run("down Building23(Clone)", "move enclosure_9(Clone)");
                Assert.Equal(Color.red, placementBase.material.color);
                game.Run("up");
                // Dropping on an occupied spot returns the building to its last valid position,
                // not to where it started.
                Assert.Equal(moved, factory.transform.position);

                game.Run("click rotateCWButton");
                // Compared to 3 decimal places, since the angle read back from the transform is a
                // float.
                Assert.Equal(90f, factory.transform.eulerAngles.y, 3);
                // Rotation changes the neighbour code but leaves the number of occupied cells as
                // it was.
                Assert.Equal(new[] { 7, 1, 3 }, factory.NeighbourCode);
                Assert.Equal(occupied, Occupied());
                game.Run("click rotateCCWButton");
                Assert.Equal(0f, factory.transform.eulerAngles.y, 3);
                // Rotated back to 90 degrees so the saved layout holds a non-default rotation.
                game.Run("click rotateCWButton");

                game.Run("click deactivateBuildingModusButton", "wait 1");
                Assert.Equal("GUIHUDWindow", Menu());
                Assert.Equal(BuildingManager.BuildingManagerState.free, BuildingManager.Instance.CurrentState);
                // The second session loads from dataPath, so positions and rotation there come
                // only from what this session left behind.
                game.Quit();
            }
            // Start returns a disposable game; the variable is not needed because the checks read
            // scene objects.
            using (Start(dataPath))
            {
                BaseBuilding factory = GameObject.Find("Building23(Clone)").GetComponent<BaseBuilding>();
                Assert.Equal(moved, factory.transform.position);
                Assert.Equal(90f, factory.transform.eulerAngles.y, 3);
                Assert.Equal(new[] { 7, 1, 3 }, factory.NeighbourCode);
            }
        }

        [Fact]
        public void DestroyingIsOfferedWhereAllowedAsksFirstAndFreesTheCells()
        {
            using (TestGame game = Start())
            {
                int occupied = Occupied();
                Buy(game, "ProductionBuildingsButton", "juice_factory");
                // Not for a pen, whose config does not allow it.
                game.Run("down enclosure_9(Clone)", "up");
                Assert.DoesNotContain("destroyBuildingButton", game.Screen());

                game.Run("down Building23(Clone)", "up", "click destroyBuildingButton", "wait 1");
                Assert.Contains("\"Do you really want to remove this building?\"", game.Screen());
                // Nothing is removed until the confirmation is accepted.
                Assert.Equal(1, Count(23));
                game.Run("click Right Button", "wait 1");
                Assert.Equal(0, Count(23));
                Assert.Null(GameObject.Find("Building23(Clone)"));
                // The factory's cells are freed again, bringing the count back to what it was
                // before the purchase.
                Assert.Equal(occupied, Occupied());
            }
        }

        [Fact]
        public void ASpentTreeBecomesAnObstacleThatDiamondsRemoveFromTheTapOrTheDestroyButton()
        {
            using (TestGame game = Start())
            {
                Buy(game, "FoodBuildingsButton", "apple_tree");
                // The id is kept to show that the obstacle left behind takes over the tree's
                // unique id.
                uint id = GameObject.Find("Building30(Clone)").GetComponent<BaseBuilding>().UniqueBuildingID;
                // Growing, it may not be destroyed.
                game.Run("down Building30(Clone)", "up");
                Assert.DoesNotContain("destroyBuildingButton", game.Screen());
                // Leaving building mode, waiting for growth and harvesting the pin twice uses the
                // tree up, leaving 6 of item 80 in storage and an obstacle in its place.
                game.Run("click deactivateBuildingModusButton", "wait 16", "click Simple Pin(Clone)", "wait 16", "click Simple Pin(Clone)", "wait 1");
                Assert.Equal(6, ProductionManager.Storage[80]);
                Assert.Null(GameObject.Find("Building30(Clone)"));
                Assert.Equal(id, GameObject.Find("Obstacle(Clone)").GetComponent<BaseBuilding>().UniqueBuildingID);

                // The tree is offered anew in the shop, marked unseen.
                game.Run("click shopButton", "wait 1", "click FoodBuildingsButton", "wait 1");
                Assert.True(GUIShopWindow.Instance.buttonList.First(b => b.Name.text.StartsWith("Apple tree")).ExclamationImage.enabled);
                game.Run("click GUIShopWindow(Clone)/Close Button", "wait 1");

                int occupied = Occupied();
                // In building mode, a tap on the obstacle opens the removal offer.
                game.Run("click buildingModusButton", "wait 1", "tap Obstacle(Clone)", "wait 1");
                string offer = game.Screen();
                Assert.Contains("\"Remove obstacle\"", offer);
                Assert.Contains("\"This one\"", offer);
                Assert.Contains("\"All\"", offer);
                // Removing this obstacle costs 4 diamonds.
                Assert.Contains("\"4\"", offer);

                // The tap also picked the obstacle up; closed, its destroy button opens the offer again.
                PlayerManager.AddPremium(3 - PlayerManager.Premium);
                game.Run("click CloseButton", "wait 1", "click destroyBuildingButton", "wait 1");
                Assert.Contains("\"This one\"", game.Screen());
                // The left button is "This one"; with too few diamonds it leads to the shortage
                // pop-up, and the obstacle stays.
                game.Run("click Left Button", "wait 1");
                Assert.Contains("\"Not enough diamonds\"", game.Screen());
                Assert.Equal(1, Count(105));

                game.Run("click CloseButton", "wait 1", "click PremiumPayPopUp(Clone)/CloseButton", "wait 1");
                // After both pop-ups are closed, one more diamond makes exactly the 4 needed.
                PlayerManager.AddPremium(1);
                int premium = PlayerManager.Premium;
                game.Run("click destroyBuildingButton", "wait 1", "click Left Button", "wait 1");
                Assert.Equal(premium - 4, PlayerManager.Premium);
                Assert.Equal(0, Count(105));
                // The obstacle's 4 cells are freed.
                Assert.Equal(occupied - 4, Occupied());
            }
        }

        [Fact]
        public void AnExtensionArrowOffersTheNextExtensionAndPayingAddsItsCells()
        {
            using (TestGame game = Start())
            {
                game.Run("click buildingModusButton", "wait 1");
                // Takes the first extension arrow whose screen point lies inside the screen, so
                // the tap can reach it; First throws if none is visible.
                Vector3 arrowPoint = GameObject.FindGameObjectsWithTag("extensionButton").Select(a => Camera.main.WorldToScreenPoint(a.transform.position))
                    .First(p => p.x > 0f && p.x < Screen.width && p.y > 0f && p.y < Screen.height);
                string arrow = (int)arrowPoint.x + " " + (int)arrowPoint.y;

                // Too few diamonds for the right-hand price: the premium shop is offered instead.
                PlayerManager.AddPremium(10 - PlayerManager.Premium);
                game.Run("tap " + arrow, "wait 1");
                string offer = game.Screen();
                Assert.Contains("\"Extend the island\"", offer);
                Assert.Contains("\"100\"", offer);
                Assert.Contains("\"15\"", offer);
                game.Run("click Right Button", "wait 1");
                Assert.Contains("\"Not enough diamonds\"", game.Screen());
                // A refused offer leaves the grid at its starting 400 cells.
                Assert.Equal(400, GridManagerV2.Instance.Grid.Count);
                game.Run("click CloseButton", "wait 1", "click UpgradeIslandPopUp(Clone)/CloseButton", "wait 1");

                // Modules are counted before paying so the added one can be checked.
                int modules = UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Module(Clone)");
                int money = PlayerManager.Money;
                // The left button pays the 100 coins.
                game.Run("tap " + arrow, "wait 1", "click Left Button", "wait 1");
                Assert.Equal(money - 100 + 50, PlayerManager.Money); // 50 back from the achievement
                // One extension adds 100 cells and a fifth big-grid block, and raises the
                // extension level to 1.
                Assert.Equal(500, GridManagerV2.Instance.Grid.Count);
                Assert.Equal(5, GridManagerV2.Instance.BigGrid.Count);
                Assert.Equal(1, GridManagerV2.extensionLevel);
                Assert.Equal(modules + 1, UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Module(Clone)"));
                Assert.Equal(1, Achieved(AchievementManager.TaskType.extendIsland));
            }
        }

        [Fact]
        public void TheStoragesShowTheirItemsAndFillAndUpgradingRaisesTheCapacity()
        {
            using (TestGame game = Start())
            {
                // Tapping the food storage opens its window; it shows 27 of 50 filled, with item
                // counts of 19 and 8.
                game.Run("tap Building100(Clone)", "wait 1");
                string storage = game.Screen();
                Assert.Contains("\"Food storage\"", storage);
                Assert.Contains("\"27/50\"", storage);
                Assert.Contains("\"19\"", storage);
                Assert.Contains("\"8\"", storage);

                int money = PlayerManager.Money;
                // Upgrading to level 2 costs 100 coins and doubles the capacity from 50 to 100;
                // the fill stays at 27.
                game.Run("click expansionButton", "wait 1", "click Right Button", "wait 1");
                Assert.Equal(2, BuildingManager.Storage.UpgradeLevel);
                Assert.Equal(money - 100 + 50, PlayerManager.Money); // 50 back from the achievement
                Assert.Contains("\"27/100\"", game.Screen());
                CloseAchievement(game);
                game.Run("click GUIStorageWindow(Clone)/Close Button", "wait 1");

                // The fellie storage: its level 3 wants player level 4, so at level 3 only diamonds buy it.
                game.Run("tap Building102(Clone)", "wait 1");
                Assert.Contains("\"Fellie storage\"", game.Screen());
                Assert.Contains("\"1/30\"", game.Screen());
                // The first fellie storage upgrade goes from 30 to 60 capacity.
                game.Run("click expansionButton", "wait 1", "click Right Button", "wait 1");
                CloseAchievement(game);
                Assert.Contains("\"1/60\"", game.Screen());
                int premium = PlayerManager.Premium;
                game.Run("click expansionButton", "wait 1");
                // The next level needs player level 4, so the offer asks for diamonds instead.
                Assert.Contains("\"Normally available at level 4. Upgrade now with diamonds?\"", game.Screen());
                game.Run("click Right Button", "wait 1");
                Assert.Equal(3, BuildingManager.FellieStorage.UpgradeLevel);
                // The diamond upgrade costs 10 and raises the capacity to 90.
                Assert.Equal(premium - 10, PlayerManager.Premium);
                Assert.Contains("\"1/90\"", game.Screen());
            }
        }

        [Fact]
        public void DonatingGivesExperienceForTheAmountChosenUpToWhatMayBeGiven()
        {
            using (TestGame game = Start())
            {
                int experience = PlayerManager.Experience;
                game.Run("tap Building100(Clone)", "wait 1", "click Storage Button(Clone)", "wait 1");
                // Only 7 of the 8 snowberries may be donated.
                Assert.Contains("\"Snowberries 7x\"", game.Screen()); // one of the 8 stays as seed

                // Eight presses try to go past the 7 allowed; the plus button is disabled at the
                // maximum, and one minus brings it back to 6.
                for (int i = 0; i < 8; i++) game.Run("click plusButton");
                Assert.Contains("[plusButton (disabled)]", game.Screen());
                game.Run("click minusButton");
                Assert.Contains("[plusButton]", game.Screen());

                game.Run("click donateButton", "wait 1");
                // Donating 6 at 2 experience each gives 12.
                Assert.Equal(experience + 12, PlayerManager.Experience); // 6 snowberries, 2 experience each
                // Of the 8 snowberries (item 37), 2 remain after donating 6.
                Assert.Equal(2, ProductionManager.Storage[37]);
                // The storage fill drops by the 6 donated, from 27 to 21.
                Assert.Contains("\"21/50\"", game.Screen());
            }
        }
    }
}
