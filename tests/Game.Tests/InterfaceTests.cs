/*
 * Tests the tutorial, the advisor, the settings, the rating window, the top and right bars and a
 * store that is not ready, through commands on a running game. AfterTutorial and Load set the
 * GAME_INTERNET variable and close the windows a start opens, so each test begins on a clear
 * island. Tests that quit reopen the same DataPath to check what the save restores; LevelUpTo and
 * LastUrl help with level-bound windows and opened links.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Alvario.Modules.Payment;
using Player;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InterfaceTests
    {
        /// <summary>A game right after its tutorial, loaded, with the windows that a start opens closed.</summary>
        private static TestGame AfterTutorial(bool online = true)
        {
            // Online, the game from the tutorial save is used as it is.
            if (online) return CloseStartWindows(TestGame.AfterTutorial(), true);
            string dir;
            // Offline needs a restart: the copy is disposed, and its folder is loaded again with
            // the internet switched off.
            using (TestGame copy = TestGame.AfterTutorial()) dir = copy.DataPath;
            return Load(dir, false);
        }

        private static TestGame Load(string dir, bool online = true)
        {
            // Set before the game is built so that it starts without internet; null removes the
            // variable.
            Environment.SetEnvironmentVariable("GAME_INTERNET", online ? null : "none");
            return CloseStartWindows(new TestGame(dir), online);
        }

        /// <summary>Closes the starter package, the day's reward (collected when online) and the time challenge, topmost first.</summary>
        private static TestGame CloseStartWindows(TestGame game, bool online)
        {
            // Six seconds let the start windows open first.
            game.Run("wait 6");
            // At most five rounds, so a window that will not close cannot loop forever.
            for (int i = 0; i < 5 && WindowManager.IsAnyWindowOpen(); i++)
            {
                // The last active window is the topmost; its object name is the type name plus
                // "(Clone)".
                string top = WindowManager.Instance.ActiveWindows.Last().GetType().Name + "(Clone)/";
                // The daily login collects with "button" online, but only closes with
                // "closeButton" offline; every other window closes with its "Close Button".
                game.Run("click " + top + (!top.StartsWith("GUIDailyLogin") ? "Close Button" : online ? "button" : "closeButton"), "wait 2");
            }
            return game;
        }

        private static string Text(string name)
        {
            // Throws if no object has that name.
            return GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
        }

        private static string LastUrl(TestGame game)
        {
            // The text after the 9-character "OpenURL: " prefix on the last such log line.
            return game.Log.ToString().Split('\n').Last(l => l.StartsWith("OpenURL: ")).Substring(9).Trim();
        }

        private static void LevelUpTo(TestGame game, int level)
        {
            // Adds exactly the experience missing for the level, then closes its level-up window.
            PlayerManager.AddExperience(ConfigManager.GetLevel(level).EXPERIENCE - PlayerManager.Experience);
            game.Run("wait 2", "click GUILevelUp(Clone)/Close Button", "wait 1");
        }

        /// <summary>
        /// Starts a new game with no save and checks the tutorial's first steps.
        /// </summary>
        [Fact]
        public void Tutorial_ANewGameStartsIt_OnlyTheStepsTriggerMovesItOn_NothingIsSavedBeforeItsEnd()
        {
            using (var game = new TestGame())
            {
                game.Run("wait 6");
                Assert.True(TutorialManager.tutorialRunning);
                Assert.Contains("\"Welcome to your island! Tap me to go on.\"", game.Screen());
                game.Run("tap Speech Bubble", "wait 1", "tap Speech Bubble", "wait 2");
                Assert.Contains("\"Open the shop.\"", game.Screen());
                Assert.NotNull(GameObject.Find("Pointer(Clone)"));

                // The settings button is not this step's trigger: the press goes nowhere.
                game.Run("click settingsButton", "wait 1");
                Assert.False(WindowManager.IsAnyWindowOpen());
                Assert.Contains("\"Open the shop.\"", game.Screen());

                game.Run("click shopButton", "wait 1");
                Assert.Equal(typeof(GUIShopWindow), WindowManager.openMenu.GetType());
                Assert.Contains("\"Tap the ice enclosure.\"", game.Screen());

                game.Quit();
                // Quitting during the tutorial writes no game state.
                Assert.False(File.Exists(Path.Combine(game.DataPath, "gameState.dat")));
            }
        }

        [Fact]
        public void Tutorial_ItsEndMeasuresIt_ShowsTheOfferIcons_AndALoadDoesNotStartItAgain()
        {
            using (TestGame game = AfterTutorial())
            {
                Assert.Contains("Tune: MeasureEvent TutorialComplete", TestGame.TutorialLog);
                // The part after the last "windows:" is the final screen of the tutorial run.
                string endScreen = TestGame.TutorialLog.Substring(TestGame.TutorialLog.LastIndexOf("windows:"));
                Assert.Contains("[Icon_0(Clone)]", endScreen);
                Assert.Contains("[Icon_1(Clone)]", endScreen);
                Assert.False(TutorialManager.tutorialRunning);
                Assert.Null(GameObject.Find("GUITutorialOverlay(Clone)"));
            }
        }

        [Fact]
        public void Advice_ShowsTheMostUrgentHint_HidesUnderAWindow_IsDismissedForAWhile_VisitorsGiveTheirOwn()
        {
            using (TestGame game = AfterTutorial())
            {
                // Waits until the advisor shows a go-to button.
                Assert.True(game.RunUntil(() => Commands.Find("Advice Go To", true) != null));
                Assert.Contains("\"You can summon a new fellie at the portal!\"", game.Screen());

                // Two frames suffice for the advisor to hide under the window.
                game.Run("click settingsButton", "frames 2");
                Assert.Null(GameObject.Find("Advisor Parent"));
                game.Run("click GUISettingsWindow(Clone)/Close Button", "wait 1");
                Assert.NotNull(GameObject.Find("Advisor Parent"));

                // Dismissed, summoning rests for six hours: the next hint is the hungry fellie, also after a new round.
                game.Run("click Advice Dismiss");
                // With the summoning hint put to rest, the hungry fellie comes next.
                Assert.Contains("\"A fellie is hungry and you have what it wants.\"", game.Screen());
                game.Run("wait 30");
                Assert.True(game.RunUntil(() => Commands.Find("Advice Go To", true) != null));
                Assert.Contains("\"A fellie is hungry and you have what it wants.\"", game.Screen());

                game.Run("click Advice Go To", "wait 2");
                Assert.True(WindowManager.IsWindowOpen<GUIFellieEnclosure>());
                game.Run("click GUIFellieEnclosure(Clone)/Close Button", "wait 2");

                // The visitors hint gives the customer countdown and no go-to button.
                game.Run("click Visitors");
                Assert.Matches("\"The next customer arrives in \\d\\d:\\d\\d\\.\"", game.Screen());
                Assert.Null(Commands.Find("Advice Go To", true));
            }
        }

        [Fact]
        public void Settings_SoundMusicAvatarAndNameAreSaved_LinksCouponAndSignInAnswer()
        {
            string data;
            using (TestGame game = AfterTutorial())
            {
                data = game.DataPath;
                // Failures counted beforehand, so that only new ones count.
                int signIns = Regex.Matches(game.Log.ToString(), "Sign-in to the game service failed").Count;
                game.Run("click settingsButton", "click SoundButton", "click MusicButton", "click PreviousAvatarButton",
                    "click ChangeNameButton", "type NameInputField Captain Zed",
                    "click GTCBUtton", "click PrivacyButton", "click LegalInfoButton", "click SystemSpecificButton", "click AlvarioButton", "wait 1");
                Assert.False(SoundManager.EffectsEnabled);
                Assert.False(SoundManager.BGMEnabled);
                // One step back gives index 8; one step forward from it gives 0 again.
                Assert.Equal(8, PlayerManager.AvatarIndex);
                Assert.Equal("Captain Zed", PlayerManager.Name);
                string log = game.Log.ToString();
                // The three legal pages are opened as links.
                foreach (string page in new[] { "terms", "mprivacy", "imprint" }) Assert.Contains("OpenURL: https://alvario.com/" + page, log);
                // Exactly one new sign-in attempt, which fails.
                Assert.Equal(signIns + 1, Regex.Matches(log, "Sign-in to the game service failed").Count);
                // The coupon field is still empty.
                Assert.Contains("<CouponCode: >", game.Screen());
                game.Quit();
            }

            // A new process starts with sound and music on until the save says otherwise.
            SoundManager.EffectsEnabled = SoundManager.BGMEnabled = true;
            using (TestGame game = Load(data))
            {
                Assert.False(SoundManager.EffectsEnabled);
                Assert.False(SoundManager.BGMEnabled);
                game.Run("click settingsButton");
                Assert.Contains("\"Captain Zed\"", game.Screen());
                // No tick while sound is off; turning it on shows the tick.
                Assert.DoesNotContain("✓", game.Screen());
                game.Run("click NextAvatarButton");
                Assert.Equal(0, PlayerManager.AvatarIndex);
                game.Run("click SoundButton");
                Assert.True(SoundManager.EffectsEnabled);
                Assert.Contains("✓", game.Screen());
            }
        }

        [Fact]
        public void Settings_AchievementsTab_AdviceAndPushSwitches()
        {
            string data;
            using (TestGame game = AfterTutorial())
            {
                data = game.DataPath;
                game.Run("click settingsButton", "click achievementTab");
                AchievementManager.Achievement first = AchievementManager.Achievements[0];
                // The first achievement's counter over its current level's amount, followed by a
                // space.
                string progress = AchievementManager.GetCurrentAchievementCounter(first.Name) + " / " + ConfigManager.GetAchievement(first.Name, first.Level).AMOUNT;
                Assert.Contains("\"" + progress + " ", game.Screen());
                // The list starts on its first page.
                Assert.Contains("\"1 / ", game.Screen());
                game.Run("click NextPageButton");
                Assert.Contains("\"2 / ", game.Screen());

                // One hint off leaves the others; the master switch then turns all off and the advisor with them.
                game.Run("click adviceTab", "click Advice Switch 3");
                // One hint turned off leaves the advisor on.
                Assert.False(AdviceManager.Instance.AdviceSettings[3]);
                Assert.True(AdviceManager.adviceNeeded);
                game.Run("click Manage Advice Switch");
                Assert.All(AdviceManager.Instance.AdviceSettings, Assert.False);
                Assert.False(AdviceManager.adviceNeeded);

                // The push master switch turns all notifications off.
                game.Run("click PushButton", "click All Push Switch");
                Assert.All(NotificationManager.NotificationsAllowed, Assert.False);
                Assert.False(NotificationManager.SendNotitifications);

                game.Run("click GUISettingsWindow(Clone)/Close Button", "wait 30");
                Assert.Null(GameObject.Find("Advisor Parent"));
                game.Quit();
                // No notification is scheduled on quitting.
                Assert.DoesNotContain("Notification scheduled", game.Log.ToString());
            }
            using (Load(data))
            {
                Assert.False(AdviceManager.adviceNeeded);
                Assert.False(NotificationManager.SendNotitifications);
            }
        }

        /// <summary>
        /// Rates at level 4 with both high and low stars, then ticks the box so that the window
        /// stays away.
        /// </summary>
        [Fact]
        public void Rating_AboveLevel3_HighStarsOpenTheStore_LowStarsTheSupportTicket_RememberedOnceTicked()
        {
            string data;
            using (TestGame game = AfterTutorial())
            {
                data = game.DataPath;
                LevelUpTo(game, 4);
                Assert.True(WindowManager.IsWindowOpen<GUIRatingWindow>());
                // The stars in a row: the N-th gives N stars.
                game.Run("click Star Button(Clone)#4", "click sendButton");
                Assert.Equal("market://details?id=com.example.yummyisland", LastUrl(game));
                game.Run("click Star Button(Clone)#3", "click sendButton");
                string user = PlayerManager.PlayerID.ToString();
                // MD5 of the fields in this order, written as lower-case hex.
                string hash = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes("YOUR_HASH_SECRET" + "en" + user + "122" + "1")).Select(b => b.ToString("x2")));
                Assert.Equal("https://support.example/index.php?lang=en&game=122&server=1&user=" + user + "&hash=" + hash
                    + "&devicetype=" + SystemInfo.deviceType + "&osversion=" + SystemInfo.operatingSystem
                    + "&clientversion=" + Application.version + "&userlevel=4", LastUrl(game));

                // Closed without the tick, it comes again at the next level.
                game.Run("click GUIRatingWindow(Clone)/Close Button", "click GUITimeChallenge(Clone)/Close Button", "wait 1");
                LevelUpTo(game, 5);
                Assert.True(WindowManager.IsWindowOpen<GUIRatingWindow>());
                // Ticking the box marks the game as rated.
                game.Run("click notificationToggle");
                Assert.True(PlayerManager.GotRated);
                game.Quit();
            }
            using (TestGame game = Load(data))
            {
                Assert.True(PlayerManager.GotRated);
                LevelUpTo(game, 6);
                // Level 6 opens the time challenge, but not the rating.
                Assert.True(WindowManager.IsWindowOpen<GUITimeChallenge>());
                Assert.False(WindowManager.IsWindowOpen<GUIRatingWindow>());
            }
        }

        [Fact]
        public void TopBar_CountersFollowEachChange_TheCustomerCountdownRuns_PremiumOpensTheShop()
        {
            using (TestGame game = AfterTutorial())
            {
                // The day's reward was just collected.
                Assert.Equal(PlayerManager.Money.ToString(), Text("textMoney"));
                // The premium counter follows a removal after two seconds.
                PlayerManager.RemovePremium(5);
                game.Run("wait 2");
                Assert.Equal(PlayerManager.Premium.ToString(), Text("textPremium"));

                int premium = PlayerManager.Premium;
                LevelUpTo(game, 4);
                game.Run("wait 2");
                Assert.Equal("4", Text("textLevel"));
                Assert.Equal(PlayerManager.Experience + " / " + PlayerManager.GetExperienceForNextLevel(), Text("textExperience"));
                // The level-up pays diamonds, and the counter shows the new sum.
                Assert.True(PlayerManager.Premium > premium);
                Assert.Equal(PlayerManager.Premium.ToString(), Text("textPremium"));
                game.Run("click GUIRatingWindow(Clone)/Close Button", "click GUITimeChallenge(Clone)/Close Button", "wait 1");

                // The countdown is read as mm:ss; five seconds later it must be four to six
                // seconds lower.
                TimeSpan before = TimeSpan.ParseExact(Text("nextCustomerText"), "mm\\:ss", null);
                game.Run("wait 5");
                TimeSpan after = TimeSpan.ParseExact(Text("nextCustomerText"), "mm\\:ss", null);
                Assert.InRange((before - after).TotalSeconds, 4, 6);

                // The premium counter opens the premium shop.
                game.Run("click Premium", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIPremiumShop>());
            }
        }

        [Fact]
        public void RightBar_OfferIconsOpenTheirWindows_TheChallengeIconGoesWhenTheChallengeIsDone()
        {
            using (TestGame game = AfterTutorial())
            {
                game.Run("click Icon_0(Clone)", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIFirstPaymentWindow>());
                game.Run("click GUIFirstPaymentWindow(Clone)/Close Button", "wait 1", "click Icon_1(Clone)", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIStartPackage>());
                game.Run("click GUIStartPackage(Clone)/Close Button", "wait 1", "click Icon_2(Clone)", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUITimeChallenge>());
                game.Run("click GUITimeChallenge(Clone)/Close Button", "wait 1");

                LevelUpTo(game, 6);
                game.Run("click GUIPresentInfo(Clone)/Close Button", "click GUIRatingWindow(Clone)/Close Button",
                    "click GUITimeChallenge(Clone)/Close Button", "wait 1");
                // The challenge icon is gone after level 6, while the first offer icon remains.
                Assert.False(UIMainRight.IsIconPresent(2));
                Assert.Contains("[Icon_0(Clone)]", game.Screen());
                Assert.DoesNotContain("Icon_2", game.Screen());
            }
        }

        [Fact]
        public void StoreNotReady_ThePremiumButtonAndTheOfferIconsOpenTheNoInternetWindow()
        {
            // The store's controller is static in PaymentModule: an earlier game of this process left one behind.
            foreach (string field in new[] { "MyStoreController", "MyStoreExtensionProvider" })
            {
                // Clears the static store fields by reflection so that the store counts as not
                // ready.
                typeof(PaymentModule).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            try
            {
                using (TestGame game = AfterTutorial(online: false))
                {
                    game.Run("click Premium", "wait 1");
                    Assert.True(WindowManager.IsWindowOpen<GUINoInternetWindow>());
                    Assert.False(WindowManager.IsWindowOpen<GUIPremiumShop>());
                    game.Run("click GUINoInternetWindow(Clone)/Close Button", "wait 1", "click Icon_0(Clone)", "wait 1");
                    Assert.True(WindowManager.IsWindowOpen<GUINoInternetWindow>());
                    Assert.False(WindowManager.IsWindowOpen<GUIFirstPaymentWindow>());
                }
            }
            finally
            {
                // Switches the internet back on for the following tests, even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("GAME_INTERNET", null);
            }
        }
    }
}
