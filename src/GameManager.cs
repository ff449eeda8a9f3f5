/*
 * Acts as the central singleton controller for the game, built on Manager<ManagedItem>. Init
 * starts social login, picks the server environment, looks up installed DLC and reloads cached
 * friend results. After that it drives the asynchronous server work: save and load, friends'
 * per-level scores, help requests and in-app purchases. Server and social calls run as coroutines
 * and report back through private callback methods, which fill shared fields that the public query
 * methods read later: the pending downloaded segments, m_friendsPlaying, the request dictionaries
 * and the purchase flags. OnApplicationPause, Update and the purchase methods work together to pin
 * the screen orientation while the app is backgrounded or a purchase is running, then release it
 * to auto-rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using static ServerNamespace.Server;
using UnityEngine;

/// <summary>
/// Init takes this instance back out of its own m_items collection, so the manager does not manage
/// itself.
/// </summary>
public class GameManager : Manager<ManagedItem> 
{
    // Change for production builds
    

    #region Fields

    public bool isProdBuild = false;

	/// <summary>
	/// SendRequest uses this payload when its caller passes no data.
	/// </summary>
	public SocialPublishData m_requestData;
	/// <summary>
	/// PublishOnWall uses this payload when its caller passes no data.
	/// </summary>
	public SocialPublishData m_publishData;

    /// <summary>
    /// Update adds Time.deltaTime to this every frame, so it counts seconds of running time.
    /// </summary>
    [HideInInspector]
    public float m_currentSaveTimer = 0;
    /// <summary>
    /// GetAppStore returns this value unchanged.
    /// </summary>
    public IAPStore androidStore = IAPStore.GOOGLE_PLAY;
    public float m_saveTime = 1800.0f; // Save Game and Profile to the Server every 30 minutes
	
    // Friends
    public List<FriendPlayerData>[] m_friendsPlaying = new List<FriendPlayerData>[75];
    /// <summary>
    /// Used as the avatar whenever a friend, or the current player, has no Picture.
    /// </summary>
    public Texture2D m_defaultFacebookAvatar;

    // Requests
    public List<HelpRequestData> m_clueRequests = new List<HelpRequestData>();
    /// <summary>
    /// ShowHelpRequest reads only m_link from this object and builds the rest of the request from
    /// localized text.
    /// </summary>
    public SocialPublishData m_clueRequestData;
    /// <summary>
    /// Holds incoming help requests keyed by friend ID. GetHelpRequestsSuccess replaces it with
    /// only the senders who are known friends. ValidateHelpRequests and SocialDisconnect clear it.
    /// </summary>
    private Dictionary<string, string> m_lastRequests;
    /// <summary>
    /// Maps friend ID to a level string. It keeps only entries whose level equals the player's
    /// progress when received, and it is cleared when the app goes to the background and on
    /// disconnect.
    /// </summary>
    private Dictionary<string, string> m_lastValidatedRequests;

    // Generic Utility
    private GenericActivityIndicator m_activityIndicator = new GenericActivityIndicator();

    private bool m_firstLaunch = false;
    private bool m_isConnected = false;
    /// <summary>
    /// If this is left unassigned in the inspector, Init looks it up among the child components.
    /// </summary>
    public FaceAtlas faceAtlas = null;
    private bool hasShownInterstitial = false;
    /// <summary>
    /// Captured when the app goes to the background or a purchase starts. Update re-applies it
    /// every frame while either state lasts.
    /// </summary>
    private ScreenOrientation lastOrientation;

    // Cross-launch detection
    public bool isInBackground = false;

    // Server game data
    private Action<string, int, int> LoadGameFromServerCallbackSuccess;
    /// <summary>
    /// LoadGameFromServer stores these two callbacks, and CheckDownloadedGameData calls them once
    /// all three segments have answered.
    /// </summary>
    private Action<string> LoadGameFromServerCallbackFail;
    /// <summary>
    /// The three pending segments have three states: null means the download has not answered yet,
    /// empty means it answered with nothing, and any other value is the downloaded data. Because
    /// they start empty, RestoreGame does nothing until a load has filled them.
    /// </summary>
    private string pendingHeaderData = string.Empty;
    private string pendingPrivateData = string.Empty;
    private string pendingGameData = string.Empty;
    /// <summary>
    /// CheckDownloadedGameData compares the downloaded header id against this account's user ID.
    /// </summary>
    private SocialType savedSocialType = SocialType.FACEBOOK;

    // Purchases
    public bool isPerformingPurchase;
    /// <summary>
    /// PurchaseBundle stores this callback. It receives the currency amount on success, -10 for an
    /// unlock item, 0 on cancel and -1 on any other error.
    /// </summary>
    private Action<int> PurchaseBundleCallback;
    private Action RestorePurchasesSuccessCallback;
    private Action<string> RestorePurchasesFailCallback;
    /// <summary>
    /// While this is true, PurchaseBundleSuccess applies item unlocks but returns before granting
    /// currency, recording analytics, saving, or clearing the purchase state.
    /// RestorePurchasesSuccess does that cleanup instead.
    /// </summary>
    private bool isRestoringPurchase;
    public string lastItemName = string.Empty;
    #endregion Fields

    #region Properties
    /// <summary>
    /// Uses an "as" cast, so this is null when the base class's instance is not a GameManager.
    /// </summary>
    public static GameManager Instance
    {
        get { return instance as GameManager; }
    }
    #endregion Properties

    #region Methods
    public IAPStore GetAppStore() {
        return androidStore;
    }

    /// <summary>
    /// Finds the installed DLC version by looking for subdirectories of persistentDataPath/DLC
    /// named after the server version followed by a dot. For example, with version "1.2" and a
    /// folder "1.2.3", currentDLCVersion becomes "1.2.3". That version goes with the player ID to
    /// the server, and PlayerProfile handles the reply.
    /// </summary>
    public void GetDLC() {
        string playerID = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        string currentDLCVersion = string.Empty;
		string DLCPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "DLC" + Path.DirectorySeparatorChar;
        // Get current DLC version on device
        try {
            // A missing DLC folder throws inside this try block and is only logged, so the server
            // request below still goes out, with an empty version.
            DirectoryInfo dirInfo = new DirectoryInfo(DLCPath);
            DirectoryInfo[] subDirs = dirInfo.GetDirectories(ServerNamespace.Server.Connection.Version + ".*");
            // The version is taken only when exactly one folder matches. With no match or several
            // matches it stays empty.
            if (subDirs.Length == 1) {
                currentDLCVersion = subDirs[0].Name;
            }
        } catch (Exception e) {
            UnityEngine.Debug.Log("Error: " + e.Message);
        }

        // Get levels from server
        StartCoroutine(ServerNamespace.Server.Connection.GetDLC(playerID, currentDLCVersion, false, PlayerProfile.GetDLCSuccess, PlayerProfile.GetConnectionInfo));
    }

    /// <summary>
    /// The order of steps matters: collections and social init come first, then the server
    /// environment and base init, then the cached and remote friend data, the launch counter, DLC
    /// and orientation.
    /// </summary>
    public override void Init()
    {
        // Guards against running twice. m_isInit is expected to be set by base.Init.
        if (m_isInit) return;

        UnityEngine.Debug.Log("GameManager::Init");

        if (faceAtlas == null) {
            faceAtlas = GetComponentInChildren<FaceAtlas>();
        }

        m_lastRequests = new Dictionary<string, string>();
        m_lastValidatedRequests = new Dictionary<string, string>();
        // Replaces the 75-slot array from the field initializer with one sized to
        // PlayerProfile.MAX_LEVEL. Every slot gets an empty list, so later code can index any
        // level without finding null.
        m_friendsPlaying = new List<FriendPlayerData>[PlayerProfile.MAX_LEVEL];
        for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
            m_friendsPlaying[i] = new List<FriendPlayerData>();
        }

        // We need to be sure we actually have a SocialManager if the player is connected.
        if (SocialManager.Instance != null) {
            // Initialization is asynchronous. SocialInitSuccess loads the face atlas and, if the
            // user is already logged in, runs the same flow as a fresh connect.
            SocialManager.Instance.Initialize(SocialType.ALL, SocialInitSuccess, SocialInitFail);

        }

        // The environment is chosen here, before any server coroutine in this method starts:
        // Production when isProdBuild is set, Development otherwise.
        ServerNamespace.Server.Connection.Environment = (isProdBuild ? ServerNamespace.Server.ServersEnvironment.Production : ServerNamespace.Server.ServersEnvironment.Development);
		base.Init();

        // Makes sure this manager is not left in its own m_items collection after base.Init.
        if (m_items.Contains(this))
            m_items.Remove(this);
		
        // Cached results go into m_friendsPlaying (through GetFriendsSuccess) before
        // GetFriendsData starts the server request whose reply will replace them.
        LoadFriendsResultsOnDevice();
        GetFriendsData();
		
		JailBrakeDetectBinding.InitJailBreakDetect();
		
        // Counts every launch that reaches this point and saves the profile right away.
        PlayerProfile.nTotalLaunch++;
        PlayerProfile.Save();

        // Try Get DLC Levels
        try {
            // A failure in the synchronous part of GetDLC is caught here, so it does not stop the
            // orientation step that follows.
            GetDLC();
        } catch (Exception e) {
            UnityEngine.Debug.LogWarning("Failed to get DLC Levels! Error: " + e.Message);
        }

        // When the device reports rotation locked, the current orientation is applied explicitly
        // so the game keeps it.
        if (IsRotationLocked()) {
            UnityEngine.Debug.Log("GameManager::Init RotationLocked on " + Screen.orientation);
            SetOrientation(Screen.orientation);
        }
    }

    /// <summary>
    /// Shows at most one interstitial for the life of this instance. The flag is set only when an
    /// ad manager exists, so a call made before one exists does not use up the single showing.
    /// </summary>
    public void ShowInterstitial() {
        if (!hasShownInterstitial && ChartboostAdManager.Instance != null) {
            hasShownInterstitial = true;
            ChartboostAdManager.Instance.ShowInterstitial();
        }
    }
	
	// Keep track of some timers for the game
    private void Update()
    {
		// Counts up without limit. Nothing in this class resets it.
		m_currentSaveTimer += Time.deltaTime;
        
        // While the app is backgrounded or a store purchase is running, the saved orientation is
        // forced every frame so the screen cannot rotate under the overlay.
        if (isInBackground || isPerformingPurchase) {
            SetOrientation(lastOrientation);
        }
    }

    /// <summary>
    /// Shows a single-button alert whose button is labeled with the localized "ok" string.
    /// okCallback may be null.
    /// </summary>
    public void ShowAlertView(string title, string message, Action okCallback = null)
    {
        UnityEngine.Debug.Log("GameManager::ShowAlertView\ntitle:" + title + "\nmessage:" + message);

        PopupManager.ShowAlertView(title, message, Localization.Get("ok"), okCallback);
    }
    public void ShowYesNoPopup(string title, string message, string yesButton, string noButton, Action okCallback = null, Action cancelCallback = null) {
        PopupManager.ShowYesNoPopup(title, message, yesButton, noButton, okCallback, cancelCallback);
    }
    /// <summary>
    /// Same as the overload above, with the localized "ok" and "cancel" strings as button labels.
    /// </summary>
    public void ShowYesNoPopup(string title, string message, Action okCallback = null, Action cancelCallback = null) {
        ShowYesNoPopup(title, message, Localization.Get("ok"), Localization.Get("cancel"), okCallback, cancelCallback);
    }

    public void DismissLastPopup() {
        PopupManager.DismissLastPopup();
    }

    public static void CancelAllLocalNotifications()
    {
    }

    public static void ClearLocalNotifications()
    {
		
    }

    public static void SendNotification(string alertAction, string alertBody, DateTime fireDate, bool hasAction = true)
    {
        UnityEngine.Debug.Log("###### SendNotification: " + alertBody + " fireDate: " + fireDate);
        
        PopupManager.SendNotification(alertAction, alertBody, fireDate);
    }

    public static bool IsRotationLocked() {
        return PopupManager.IsRotationLocked();
    }

    /// <summary>
    /// AutoRotation is skipped while the device rotation lock is on, but any fixed orientation is
    /// applied even when locked.
    /// </summary>
    public static void SetOrientation(ScreenOrientation newOrientation) {
        if (newOrientation == ScreenOrientation.AutoRotation && IsRotationLocked()) {
            // Do not set orientation if it is AutoRotation and rotation is locked
            return;
        }
        Screen.orientation = newOrientation;
    }

    public void ShowActivityIndicator(string message)
    {
        m_activityIndicator.Show(message);
    }

    public void HideActivityIndicator()
    {
        m_activityIndicator.Hide();
    }

    /// <summary>
    /// Runs on both pause (paused true) and resume (paused false). Pausing saves the orientation
    /// and clears the validated help requests. Resuming re-enables auto-rotation and refreshes
    /// items, help requests and friends.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        bool rotationLocked = IsRotationLocked();
        isInBackground = paused;
        
        // Each auto-rotate direction is on only when the app is in the foreground, the profile
        // allows that direction, and rotation is not locked. For example, resuming with ol true
        // and no lock enables landscape-left, while pausing turns all four off.
        Screen.autorotateToLandscapeLeft = !paused && PlayerProfile.ol && !rotationLocked;
        Screen.autorotateToLandscapeRight = !paused && PlayerProfile.or && !rotationLocked;
        Screen.autorotateToPortrait = !paused && PlayerProfile.ou && !rotationLocked;
        Screen.autorotateToPortraitUpsideDown = !paused && PlayerProfile.od && !rotationLocked;

        if (isInBackground)
        {
            lastOrientation = Screen.orientation;
            // Unknown is resolved from the aspect ratio: 1920x1080 gives LandscapeLeft, and a
            // square or taller screen gives Portrait.
            if (lastOrientation == ScreenOrientation.Unknown) {
                if (Screen.width > Screen.height)
                {
                    lastOrientation = ScreenOrientation.LandscapeLeft;
                }
                else
                {
                    lastOrientation = ScreenOrientation.Portrait;
                }
            }

            // Validated requests are dropped when backgrounding. On resume they are fetched again,
            // but only when a MapManager exists.
            if (m_lastValidatedRequests != null) {
                m_lastValidatedRequests.Clear();
            }
        }
        else {
            // If the game goes from background to foreground, the first time rotation locked
            // Then next time rotation is unlocked
            // To make the UI works again, AutoRotation should be set manually
            SetOrientation(ScreenOrientation.AutoRotation);

            // force is true, so IAPManager re-checks items on every return to the foreground.
            CheckRegisteredItems(true);
            if (MapManager.Instance != null)
            {
                GetHelpRequests();
                GetValidatedHelpRequests();
            }
            GetFriendsData();
        }
		// Set on both pause and resume. OpenFacebookPage clears it, waits one second and reads it,
		// to tell whether opening the app link took the game out of the foreground.
		fbAppReached = true;
    }

	/// <summary>
	/// Returns JailBrakeDetectBinding.isDeviceCracked() directly. The local variable only carries
	/// that value.
	/// </summary>
	public bool IsDeviceJailbroken()
	{
		bool isDeviceJailbroken = false;
		isDeviceJailbroken = JailBrakeDetectBinding.isDeviceCracked();
        return isDeviceJailbroken;
	}

    #endregion Methods

    #region Server
    /// <summary>
    /// Does nothing while a restore is in progress, without a SocialManager, or without a user ID.
    /// Otherwise it uploads the header, public and private data in one coroutine.
    /// </summary>
    public void SaveGameOnServer(bool force = false) {
        if (SocialManager.Instance == null) return;
        if (isRestoring) {
            return;
        }
        UnityEngine.Debug.Log("GameManager::SaveGameOnServer");
        SocialUserData socialData = SocialManager.Instance.GetUserData(SocialType.FACEBOOK);
        if (socialData == null || socialData.Id == string.Empty) return;
        string playerId = socialData.Id;
        int level = PlayerProfile.progress;
        int premiumCurrency = PlayerProfile.premiumCurrency;
        // A progress of 0 is reported to the server as level 1.
        if (level == 0) {
            level = 1;
        }
        // The header has exactly four key:value fields joined by ';'. CheckDownloadedGameData
        // rejects any header that does not split into four parts of exactly two pieces each, so
        // the version and ID must not contain ';' or ':'.
        string headerData = "version:" + ServerNamespace.Server.Connection.Version + ";id:" + playerId + ";level:" + level + ";currency:" + premiumCurrency;
        string publicData = PlayerProfile.GetPublicData();
        // The string returned by PlayerProfile.Save is what gets sent as the private segment.
        string privateData = PlayerProfile.Save();
        UnityEngine.Debug.Log("SaveGameOnServer:\nplayerID:" + playerId + ", level:" + level + "\nheaderData:" + headerData + "\npublicData:" + publicData + "\nprivateData:" + privateData);
		
        StartCoroutine(ServerNamespace.Server.Connection.SaveGameData(playerId, level, headerData, publicData, privateData, force, SaveGameDataSuccess, GetConnectionInfo));
    }

    void SaveGameDataSuccess(bool wasSuccessful) {
        UnityEngine.Debug.Log("SaveGameDataSuccess wasSuccessful:" + wasSuccessful);
    }
	
	/// <summary>
	/// Shared handler for many server calls. It only logs the statuses and the info text.
	/// </summary>
	void GetConnectionInfo (ServerNamespace.Server.ConnectionStatus connectionStatus, ServerNamespace.Server.TransactionStatus transactionStatus, string connectionInfo = "") {
		UnityEngine.Debug.Log(connectionInfo);
		UnityEngine.Debug.Log("connectionStatus: " + connectionStatus);
		UnityEngine.Debug.Log("transactionStatus: " + transactionStatus);
	}

    /// <summary>
    /// Stores the callbacks, then resets the three segments to null and starts three independent
    /// downloads. They can finish in any order; each success handler stores its segment and calls
    /// CheckDownloadedGameData, which waits for all three. With an empty user ID nothing is started
    /// and no callback ever fires.
    /// </summary>
    public void LoadGameFromServer(SocialType type = SocialType.FACEBOOK, Action<string, int, int> success = null, Action<string> failure = null, bool force = false) {
        if (SocialManager.Instance == null) return;
        LoadGameFromServerCallbackSuccess = success;
        LoadGameFromServerCallbackFail = failure;
        savedSocialType = type;
        
        // Null marks a segment as not yet received, which is the state CheckDownloadedGameData
        // waits on.
        pendingHeaderData = null;
        pendingPrivateData = null;
        pendingGameData = null;
        string userId = SocialManager.Instance.GetUserID(type);
        if (userId != string.Empty) {
            StartCoroutine(ServerNamespace.Server.Connection.GetGameData(userId, ServerNamespace.Server.DataSegments.HeaderData, force, GetHeaderDataSuccess, GetHeaderDataConnectionInfo));
            StartCoroutine(ServerNamespace.Server.Connection.GetGameData(userId, ServerNamespace.Server.DataSegments.PrivateData, force, GetPrivateDataSuccess, GetPrivateDataConnectionInfo));
            StartCoroutine(ServerNamespace.Server.Connection.GetGameData(userId, ServerNamespace.Server.DataSegments.PublicData, force, GetGameDataSuccess, GetGameDataConnectionInfo));
        }
    }

    private void GetHeaderDataSuccess(string data, uint res) {
        UnityEngine.Debug.Log("GetHeaderDataSuccess");
        UnityEngine.Debug.Log("GetHeaderDataSuccess data:\n" + (data != null ? data : "DATA NULL"));
        pendingHeaderData = data;
        CheckDownloadedGameData();
    }

    private void GetHeaderDataConnectionInfo (ServerNamespace.Server.ConnectionStatus connectionStatus, ServerNamespace.Server.TransactionStatus transactionStatus, string connectionInfo = "") {
        UnityEngine.Debug.Log("GetHeaderDataConnectionInfo " + connectionInfo);
        UnityEngine.Debug.Log("connectionStatus: " + connectionStatus);
        UnityEngine.Debug.Log("transactionStatus: " + transactionStatus);
        // Only a header download that fails on both the connection and the transaction triggers
        // SaveGameOnServer, which uploads the local state instead. Failures of the other two
        // segments are only logged.
        if (connectionStatus != ServerNamespace.Server.ConnectionStatus.Success && transactionStatus != ServerNamespace.Server.TransactionStatus.Success) {
            SaveGameOnServer();
        }
    }

    private void GetPrivateDataSuccess(string data, uint res) {
        UnityEngine.Debug.Log("GetPrivateDataSuccess");
        UnityEngine.Debug.Log("GetPrivateDataSuccess:\n" + (data != null ? data : "DATA NULL"));
        pendingPrivateData = data;
        CheckDownloadedGameData();
    }

    private void GetPrivateDataConnectionInfo(ServerNamespace.Server.ConnectionStatus connectionStatus, ServerNamespace.Server.TransactionStatus transactionStatus, string connectionInfo = "") {
        UnityEngine.Debug.Log("GetPrivateDataConnectionInfo " + connectionInfo);
        UnityEngine.Debug.Log("connectionStatus: " + connectionStatus);
        UnityEngine.Debug.Log("transactionStatus: " + transactionStatus);
    }

    private void GetGameDataSuccess(string data, uint res) {
        UnityEngine.Debug.Log("GetGameDataSuccess");
        UnityEngine.Debug.Log("GetGameDataSuccess:\n" + (data != null ? data : "DATA NULL"));
        pendingGameData = data;
        CheckDownloadedGameData();
    }

    private void GetGameDataConnectionInfo(ServerNamespace.Server.ConnectionStatus connectionStatus, ServerNamespace.Server.TransactionStatus transactionStatus, string connectionInfo = "") {
        UnityEngine.Debug.Log("GetGameDataConnectionInfo " + connectionInfo);
        UnityEngine.Debug.Log("connectionStatus: " + connectionStatus);
        UnityEngine.Debug.Log("transactionStatus: " + transactionStatus);
    }


    /// <summary>
    /// Does nothing until all three segments are non-null. After that, any empty segment or
    /// malformed header reports failure. For example, the header
    /// "version:1.0;id:42;level:12;currency:40" for user 42 ends in success("1.0", 12, 40).
    /// </summary>
    void CheckDownloadedGameData() {
        if (pendingHeaderData == null || pendingPrivateData == null || pendingGameData == null) {
            UnityEngine.Debug.Log("GameManager::CheckDownloadedGameData not all downloaded yet");
            return;
        }
        if (pendingHeaderData == string.Empty) {
            if (LoadGameFromServerCallbackFail != null) {
                LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData pendingHeaderData empty");
            }
            return;
        }
        if (pendingPrivateData == string.Empty) {
            if (LoadGameFromServerCallbackFail != null) {
                LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData pendingPrivateData empty");
            }
            return;
        }
        if (pendingGameData == string.Empty) {
            if (LoadGameFromServerCallbackFail != null) {
                LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData pendingGameData empty");
            }
            return;
        }
        UnityEngine.Debug.Log("pendingHeaderData:\n" + pendingHeaderData + "\n\npendingPrivateData:\n" + pendingPrivateData + "\n\npendingGameData:" + pendingGameData);
        // The header is parsed only when a success callback was registered. Without one, a
        // complete download ends silently.
        if (LoadGameFromServerCallbackSuccess != null) {
            // ";"[0] takes the single ';' character for the char overload of Split.
            string[] headerArray = pendingHeaderData.Split(";"[0]);
            if (headerArray.Length != 4) {
                if (LoadGameFromServerCallbackFail != null) {
                    LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData header error");
                }
                return;
            }
            string version = string.Empty;
            string playerID = string.Empty;
            int level = -1;
            int premiumCurrency = -1;
            bool hasError = false;
            // Unknown keys are ignored. Because there must be exactly four parts, a repeated key
            // leaves another field at its -1 or empty default; for example, two "level" parts and
            // no "currency" leave currency at -1 and fail the check below.
            foreach (string eachHeaderData in headerArray) {
                string[] dataArray = eachHeaderData.Split(":"[0]);
                if (dataArray.Length != 2) {
                    if (LoadGameFromServerCallbackFail != null) {
                        LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData header error on " + eachHeaderData);
                    }
                    return;
                }
                switch (dataArray[0]) {
                    case "version":
                        version = dataArray[1];
                        break;
                    case "id":
                        playerID = dataArray[1];
                        break;
                    case "level":
                        // Non-numeric values only set hasError here. The error is reported after
                        // the ID check below.
                        try {
                            level = Convert.ToInt32(dataArray[1]);
                        } catch (Exception) {
                            hasError = true;
                        }
                        break;
                    case "currency":
                        try {
                            premiumCurrency = Convert.ToInt32(dataArray[1]);
                        } catch (Exception) {
                            hasError = true;
                        }
                        break;
                }
            }
            // The ID mismatch is checked before the field errors, so a header from another account
            // fails with the ID message even when it is also malformed.
            if (playerID != SocialManager.Instance.GetUserID(savedSocialType)) {
                if (LoadGameFromServerCallbackFail != null) {
                    LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData ID DO NOT MATCH");
                }
                return;
            }
            // -1 and empty act as "not found" markers, so a stored level or currency of exactly -1
            // is also treated as a header error.
            if (version == string.Empty || level == -1 || premiumCurrency == -1 || hasError) {
                if (LoadGameFromServerCallbackFail != null) {
                    LoadGameFromServerCallbackFail("GameManager::CheckDownloadedGameData header error");
                }
                return;
            }
            LoadGameFromServerCallbackSuccess(version, level, premiumCurrency);
        }
    }

    /// <summary>
    /// RestoreGame sets this flag and OnLevelWasLoaded clears it. While it is set, SaveGameOnServer
    /// returns early, so the server copy is not overwritten with the old local state before the
    /// restored profile takes effect.
    /// </summary>
    bool isRestoring = false;

    public override void OnLevelWasLoaded() {
        base.OnLevelWasLoaded();
        isRestoring = false;
    }

    /// <summary>
    /// Used as the confirm action of the popup in LoadGameOnServerSuccess. It works on the segments
    /// kept from the last load. The header is only checked to be non-empty; the public and private
    /// segments go to PlayerProfile.Restore.
    /// </summary>
    public void RestoreGame() {
        if (pendingHeaderData == string.Empty) {
            return;
        }
        if (pendingPrivateData == string.Empty) {
            return;
        }
        if (pendingGameData == string.Empty) {
            return;
        }
        UnityEngine.Debug.Log("GameManager::Restore");
        isRestoring = true;
        // On success, the "map" scene loads only when a MapManager exists, and that load clears
        // isRestoring. When Restore returns false, the flag is cleared immediately.
        if (PlayerProfile.Restore(pendingGameData, pendingPrivateData)) {
            if (MapManager.Instance != null) {
                Application.LoadLevel("map");
            }
        } else {
            isRestoring = false;
        }
    }

    public void CancelRestore() {
    }
    #endregion Server

    #region Friends
    /// <summary>
    /// With fake set, random local results are generated and the method returns without any server
    /// call. Otherwise the IDs of the social friends are sent to the server and GetFriendsSuccess
    /// handles the reply.
    /// </summary>
    public void GetFriendsData(bool fake = false) {
        if (SocialManager.Instance == null) return;
        UnityEngine.Debug.Log("GameManager::GetFriendsData");
        Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);

        if (fake) {
            // Fake data is generated only when level slot 0 is empty, so repeated calls do not
            // stack more entries.
            if (m_friendsPlaying != null && m_friendsPlaying[0] != null && m_friendsPlaying[0].Count > 0) {
                return;
            }

            // Without real friends, five placeholders are created with IDs "0" to "4" and first
            // names "Fake0" to "Fake4".
            if (Friends == null || Friends.Count == 0) {
                Friends = new Dictionary<string, SocialUserData>();
                for (int i = 0; i < 5; i++) {
                    SocialUserData data = new SocialUserData();
                    data.Id = i.ToString();
                    data.FirstName = "Fake" + i.ToString();
                    Friends[data.Id] = data;
                }
            }
            foreach (SocialUserData socialData in Friends.Values) {
                // Random.Range with ints excludes the upper bound. maxLevel is 0 to 74, and the
                // friend gets entries for levels 0 to maxLevel-1, with only the last one flagged
                // isLastLevel. A maxLevel of 0 adds nothing. The stars value is 0 to 2.
                int maxLevel = UnityEngine.Random.Range(0, 75);
                for (int i = 0; i < maxLevel; i++) {
                    FriendPlayerData friendData = new FriendPlayerData();
                    friendData.id = socialData.Id;
                    friendData.name = socialData.FirstName;
                    friendData.avatar = socialData.Picture != null ? socialData.Picture : m_defaultFacebookAvatar;
                    int score = UnityEngine.Random.Range(0, 1000);
                    int stars = UnityEngine.Random.Range(0, 3);
                    friendData.score = score;
                    friendData.stars = stars;
                    if (i == maxLevel - 1)
                        friendData.isLastLevel = true;
                    if (m_friendsPlaying[i] == null) {
                        m_friendsPlaying[i] = new List<FriendPlayerData>();
                    }
                    m_friendsPlaying[i].Add(friendData);
                }
                UnityEngine.Debug.Log("GetFriendsData new Friend maxLevel #" + maxLevel);
            }
            // Compares every pair and swaps when the earlier-indexed item has the higher score.
            // Repeated over all pairs this leaves each level sorted in descending order, for
            // example [100, 900, 500] becomes [900, 500, 100]. The highscore methods rely on this
            // order.
            if (m_friendsPlaying != null) {
                for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
                    if (m_friendsPlaying[i] != null && m_friendsPlaying[i].Count > 1) {
                        for (int j = 0; j < m_friendsPlaying[i].Count; j++) {
                            for (int k = 0; k < m_friendsPlaying[i].Count; k++) {
                                if (m_friendsPlaying[i][j].score > m_friendsPlaying[i][k].score) {
                                    FriendPlayerData tempData = m_friendsPlaying[i][j];
                                    m_friendsPlaying[i][j] = m_friendsPlaying[i][k];
                                    m_friendsPlaying[i][k] = tempData;
                                }
                            }
                        }
                    }
                }
            }
            return;
        }
		
        // Only friends known to the social SDK are sent. With none, the request is skipped and
        // existing results stay.
        if (Friends != null && Friends.Count > 0) {

            string[] friendIDs = new string[Friends.Count];
            int idIndex = 0;
            foreach (string playerId in Friends.Keys){
                friendIDs[idIndex] = playerId;
                idIndex++;
            }

            StartCoroutine(ServerNamespace.Server.Connection.GetFriends(SocialManager.Instance.GetUserID(SocialType.FACEBOOK), friendIDs, GetFriendsSuccess, GetConnectionInfo));
        } else {
            UnityEngine.Debug.Log("No friends Data!");
        }
    }

    /// <summary>
    /// Takes friend ID mapped to a ';'-separated list of level entries. It is also fed the cached
    /// file contents by LoadFriendsResultsOnDevice. The whole table is rebuilt, sorted per level
    /// and written back to the device file.
    /// </summary>
    public void GetFriendsSuccess(Dictionary<string, string> friends) {
        if (SocialManager.Instance == null) return;
        try {
            string logResult = string.Empty;
            foreach (KeyValuePair<string, string> result in friends) {
                logResult += result.Key + "=>" + result.Value + "\n";
            }
            UnityEngine.Debug.Log("GetFriendsSuccess result :\n" + logResult);

            Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
            // Every level slot is emptied first, so each response replaces the previous results
            // completely.
            for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
                if (m_friendsPlaying[i] != null) {
                    m_friendsPlaying[i].Clear();
                } else {
                    m_friendsPlaying[i] = new List<FriendPlayerData>();
                }
            }
            if (MapManager.Instance != null) {
                MapManager.Instance.ClearAllFacesOnMap();
            }
			
            foreach (KeyValuePair<string, string> result in friends) {
                // Only IDs present in the social friend dictionary are kept. If that dictionary is
                // null or lacks the ID, the entry is logged and skipped.
                if (Friends != null && Friends.ContainsKey(result.Key)) {

                    SocialUserData socialData = Friends[result.Key];
                    UnityEngine.Debug.Log(socialData.ToXML(null));
					
                    string[] playerLevels = result.Value.Split(";"[0]);

                    int levelIndex = 0;

                    FriendPlayerData friendData = null;
                    foreach (string level in playerLevels) {
                        // Pieces without ':' are skipped and do not advance levelIndex. At most
                        // MAX_LEVEL entries are read per friend.
                        if (level.Contains(":") && levelIndex < PlayerProfile.MAX_LEVEL) {
                            FriendPlayerData data = new FriendPlayerData();
                            data.id = result.Key;
                            data.avatar = socialData.Picture != null ? socialData.Picture : m_defaultFacebookAvatar;
                            data.name = socialData.FirstName;
                            // True only when this entry is the last piece of the split. After the
                            // loop, the last accepted entry is flagged anyway.
                            data.isLastLevel = levelIndex == (playerLevels.Length - 1);
                            int l=-1, s=-1, st=-1;
                            // l, s and st start at -1 and are filled by reference from the level
                            // string.
                            PlayerProfile.ExtractPublicData(level, (playerLevels.Length - 1), levelIndex, ref l, ref s, ref st);
                            data.level = l;
                            data.score = s;
                            data.stars = st;
							
                            // The entry goes into the slot for the level decoded from the string,
                            // not the slot at its position in the list.
                            m_friendsPlaying[data.level].Add(data);
							
                            friendData = data;
                            levelIndex++;
                        }
                    }
                    if (friendData != null) {
                        // The face is placed at the count of accepted entries minus one. For
                        // example, three accepted entries put the face at level index 2.
                        AddFaceToMap(levelIndex-1, socialData.m_id);
                        friendData.isLastLevel = true;
                    }
                } else {
                    UnityEngine.Debug.Log("friend not found...");
                }
            }
        } catch (Exception e) {
            UnityEngine.Debug.LogWarning("GameManager::GetFriendsSuccess extract data error " + (e != null ? e.Message : string.Empty ));
        }

        // Sorting Friends score for each level 
        UnityEngine.Debug.Log("Sort results");
        // Same all-pairs swap as in the fake branch, giving descending scores per level.
        if (m_friendsPlaying != null) {
            for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
                if (m_friendsPlaying[i] != null && m_friendsPlaying[i].Count > 1) {
                    for (int j = 0; j < m_friendsPlaying[i].Count; j++) {
                        for (int k = 0; k < m_friendsPlaying[i].Count; k++) {
                            if (m_friendsPlaying[i][j].score > m_friendsPlaying[i][k].score) {
                                FriendPlayerData tempData = m_friendsPlaying[i][j];
                                m_friendsPlaying[i][j] = m_friendsPlaying[i][k];
                                m_friendsPlaying[i][k] = tempData;
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
                if (m_friendsPlaying[i] != null) {
                    string results = "Level #" + i + " nb Friends : " + m_friendsPlaying[i].Count + "\n";
                    foreach (FriendPlayerData result in m_friendsPlaying[i]) {
                        results += result.ToXML() + "\n";
                    }
                }
            }
			
            // Persists the rebuilt table so the next Init can show it before the server answers.
            // When called through LoadFriendsResultsOnDevice, this rewrites the file from what was
            // just read.
            SaveFriendsResultsOnDevice();
        }
    }

    private void AddFaceToMap(int level, string id) {
        if (MapManager.Instance != null) {
            MapManager.Instance.AddFaceToMap(level, id);
        }
    }

	void SetFabebookItemsEnabled(bool enabled){
	}

    /// <summary>
    /// Records whether the user was already logged in at start. SocialConnectSuccess uses that to
    /// skip the server-load prompt for such sessions.
    /// </summary>
    public void SocialInitSuccess(SocialType type, bool connected) {
		UnityEngine.Debug.Log("GameManager::SocialInitSuccess " + type.ToString() + " connected?:" + connected);
        m_wasConnectedAtStart = connected;

        if (faceAtlas != null) {
            // The atlas is loaded with no completion callback. Faces are placed later, by
            // FriendsAtlasLoaded.
            StartCoroutine(faceAtlas.LoadAtlas(null));
        }
		
        if (connected) {
            SocialConnectSuccess(type);
            SetFabebookItemsEnabled(false);
        }
    }

    public void SocialInitFail(string error) {
        UnityEngine.Debug.Log("GameManager::SocialInitFail error :\n" + error);
    }

    /// <summary>
    /// When not connected, this starts a login. When already connected, it opens the game's page
    /// instead.
    /// </summary>
    public void SocialConnect(SocialType type) {
        UnityEngine.Debug.Log("GameManager::SocialConnect isconnected ? " + IsConnected());
        if (!IsConnected()) {
            SocialManager.Instance.Connect(type, SocialConnectSuccess, SocialConnectFail);
        } else {
            UnityEngine.Debug.Log("GameManager::SocialConnect already connected => go to https://www.facebook.com/example-game-page");
            StartCoroutine(OpenFacebookPage());
        }
    }

	
	
	bool fbAppReached = false;
	
	/// <summary>
	/// Opens the app-scheme link first and waits one second. If OnApplicationPause ran in that
	/// time, the native app is assumed to have opened. Otherwise the web page is opened in its
	/// place.
	/// </summary>
	private IEnumerator OpenFacebookPage()
	{
        fbAppReached = false;
		Application.OpenURL("fb://profile/FACEBOOK_PAGE_ID");
		yield return new WaitForSeconds(1.0f);
        if (fbAppReached)
        {
            fbAppReached = false;
        }
        else
        {
            Application.OpenURL("https://www.facebook.com/example-game-page");
        }
		
	}
	
	
    /// <summary>
    /// Any connect failure shows a generic localized "no_connection" alert under the "Facebook"
    /// title.
    /// </summary>
    private void SocialConnectFail(SocialType type, string error)
    {
        UnityEngine.Debug.Log("GameManager::SocialConnectFail " + type.ToString() + " error :\n" + error);
        ShowAlertView("Facebook",Localization.Get("no_connection"),null);
    }

	/// <summary>
	/// Stops a second friends request from starting while one is pending. GetFriendsRequestSuccess
	/// resets it.
	/// </summary>
	bool isAlreadyConnectSuccess = false;
    /// <summary>
    /// Starts the friends request with avatar download. For users who connected during this
    /// session, it also offers the server save. Help requests are refreshed on every call.
    /// </summary>
    private void SocialConnectSuccess(SocialType type) {
        UnityEngine.Debug.Log("GameManager::SocialConnectSuccess " + type.ToString());
        Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);

        if (SocialManager.Instance != null && !isAlreadyConnectSuccess)
        {
			isAlreadyConnectSuccess = true;
            SocialManager.Instance.GetFriendsRequest(type, GetFriendsRequestSuccess, GetFriendsRequestFail, FriendsAvatarDownloaded);
            // The server save is offered only when the user was not already logged in at start.
            // Non-production builds force the download.
            if (!m_wasConnectedAtStart)
				Instance.LoadGameFromServer(SocialType.FACEBOOK, LoadGameOnServerSuccess, LoadGameOnServerFail, !isProdBuild);
        }
        GetHelpRequests();
        GetValidatedHelpRequests();
    }

    bool m_wasConnectedAtStart = false;
    /// <summary>
    /// Asks to restore only when the server level is at least the local progress. For example,
    /// server 12 with local 10 prompts, while server 8 with local 10 does nothing. Yes calls
    /// RestoreGame; No calls CancelRestore, which does nothing.
    /// </summary>
    private void LoadGameOnServerSuccess(string version, int level, int premiumCurrency) {
        UnityEngine.Debug.Log("LoadGameOnServerSuccess version:" + version + " level:" + level + " premCur:" + premiumCurrency);
        if (level >= PlayerProfile.progress) {
            ShowYesNoPopup(Localization.Get("restore_game_confirm_title"),
                Localization.Get("level") + ": " + level + "\n" +
                Localization.Get("currency") + ": " + premiumCurrency + "\n" +
                Localization.Get("version") + ": " + version
                , RestoreGame, CancelRestore);
        }
    }

    private void LoadGameOnServerFail(string error) {
        UnityEngine.Debug.Log("LoadGameOnServerFail error:\n" + error);
    }

    /// <summary>
    /// Saves first because SaveGameOnServer reads the user ID synchronously, and that ID must still
    /// be available before Disconnect. After disconnecting it clears friend results, both request
    /// dictionaries and the map faces.
    /// </summary>
    public void SocialDisconnect(SocialType type) {
		
        if (SocialManager.Instance != null) {
            SaveGameOnServer();
            SocialManager.Instance.Disconnect(type);
			SetFabebookItemsEnabled(true);
			m_wasConnectedAtStart = false;
			
            if (m_friendsPlaying != null) {
                for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
                    if (m_friendsPlaying[i] != null) {
                        m_friendsPlaying[i].Clear();
                    }
                }
            }
            if (m_lastRequests != null) {
                m_lastRequests.Clear();
            }
            if (m_lastValidatedRequests != null) {
                m_lastValidatedRequests.Clear();
            }
            if (MapManager.Instance != null) {
                MapManager.Instance.ClearAllFacesOnMap();
            }
        }
    }

    public bool IsConnected() {
        if (SocialManager.Instance != null) {
            return SocialManager.Instance.IsConnected(SocialType.FACEBOOK);
        }
        return false;
    }

    /// <summary>
    /// Checks only that a user ID is stored. It does not check a live connection the way
    /// IsConnected does.
    /// </summary>
    public bool IsFacebookRegistered()
    {
        if (SocialManager.Instance != null)
        {
            string userID = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
            if (userID != null && userID != string.Empty)
            {
                UnityEngine.Debug.Log("GameManager::IsFacebookRegistered ID : " + userID);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The canceled flag is ignored. The guard is reset and the friends' results are fetched again.
    /// </summary>
    private void GetFriendsRequestSuccess(bool canceled) {
        UnityEngine.Debug.Log("GameManager::GetFriendsRequestSuccess");
		isAlreadyConnectSuccess = false;
        GetFriendsData();
    }

    private void GetFriendsRequestFail(string error) {
    }

    /// <summary>
    /// The atlas is rebuilt with the new avatars before loading. FriendsAtlasLoaded then places the
    /// faces once loading ends.
    /// </summary>
    private void FriendsAvatarDownloaded() {
        UnityEngine.Debug.Log("GameManager::FriendsAvatarDownloaded");
        if (faceAtlas != null) {
            faceAtlas.RebuildAtlas();
            StartCoroutine(faceAtlas.LoadAtlas(FriendsAtlasLoaded));
        }
    }

    /// <summary>
    /// Clears the map and places one face per entry flagged isLastLevel, at that entry's stored
    /// level.
    /// </summary>
    private void FriendsAtlasLoaded() {
        UnityEngine.Debug.Log("GameManager::FriendsAtlasLoaded");
        if (MapManager.Instance != null) {
            MapManager.Instance.ClearAllFacesOnMap();
            if (m_friendsPlaying != null) {
                for (int i = 0; i < PlayerProfile.MAX_LEVEL; i++) {
                    if (m_friendsPlaying[i] != null) {
                        foreach (FriendPlayerData friend in m_friendsPlaying[i]) {
                            if (friend != null && friend.isLastLevel) {
                                UnityEngine.Debug.Log("Add friend " + friend.id + " at level #" + friend.level);
                                AddFaceToMap(friend.level, friend.id);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses m_requestData when no data is passed.
    /// </summary>
    public void SendRequest(SocialType type, SocialPublishData data = null) {
        if (SocialManager.Instance != null) {
            SocialManager.Instance.SendRequest(type, (data == null ? m_requestData : data), SendRequestSuccess, SendRequestFail);
        }
    }

    private void SendRequestSuccess(bool cancelled, List<string> GetFriendsRequestFail)
	{
    }

    private void SendRequestFail(string error) {
        UnityEngine.Debug.Log("GameManager::SendRequestFail error :\n" + error);

    }

    /// <summary>
    /// Uses m_publishData when no data is passed.
    /// </summary>
    public void PublishOnWall(SocialType type, SocialPublishData data = null) {
        if (SocialManager.Instance != null) {
            SocialManager.Instance.PublishOnWall(type, (data == null ? m_publishData : data), PublishOnWallSuccess, PublishOnWallFail);
        }
    }

    private void PublishOnWallSuccess(bool cancelled) {
    }

    private void PublishOnWallFail(string error) {
        UnityEngine.Debug.Log("GameManager::PublishOnWallFail error :\n" + error);
    }
    #endregion Social

    #region help requests

    /// <summary>
    /// When connected, opens the request dialog, and SendHelpRequests receives the chosen IDs. When
    /// not connected, it runs only the normal connect flow, and the dialog is not reopened after
    /// login.
    /// </summary>
    public void ShowHelpRequest(SocialType type = SocialType.FACEBOOK) {
        
        if (IsConnected()) {
            SocialPublishData data = new SocialPublishData(m_clueRequestData.m_link, string.Empty, string.Empty, Localization.Get("clue_request_text"), string.Empty, string.Empty);
            SocialManager.Instance.SendRequest(type, data, SendHelpRequests, SendHelpRequestFail);
        }
        else
        {
            SocialManager.Instance.Connect(type, ShowHelpRequestConnectSuccess ,SocialConnectFail);
        }

    }
    private void ShowHelpRequestConnectSuccess(SocialType type)
    {
        SocialConnectSuccess(type);
    }

    private void ShowHelpRequestAfterLogin(SocialType type) {
    }

    private void SendHelpRequestFail(string error) {
        UnityEngine.Debug.Log("GameManager::SendHelpRequestFail error :\n" + error);
        ShowAlertView(Localization.Get("facebook_request_failed_title"), Localization.Get("facebook_request_failed_message"), null);
    }

    /// <summary>
    /// Ignored when the dialog was cancelled or nobody was chosen. The player's current progress
    /// goes to the server as the level text.
    /// </summary>
    public void SendHelpRequests(bool cancelled, List<string> IDs) {
        if (SocialManager.Instance == null || cancelled || IDs == null || IDs.Count == 0) {
            return;
        }
        string playerId = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        UnityEngine.Debug.Log("SendHelpRequests playerID:" + playerId + " #friends:" + IDs.Count);
        StartCoroutine(ServerNamespace.Server.Connection.SendHelpRequest(playerId, IDs.ToArray(), PlayerProfile.progress.ToString(), SendHelpRequestSuccess, GetConnectionInfo));
    }

    private void SendHelpRequestSuccess(ushort numOfFriends) {
        UnityEngine.Debug.Log("SendHelpRequestSuccess #friends:" + numOfFriends);
        ShowAlertView(string.Empty, Localization.Get("send_help_request_success"), null);
    }

    /// <summary>
    /// Does nothing without a user ID. The server reply goes to GetHelpRequestsSuccess.
    /// </summary>
    public void GetHelpRequests() {
        if (SocialManager.Instance == null) {
            return;
        }
        string playerId = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        UnityEngine.Debug.Log("GetHelpRequests for " + playerId);
        if (playerId == null || playerId == string.Empty) {
            UnityEngine.Debug.Log("GetHelpRequests playerID error");
            return;
        }
        StartCoroutine(ServerNamespace.Server.Connection.GetHelpRequests(playerId, GetHelpRequestsSuccess, GetConnectionInfo));
    }

    /// <summary>
    /// Removes senders who are not known friends, including any whose lookup throws, and keeps the
    /// dictionary the server returned as m_lastRequests. IDs are collected first and removed
    /// afterwards because a dictionary cannot be changed while it is being enumerated.
    /// </summary>
    public void GetHelpRequestsSuccess(Dictionary<string, string> requests) {
        string logResults = string.Empty;
        UnityEngine.Debug.Log("GetHelpRequestsSuccess before debug");
        foreach(KeyValuePair<string, string> each in requests) {
            logResults += each.Key + " => " + each.Value + "\n";
        }
        UnityEngine.Debug.Log("GetHelpRequestsSuccess :\n" + logResults);
        List<string> invalidRequests = new List<string>();
        invalidRequests.Clear();
        foreach (KeyValuePair<string, string> each in requests) {
            try {
                SocialUserData friend = SocialManager.Instance.GetFriendWithID(SocialType.FACEBOOK, each.Key);
                if (friend == null) {
                    invalidRequests.Add(each.Key);
                }
            } catch (Exception) {
                invalidRequests.Add(each.Key);
            }
        }
        foreach (string friendId in invalidRequests) {
            UnityEngine.Debug.Log("GameManager::GetHelpRequestsSuccess invalidRequest ID " + friendId);
            requests.Remove(friendId);
        }
        m_lastRequests = requests;
    }

    public bool HasFriendsRequests() {
        if (m_lastRequests == null || m_lastRequests.Count == 0) return false;
        return true;
    }

    /// <summary>
    /// Fills up to three friend/text pairs in dictionary enumeration order. index counts every
    /// entry, so an entry from an unknown friend leaves its slot as passed in. For example, if the
    /// second entry is unknown, slot 2 is unchanged and the third entry fills slot 3. Entries after
    /// the third are ignored.
    /// </summary>
    public void GetHelpRequestsData(ref SocialUserData friendData1, ref string requestText1, ref SocialUserData friendData2, ref string requestText2, ref SocialUserData friendData3, ref string requestText3) {
        if (m_lastRequests == null || m_lastRequests.Count == 0) {
            return;
        }
        if (SocialManager.Instance == null) {
            return;
        }
        Dictionary<string, SocialUserData> friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
        if (friends == null) {
            return;
        }
        UnityEngine.Debug.Log("START GetHelpRequestsData");
        int index = 0;
        foreach (KeyValuePair<string, string> each in m_lastRequests) {
            if (friends.ContainsKey(each.Key)) {
                switch (index) {
                    case 0:
                        friendData1 = friends[each.Key];
                        requestText1 = each.Value;
                        UnityEngine.Debug.Log("friend 0 id:" + friendData1.Id + " text:" + requestText1);
                        break;
                    case 1:
                        friendData2 = friends[each.Key];
                        requestText2 = each.Value;
                        UnityEngine.Debug.Log("friend 1 id:" + friendData2.Id + " text:" + requestText2);
                        break;
                    case 2:
                        friendData3 = friends[each.Key];
                        requestText3 = each.Value;
                        UnityEngine.Debug.Log("friend 2 id:" + friendData3.Id + " text:" + requestText3);
                        break;
                }
            }
            index++;
        }
        UnityEngine.Debug.Log("END GetHelpRequestsData");
    }

    /// <summary>
    /// Sends every pending request as answered and then clears the local list. The copy gives the
    /// coroutine its own dictionary, because m_lastRequests is cleared right after the coroutine
    /// starts.
    /// </summary>
    public void ValidateHelpRequests() {
        UnityEngine.Debug.Log("ValidateHelpRequests?");
        if (SocialManager.Instance == null) {
            return;
        }
        if (m_lastRequests == null || m_lastRequests.Count == 0) {
            return;
        }
        string playerId = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        UnityEngine.Debug.Log("SendHelpValidation " + playerId);
        if (playerId == null || playerId == string.Empty) {
            UnityEngine.Debug.Log("SendHelpValidation playerID error");
            return;
        }
        Dictionary<string, string> requests = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> each in m_lastRequests) {
            requests.Add(each.Key, each.Value);
        }
        StartCoroutine(ServerNamespace.Server.Connection.SendHelp(playerId, requests, ValidateHelpRequestsSuccess, GetConnectionInfo));
        m_lastRequests.Clear();
    }

    private void ValidateHelpRequestsSuccess(ushort numOfFriends) {
        UnityEngine.Debug.Log("ValidateHelpRequestsSuccess #friends: " + numOfFriends);
    }

    /// <summary>
    /// Does nothing without a user ID. The server reply goes to GetValidatedHelpSuccess.
    /// </summary>
    public void GetValidatedHelpRequests() {
        if (SocialManager.Instance == null) {
            return;
        }
        string playerId = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        UnityEngine.Debug.Log("GetValidatedHelpRequests " + playerId);
        if (playerId == null || playerId == string.Empty) {
            UnityEngine.Debug.Log("GetValidatedHelpRequests playerID error");
            return;
        }
        StartCoroutine(ServerNamespace.Server.Connection.GetHelp(playerId, GetValidatedHelpSuccess, GetConnectionInfo));
    }

    /// <summary>
    /// Keeps only entries whose value parses to the current progress. For example, with progress
    /// 12, {a:"12", b:"11", c:"x"} keeps only a. The filtered dictionary becomes
    /// m_lastValidatedRequests.
    /// </summary>
    public void GetValidatedHelpSuccess(Dictionary<string, string> helpRequests) {
        if (helpRequests == null) {
            return;
        }
        List<string> invalidRequests = new List<string>();
        invalidRequests.Clear();
        foreach (KeyValuePair<string, string> each in helpRequests) {
            try {
                int level = Convert.ToInt32(each.Value);
                if (level != PlayerProfile.progress) {
                    invalidRequests.Add(each.Key);
                }
            } catch (Exception) {
                invalidRequests.Add(each.Key);
            }
        }
        foreach (string friendId in invalidRequests) {
            helpRequests.Remove(friendId);
        }
        UnityEngine.Debug.Log("GetValidatedHelpSuccess " + helpRequests.Count);
        m_lastValidatedRequests = helpRequests;
    }

    public bool HasValidatedRequests() {
        if (m_lastValidatedRequests == null || m_lastValidatedRequests.Count == 0) return false;
        return true;
    }

    /// <summary>
    /// Counts entries whose level equals blockerLevel and writes their IDs into ids up to its
    /// length, but counts all matches. For example, ids of length 3 with 5 matches fills 3 slots
    /// and returns 5.
    /// </summary>
    public int CountValidatedRequests(ref string[] ids) {
        int total = 0;
        foreach (KeyValuePair<string, string> each in m_lastValidatedRequests) {
            Int32 level = Int32.Parse(each.Value);
            if (level == PlayerProfile.blockerLevel) {
                if (total < ids.Length) {
                    ids[total] = each.Key;
                }
                total++;
            }

        }
        return total;
    }

    /// <summary>
    /// The local results are cleared before the server delete is sent, so HasValidatedRequests
    /// returns false at once, whatever the server answers.
    /// </summary>
    public void DeleteValidatedHelpRequests() {
        if (SocialManager.Instance == null) {
            return;
        }
        string playerId = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        UnityEngine.Debug.Log("DeleteValidatedHelpRequests " + playerId);
        // Clear local results before deleting on server
        m_lastValidatedRequests.Clear();
        StartCoroutine(ServerNamespace.Server.Connection.DeleteHelp(playerId, DeleteValidatedHelpSuccess, GetConnectionInfo));
    }

    private void DeleteValidatedHelpSuccess(bool success) {
        UnityEngine.Debug.Log("DeleteValidatedHelpSuccess success ? " + success);

    }

    public void DeletePendingRequests() {
        if (SocialManager.Instance == null) {
            return;
        }
        string playerId = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
        UnityEngine.Debug.Log("DeletePendingRequests " + playerId);
    }

    private void DeletePendingRequestsSuccess(bool success) {
        UnityEngine.Debug.Log("DeletePendingRequestsSuccess success ? " + success);
    }


    #endregion help requests

    #region FX

    /// <summary>
    /// Each of the Play...FX wrappers below calls this with a fixed clip name and no delay. If no
    /// FXSoundManager exists, the call only logs.
    /// </summary>
    public void PlayFXSound(string name, float delay = 0.0f) {
        if (FXSoundManager.Instance != null) {
            FXSoundManager.Instance.PlaySound(name, delay);
        } else {
            UnityEngine.Debug.Log("FXSoundManager.Instance null");
        }
    }

    public void PlaySwapFX() {
        PlayFXSound("pu_swap");
    }

    public void PlayMatch3FX() {
        PlayFXSound("pu_match3");
    }

    public void PlaySwapBigFX() {
        PlayFXSound("pu_swap_big");
    }

    public void PlayMatch4FX() {
        PlayFXSound("pu_match4");
    }

    public void PlayMatchTLFX() {
        PlayFXSound("pu_matchTL");
    }

    public void PlayMatch5FX() {
        PlayFXSound("pu_match5");
    }

    public void PlayCollectionFX() {
        PlayFXSound("pu_collection");
    }

    public void PlayIllegalMoveFX() {
        PlayFXSound("pu_illegal_move");
    }

    public void PlayPoppingFX() {
        PlayFXSound("pu_popping");
    }

    public void PlayPopping2ndFX() {
        PlayFXSound("pu_popping_2nd");
    }

    public void PlayRainbowFireFX() {
        PlayFXSound("pu_rainbow_fire");
    }

    public void PlayRainbowHitFX() {
        PlayFXSound("pu_rainbow_hit");
    }

    public void PlayStripePoppingFX() {
        PlayFXSound("pu_stripe_popping");
    }

    public void PlayStripeStripeFX() {
        PlayFXSound("pu_stripe_stripe");
    }

    public void PlayStripedFX() {
        PlayFXSound("pu_striped");
    }

    public void PlayIceCubeFX() {
        PlayFXSound("pu_ice_cube");
    }

    public void PlayCookieDoughFX() {
        PlayFXSound("pu_cookie");
    }

    public void PlaySugarDropFX() {
        PlayFXSound("pu_sugar_drop");
    }

    public void PlayWordArtFX() {
        PlayFXSound("pu_word_art");
    }

    public void PlayAddStripeFX() {
        PlayFXSound("pu_add_stripe");
    }

    public void PlayAddPoppingFX() {
        PlayFXSound("pu_add_popping");
    }

    public void PlayAddRainbowFX() {
        PlayFXSound("pu_add_rainbow");
    }

    public void PlayIngredientDropFX() {
        PlayFXSound("pu_ingredient_drop");
    }

    public void PlayOpenPresentFX() {
        PlayFXSound("pu_open_present");
    }

    public void PlayFortuneCookieFX() {
        PlayFXSound("pu_fortune_cookie");
    }

    public void PlayFortuneMessageFX() {
        PlayFXSound("pu_fortune_message");
    }

    public void PlaySnoopyFallFX() {
        PlayFXSound("pu_snoopy_fall");
    }

    public void PlayCountdownFX(){
        PlayFXSound("pu_countdown");
    }

    public void PlayEndWoodstocksFX() {
        PlayFXSound("pu_end_woodstocks");
    }

    public void PlayCandyRemovedEndFX() {
        PlayFXSound("pu_candy_removed_end");
    }

    public void PlayCandyRemovedBoosterFX() {
        PlayFXSound("pu_candy_removed_booster");
    }

    public void PlayPieceWobbleFX() {
        PlayFXSound("pu_piece_wobble");
    }

    public void PlayButtonReleaseFX() {
        PlayFXSound("ui_button_release");
    }

    public void PlaySnowflakeFX() {
        PlayFXSound("pu_snowflake");
    }

    public void PlayChiliFX() {
        PlayFXSound("pu_chili");
    }

    public void PlayChocoLayourFX() {
        PlayFXSound("pu_choco_layour");
    }

    public void PlayEggFallFX() {
        PlayFXSound("pu_egg_fall");
    }

    /// <summary>
    /// Store items not listed here play no sound.
    /// </summary>
    public void PlayBoosterFX(InGameButtons.StoreItem item) {
        switch (item) {
            case InGameButtons.StoreItem.LucyPounder:
                PlayFXSound("pu_b_lucy_pounder");
                break;
            case InGameButtons.StoreItem.LinusBlanket:
                PlayFXSound("pu_b_snoopy_snatch");
                break;
            case InGameButtons.StoreItem.CBFastBall:
                PlayFXSound("pu_b_fastball");
                break;
        }
    }

    /// <summary>
    /// Any costume number other than 0, 1 or 2 plays nothing.
    /// </summary>
    public void PlayCostumeFX(int costume) {
        // 0-Super 1-Skate 2-JoeII
        switch (costume) {
            case 0:
                PlayFXSound("pu_cost_super");
                break;
            case 1:
                PlayFXSound("pu_cost_skate");
                break;
            case 2:
                PlayFXSound("pu_cost_joe_cool");
                break;
        }
    }

    /// <summary>
    /// Each candy color maps to its own clip. Other candy types play nothing.
    /// </summary>
    public void PlayRSFX(Match3.CandyType candy) {
        switch (candy) {
            case Match3.CandyType.Red:
                // Doghouse
                PlayFXSound("pu_rs_doghouse");
                break;
            case Match3.CandyType.Yellow:
                // Woodstock
                PlayFXSound("pu_rs_woodstock");
                break;
            case Match3.CandyType.Green:
                // Football
                PlayFXSound("pu_rs_football");
                break;
            case Match3.CandyType.Blue:
                // Kite
                PlayFXSound("pu_rs_kite");
                break;
            case Match3.CandyType.Orange:
                // Mitt
                PlayFXSound("pu_rs_mitt");
                break;
            case Match3.CandyType.Purple:
                // Piano
                PlayFXSound("pu_rs_piano");
                break;
        }
    }

    /// <summary>
    /// Same as PlayFXSound, but through the UI sound manager.
    /// </summary>
    public void PlayUISound(string name, float delay = 0.0f) {
        if (UISoundManager.Instance != null) {
            UISoundManager.Instance.PlaySound(name, delay);
        } else {
            UnityEngine.Debug.Log("UISoundManager.Instance null");
        }
    }

    /// <summary>
    /// Only stars 1 to 3 play, as clips "ui_star_1" to "ui_star_3", through the FX manager. Any
    /// other value returns silently.
    /// </summary>
    public void PlayStarFX(int star, float delay = 0.0f) {
        if (star <= 0 || star > 3) return;
        PlayFXSound("ui_star_" + star, delay);
    }

    /// <summary>
    /// Plays the same clip name as PlayCollectionFX, but through the UI manager.
    /// </summary>
    public void PlayCollectionUI() {
        PlayUISound("pu_collection");
    }

    /// <summary>
    /// File name under persistentDataPath/Social. An empty name turns off both saving and loading.
    /// </summary>
    public string m_friendsResultsXML = "friendsResults.xml";

    /// <summary>
    /// Writes one Friend element per friend, with the id and a data string listing that friend's
    /// levels in level order. For example, a friend on levels 0 and 1 gets
    /// "[{level:0,score:500,stars:2};{level:1,score:300,stars:1}]". The file is overwritten each
    /// time.
    /// </summary>
    private void SaveFriendsResultsOnDevice() {
        if (m_friendsResultsXML == string.Empty) {
            return;
        }
        if (SocialManager.Instance == null) {
            return;
        }
		
        if (!Directory.Exists(Application.persistentDataPath + "/Social/")) {
            Directory.CreateDirectory(Application.persistentDataPath + "/Social/");
        }
		
        UnityEngine.Debug.Log("SaveFriendsResultsOnDevice in " + Application.persistentDataPath + "/Social/" + m_friendsResultsXML);
		
        Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
        int friendsPlaying = 0;
        // With no social friends, nothing is written and any existing file stays as it is.
        if (Friends.Count == 0) {
            UnityEngine.Debug.Log("No friend playing...");
            return;
        }
        Dictionary<string, string> friendResults = new Dictionary<string, string>();
        // Walking slots in index order puts each friend's entries in ascending level order inside
        // the data string.
        for (int i = 0; i < m_friendsPlaying.Length; i++) {
            if (m_friendsPlaying[i] != null && m_friendsPlaying[i].Count > 0) {
                foreach (FriendPlayerData data in m_friendsPlaying[i]) {
                    if (!friendResults.ContainsKey(data.id)) {
                        friendResults.Add(data.id,"[");
                    }
                    else {
                        friendResults[data.id] += ";";
                    }
                    friendResults[data.id] += "{level:" + i + ",score:" + data.score + ",stars:" + data.stars + "}";
                }
            }
        }
        // The closing ']' is added only for IDs still present in the current social friend list.
        foreach (KeyValuePair<string, SocialUserData> result in Friends) {
            if (friendResults.ContainsKey(result.Key)) {
                friendResults[result.Key] += "]";
                }
        }
		
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.NewLineOnAttributes = true;
        settings.CloseOutput = true;
        using (XmlWriter writer = XmlWriter.Create(Application.persistentDataPath + "/Social/" + m_friendsResultsXML, settings)){
            writer.WriteStartDocument();
            writer.WriteStartElement("FriendsResults");
            if (friendResults.Count > 0) {
                foreach (KeyValuePair<string, string> result in friendResults) {
                    writer.WriteStartElement("Friend");
                    writer.WriteElementString("id", result.Key);
                    writer.WriteElementString("data", result.Value);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }
        UnityEngine.Debug.Log("END SaveFriendsResultsOnDevice");
    }

    /// <summary>
    /// Returns true only when at least one friend with both id and data was read, and then passes
    /// the results to GetFriendsSuccess. A missing file, an XML error, or a repeated id
    /// (Dictionary.Add throws) returns false.
    /// </summary>
    private bool LoadFriendsResultsOnDevice() {
        if (m_friendsResultsXML == string.Empty) {
            return false;
        }

        if (!Directory.Exists(Application.persistentDataPath + "/Social/")) {
            return false;
        }

        if (!File.Exists(Application.persistentDataPath + "/Social/" + m_friendsResultsXML)) {
            return false;
        }

        UnityEngine.Debug.Log("LoadFriendsResultsOnDevice from " + Application.persistentDataPath + "/Social/" + m_friendsResultsXML);
		
        Dictionary<string, string> friendResults = new Dictionary<string, string>();
        XmlReader reader = null;
        try {
            reader = XmlReader.Create(Application.persistentDataPath + "/Social/" + m_friendsResultsXML);
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            // Reads each child of the root element, taking the trimmed text of its id and data
            // children. An entry missing either one is skipped.
            XmlNodeList nodeList = doc.SelectNodes("/FriendsResults/*");
            foreach (XmlNode node in nodeList) {
                XmlNodeList child = node.ChildNodes;
                string playerId = string.Empty;
                string score = string.Empty;
                foreach (XmlNode c in child) {
                    if (c.Name == "id") {
                        playerId = c.InnerText.Trim();
                    }
                    if (c.Name == "data") {
                        score = c.InnerText.Trim();
                    }
                }
                if (playerId != string.Empty && score != string.Empty) {
                    friendResults.Add(playerId, score);
                }
            }
            reader.Close();
        } catch (Exception) {
            if (reader != null) {
                reader.Close();
            }
            return false;
        }
        if (friendResults == null || friendResults.Count == 0) return false;
        GetFriendsSuccess(friendResults);
        return true;
    }

    /// <summary>
    /// True when some friend's furthest level is this level.
    /// </summary>
    public bool IsFriendLevelMaxAt(int level) {
        if (m_friendsPlaying != null && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) {
            foreach (FriendPlayerData data in m_friendsPlaying[level]) {
                if (data.isLastLevel) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// No break in the loop, so picture ends up as the avatar of the last friend whose furthest
    /// level is this one. With no such friend, it is left as passed in.
    /// </summary>
    public void GetFriendWithLevelMaxAt(int level, ref Texture2D picture) {
        if (SocialManager.Instance == null) {
            return;
        }
        if (m_friendsPlaying != null && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) {
            foreach (FriendPlayerData data in m_friendsPlaying[level]) {
                if (data.isLastLevel) {
                    Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
                    if (Friends != null && Friends.ContainsKey(data.id) && Friends[data.id].Picture != null) {
                        picture = Friends[data.id].Picture;
                    } else {
                        picture = m_defaultFacebookAvatar;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first matching ID, or empty when there is none or level is past the end of the
    /// array.
    /// </summary>
    public string GetFriendIDWithLevelMaxAt(int level) {
        if (SocialManager.Instance == null) {
            return string.Empty;
        }
        if (m_friendsPlaying != null && m_friendsPlaying.Length > level && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) {
            foreach (FriendPlayerData data in m_friendsPlaying[level]) {
                if (data.isLastLevel) {
                    return data.id;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Counts matches in a first pass so the array can be sized exactly, then fills it in a second
    /// pass. Returns null when nothing matches.
    /// </summary>
    public string[] GetFriendIDsWithLevelMaxAt(int level) {
        string[] ids = null;
        if (SocialManager.Instance == null) {
            return ids;
        }
        if (m_friendsPlaying != null && m_friendsPlaying.Length > level && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) {
            int totalIDs = 0;
            foreach (FriendPlayerData data in m_friendsPlaying[level]) {
                if (data.isLastLevel) {
                    totalIDs++;
                }
            }
            if (totalIDs > 0) {
                ids = new string[totalIDs];
                totalIDs = 0;
                foreach (FriendPlayerData data in m_friendsPlaying[level]) {
                    if (data.isLastLevel) {
                        ids[totalIDs] = data.id;
                        totalIDs++;
                    }
                }	

            }
        }
		
        return ids;
    }

    /// <summary>
    /// True when the level has any friend entry at all.
    /// </summary>
    public bool HasFriendPlayedLevel(int level) {
        bool hasFriendPlayedThisLevel = false;
        if (m_friendsPlaying != null && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) 
        {
            hasFriendPlayedThisLevel = true;
        }
        return hasFriendPlayedThisLevel;
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller affect m_friendsPlaying.
    /// </summary>
    public List<FriendPlayerData> GetFriendsResultsAtLevel(int level) {
        if (m_friendsPlaying == null) {
            return null;
        }
        if (m_friendsPlaying[level] == null) {
            return null;
        }
        return m_friendsPlaying[level];
    }

    /// <summary>
    /// Fills three leaderboard rows from the friends list, which is sorted with the highest score
    /// first. The current player's row replaces the friend row at the player's index. Unused rows
    /// keep rank and score -1 and an empty name.
    /// </summary>
    public void GetHighscoreData(int level, int page, ref Texture2D firstPlayerAvatar, ref Texture2D secondPlayerAvatar, ref Texture2D thirdPlayerAvatar, ref int[] ranks, ref int[] scores, ref string[] names) {
        UnityEngine.Debug.Log("GetHighscoreData level:" + level + " page:" + page + "nb friends:" + (m_friendsPlaying != null && m_friendsPlaying[level] != null ? m_friendsPlaying[level].Count.ToString() : "none"));
        if (SocialManager.Instance == null) {
            return;
        }
        // The player's score is read for LevelStateMachine.levelIndex - 1, not for the level
        // argument.
        int playerScore = PlayerProfile.GetScore(LevelStateMachine.levelIndex - 1);
        int playerPosition = 0;

        if (ranks == null) ranks = new int[3];
        if (scores == null) scores = new int[3];
        if (names == null) names = new string[3];

        firstPlayerAvatar = secondPlayerAvatar = thirdPlayerAvatar = null;
        for (int i = 0; i < 3; i++) {
            ranks[i] = -1;
            scores[i] = -1;
            names[i] = string.Empty;
        }
        if (m_friendsPlaying != null && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) {
            // playerPosition becomes the first index whose score is at or below the player's, so
            // ties rank the player above the friend. For example, with [900, 500, 200] and a
            // player score of 500, the position is 1.
            for (playerPosition = 0; m_friendsPlaying[level].Count > playerPosition; playerPosition++) {
                if (m_friendsPlaying[level][playerPosition] == null || m_friendsPlaying[level][playerPosition].score <= playerScore) {
                    break;
                }
            }
        }
		
        // playerPosition is the position of the player in friends score list
		
        SocialUserData data = SocialManager.Instance.GetUserData(SocialType.FACEBOOK);
        Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);

        int begin = 0;
        // Page 0 starts at row 0. Page 1 shows rows 3 to 5 when the player is in the top six and
        // there are at least three friends; otherwise it centers the window on the player, or ends
        // it on the player when the player is last. For example, 10 friends with the player at 7
        // gives begin 6.
        if (page == 1) {
            if (playerPosition < 6 && m_friendsPlaying[level].Count >= 3) {
                begin = 3;
            } else if (playerPosition == m_friendsPlaying[level].Count) {
                begin = playerPosition-2;
            }
            else {
                begin = playerPosition-1;
            }
        }
        if (begin < 0) {
            begin = 0;
        }
		
        string logResults = string.Empty;
        for (int i = begin; i < (begin + 3); i++) {
            // The player's row uses their own picture, the rank i + 1, and a fixed placeholder
            // name.
            if (i == playerPosition) {
                switch (i-begin) {
                    case 0:
                        firstPlayerAvatar = (data.Picture != null ? data.Picture : m_defaultFacebookAvatar);
                        break;
                    case 1:
                        secondPlayerAvatar = (data.Picture != null ? data.Picture : m_defaultFacebookAvatar);
                        break;
                    case 2:
                        thirdPlayerAvatar = (data.Picture != null ? data.Picture : m_defaultFacebookAvatar);
                        break;
                }
                ranks[i-begin] = (i + 1);
                scores[i-begin] = playerScore;
                names[i-begin] = "currentplayer...";
                logResults += "Player rank:" + i + " score:" + playerScore;
            } else if (m_friendsPlaying != null && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > i) {
                switch (i-begin) {
                    case 0:
                        if (Friends != null && Friends.ContainsKey(m_friendsPlaying[level][i].id) && Friends[m_friendsPlaying[level][i].id].Picture != null) {
                            firstPlayerAvatar = Friends[m_friendsPlaying[level][i].id].Picture;
						
                        } else {
                            firstPlayerAvatar = m_defaultFacebookAvatar;
                        }
                        break;
                    case 1:
                        if (Friends != null && Friends.ContainsKey(m_friendsPlaying[level][i].id) && Friends[m_friendsPlaying[level][i].id].Picture != null) {
                            secondPlayerAvatar = Friends[m_friendsPlaying[level][i].id].Picture;
						
                        } else {
                            secondPlayerAvatar = m_defaultFacebookAvatar;
                        }
                        break;
                    case 2:
                        if (Friends != null && Friends.ContainsKey(m_friendsPlaying[level][i].id) && Friends[m_friendsPlaying[level][i].id].Picture != null) {
                            thirdPlayerAvatar = Friends[m_friendsPlaying[level][i].id].Picture;
						
                        } else {
                            thirdPlayerAvatar = m_defaultFacebookAvatar;
                        }
                        break;
                }
                ranks[i-begin] = (i + 1);
                scores[i-begin] = m_friendsPlaying[level][i].score;
                names[i-begin] = m_friendsPlaying[level][i].name;
                logResults += m_friendsPlaying[level][i].name + " rank:" + i + " score:" + m_friendsPlaying[level][i].score;
            }
        }
    }

    /// <summary>
    /// Builds one list of the player, the friends and, if enabled, fixed placeholder scores. It
    /// sorts the list by score, places the player, assigns names and IDs by matching scores, and
    /// returns a three-row page plus the total length.
    /// </summary>
    public void GetHighscoreData2(int level, int page, ref string id1, ref string id2, ref string id3, ref int[] ranks, ref int[] scores, ref string[] names, ref int listLength) {
        UnityEngine.Debug.Log("GetHighscoreData level:" + level + " page:" + page + "nb friends:" + (m_friendsPlaying != null && m_friendsPlaying[level] != null ? m_friendsPlaying[level].Count.ToString() : "none"));
        if (SocialManager.Instance == null) {
            return;
        }
        int playerScore = PlayerProfile.GetScore(LevelStateMachine.levelIndex - 1);
        int playerPosition = 0;

        if (ranks == null) ranks = new int[3];
        if (scores == null) scores = new int[3];
        if (names == null) names = new string[3];
        // A single space is the ID for rows the page does not fill.
        id1 = " ";
        id2 = " ";
        id3 = " ";
        for (int i = 0; i < 3; i++) {
            ranks[i] = -1;
            scores[i] = -1;
            names[i] = string.Empty;
        }
        if (m_friendsPlaying != null && m_friendsPlaying[level] != null && m_friendsPlaying[level].Count > 0) {
            for (playerPosition = 0; m_friendsPlaying[level].Count > playerPosition; playerPosition++) {
                if (m_friendsPlaying[level][playerPosition] == null || m_friendsPlaying[level][playerPosition].score <= playerScore) {
                    break;
                }
            }
        }
		
        // playerPosition is the position of the player in friends score list
		
        SocialUserData data = SocialManager.Instance.GetUserData(SocialType.FACEBOOK);
        Dictionary<string, SocialUserData> Friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);

        int begin = 0;
        if (page == 1) {
            if (playerPosition < 6 && m_friendsPlaying[level].Count >= 3) {
                begin = 3;
            } else if (playerPosition == m_friendsPlaying[level].Count) {
                begin = playerPosition-2;
            }
            else {
                begin = playerPosition-1;
            }
        }
        if (begin < 0) {
            begin = 0;
        }
		
      


        // Build scores table array
        ArrayList scoresArr = new ArrayList();
        ArrayList namesArr = new ArrayList();
        ArrayList idsArr = new ArrayList();

        // Every name and ID is still empty when the scores are sorted, so sorting only the score
        // list keeps the three lists aligned. Names and IDs are matched to scores after the sort.
        scoresArr.Add(playerScore);
        namesArr.Add(string.Empty);
        idsArr.Add(string.Empty);
        
        for (int i = 0; i < m_friendsPlaying[level].Count; i++) {
            scoresArr.Add(m_friendsPlaying[level][i].score);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
        }


        // adding test frind scores
        bool useFakeFriends = PlayerProfile.useFakeFriends;

        // Adds eleven fixed scores with empty names, which the block after the friend matching
        // labels.
        if (useFakeFriends) {
            scoresArr.Add(7000);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(1000);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(600);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(250);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(100);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(2000);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(40);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(30);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(20);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(10);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
            scoresArr.Add(0);
            namesArr.Add(string.Empty);
            idsArr.Add(string.Empty);
        }


        // Getting player position and sorting
        int playerPositionID = -1;
        // An ascending sort then a reverse gives descending order. For example, [300, 900, 500]
        // becomes [900, 500, 300].
        scoresArr.Sort();
        scoresArr.Reverse();

        // The player is placed by score if the level was passed earlier, if it is the current
        // blocker or last level with blockerProgress above -1, or if the score is positive.
        // Otherwise the player goes in the last slot. The first equal score is taken, so for [900,
        // 500, 500, 200] and a player score of 500 the player lands at index 1.
        if ((level + 1 < PlayerProfile.progress) || 
        ((level + 1 == PlayerProfile.progress) && ((PlayerProfile.progress == PlayerProfile.blockerLevel || PlayerProfile.progress == PlayerProfile.MAX_LEVEL) && PlayerProfile.blockerProgress > -1)) ||
           (playerScore > 0) ) {

            for (int i = 0; i < scoresArr.Count; i++) {
                if((int)scoresArr[i] == playerScore){
                    playerPositionID = i;
                    ((ArrayList)namesArr)[i] = Localization.Get("you");
                    ((ArrayList)idsArr)[i] = "-";
                    break;
                }
            }
        } else {
            UnityEngine.Debug.Log("Putting player at the end!");
            playerPositionID = scoresArr.Count-1;
            ((ArrayList)namesArr)[playerPositionID] = Localization.Get("you");
            ((ArrayList)idsArr)[playerPositionID] = "-";
        }

        // Each friend takes the first unnamed slot with an equal score, so friends with tied
        // scores fill the slots in list order.
        for (int i = 0; i < m_friendsPlaying[level].Count; i++) {

            for (int j = 0; j < scoresArr.Count; j++) {
                if (((string)namesArr[j]) == string.Empty && (int)scoresArr[j] == m_friendsPlaying[level][i].score) {
                    namesArr[j] = m_friendsPlaying[level][i].name;
                    idsArr[j] = m_friendsPlaying[level][i].id;
                    break;
                }
            }
        }

        int fakesNameIndex = 0;
        // Slots still without an ID get "-1". The first one gets the long name and the rest get
        // "Fake".
        if (useFakeFriends) {
            for (int j = 0; j < scoresArr.Count; j++) {
                if (((string)idsArr[j]) == string.Empty) {
                    idsArr[j] = "-1";
                    if(fakesNameIndex == 0){
                        namesArr[j] = "MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMM";
                    } else {
                        namesArr[j] = "Fake";
                    }

                    fakesNameIndex++;
                }
            }
        }
        // Names longer than 8 characters are cut to 8, so the long placeholder becomes "MMMMMMMM".
        for (int i = 0; i < namesArr.Count; i++) {
            string name = (string)namesArr[i];
            if (name.Length > 8) {
                namesArr[i] = name.Substring(0, 8);
            }
        }


        // finally prepare score data infos (names and id matching scores)
        listLength = scoresArr.Count;

        int[] listInts = new int[]{0,1,2};

        // Page 0 shows indices 0 to 2. Page 1 shows 3 to 5, unless the player is at index 5 or
        // later: then the window centers on the player, or ends on the player if last. For
        // example, 12 entries with the player at 11 gives 9, 10, 11, and the player at 7 gives 6,
        // 7, 8.
        if (page == 0) {
            listInts = new int[]{0,1,2};
        }
        else {
            listInts = new int[]{3,4,5};
            if (playerPositionID >= 5) {
                if (playerPositionID == scoresArr.Count - 1) {
                    listInts = new int[]{playerPositionID-2,playerPositionID-1,playerPositionID};
                }
                else {
                    listInts = new int[]{playerPositionID-1,playerPositionID,playerPositionID+1};
                }
            }
        }
        for (int i = 0; i < 3; i++) {
            // Indices past the list end keep their default values. ranks are 1-based.
            if (listInts[i] < scoresArr.Count) {
                scores[i] = (int)scoresArr[(listInts[i])];
                names[i] = (string)namesArr[(listInts[i])];
                switch(i){
                    case 0: id1 = (string)idsArr[(listInts[i])]; break;
                    case 1: id2 = (string)idsArr[(listInts[i])]; break;
                    case 2: id3 = (string)idsArr[(listInts[i])]; break;
                }

                ranks[i] = (listInts[i] + 1);
            }
        }

    }

    #endregion FRIENDS

    #region IAP
    public void CheckRegisteredItems(bool force = false) {
        if (IAPManager.Instance != null) {
            IAPManager.Instance.CheckRegisteredItems(force);
        }
    }

    /// <summary>
    /// Returns the text "No IAPManager" as the price when no IAP manager exists.
    /// </summary>
    public string GetBundlePrice(string bundleName) {
        if (IAPManager.Instance == null) {
            return "No IAPManager";
        }
        UnityEngine.Debug.Log("GameManager::GetBundlePrice " + bundleName);
        return IAPManager.Instance.GetBundlePrice(bundleName);
    }

    /// <summary>
    /// Only one purchase may run at a time. The orientation is saved here, and Update keeps it
    /// until PurchaseBundleSuccess or PurchaseBundleFail clears isPerformingPurchase.
    /// </summary>
    public void PurchaseBundle(string bundleName, Action<int> purchaseBundleCB = null) {
        if (IAPManager.Instance == null) {
            return;
        }
        if (isPerformingPurchase) {
            UnityEngine.Debug.Log("Purchase in progress...");
            return;
        }
        UnityEngine.Debug.Log("GameManager::PurchaseBundle " + bundleName);
        isPerformingPurchase = true;
        lastOrientation = Screen.orientation;
        ShowActivityIndicator(Localization.Get("purchasing"));
        PurchaseBundleCallback = purchaseBundleCB;
        IAPManager.Instance.PurchaseItem(bundleName, PurchaseBundleSuccess, PurchaseBundleFail);
    }

    /// <summary>
    /// Maps the product name to a currency amount. The two unlock items use -10, which grants no
    /// currency, and any unknown name is marked as not a success. It is also called by
    /// RestorePurchases for unlocks, in which case it stops after applying the item.
    /// </summary>
    public void PurchaseBundleSuccess(string bundleName, PurchaseEvent pEvent = null) {
        UnityEngine.Debug.Log("PurchaseBundleSuccess " + bundleName);

        int bubbles = 0;
        bool purchaseSuccess = true;

        switch (bundleName) {
            case "Sidekick Spike":
                // Only the first purchase sets the item, raises MAX_LIVES to 8 and refills lives.
                // Buying again skips that but still notifies MapButtons.
                if (PlayerProfile.itemSpike <= 0) {
                    PlayerProfile.itemSpike = 1;
                    PlayerProfile.MAX_LIVES = 8;
                    PlayerPrefs.SetInt("itemSpike", PlayerProfile.itemSpike);

                    // We just bought an item, add the extra life because we won't be exiting this screen
                    PlayerProfile.nLives = PlayerProfile.MAX_LIVES;
                }
                MapButtons mButtons = FindObjectOfType(typeof(MapButtons)) as MapButtons;
                if (mButtons != null) {
                    mButtons.BoughtSpike();
                } else {
                    UnityEngine.Debug.LogWarning("Couldn't find MapButtons!");
                }
            // A negative amount adds no currency, records 0 purchased currency in analytics, and
            // is passed to the callback as -10.
            bubbles = -10;
                break;
            case "Dr. Woodstock":
                PlayerProfile.itemWoodstock = 1;
                PlayerPrefs.SetInt("itemWoodstock", PlayerProfile.itemWoodstock);

                LevelStateMachine lvlSM = FindObjectOfType(typeof(LevelStateMachine)) as LevelStateMachine;
                if (lvlSM != null) {
                    lvlSM.BoughtWoodstock();
                } else {
                    UnityEngine.Debug.LogWarning("Couldn't find LevelStateMachine! No free continue");
                }
            bubbles = -10;
                break;
            case "Bite":
				bubbles = 15;
                break;
            case "Bunch":
                bubbles = 25;
                break;
            case "Bundle":
                bubbles = 50;
                break;
            case "Bowl":
                bubbles = 125;
                break;
            case "Bag":
                bubbles = 200;
                break;
			case "Basket":
                bubbles = 350;
                break;
	        case "Box":
                bubbles = 800;
                break;
	        case "Barrel":
                bubbles = 2000;
                break;
        default:
                purchaseSuccess = false;
                break;
        }

        // During a restore, the item effect is kept but no currency, analytics or save happens.
        // RestorePurchasesSuccess clears the purchase state instead.
        if (isRestoringPurchase) {
            return;
        }

        // The analytics event is filled only for known products and only when the store supplied
        // an event.
        if (purchaseSuccess && pEvent != null) {
            pEvent.level = PlayerProfile.progress;
            pEvent.location = string.Empty;
            pEvent.premiumCurrency = PlayerProfile.premiumCurrency;
            pEvent.premiumCurrencyPurchased = bubbles >= 0 ? bubbles : 0;
        }

        if (bubbles > 0) {
            PlayerProfile.AddCurrency(bubbles);
        }
        PlayerProfile.Save();

        // LOG VALIDATED IAP
        if (purchaseSuccess && pEvent != null && GALDETROAnalytics.Instance != null) {
            try {
                GALDETROAnalytics.Instance.RecordInAppPurchase(pEvent);

            } catch (Exception e) {
                UnityEngine.Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (e != null ? e.Message:"No exception message"));
            }
        }

        // Every completed purchase is saved to the server, then the indicator is hidden and
        // auto-rotation released.
        SaveGameOnServer();
        isPerformingPurchase = false;
        HideActivityIndicator();
        SetOrientation(ScreenOrientation.AutoRotation);
        // The callback receives the amount. Without a callback, the map buttons are refreshed
        // instead.
        if (PurchaseBundleCallback != null) {
            PurchaseBundleCallback(bubbles);
        } else {
            if (MapManager.Instance != null && MapManager.Instance.mapButtons != null) {
                MapManager.Instance.mapButtons.RefreshDefault();
            }
        }

    }

    /// <summary>
    /// Clears the purchase state the same way as a success. The callback receives 0 for "Cancelled"
    /// and -1 for any other error text.
    /// </summary>
    private void PurchaseBundleFail(string error) {
        isPerformingPurchase = false;
        HideActivityIndicator();
        SetOrientation(ScreenOrientation.AutoRotation);
        if (PurchaseBundleCallback != null) {
            switch (error) {
                case "Cancelled":
                    PurchaseBundleCallback(0);
                    break;
                default:
                    PurchaseBundleCallback(-1);
                    break;
            }
        }
    }

    /// <summary>
    /// Restores only the two unlock items, by asking the IAP manager synchronously. The flow
    /// finishes through RestorePurchasesSuccess within this same call, so the indicator shown here
    /// is hidden before the method returns.
    /// </summary>
    public void RestorePurchases(Action success, Action<string> failure) {
        if (IAPManager.Instance != null) {
            isPerformingPurchase = true;
            isRestoringPurchase = true;
            lastOrientation = Screen.orientation;
            RestorePurchasesSuccessCallback = success;
            RestorePurchasesFailCallback = failure;
            ShowActivityIndicator(Localization.Get("restore_purchases_lower_case"));
            if (MapManager.Instance != null) {
                MapManager.Instance.JoltCharacters();
            }
            // Seek all purchases
            bool getSpike = IAPManager.Instance.HasPurchasedItem("Sidekick Spike");
            bool getWoodstock = IAPManager.Instance.HasPurchasedItem("Dr. Woodstock");

            if (getSpike) {
                PurchaseBundleSuccess("Sidekick Spike");
            }
            if (getWoodstock) {
                PurchaseBundleSuccess("Dr. Woodstock");
            }

            if ((getSpike || getWoodstock) && success != null) {
                RestorePurchasesSuccess();
            }
            else {
                RestorePurchasesSuccess();
            }
            
            if (MapManager.Instance != null) {
                MapManager.Instance.JoltCharacters();
            }
        } else {
            if (failure != null) {
                failure("No IAPManager");
            }
        }
    }

    /// <summary>
    /// Clears both purchase flags, hides the indicator, releases rotation and then calls the stored
    /// success callback.
    /// </summary>
    private void RestorePurchasesSuccess() {
        UnityEngine.Debug.Log("GameManager::RestorePurchaseSuccess");
        isPerformingPurchase = false;
        isRestoringPurchase = false;
        HideActivityIndicator();
        SetOrientation(ScreenOrientation.AutoRotation);
        if (RestorePurchasesSuccessCallback != null) {
            RestorePurchasesSuccessCallback();
        }
    }

    private void RestorePurchasesFail(string error) {
        UnityEngine.Debug.Log("GameManager::RestorePurchaseFail " + error);
        isPerformingPurchase = false;
        isRestoringPurchase = false;
        HideActivityIndicator();
        SetOrientation(ScreenOrientation.AutoRotation);
        if (RestorePurchasesFailCallback != null) {
            RestorePurchasesFailCallback(error);
        }
    }

    /// <summary>
    /// Returns false without an IAP manager, and logs the result.
    /// </summary>
    public bool HasPurchasedItem(string bundleName) {
        bool hasItem = false;
        if (IAPManager.Instance != null) {
            hasItem = IAPManager.Instance.HasPurchasedItem(bundleName);
        }

        UnityEngine.Debug.Log("GameManager::HasPurchasedItem " + bundleName + " ? " + hasItem);
        return hasItem;
    }

    #endregion
}
