using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Alvario.Modules.Core;
using Alvario.Modules.Payment;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Premium shop and purchases, starter and first-payment offers, video ads, notifications, coupons, translations.</summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The log line that marks a purchase confirmed by the payment server. The tests poll the
        /// log for it because the confirmation arrives on real time.
        /// </summary>
        private const string Validated = "Payment server validated the user's purchase";

        /// <summary>
        /// xUnit disposes the test class after each test, so clearing GAME_HOSTS here keeps one
        /// test's host mapping out of the next.
        /// </summary>
        public void Dispose() { Environment.SetEnvironmentVariable("GAME_HOSTS", null); }

        public static string RepoFile(string path)
        {
            // Climbs from the test binary's folder until a folder holds Game.sln, the repository
            // root.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, path);
        }

        /// <summary>The game loaded from a save (by default the one after the tutorial), the store ready and the windows of the load closed.</summary>
        private static TestGame Load(string dataPath = null)
        {
            TestGame game = dataPath == null ? TestGame.AfterTutorial() : new TestGame(dataPath);
            // Products must be ready too, or a premium click could reach a store that has nothing
            // to sell.
            Assert.True(Until(game, () => GameManager.Instance.Initialized && ModuleManager.GetModule<IPaymentModule>().AreProductsReady()));
            // The escape closes the windows that open on load.
            return game.Run("wait 1", "key escape", "wait 1");
        }

        /// <summary>Runs frames until the condition holds; the services answer in real time, so the limit is real time.</summary>
        private static bool Until(TestGame game, Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked before each frame, and the clock limit is 20 real seconds,
            // however many frames that takes.
            while (!condition() && clock.Elapsed.TotalSeconds < 20)
            {
                game.Run("frames 1");
                // The short sleep hands time to the threads and processes that answer in real
                // time.
                Thread.Sleep(1);
            }
            // Checked once more, so a condition that became true during the last frame still
            // counts.
            return condition();
        }

        private static string Text(string key) { return TranslationManager.GetTranslation(key); }

        /// <summary>
        /// Counts how often part occurs. For example, "a-b-c" split on "-" gives 3 pieces, so the
        /// count is 2.
        /// </summary>
        private static int Count(string text, string part) { return text.Split(part).Length - 1; }

        /// <summary>
        /// The indexes are fixed: 0 money, 1 premium, 2 experience, 3 presents. The tests use
        /// before[1] and before[3] by position.
        /// </summary>
        private static int[] Wallet() { return new[] { PlayerManager.Money, PlayerManager.Premium, PlayerManager.Experience, PresentManager.Presents.Count }; }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The probe is stopped right away
            // so the listener or child process can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The test's own loopback payment server: it gives every request the same answer.</summary>
        private sealed class PaymentServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();

            public PaymentServer(string answer)
            {
                int port = FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Sends the game's payment host to this listener, replacing any earlier GAME_HOSTS
                // value.
                Environment.SetEnvironmentVariable("GAME_HOSTS", "payment.example=127.0.0.1:" + port);
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Blocks until a request arrives. The requests are handled one at a
                            // time on this background thread.
                            HttpListenerContext context = listener.GetContext();
                            // Records the raw URL and body under a lock, because this thread
                            // writes the list while the test thread reads it.
                            using (var reader = new StreamReader(context.Request.InputStream)) lock (Requests) Requests.Add(context.Request.RawUrl + " " + reader.ReadToEnd());
                            byte[] body = Encoding.UTF8.GetBytes(answer);
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { } // closed
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { listener.Close(); }
        }

        /// <summary>The replacement translation and coupon service, stubs/Services, as a child process.</summary>
        private sealed class Services : IDisposable
        {
            private readonly Process process;

            public Services()
            {
                int port = FreePort();
                // Built beside the tests (Game.Tests.csproj references the project), in the same configuration.
                string output = Path.GetRelativePath(RepoFile("tests/Game.Tests"), AppContext.BaseDirectory);
                var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                info.ArgumentList.Add(RepoFile(Path.Combine("stubs/Services", output, "Services.dll")));
                info.ArgumentList.Add(port.ToString());
                process = Process.Start(info);
                // Blocks until the stub prints its first line, so it is already listening before
                // the hosts point at it.
                Assert.StartsWith("Services listening", process.StandardOutput.ReadLine());
                // Both services live in the one stub process, so both host names map to the same
                // port.
                Environment.SetEnvironmentVariable("GAME_HOSTS", "translation-service.example=127.0.0.1:" + port + ",coupon-service.example=127.0.0.1:" + port);
            }

            public void Dispose()
            {
                // The stub runs until killed. Waiting for its exit releases the port before the
                // next test starts.
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }

        [Fact]
        public void PremiumShop_ListsThePackages_UnpaidGrantsNothing_PaidIsConfirmedGrantedAndSaved()
        {
            // Every payment request gets the OK answer.
            using var server = new PaymentServer("{\"Result\":\"OK\"}");
            string dataPath;
            int[] before;
            using (TestGame game = Load())
            {
                dataPath = game.DataPath;
                before = Wallet();
                game.Run("click Premium", "wait 1");
                string screen = game.Screen();
                foreach (string amount in new[] { "100 ", "550 ", "1200 " }) Assert.Contains("\"" + amount + Text("diamonds") + "\"", screen);
                // All three packages (100, 550 and 1200 diamonds) show the same price.
                Assert.Equal(3, Count(screen, "\"0.99 $\""));

                // Without MarkNextPurchasePaid the store declines the purchase, so nothing is
                // granted and the payment server is never contacted.
                game.Run("click Premium Button(Clone)/Button", "wait 1");
                Assert.Contains("Store: purchase of yummyislanddiamonds3 declined (not paid).", game.Log.ToString());
                Assert.Contains("Error occurred:PaymentDeclined", game.Log.ToString());
                Assert.Equal(before, Wallet());
                Assert.Empty(server.Requests);

                // Checked first, so the later assert shows that the purchase removed the icon.
                Assert.True(UIMainRight.IsIconPresent(IconTypes.FIRST_PAYMENT));
                StandardPurchasingModule.MarkNextPurchasePaid();
                game.Run("click Premium Button(Clone)/Button");
                Assert.True(Until(game, () => game.Log.ToString().Contains(Validated)));
                Assert.StartsWith("/mobile/ ", server.Requests.Single());
                // The third package, the 1200 diamonds, is the one bought, since the same button
                // is clicked both times.
                Assert.Contains("packageId=yummyislanddiamonds3", server.Requests.Single());
                Assert.Equal(before[1] + 1200, PlayerManager.Premium);
                // The bonus building of the week, then the first payment's building.
                Assert.Equal(new[] { "Building " + (147 + PaymentManager.RotationIndex), "Building 157" }, PresentManager.Presents.Skip(before[3]).Select(p => p.Type + " " + p.ID));
                game.Run("wait 1");
                Assert.False(UIMainRight.IsIconPresent(IconTypes.FIRST_PAYMENT));
                // The purchase saves on a background thread, and SavingAllowed stays true only if
                // no exception stopped the saving.
                Assert.True(Until(game, () => !GameManager.ThreadSaving));
                Assert.True(ExceptionManager.SavingAllowed, game.Log.ToString());
            }
            // Not quit: the next start finds what the purchase saved.
            using (TestGame game = Load(dataPath))
            {
                Assert.Equal(before[1] + 1200, PlayerManager.Premium);
                Assert.Contains(PresentManager.Presents, p => p.Type == presentType.Building && p.ID == 157);
                Assert.False(UIMainRight.IsIconPresent(IconTypes.FIRST_PAYMENT));

                // The second purchase brings no second first-payment building.
                int presents = PresentManager.Presents.Count;
                StandardPurchasingModule.MarkNextPurchasePaid();
                game.Run("click Premium", "wait 1", "click Premium Button(Clone)/Button");
                // A second 1200 brings premium to before + 2400.
                Assert.True(Until(game, () => PlayerManager.Premium == before[1] + 2400));
                // Only the weekly bonus building is added, without building 157.
                Assert.Equal(new[] { 147 + PaymentManager.RotationIndex }, PresentManager.Presents.Skip(presents).Select(p => p.ID));

                // A purchase asks for two saves in a row: while the first still writes in the background,
                // the second leaves the save data alone.
                Assert.True(Until(game, () => !GameManager.ThreadSaving));
                int saves = 0;
                // Subscribed after the purchase's own saves have finished, so it counts only the
                // call below.
                GameManager.OnSave += () => saves++;
                // Setting the flag by hand stands in for a save still writing in the background.
                GameManager.ThreadSaving = true;
                GameManager.Instance.SaveGame(false);
                GameManager.ThreadSaving = false;
                Assert.Equal(0, saves);
            }
        }

        [Fact]
        public void PaidPurchase_NotConfirmedByThePaymentServer_GrantsNothing()
        {
            // Refused: the purchase stays open, so a second one does not reach the store.
            using (new PaymentServer("{\"Result\":\"ERROR\",\"ErrorCode\":\"P-R-1\",\"Message\":\"receipt refused\"}"))
            using (TestGame game = Load())
            {
                int[] before = Wallet();
                StandardPurchasingModule.MarkNextPurchasePaid();
                game.Run("click Premium", "wait 1", "click Premium Button(Clone)/Button");
                // The error answer is logged with the server's message, and no premium or present
                // is granted.
                Assert.True(Until(game, () => game.Log.ToString().Contains("Payment server responded with an error message: receipt refused")));
                game.Run("click Premium Button(Clone)/Button");
                Assert.Contains("A purchase is already in process!", game.Log.ToString());
                // Only one purchase reached the store, because the refused one is still open.
                Assert.Equal(1, Count(game.Log.ToString(), "Store: purchase of"));
                Assert.Equal(before, Wallet());
            }
            // No payment server: two tries, then it gives up.
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
            using (TestGame game = Load())
            {
                int[] before = Wallet();
                StandardPurchasingModule.MarkNextPurchasePaid();
                game.Run("click Premium", "wait 1", "click Premium Button(Clone)/Button");
                Assert.True(Until(game, () => game.Log.ToString().Contains("Giving up.")));
                // Exactly two attempts to contact the server before it gives up.
                Assert.Equal(2, Count(game.Log.ToString(), "Contacting Alvario payment server"));
                Assert.Equal(before, Wallet());
            }
        }

        [Fact]
        public void Offers_IconsAfterTheTutorial_OpenTheStarterPackageAndTheFirstPaymentWindows()
        {
            using (TestGame game = Load())
            {
                // Icon_1 is the starter package and Icon_0 the first payment offer.
                game.Run("click Icon_1(Clone)", "wait 1");
                string screen = game.Screen();
                Assert.Contains("\"" + Text("starter_package_header") + "\"", screen);
                Assert.Contains("\"0.99 $\"", screen);
                // Right after the tutorial the two-day offer shows 47 full hours left.
                Assert.Contains("\"47 " + Text("hours"), screen);
                // Keeps the counter line that includes seconds. Two seconds later that exact line
                // is gone, so the counter ticks.
                string counter = screen.Split('\n').Single(l => l.Contains(Text("seconds")));
                game.Run("wait 2");
                Assert.DoesNotContain(counter, game.Screen());

                game.Run("click GUIStartPackage(Clone)/Close Button", "wait 1", "click Icon_0(Clone)", "wait 1");
                Assert.Contains("\"" + Text("first_payment_header") + "\"", game.Screen());
                game.Run("click openPremiumShopButton", "wait 1");
                Assert.True(WindowManager.IsWindowOpen<GUIPremiumShop>());
            }
            // Right at the tutorial's end (after its visit to the portal, which hides them) the icons show.
            string end = TestGame.TutorialLog.Substring(TestGame.TutorialLog.LastIndexOf("windows:"));
            Assert.Contains("[Icon_0(Clone)]", end);
            Assert.Contains("[Icon_1(Clone)]", end);
        }

        [Fact]
        public void StarterOffer_CountsDownAndGoesAway()
        {
            string dataPath;
            // The offer's end is set six seconds ahead, on UTC.
            DateTime end = DateTime.UtcNow.AddSeconds(6);
            using (TestGame game = Load())
            {
                // The offer's two days, shortened to seconds.
                dataPath = game.DataPath;
                // Overwrites the private offer start by reflection. Quit then saves it, and the
                // next start reads it.
                typeof(PaymentManager).GetField("twoDaysReference", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(PaymentManager.Instance, (DateTime?)end);
                game.Quit();
            }
            using (TestGame game = new TestGame(dataPath))
            {
                // On start the starter package window opens by itself while the offer lasts.
                Assert.True(Until(game, () => WindowManager.IsWindowOpen<GUIStartPackage>()));
                game.Run("frames 2");
                // Less than an hour and a minute are left, so both show 0.
                Assert.Contains("\"0 " + Text("hours") + " 0 " + Text("minutes"), game.Screen());
                Assert.True(UIMainRight.IsIconPresent(IconTypes.START_PACKAGE));
                // The window closes by itself once the short offer has run out.
                Assert.True(Until(game, () => !WindowManager.IsWindowOpen<GUIStartPackage>()));
                // Sleeps until the end time plus one second, in case the window closed early, so
                // the offer is surely over before the next start.
                Thread.Sleep(TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks)) + TimeSpan.FromSeconds(1));
                game.Quit();
            }
            using (TestGame game = Load(dataPath))
            {
                // After expiry the starter icon stays gone, while the first payment offer remains.
                Assert.False(UIMainRight.IsIconPresent(IconTypes.START_PACKAGE));
                Assert.True(UIMainRight.IsIconPresent(IconTypes.FIRST_PAYMENT));
                Assert.False(WindowManager.IsWindowOpen<GUIStartPackage>());
            }
        }

        [Fact]
        public void StarterPackage_Paid_GrantsItsContentsAndTheFirstPaymentBuilding_AndEndsTheOffer()
        {
            using (new PaymentServer("{\"Result\":\"OK\"}"))
            using (TestGame game = Load())
            {
                int[] before = Wallet();
                StandardPurchasingModule.MarkNextPurchasePaid();
                game.Run("click Icon_1(Clone)", "wait 1", "click buyButton");
                Assert.True(Until(game, () => game.Log.ToString().Contains(Validated)));
                game.Run("wait 1");
                // The package gives 500 money and 50 premium directly.
                Assert.Equal(before[0] + 500, PlayerManager.Money);
                Assert.Equal(before[1] + 50, PlayerManager.Premium);
                // The presents come in order: the package's building, 5 juice and a Fellie, then
                // the first payment building 157.
                Assert.Equal(new[] { "Building 147 1", "Resource 60 5", "Fellie 13 1", "Building 157 1" },
                    PresentManager.Presents.Skip(before[3]).Select(p => p.Type + " " + p.ID + " " + p.Amount));
                Assert.False(WindowManager.IsWindowOpen<GUIStartPackage>());
                Assert.False(UIMainRight.IsIconPresent(IconTypes.START_PACKAGE));
                Assert.False(UIMainRight.IsIconPresent(IconTypes.FIRST_PAYMENT));
                Assert.True(Until(game, () => !GameManager.ThreadSaving));
                Assert.True(ExceptionManager.SavingAllowed, game.Log.ToString());
            }
        }

        [Fact]
        public void VideoAds_NoVideoIsOfferedWhileNoAdIsReady()
        {
            using (TestGame game = Load())
            {
                game.Run("click Premium", "wait 1");
                // Three buttons, one per premium package, and no button to watch a video.
                Assert.Equal(3, Count(game.Screen(), "[Button]"));
                Assert.DoesNotContain(Text("watch_video"), game.Screen());
                game.Run("key escape", "wait 1", "tap Building22(Clone)", "wait 1");
                Assert.Contains("== GUIProductionWindow(Clone) ==", game.Screen());
                Assert.DoesNotContain("[VideoButton]", game.Screen());
                // Once no field is free, the pay pop-up that opens offers no video either.
                game.Run("click Production 0", "click Production 0", "click Production 0", "click Production 0", "click Production 0", "wait 1");
                PremiumPayPopUp popUp = WindowManager.GetActiveWindow<OneButtonPopUp>();
                Assert.DoesNotContain(popUp.GetComponentsInChildren<Button>(), b => b.name.Contains("video"));
            }
        }

        [Fact]
        public void Notifications_PauseSchedulesTheSwitchedOnReminders_ResumeCancelsThem()
        {
            using (TestGame game = Load())
            {
                // The expected log text for each reminder is its header and description joined by
                // " - ".
                string offline = " " + Text("notification_fellie_header_1") + " - " + Text("notification_fellie_description");
                string quests = " " + Text("notification_new_quests") + " - " + Text("notification_new_quests_description");
                // Pausing schedules the reminders that are switched on. The production reminder is
                // absent here because nothing is producing.
                game.Run("pause");
                string log = game.Log.ToString();
                Assert.Contains(offline, log);
                Assert.Contains(quests, log);
                Assert.DoesNotContain(Text("notification_fellie_production"), log);
                game.Run("resume");
                // Resume cancels exactly as many notifications as pause scheduled.
                Assert.Equal(Count(log, "Notification scheduled:"), Count(game.Log.ToString(), "Notification cancelled:"));

                // Push switch 0 turns the offline reminders off.
                game.Run("click settingsButton", "wait 1", "click adviceTab", "click PushButton", "click Push Switch 0", "click GUISettingsWindow(Clone)/Close Button");
                // Remembers the log length so the checks below read only what came after it.
                int from = game.Log.ToString().Length;
                game.Run("pause", "resume");
                log = game.Log.ToString().Substring(from);
                Assert.DoesNotContain(offline, log);
                Assert.Contains(quests, log);

                // All off (with fewer than half on, the first click turns all on): nothing is scheduled.
                game.Run("click settingsButton", "wait 1", "click adviceTab", "click PushButton", "click All Push Switch", "click All Push Switch", "click GUISettingsWindow(Clone)/Close Button");
                from = game.Log.ToString().Length;
                game.Run("pause", "resume", "quit");
                // With all switches off, neither the pause nor the quit schedules anything.
                Assert.DoesNotContain("Notification scheduled:", game.Log.ToString().Substring(from));
            }
        }

        [Fact]
        public void Coupons_AValidCodeGrantsItsPackage_AnUnknownCodeNothing()
        {
            // The coupon host points at the stub process until the test ends.
            using (new Services())
            using (TestGame game = Load())
            {
                int[] before = Wallet();
                int level = PlayerManager.Level;
                game.Run("click settingsButton", "wait 1", "click AlvarioButton", "wait 1");
                // The coupon field starts empty.
                Assert.Contains("<CouponCode: >", game.Screen());

                game.Run("type CouponCode NOSUCHCODE", "click RedeemCoupon");
                // The unknown code is refused on screen, and the wallet does not change.
                Assert.True(Until(game, () => game.Screen().Contains("\"This code is not valid\"")));
                Assert.Equal(before, Wallet());

                game.Run("type CouponCode ISLAND100", "click RedeemCoupon");
                // The valid code gives 50 experience, 100 money and 10 premium.
                Assert.True(Until(game, () => PlayerManager.Experience == before[2] + 50));
                // The experience may reach the next level, which pays its own reward.
                ConfigSchemes.DataLevel reached = PlayerManager.Level > level ? ConfigManager.GetLevel(PlayerManager.Level) : null;
                Assert.Equal(before[0] + 100 + (reached?.REWARD_MONEY ?? 0), PlayerManager.Money);
                Assert.Equal(before[1] + 10 + (reached?.REWARD_PREMIUM ?? 0), PlayerManager.Premium);
                // After a redeemed code the coupon field is gone from the screen.
                Assert.DoesNotContain("<CouponCode:", game.Screen());
            }
        }

        [Fact]
        public void Translations_FromTheServiceAreKeptInTranslationData_WithoutItTheBundledOnesAreUsed()
        {
            string dataPath;
            using (new Services())
            using (TestGame game = new TestGame())
            {
                dataPath = game.DataPath;
                string file = Path.Combine(dataPath, "translationData.txt");
                // The service's translations arrive in real time and are then written to
                // translationData.txt in the data folder.
                Assert.True(Until(game, () => File.Exists(file) && new FileInfo(file).Length > 0));
                Assert.Equal("Settings (from server)", Text("settings"));
                Assert.Contains("Settings (from server)", File.ReadAllText(file));
                game.Quit();
            }
            // Without a mapping the translation host cannot be resolved, as if the service were
            // down.
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
            // The service down: the kept data is used.
            using (TestGame game = new TestGame(dataPath))
            {
                Assert.True(Until(game, () => GameManager.Instance.Initialized));
                // The kept file still gives the service's text.
                Assert.Equal("Settings (from server)", Text("settings"));
            }
            // A new game with the service down: the bundled data, nothing kept.
            using (TestGame game = new TestGame())
            {
                Assert.True(Until(game, () => GameManager.Instance.Initialized));
                Assert.Equal("Settings", Text("settings"));
                // The failed lookup is logged, and with nothing received no translation file is
                // written.
                Assert.Contains("Cannot resolve destination host", game.Log.ToString());
                Assert.False(File.Exists(Path.Combine(game.DataPath, "translationData.txt")));
            }
        }
    }
}
