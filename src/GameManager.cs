/*
 * Boots and runs the game session as a Unity singleton. Awake registers the save/load, encryption,
 * checksum and notification modules and subscribes handlers to the static OnLoad and OnSave
 * events. Start ties language loading to a remote version check and cloud load, and config
 * readiness to Initialize, which fires OnLoad and opens the time-challenge and daily-login
 * windows. SaveGame is called by the autosave countdown and pending-save flag in Update, which
 * queue a background Task, and by focus loss, pause and quit, which save synchronously. A restart
 * clears the static events and modules and reloads the scene so the next instance subscribes
 * afresh.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Alvario.Modules.Core;
using Alvario.Modules.Notifications;
using Alvario.Modules.SaveLoad;
using Alvario.Modules.Translation;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

    #region Variabels
    /// <summary>
    /// Set in Awake to the newest instance; static helpers below dereference it without a null
    /// check, except RestartGame.
    /// </summary>
    public static GameManager Instance { get; set; }

    private const string backendApiKey = "YOUR_BACKEND_API_KEY";
    private const string Secret = "YOUR_SAVEGAME_SECRET_KEY";


    public class LogInRewards
    {
        public DateTime LastLogIn;
        public int DailyStreak;
        public int[] DailyRewards;
    }

    public enum GameState
    {
        Overview = 0,
        Shop = 1,
        Build = 2,
    }

    /// <summary>
    /// Static, so the current menu state survives a scene reload; only OpenBuildMenu changes it.
    /// </summary>
    private static GameState gameState = GameState.Overview;

    private bool moveActive;

    public float autoSaveTimer;
    /// <summary>
    /// Counts down by Time.deltaTime in Update and is refilled from autoSaveTimer each time it
    /// drops below zero.
    /// </summary>
    private float autoSaveCounter;
    /// <summary>
    /// Set by MustSave and consumed by the next Update, which clears it and runs a background save.
    /// </summary>
    private bool importantSavePending;

    public static Task SavingTask;
    public static volatile Thread MainThread;

    /// <summary>
    /// True while a background SavingTask is queued; it blocks further background saves and makes
    /// RestartGameCoroutine wait.
    /// </summary>
    public static bool ThreadSaving;

    /// <summary>
    /// Removes every '#' character from Secret; the result keys both the savegame module and the
    /// AES encryption module in Awake.
    /// </summary>
    public static string SecretKey {
        get { return Secret.Replace("#", string.Empty); }
    }

    public bool Initialized { get; set; }

    public static bool Loading;

    private GameObject loadingScreen;

    public static DateTime RewardTime = new DateTime();

    [HideInInspector]
    public LogInRewards dailyLogIn;

    [Space]
    private bool upToDate = false;

    public static bool LowEndDevice;

    public static LoadingCheckHelper SOSave;

    #endregion

    #region Events
    public delegate void GameDelegate();
    public static event GameDelegate OnInitialized;

    public static event GameDelegate OnLoad;
    public static event GameDelegate OnSave;
    #endregion

    private void SaveCurrentTime() {
        // Adds two hours to UTC before taking the date, so the stored day changes at 22:00 UTC
        // rather than at midnight UTC.
        DateTime currentTime = DateTime.UtcNow + new TimeSpan(2, 0, 0);
        SaveManager.Module.Set("lastOpen", JsonConvert.SerializeObject(currentTime.Date.ToString()));
    }

    /// <summary>
    /// Stores today's local date as LastLogIn along with the given streak and rewards, then writes
    /// the whole record as JSON under "dailyLogin".
    /// </summary>
    public static void SaveLastLogin(int[] dailyRewards, int dailyStreak)
    {
        Instance.dailyLogIn.DailyStreak = dailyStreak;
        Instance.dailyLogIn.DailyRewards = dailyRewards;
        Instance.dailyLogIn.LastLogIn = DateTime.UtcNow.ToLocalTime().Date;

        SaveManager.Module.Set("dailyLogin", JsonConvert.SerializeObject(Instance.dailyLogIn));
    }

    /// <summary>
    /// Runs from OnLoad after the save module has loaded; with no stored record it creates one with
    /// streak -1, seven reward slots and LastLogIn at tick 0.
    /// </summary>
    private void LoadLastLogin()
    {
        if(SaveManager.Module.Get<string>("dailyLogin")!= null)
        {
            dailyLogIn = JsonConvert.DeserializeObject<LogInRewards>(SaveManager.Module.Get<string>("dailyLogin"));
        }
        else
        {
            Instance.dailyLogIn = new LogInRewards
            {
                DailyStreak = -1,
                DailyRewards = new int[7],
                LastLogIn = new DateTime(0)
            };
        }
    }

    /// <summary>
    /// Returns true only when the save module reports that no savegame exists.
    /// </summary>
    public static bool IsNewGame() {
        ISaveLoadAndBackupModule saveLoad = ModuleManager.GetModule<ISaveLoadAndBackupModule>();

        if(!saveLoad.ExistsSavegame()) {
            return true;
        }

        return false;
    }

    #region Build
    /// <summary>
    /// CloseOpenWindow only acts in the Build state, so entering Build from Overview or Shop just
    /// switches on building movement input.
    /// </summary>
    public static void OpenBuildMenu() {
        if(gameState != GameState.Build) {
            Instance.CloseOpenWindow();
        }
        Instance.SetMoveActive(true);
        gameState = GameState.Build;
    }

    #endregion

    public static void RestartGame() {
        if(Instance == null) {
            return;
        }
        
        Instance.StartCoroutine(Instance.RestartGameCoroutine());
    }

    /// <summary>
    /// Runs on each language load; it calls CheckVersion first, and when that finds a newer remote
    /// version the cloud load is skipped.
    /// </summary>
    public static void StartGame() {
        Instance.CheckVersion();
        if (!Instance.upToDate)
        {
            Debug.Log("Not up to date");
            return;
        }
        GoogleCloudSaver.Load();
    }

    public void CloseOpenWindow() {
        switch(gameState) {

            case GameState.Overview:
                break;

            case GameState.Shop:
                break;

            case GameState.Build:
                SetMoveActive(false);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Skips creation if an object named "loadingChecker" already exists, so SOSave keeps the
    /// helper made on the first run.
    /// </summary>
    private void CreateLoadingChecker()
    {
        if(GameObject.Find("loadingChecker") != null)
        {
            return;
        }

        GameObject loadingCheckerObject = new GameObject("loadingChecker");
        DontDestroyOnLoad(loadingCheckerObject);
        SOSave = loadingCheckerObject.AddComponent<LoadingCheckHelper>();
    }

    /// <summary>
    /// Treats the build as up to date when offline or when the remote "Version" key is missing or
    /// 0, so the game never blocks on an unreachable setting.
    /// </summary>
    private void CheckVersion()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            upToDate = true;
            return;
        }

        int remoteVersion = RemoteSettings.GetInt("Version", 0);

        if(remoteVersion == 0)
        {
            upToDate = true;
            return;
        }

        // Drops the first four characters of the version string and truncates the rest as a float;
        // e.g. a remainder of "12.7" gives 12, and a remote value of 13 shows the update window.
        string appVersion = Application.version.Substring(4);

        int intVersion = (int)float.Parse(appVersion, System.Globalization.CultureInfo.InvariantCulture);

        if (intVersion < remoteVersion)
        {
            Debug.Log("Update PopUp?");
            GUIUpdateWindow updateWindow = Instantiate(Resources.Load<GUIUpdateWindow>("UI/Canvas Space/GUIUpdateWindow"));
            updateWindow.transform.SetParent(GameObject.Find("UI Root").transform);
            updateWindow.transform.position = GameObject.Find("UI Root").transform.position;
            updateWindow.transform.SetAsLastSibling();
            upToDate = false;
        }
        else
        {
            upToDate = true;
        }
    }

    #region Unity Functions
    /// <summary>
    /// Subscriptions use -= before += so a rerun after a scene reload never adds a handler twice.
    /// </summary>
    private void Awake() {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
        Time.timeScale = 1f;
        Instance = this;
        MainThread = Thread.CurrentThread;
        autoSaveCounter = autoSaveTimer;

        CreateLoadingChecker();

        Initialized = false;

        Instance.loadingScreen = GameObject.Find("LoadingScreen");

        #region SavingGame
        OnSave -= SaveCurrentTime;
        OnSave += SaveCurrentTime;

        OnSave -= SaveChallengeTime;
        OnSave += SaveChallengeTime;
        #endregion

        #region SaveLoad/Encryption/Checksum

        ISaveLoadAndBackupModule saveLoadBackup = new SaveLoadAndBackup("gameState.dat", "gameState.bak", SecretKey);
        ModuleManager.RegisterModule<ISaveLoadAndBackupModule>(saveLoadBackup);

        // OnLoad invokes handlers in subscription order, so the savegame is read before
        // LoadChallengeTime and LoadLastLogin query SaveManager.Module.
        OnLoad -= saveLoadBackup.Load;
        OnLoad += saveLoadBackup.Load;

        OnLoad -= LoadChallengeTime;
        OnLoad += LoadChallengeTime;

        OnLoad -= LoadLastLogin;
        OnLoad += LoadLastLogin;

        IChecksumCheckerModule checksumCheckerModule = new ChecksumCheckerModule();
        ModuleManager.RegisterModule<IChecksumCheckerModule>(checksumCheckerModule);

        IAdvancedEncryptionModule advancedEncryptionModule = new AdvancedEncryptionModule(SecretKey, AdvancedEncryptionModule.Cryptors.AES);
        ModuleManager.RegisterModule<IAdvancedEncryptionModule>(advancedEncryptionModule);

        // Encryption and key hashing are attached here before any load, because OnLoad is only
        // fired later from Initialize.
        saveLoadBackup.UseEncryption(advancedEncryptionModule);
        saveLoadBackup.UseKeyHashing(checksumCheckerModule);

        #endregion

        #region Notifications
        INotificationModule notificationModule = new NotificationModule();
        ModuleManager.RegisterModule<INotificationModule>(notificationModule);
        #endregion

        JsonConvert.DefaultSettings = () => {
            return new JsonSerializerSettings {
                Formatting = Formatting.Indented,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        };

        ModuleManager.OnFinishLoading();
    }

    /// <summary>
    /// Subscribed in Start to ConfigManager.OnInitialized; it calls OnLoad with no null check and
    /// relies on the handlers Awake added.
    /// </summary>
    private void Initialize() {
        Loading = true;

        OnLoad();

        Loading = false;

        SetupLowEndDevices();

        Initialized = true;

        if(OnInitialized != null) {
            OnInitialized();
        }

        if (!TutorialManager.tutorialRunning)
        {
            Instantiate(Resources.Load("Prefabs/NewsModule"));
        }

        

        // A new game gets a reward deadline seven days ahead; otherwise, while the deadline is in
        // the future and the player is below level 6, the challenge window opens and a time icon
        // is added to reopen it.
        if (IsNewGame()) {
            RewardTime = DateTime.UtcNow + new TimeSpan(7, 0, 0, 0);
        }
        else if(DateTime.Compare(DateTime.UtcNow.Date.ToLocalTime(), RewardTime) < 0) {
            if(RewardTime.Subtract(DateTime.UtcNow.ToLocalTime()).TotalMinutes > 0 && PlayerManager.Level < 6) {
                WindowManager.OpenWindow<GUITimeChallenge>(true, false, true, false, false, true);
                UIMainRight.SpawnIcon(eIngameIcon.Time, delegate {
                    WindowManager.OpenWindow<GUITimeChallenge>(true, false, true, false, false, true);
                });
            }
        }
        CheckDailyLogin();
    }

    /// <summary>
    /// Does not save; the updated streak is only persisted when SaveLastLogin is called.
    /// </summary>
    private void CheckDailyLogin()
    {
        if (dailyLogIn.LastLogIn < DateTime.UtcNow.ToLocalTime().Date && !TutorialManager.tutorialRunning)
        {
            TimeSpan sinceLastLogin = DateTime.UtcNow.ToLocalTime().Date.Subtract(dailyLogIn.LastLogIn);

            // The day count is truncated, so exactly one day since LastLogIn raises the streak (3
            // becomes 4), while any longer gap, including the tick-0 default, resets it to 0.
            if ((int)sinceLastLogin.TotalDays == 1)
            {
                dailyLogIn.DailyStreak++;
            }
            else
            {
                dailyLogIn.DailyStreak = 0;
            }
            GUIDailyLogin window = WindowManager.OpenWindow<GUIDailyLogin>(true, false, true, false, false, true);
            if (window != null)
            {
                window.SetWindow(dailyLogIn.DailyStreak, dailyLogIn.DailyRewards);
            }
        }
    }

    /// <summary>
    /// Marks Android as low-end with 1 to 3 processors or 1 to 1199 MB of memory, and iOS with 1 to
    /// 899 MB; values of 0 are skipped as unknown.
    /// </summary>
    public static void SetupLowEndDevices() {
        if(Application.platform.Equals(RuntimePlatform.Android)) {
            if(SystemInfo.processorCount > 0 && SystemInfo.processorCount < 4) {
                LowEndDevice = true;
            }
            if(SystemInfo.systemMemorySize > 0 && SystemInfo.systemMemorySize < 1200) {
                LowEndDevice = true;
            }
        }
        else if(Application.platform.Equals(RuntimePlatform.IPhonePlayer)) {
            if(SystemInfo.systemMemorySize > 0 && SystemInfo.systemMemorySize < 900) {
                LowEndDevice = true;
            }
        }

        // Removes the frame cap only in the Windows editor; every other platform stays at 30 fps.
        Application.targetFrameRate = Application.platform == RuntimePlatform.WindowsEditor ? -1 : 30;
    }

    /// <summary>
    /// While a building is picked up, camera movement is switched off; Release switches it back on.
    /// </summary>
    private void Move(Vector3 mousePosition) {
        if(BuildingManager.Instance.PickedUpBuilding != null) {
            CameraManager.SetActive(false);
        }
    }

    /// <summary>
    /// Focus loss, pause and quit call SaveGame with the default closingApp = true, which saves on
    /// the main thread.
    /// </summary>
    private void OnApplicationFocus(bool focused) {
        if(!focused && Initialized && OnSave != null && ExceptionManager.SavingAllowed) {
            SaveGame();
        }
    }

    private void OnApplicationPause(bool paused) {
        if(paused && Initialized && OnSave != null && ExceptionManager.SavingAllowed) {
            SaveGame();
        }
    }

    private void OnApplicationQuit() {
        if(Initialized && OnSave != null && ExceptionManager.SavingAllowed) {
            SaveGame();
        }
    }

    private void Press(Vector3 mousePosition) {

    }

    private void Release(Vector3 mousePosition) {
        CameraManager.SetActive(true);
    }

    /// <summary>
    /// Waits for any background save to clear ThreadSaving before unregistering modules, then nulls
    /// the static events so the reloaded scene's instance starts with fresh subscriptions.
    /// </summary>
    private IEnumerator RestartGameCoroutine() {
        WindowManager.CloseAllWindows();

        WindowManager.OpenWindow<GUIRestartWindow>(true, false, true, false, false, true);

        yield return new WaitForSeconds(1f);

        while(ThreadSaving) {
            yield return new WaitForEndOfFrame();
        }

        ModuleManager.UnregisterAllModules();
        OnSave = null;
        OnLoad = null;
        OnInitialized = null;
        Instance.Initialized = false;
        yield return new WaitForSeconds(0.5f);
        string sceneName = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        // Time is frozen until the reloaded scene's Awake sets timeScale back to 1.
        Time.timeScale = 0;
        DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Disables every MonoBehaviour whose GameObject name differs from this object's name, so
    /// scripts on same-named objects stay enabled.
    /// </summary>
    private void StopAllOtherScripts() {
        MonoBehaviour[] scripts = FindObjectsOfType<MonoBehaviour>();
        for(int i = 0; i < scripts.Length; ++i) {
            if(scripts[i].name != name) {
                scripts[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Always removes Press first, so at most one subscription exists after the call.
    /// </summary>
    private void SetClickActive(bool state) {
        InputManager.Press -= Press;
        if(state) {
            InputManager.Press += Press;
        }
    }

    /// <summary>
    /// The moveActive flag guards the event so Move is added or removed only when the state
    /// actually changes.
    /// </summary>
    private void SetMoveActive(bool state) {
        if(state && !moveActive) {
            InputManager.Move += Move;
        }
        else if(!state && moveActive) {
            InputManager.Move -= Move;
        }
        moveActive = state;
    }

    /// <summary>
    /// Subscriptions go through Instance, so the handlers belong to the object that Awake last
    /// registered.
    /// </summary>
    private void Start() {
        Debug.Log("Start GameManager");
        ConfigManager.OnInitialized -= Instance.Initialize;
        ConfigManager.OnInitialized += Instance.Initialize;

        InputManager.Release -= Instance.Release;
        InputManager.Release += Instance.Release;

        TranslationModule.OnLanguageLoaded -= StartGame;
        TranslationModule.OnLanguageLoaded += StartGame;
    }

    private void OpenDevWindow() {
        GUIDevStartWindow devWindow = WindowManager.OpenWindow<GUIDevStartWindow>(true, false, true, false, false, true);
        devWindow.transform.SetParent(GameObject.Find("UI Root").transform);
        devWindow.transform.position = GameObject.Find("UI Root").transform.position;
        devWindow.transform.SetAsLastSibling();
    }

    private void Update() {
        // Forces a full garbage collection once every 60 frames.
        if(Time.frameCount % 60 == 0) {
            System.GC.Collect();
        }

        #region Escape
        if(Initialized && Input.GetKeyDown(KeyCode.Escape) && !TutorialManager.tutorialRunning && !WindowManager.IsWindowOpen<GUIFelliePortal>()) {
            if(WindowManager.IsAnyWindowOpen()) {
                WindowManager.CloseAllWindows();
            } else {
                WindowManager.OpenWindow<GUIExitGameWindow>(true, false, true, false, false, true);
            }
        }
        #endregion

        // Autosave uses the background path; with autoSaveTimer at 60, a save is queued about once
        // a minute.
        autoSaveCounter -= Time.deltaTime;
        if(autoSaveCounter < 0f) {
            autoSaveCounter = autoSaveTimer;
            SaveGame(false);
        }

        if(importantSavePending) {
            importantSavePending = false;
            SaveGame(false);
        }
    }

    #endregion

    /// <summary>
    /// With now set, the save runs on the next Update; otherwise it is flagged after a 0.5 second
    /// wait.
    /// </summary>
    public void MustSave(bool now) {
        if(now) {
            importantSavePending = true;
        } else {
            StartCoroutine(mustSaveRoutine());
        }
    }

    private void SaveChallengeTime()
    {

        // Stores RewardTime as a formatted string inside JSON; LoadChallengeTime parses it back
        // with DateTime.Parse.
        SaveManager.Module.Set("challengeTime", JsonConvert.SerializeObject(RewardTime.ToString()));
    }

    /// <summary>
    /// If no "challengeTime" key exists, RewardTime keeps its current value.
    /// </summary>
    private void LoadChallengeTime()
    {
        if(SaveManager.Module.Get<string>("challengeTime") != null)
        {
            RewardTime = DateTime.Parse(JsonConvert.DeserializeObject<string>(SaveManager.Module.Get<string>("challengeTime")));
        }
    }

    private IEnumerator mustSaveRoutine() {
        yield return new WaitForSeconds(0.5f);
        importantSavePending = true;
    }
    
    /// <summary>
    /// Does nothing before Initialize or when CheckVersion found a newer remote version, so an
    /// outdated build never writes a savegame.
    /// </summary>
    public void SaveGame(bool closingApp = true)
    {
        if (!Initialized || !upToDate)
        {
            return;
        }
        // OnSave runs first on both paths, so the last-open time and challenge time are written
        // into SaveManager.Module before any of it is saved.
        if(OnSave != null && ExceptionManager.SavingAllowed && (closingApp || !ThreadSaving)) {
            OnSave();
            if (closingApp) {
                if (ThreadSaving) {
                    // A closing save aborts any queued background save and then writes everything
                    // synchronously, with SaveManager.Module.Save last.
                    SavingTask.Abort();
                    ThreadSaving = false;
                }
                GridManagerV2.Instance.SaveGrid();
                FellieManager.Instance.Save();
                BuildingManager.Instance.SaveBuildings();
                DecoManager.Instance.SaveProductions();
                ProductionManager.Instance.SaveProductions();
                SaveManager.Module.Save();
            } else if (!closingApp && !ThreadSaving) {
                // Set before the task is built so a second background save cannot start while this
                // one is pending.
                ThreadSaving = true;
                SavingTask = new Task();

                // queue all SaveMethods except save productions and building data
                SavingTask.MethodsToCall.Add(GridManagerV2.Instance.SaveGrid);
                // Methods are queued in order, and the module Save is added last so it follows
                // every manager's write.
                SavingTask.MethodsToCall.Add(FellieManager.Instance.Save);
                SavingTask.MethodsToCall.Add(DecoManager.Instance.SaveProductions);

                // copy active productions and finished productions
                SavingTask.ActiveProductions.AddRange(ProductionManager.Instance.ActiveProductions.Select(p => new BasicProduction(p)));
                // Productions are copied into new BasicProduction objects here, before Start, so
                // the queued save works from a snapshot and not the live lists.
                SavingTask.FinishedProductions.AddRange(ProductionManager.Instance.FinishedProductions.Select(p => new BasicProduction(p)));

                // queue SaveProductions
                SavingTask.MethodsToCall.Add(() => { SavingTask.SaveProductions(); });

                // copy building data
                SavingTask.BuildingData = BuildingManager.Instance.GetBuildingDataSave();

                // queue SaveBuildingData
                SavingTask.MethodsToCall.Add(() => { SavingTask.SerializeBuildingSave(SavingTask.BuildingData); });

                // queue save
                SavingTask.PersistentDataPath = Application.persistentDataPath + "/gameState.dat";
                // The module Save is the final queued call, run after productions and building
                // data are serialized.
                SavingTask.MethodsToCall.Add(SaveManager.Module.Save);

                SavingTask.Start();
            }
        }
    }
}
