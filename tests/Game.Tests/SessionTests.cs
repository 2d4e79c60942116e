/*
 * Drives the game through a TestGame harness and checks what it saves, loads and shows. TestGame
 * runs frames, waits and scripted clicks, keys and pointer moves, and each test reads back the
 * encrypted gameState.dat, its gameState.bak copy, PlayerPrefs and the static manager state.
 * Helpers build a data folder saved after the tutorial (AfterTutorial) and start a game on it,
 * waiting until GameManager reports Initialized (Start). Saved decrypts the file with the same key
 * and cipher and maps hashed keys to values. With sets an environment variable that steers remote
 * settings or internet access for one callback. A test reads the save only after a pause, a quit
 * or the end of a background save (ThreadSaving false), so the file is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A session of play, from a game saved after its tutorial.</summary>
    public class SessionTests
    {
        /// <summary>
        /// Built once with GameManager.SecretKey and AES; Saved decrypts with it, and the
        /// broken-save test encrypts a forged save with it, so both must match the game's own
        /// settings.
        /// </summary>
        private static readonly AdvancedEncryptionModule Crypt = new AdvancedEncryptionModule(GameManager.SecretKey, AdvancedEncryptionModule.Cryptors.AES);

        /// <summary>A data folder of its own, saved after the tutorial was played through.</summary>
        private static string AfterTutorial()
        {
            // The game is disposed before the path is returned, so each caller starts its own
            // TestGame on the folder instead of sharing this one.
            using (TestGame game = TestGame.AfterTutorial()) return game.DataPath;
        }

        /// <summary>
        /// A null path gives a game still in its tutorial, as WhileTheTutorialRuns shows. Start
        /// asserts that initialization finishes, so the update-gate tests, where loading never
        /// ends, create TestGame directly.
        /// </summary>
        private static TestGame Start(string dataPath = null)
        {
            var game = new TestGame(dataPath);
            Assert.True(game.RunUntil(() => GameManager.Instance.Initialized));
            game.Run("frames 2");
            return game;
        }

        /// <summary>
        /// Tests pass the folder of the running or finished game, so several saves can sit side by
        /// side.
        /// </summary>
        private static string Dat(string dir) { return Path.Combine(dir, "gameState.dat"); }

        /// <summary>
        /// Keys in the save are stored as SHA256 hashes, 64 lowercase hex digits as the pause test
        /// checks, so every lookup hashes the plain key name first.
        /// </summary>
        private static string Hash(string key) { return new ChecksumCheckerModule().CreateHashFromString(key, "SHA256"); }

        /// <summary>gameState.dat decrypted: hashed key to value.</summary>
        private static Dictionary<string, string> Saved(string dir)
        {
            // Removing carriage returns lets CRLF and LF line endings split into the same lines.
            string[] lines = Crypt.DecryptString(File.ReadAllText(Dat(dir)), GameManager.SecretKey, true).Replace("\r", "").Split('\n');
            var values = new Dictionary<string, string>();
            // Each record is four lines: hashed key, type name, value, blank. The loop reads only
            // whole records. For the forged save at 157 the lines are [hash, System.String, json,
            // "", ""], length 5: i=0 passes (3<5) and keeps the json; i=4 stops (7<5 fails). A
            // repeated key keeps its last value.
            for (int i = 0; i + 3 < lines.Length; i += 4) values[lines[i]] = lines[i + 2];
            return values;
        }

        private static PlayerManager.PlayerData SavedPlayer(string dir)
        {
            // Throws KeyNotFoundException if the save has no player record, failing the test.
            return JsonConvert.DeserializeObject<PlayerManager.PlayerData>(Saved(dir)[Hash("player")]);
        }

        /// <summary>
        /// The variable is cleared in finally, even when an assertion throws, so later tests don't
        /// inherit it. It is reset to null, not to any earlier value, and nested calls at 256 set
        /// two variables at once.
        /// </summary>
        private static void With(string setting, string value, Action run)
        {
            Environment.SetEnvironmentVariable(setting, value);
            try { run(); }
            finally { Environment.SetEnvironmentVariable(setting, null); }
        }

        [Fact]
        public void Pause_WritesTheEncryptedSave_LastSaveAndBackup()
        {
            string dir = AfterTutorial();
            using (TestGame game = Start(dir))
            {
                PlayerManager.AddMoney(1234);
                game.Run("pause");

                // The plain key name must not show in the file, since the contents are encrypted
                // and keys hashed.
                Assert.DoesNotContain("player", File.ReadAllText(Dat(dir)));
                Assert.All(Saved(dir).Keys, key => Assert.Matches("^[0-9a-f]{64}$", key));
                Assert.Equal(PlayerManager.Money, SavedPlayer(dir).Money);
                // LASTSAVE holds the save's byte length as a decimal string.
                Assert.Equal(new FileInfo(Dat(dir)).Length.ToString(), PlayerPrefs.GetString("LASTSAVE"));
                // The backup must be a byte-for-byte copy of the save just written.
                Assert.Equal(File.ReadAllBytes(Dat(dir)), File.ReadAllBytes(Path.Combine(dir, "gameState.bak")));
            }
        }

        [Fact]
        public void PremiumGainAndAutosaveTimer_SaveInTheBackground()
        {
            string dir = AfterTutorial();
            using (TestGame game = Start(dir))
            {
                PlayerManager.AddPremium(7);
                // A premium gain starts a save within one frame; the test then waits for the
                // background thread before reading the file.
                game.Run("frames 1");
                Assert.True(game.RunUntil(() => !GameManager.ThreadSaving));
                Assert.Equal(PlayerManager.Premium, SavedPlayer(dir).Premium);

                PlayerManager.AddMoney(99);
                game.Run("wait 50");
                Assert.True(game.RunUntil(() => !GameManager.ThreadSaving));
                // A money gain does not save on its own; 50 seconds later the autosave has not yet
                // written it.
                Assert.NotEqual(PlayerManager.Money, SavedPlayer(dir).Money);
                game.Run("wait 11");
                Assert.True(game.RunUntil(() => !GameManager.ThreadSaving));
                // After 11 more seconds (61 in all) the autosave timer has written it.
                Assert.Equal(PlayerManager.Money, SavedPlayer(dir).Money);
            }
        }

        [Fact]
        public void WhileTheTutorialRuns_NothingIsSavedAndTheBackKeyDoesNothing()
        {
            // No path, so the tutorial is running.
            using (TestGame game = Start())
            {
                Assert.True(TutorialManager.tutorialRunning);
                game.Run("key escape");
                Assert.False(WindowManager.IsWindowOpen<GUIExitGameWindow>());
                PlayerManager.AddPremium(5);
                game.Run("frames 2", "pause", "resume");
                Assert.True(game.RunUntil(() => !GameManager.ThreadSaving));
                game.Quit();
                // Neither the premium gain, nor pause, nor quit wrote a save file while the
                // tutorial ran.
                Assert.False(File.Exists(Dat(game.DataPath)));
            }
        }

        [Fact]
        public void NextStart_RestoresTheSavedGame()
        {
            string dir = AfterTutorial();
            // Read before this session plays, to show the next start keeps the first playtime
            // mark.
            string playtimeStart = Saved(dir)[Hash("PlaytimeStart")];
            Dictionary<string, string> saved;
            int money;
            using (TestGame game = Start(dir))
            {
                PlayerManager.AddMoney(321);
                ProductionManager.AddToStorages(36, 3);
                money = PlayerManager.Money;
                game.Quit();
                // Taken after quitting, this is what the second start must restore.
                saved = Saved(dir);
            }
            using (TestGame game = Start(dir))
            {
                Assert.False(TutorialManager.tutorialRunning);
                Assert.Equal(money, PlayerManager.Money);
                game.Run("wait 3");
                // After a few seconds the screen shows the restored money as a quoted value.
                Assert.Contains("\"" + money + "\"", game.Screen());
                // What each manager restored is saved again unchanged.
                game.Run("pause");
                Dictionary<string, string> again = Saved(dir);
                foreach (string key in new[] { "player", "buildings", "cells", "bigCells", "storageData", "fellieStorageData", "productions",
                    "decoProductions", "fellies", "enclosures", "questData", "levelQuests", "presentData", "achievements", "challengeTime", "tutorialData" })
                {
                    // A key missing from either save throws KeyNotFoundException instead of
                    // failing with the message.
                    Assert.True(saved[Hash(key)] == again[Hash(key)], key + " was not restored");
                }
                Assert.Equal(playtimeStart, again[Hash("PlaytimeStart")]);
            }
        }

        [Fact]
        public void BrokenOrTooSmallSave_LoadsTheBackup()
        {
            string dir = AfterTutorial();
            // The session below adds 1 money and quits, so the backup made then holds the saved
            // money plus one.
            int money = SavedPlayer(dir).Money + 1;
            using (TestGame game = Start(dir))
            {
                PlayerManager.AddMoney(1);
                game.Quit();
            }
            byte[] backup = File.ReadAllBytes(Path.Combine(dir, "gameState.bak"));
            // Not decryptable; decryptable but under 15000 bytes.
            string small = Hash("player") + "\nSystem.String\n" + JsonConvert.SerializeObject(new PlayerManager.PlayerData { Level = 1, Money = 1 }) + "\n\n";
            // The 20000 'x' characters are long enough but cannot be decrypted; the forged save
            // decrypts but is small. Both must fall back to the backup.
            foreach (string broken in new[] { new string('x', 20000), Crypt.EncryptString(small, GameManager.SecretKey, true) })
            {
                File.WriteAllText(Dat(dir), broken);
                using (TestGame game = Start(dir))
                {
                    Assert.False(TutorialManager.tutorialRunning);
                    Assert.Equal(money, PlayerManager.Money);
                }
                // Loading the backup also writes its bytes back over the broken save, so the next
                // pass starts from the same state.
                Assert.Equal(backup, File.ReadAllBytes(Dat(dir)));
            }
        }

        [Fact]
        public void LoadingTimeOut_RestartsTheGame()
        {
            // The update gate keeps the game from loading; the loading screen gives up after autoSaveTimer / 5.
            With("GAME_REMOTE_SETTINGS", "Version=3", () =>
            {
                // TestGame is used directly because Start would fail waiting for an initialization
                // that never comes.
                using (var game = new TestGame(AfterTutorial()))
                {
                    GameManager first = GameManager.Instance;
                    game.Run("wait 12.5");
                    Assert.True(WindowManager.IsWindowOpen<GUIRestartWindow>());
                    Assert.Contains("The game has to be restarted.", game.Screen());
                    // The restart brings up a new GameManager within five seconds; the old
                    // instance is kept to tell them apart.
                    Assert.True(game.RunUntil(() => GameManager.Instance != first, 5f));
                    game.Run("frames 2");
                    // A loading screen again, with the restart window gone, means the scene booted
                    // anew.
                    Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingScreen>());
                    Assert.False(WindowManager.IsWindowOpen<GUIRestartWindow>());
                }
            });
        }

        [Fact]
        public void RestartGame_WaitsForABackgroundSave_ThenTheSceneBootsAgain()
        {
            using (TestGame game = Start(AfterTutorial()))
            {
                GameManager first = GameManager.Instance;
                PlayerManager.AddMoney(77);
                int money = PlayerManager.Money;
                // The pause writes the extra money, so the restarted game can load it.
                game.Run("pause", "resume");
                // Set by hand to stand for a background save still running; RestartGame must not
                // go ahead while it is true.
                GameManager.ThreadSaving = true;
                GameManager.RestartGame();
                game.Run("wait 3");
                // Three seconds on, the same GameManager is alive and the restart window is
                // waiting.
                Assert.Same(first, GameManager.Instance);
                Assert.True(WindowManager.IsWindowOpen<GUIRestartWindow>());

                GameManager.ThreadSaving = false;
                // Clearing the flag lets the restart go ahead; a new, initialized instance proves
                // the scene booted again.
                Assert.True(game.RunUntil(() => GameManager.Instance != first && GameManager.Instance.Initialized));
                Assert.Equal(money, PlayerManager.Money);
            }
        }

        [Fact]
        public void BackKey_ClosesEveryWindow_ThenOffersExit_WhoseConfirmQuitsAndSaves()
        {
            string dir = AfterTutorial();
            using (TestGame game = Start(dir))
            {
                // The post-tutorial start opens windows of its own, such as the daily login.
                Assert.True(WindowManager.IsAnyWindowOpen());
                game.Run("key escape");
                // One back press closes every open window, not just the top one.
                Assert.False(WindowManager.IsAnyWindowOpen());
                // A window opened from the settings button also closes on back.
                game.Run("click settingsButton", "key escape");
                Assert.False(WindowManager.IsAnyWindowOpen());

                game.Run("key escape");
                // With no window open, back offers the exit window.
                Assert.True(WindowManager.IsWindowOpen<GUIExitGameWindow>());
                PlayerManager.AddMoney(5);
                game.Run("click Exit Button");
                Assert.True(Engine.QuitRequested);
                // The 5 money added after the exit window opened is in the save, so confirming the
                // exit saved before quitting.
                Assert.Equal(PlayerManager.Money, SavedPlayer(dir).Money);
            }
        }

        [Fact]
        public void UpdateGate_ShowsTheUpdateWindow_AndNeitherLoadsNorSaves()
        {
            string dir = AfterTutorial();
            byte[] before = File.ReadAllBytes(Dat(dir));
            With("GAME_REMOTE_SETTINGS", "Version=3", () =>
            {
                using (var game = new TestGame(dir))
                {
                    game.Run("wait 4");
                    Assert.Contains("A new version is available.", game.Screen());
                    Assert.False(GameManager.Instance.Initialized);
                    // Zero money shows that no player data was loaded.
                    Assert.Equal(0, PlayerManager.Money);
                    game.Run("pause");
                    game.Quit();
                }
            });
            // Neither pause nor quit touched the save behind the update gate.
            Assert.Equal(before, File.ReadAllBytes(Dat(dir)));
        }

        [Fact]
        public void UpdateGate_PassesForTheSameVersionAndOffline()
        {
            // Start's own assertion checks each case: an equal version, and a newer one while
            // offline, both let the game initialize.
            With("GAME_REMOTE_SETTINGS", "Version=1", () => Start(AfterTutorial()).Dispose());
            With("GAME_INTERNET", "none", () => With("GAME_REMOTE_SETTINGS", "Version=3", () => Start(AfterTutorial()).Dispose()));
        }

        [Fact]
        public void DailyLogin_OnANewDay_CollectGrantsTheRewardAndStoresTheLogin()
        {
            string dir = AfterTutorial();
            using (TestGame game = Start(dir))
            {
                Assert.True(WindowManager.IsWindowOpen<GUIDailyLogin>());
                int money = PlayerManager.Money;
                game.Run("click GUIStartPackage(Clone)/Close Button", "click GUIDailyLogin(Clone)/button", "wait 1");
                // Collecting on a new day pays the reward at index 0 of the login bonus table.
                Assert.Equal(money + ConfigManager.GetLoginBoni()[0].VALUE, PlayerManager.Money);
                Assert.False(WindowManager.IsWindowOpen<GUIDailyLogin>());
                game.Quit();
            }
            var login = JsonConvert.DeserializeObject<GameManager.LogInRewards>(Saved(dir)[Hash("dailyLogin")]);
            // LastLogIn is stored as the local calendar date, and a first login keeps the streak
            // at 0.
            Assert.Equal(DateTime.UtcNow.ToLocalTime().Date, login.LastLogIn);
            Assert.Equal(0, login.DailyStreak);
            using (Start(dir))
            {
                // A second start on the same day doesn't offer the daily login again.
                Assert.False(WindowManager.IsWindowOpen<GUIDailyLogin>());
            }
        }

        /// <summary>A login some days ago with a streak and its rewards so far (a product on day 3, the deco
        /// on day 5), as GameManager.SaveLastLogin stores it.</summary>
        private static string LastLogin(int daysAgo, int streak)
        {
            string dir = AfterTutorial();
            using (TestGame game = Start(dir))
            {
                // Writes the record into the running game's save module; the quit below puts it
                // into the file on disk.
                SaveManager.Module.Set("dailyLogin", JsonConvert.SerializeObject(new GameManager.LogInRewards
                {
                    LastLogIn = DateTime.UtcNow.ToLocalTime().Date.AddDays(-daysAgo), DailyStreak = streak, DailyRewards = new[] { 0, 0, 36, 0, 40, 0, 0 }
                }));
                game.Quit();
            }
            return dir;
        }

        /// <summary>
        /// One day ago with streak 2 the streak goes on to 3 and pays bonus index 3; two days ago
        /// it starts again at 0 and pays index 0.
        /// </summary>
        [Theory]
        [InlineData(1, 2, 3)]
        [InlineData(2, 2, 0)]
        public void DailyLogin_StreakGoesOnAfterOneDay_AndStartsAgainAfterALongerGap(int daysAgo, int streak, int expected)
        {
            string dir = LastLogin(daysAgo, streak);
            using (TestGame game = Start(dir))
            {
                int money = PlayerManager.Money;
                game.Run("click GUIStartPackage(Clone)/Close Button", "click GUIDailyLogin(Clone)/button", "wait 1", "pause");
                // The bonus table index equals the streak the login leads to.
                Assert.Equal(money + ConfigManager.GetLoginBoni()[expected].VALUE, PlayerManager.Money);
            }
            Assert.Equal(expected, JsonConvert.DeserializeObject<GameManager.LogInRewards>(Saved(dir)[Hash("dailyLogin")]).DailyStreak);
        }

        [Fact]
        public void DailyLogin_DaySevenRevealsAFellie_OfflineTheRewardWaits()
        {
            // Yesterday's streak of 5 goes on to 6, bonus index 6, the seventh day.
            using (TestGame game = Start(LastLogin(1, 5)))
            {
                game.Run("click GUIStartPackage(Clone)/Close Button", "click GUIDailyLogin(Clone)/button", "wait 1");
                // The window stays open after collecting on that day, and closes within three more
                // seconds.
                Assert.True(WindowManager.IsWindowOpen<GUIDailyLogin>());
                game.Run("wait 3");
                Assert.False(WindowManager.IsWindowOpen<GUIDailyLogin>());
                Assert.Contains(PresentManager.Presents, p => p.Type == presentType.Fellie && p.ID == 11);
            }
            With("GAME_INTERNET", "none", () =>
            {
                using (TestGame game = Start(LastLogin(1, 0)))
                {
                    // Offline, the collect button is drawn disabled and clicking it pays nothing.
                    Assert.Contains("[button (disabled)]", game.Screen());
                    int money = PlayerManager.Money;
                    game.Run("click GUIStartPackage(Clone)/Close Button", "click GUIDailyLogin(Clone)/button");
                    Assert.Equal(money, PlayerManager.Money);
                }
            });
        }

        [Fact]
        public void TimeChallenge_ShowsBelowLevelSix_AndTheLevelUpPaysItsReward()
        {
            using (TestGame game = Start(AfterTutorial()))
            {
                Assert.True(WindowManager.IsWindowOpen<GUITimeChallenge>());
                Assert.True(UIMainRight.IsIconPresent(eIngameIcon.Time));
                // Play after the tutorial stands at level 3.
                Assert.Equal(3, PlayerManager.Level);
                game.Run("key escape");
                int premium = PlayerManager.Premium;
                // Adds exactly the experience still missing for level 4.
                PlayerManager.AddExperience(ConfigManager.GetLevel(4).EXPERIENCE - PlayerManager.Experience);
                game.Run("wait 1", "click GUILevelUp(Clone)/Close Button", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUITimeChallenge>());
                // The gain expected here is the level's REWARD_PREMIUM plus a further 60 while the
                // time challenge runs.
                Assert.Equal(premium + ConfigManager.GetLevel(4).REWARD_PREMIUM + 60, PlayerManager.Premium);

                // Paying the challenge's level-6 reward must add both a building present and a
                // fellie present.
                WindowManager.GetActiveWindow<GUITimeChallenge>().RewardLevel(6);
                Assert.Contains(PresentManager.Presents, p => p.Type == presentType.Building && p.ID == 119);
                Assert.Contains(PresentManager.Presents, p => p.Type == presentType.Fellie && p.ID == 21);
            }
        }

        [Fact]
        public void TimeChallenge_StaysHiddenFromLevelSixOrOnceItsTimeIsOver()
        {
            // Two ways to end the challenge: reaching level 6, or a RewardTime already past. Each
            // runs on a fresh folder.
            foreach (Action end in new Action[] { () => PlayerManager.SetLevel(6), () => GameManager.RewardTime = DateTime.UtcNow.AddMinutes(-1) })
            {
                string dir = AfterTutorial();
                using (TestGame game = Start(dir))
                {
                    end();
                    game.Run("frames 2", "key escape");
                    // Quitting saves the change, so the next start below decides from the saved
                    // state.
                    game.Quit();
                }
                using (Start(dir))
                {
                    Assert.False(WindowManager.IsWindowOpen<GUITimeChallenge>());
                    Assert.False(UIMainRight.IsIconPresent(eIngameIcon.Time));
                }
            }
        }

        [Fact]
        public void LevelUp_RaisesTheLevel_PaysItsRewardOnce_AndListsTheUnlocks()
        {
            using (TestGame game = Start(AfterTutorial()))
            {
                int level = PlayerManager.Level + 1, money = PlayerManager.Money, premium = PlayerManager.Premium;
                ConfigSchemes.DataLevel next = ConfigManager.GetLevel(level);
                // One point short of the next level must not level up yet.
                PlayerManager.AddExperience(next.EXPERIENCE - PlayerManager.Experience - 1);
                Assert.Equal(level - 1, PlayerManager.Level);
                PlayerManager.AddExperience(1);
                Assert.Equal(level, PlayerManager.Level);
                // Money and premium rewards are paid at once, before the level-up window appears.
                Assert.Equal(money + next.REWARD_MONEY, PlayerManager.Money);
                Assert.Equal(premium + next.REWARD_PREMIUM, PlayerManager.Premium);

                game.Run("wait 3");
                Assert.True(WindowManager.IsWindowOpen<GUILevelUp>());
                Assert.Contains("You have reached level " + level + "!", game.Screen());
                // Unlocks are shop buildings whose first MINIMUM_LEVEL entry is the new level,
                // plus items with that minimum level.
                int unlocks = ConfigManager.GetBuildings().Count(b => b.MINIMUM_LEVEL[0] == level && b.IN_SHOP) + ConfigManager.GetItems().Count(i => i.MINIMUM_LEVEL == level);
                // Counts the quoted "New" markers: splitting on n markers gives n+1 pieces, so 2
                // buildings and 1 item give 4 pieces, 3 markers.
                Assert.Equal(unlocks, game.Screen().Split("\"New\"").Length - 1);

                game.Run("key escape", "key escape");
                money = PlayerManager.Money;
                // Dropping back and reaching the level again must not pay the money reward a
                // second time.
                PlayerManager.SetLevel(level - 1);
                PlayerManager.AddExperience(next.EXPERIENCE - PlayerManager.Experience);
                Assert.Equal(level, PlayerManager.Level);
                Assert.Equal(money, PlayerManager.Money);
            }
        }

        [Fact]
        public void Camera_DragPans_WheelZooms_RightButtonRotates_ClampedToTheIsland()
        {
            using (TestGame game = Start(AfterTutorial()))
            {
                Transform rig = CameraManager.Instance.transform;
                Vector3 start = rig.position;
                // While the start windows are open, a drag doesn't move the camera.
                game.Run("down 960 540", "move 760 340", "up");
                Assert.Equal(start, rig.position);

                game.Run("key escape", "down 960 540", "move 760 340", "up");
                // Dragging from the screen centre toward the upper left moves the rig up in both x
                // and z.
                Assert.True(rig.position.x > start.x && rig.position.z > start.z);
                float height = rig.position.y;
                game.Run("key wheel-up");
                // Wheel-up lowers the rig, which zooms in.
                Assert.True(rig.position.y < height);
                float yaw = rig.eulerAngles.y;
                game.Run("down right 960 540", "move 1160 540", "up right");
                // A right-button drag turns the rig around the vertical axis.
                Assert.NotEqual(yaw, rig.eulerAngles.y);

                // The edge holds the rig (its move area lets the view's ground point pass the edge a little).
                for (int i = 0; i < 6; i++) game.Run("down 200 900", "move 1700 100", "up");
                Vector3 far = rig.position;
                game.Run("down 200 900", "move 1700 100", "up");
                // Once at the edge, one more drag moves the rig less than 0.1 units.
                Assert.True(Vector3.Distance(far, rig.position) < 0.1f);
                // IslandExtends holds x bounds at indices 0 and 1 and z bounds at 2 and 3; the rig
                // may pass them by at most 5 units.
                Assert.InRange(far.x, GridManagerV2.IslandExtends[0] - 5f, GridManagerV2.IslandExtends[1] + 5f);
                Assert.InRange(far.z, GridManagerV2.IslandExtends[2] - 5f, GridManagerV2.IslandExtends[3] + 5f);
            }
        }
    }
}
