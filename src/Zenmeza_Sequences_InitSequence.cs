/*
 * Runs the SDK start-up as one coroutine that chains requests to the server API with location
 * lookups. Each step stores its results in static fields or the shared data manager, then sets a
 * completion flag on Zenmeza that the sequence polls once a second before it moves on. The order
 * is fixed: first the API session, then location and country code (device GPS plus a Google
 * geocoding lookup, or an IP lookup instead), then server settings that decide whether the SDK is
 * enabled. Only when it is enabled do the guest user session, app data, user achievements,
 * location upload, user account and rewards follow. Several steps are skipped when the data
 * manager already holds their data, and startSequence must set the URL, app key and callback
 * object before any step runs. Each step reports through SendMessage on the callback object and
 * appends to a text log that is pushed to Zenmeza.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Host MonoBehaviour for the init coroutines; nearly all state is static, so the public static
/// wrappers can run single steps on the shared instance, either after the full sequence or on their
/// own.
/// </summary>
public class Zenmeza_Sequences_InitSequence : MonoBehaviour
{
    /// <summary>
    /// Coroutine host for most steps, set in Awake and by GetInstance. The static wrappers
    /// dereference it, so it must exist before any of them is called.
    /// </summary>
    public static Zenmeza_Sequences_InitSequence instance = null;
    /// <summary>
    /// GameObject created by GetInstance when no instance exists; it carries the component under
    /// the class name.
    /// </summary>
    static GameObject container = null;
    /// <summary>
    /// Above 0 enables Debug logging and the step markers appended to messageLog; only above 1 are
    /// the GetApp and GetUserReward parse results added to the log, so at the default of 1 those
    /// results are parsed and their text dropped.
    /// </summary>
    static int debugLevel = 1;

    /// <summary>
    /// Grows with every step and is never cleared here; each coroutine hands the whole text to
    /// Zenmeza.updateMessageLog when it finishes.
    /// </summary>
    public static string messageLog = string.Empty;

    /// <summary>
    /// Filled in Awake. The parsers store server replies in it, and the sequence reads its tokens,
    /// country code and lists to decide which steps can be skipped.
    /// </summary>
    static ZenmezaDataManager dataMgr = null;
    /// <summary>
    /// Endpoint paths such as "settings" are appended by plain concatenation, so the value has to
    /// end with a slash.
    /// </summary>
    public static string serverApiUrl = string.Empty;
    /// <summary>
    /// Queried by the IP-based fallback when no position or no Google key is available; the reply
    /// is parsed by parseGetTelizeResponse.
    /// </summary>
    public static string geoIpUrl = @"http://www.telize.com/geoip";
    /// <summary>
    /// Set by startSequence and copied into each request sent to the server API.
    /// </summary>
    public static string appKey = null;
    /// <summary>
    /// Receives the success and failure messages of each step and of the whole sequence; when null,
    /// no notifications are sent.
    /// </summary>
    static GameObject callbackGameObj = null;

    /// <summary>
    /// Copied from dataMgr.sdkEnabled after a successful settings reply; while it is false the
    /// user-level steps return at once.
    /// </summary>
    static bool sdkEnabled = false;
    /// <summary>
    /// Set only when the sequence ends with both tokens present and the SDK enabled; nothing in
    /// this class sets it back to false.
    /// </summary>
    static bool sdkInitialized = false;

    /// <summary>
    /// Device position as "latitude,longitude", e.g. "52.52,13.41". Written by the location and IP
    /// steps, read by the country code, settings and location upload requests.
    /// </summary>
    static string locationStr = string.Empty;
    /// <summary>
    /// Copied from the data manager after a country lookup and sent as the country parameter of the
    /// settings request.
    /// </summary>
    static string countryCode = string.Empty;

    /// <summary>
    /// Number of one-second waits GetLocation allows while the location service is initializing.
    /// </summary>
    static int LocationServiceTimeout = 5;
    /// <summary>
    /// Replaced by the data manager's account after each successful account request.
    /// </summary>
    public static ZenmezaDataManager.UserAccount userAccount = new ZenmezaDataManager.UserAccount();
    /// <summary>
    /// Replaced by the data manager's reward list after each successful reward request and
    /// forwarded to Zenmeza.
    /// </summary>
    static List<ZenmezaDataManager.Reward> userRewards = new List<ZenmezaDataManager.Reward>();

    /// <summary>
    /// Unity runs this as soon as the component is added, including inside GetInstance's
    /// AddComponent call, so instance and dataMgr are set before startSequence can run. It needs
    /// Zenmeza.instance to exist already, since it asks it for the data manager.
    /// </summary>
    void Awake()
    {
        if (debugLevel > 0) Debug.Log("Zenmeza_Sequences_InitSequence: Awake");

        instance = this;
        dataMgr = Zenmeza.instance.getDataManager();
    }

    // Use this for initialization
    void Start()
    {
        if(debugLevel > 0) Debug.Log ("Zenmeza_Sequences_InitSequence: Start");
    }
    
    // Update is called once per frame
    void Update ()
    {
    }

    /// <summary>
    /// Returns the existing component or builds a new GameObject carrying one. Unity's overloaded
    /// null test is also true for a destroyed component, so a destroyed host is replaced rather
    /// than reused.
    /// </summary>
    public static Zenmeza_Sequences_InitSequence GetInstance ()
    {
        if (!instance)
        {
            container = new GameObject ();
            container.name = "Zenmeza_Sequences_InitSequence";
            // Awake runs during AddComponent and already assigns instance; this assignment stores
            // the same object again.
            instance = container.AddComponent (typeof(Zenmeza_Sequences_InitSequence)) as Zenmeza_Sequences_InitSequence;
        }

        return instance;
    }

    /// <summary>
    /// Stores the server URL, app key and callback object in static fields for all later steps,
    /// then starts the full sequence. If the data manager is missing it only logs a warning, and
    /// neither success nor failure reaches the callback.
    /// </summary>
    public void startSequence(string inputApiURL, string appKeyInput, GameObject inputCallbackGameObj)
    {
        serverApiUrl = inputApiURL;
        appKey = appKeyInput;
        callbackGameObj = inputCallbackGameObj;

        if (dataMgr != null)
        {
            // The sequence runs on the static instance, so it stops if that object is destroyed or
            // deactivated.
            instance.StartCoroutine(Coroutine_InitSequence());
        }
        else
        {
            Debug.LogWarning("Zenmeza_Sequences_InitSequence: startSequence: dataMgr is null!");
        }

    }


    //---------
    //---------
    
    static IEnumerator Coroutine_InitSequence()
    {
        // Each step below starts a coroutine, then polls its Zenmeza completion flag once per
        // second, so even a fast reply can cost up to a second of waiting per step.
        if (debugLevel > 0) Debug.Log("Coroutine InitSequence: start");
        // Measures the whole sequence, polling delays included; the result is appended to
        // messageLog at the end.
        System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

        // Accept only certificates that pass the standard validation
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

        // GetSession
        if (debugLevel > 0) messageLog += "InitSequence[1]: GetSession \n";
        // An API session token left from an earlier run skips the request. Unity runs a started
        // coroutine up to its first yield at once, and GetSession clears its flag before that
        // yield, so the poll below cannot see a stale true.
        if (dataMgr.apiSessionToken == null)
        {
            instance.StartCoroutine(Coroutine_GetSession());
            while (!Zenmeza.getSessionComplete)
            {
                yield return new WaitForSeconds(1.0f);
            }
            // The token is null here when the request failed; the sequence continues anyway, and
            // the final token check turns that into onZenmezaInitFailure.
            if (debugLevel > 0) Debug.Log("Coroutine InitSequence: apiSessionToken: " + dataMgr.apiSessionToken);
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine InitSequence: apiSessionToken found");
        }


        // GetLocation, GetCountryCode
        if (debugLevel > 0) messageLog += "InitSequence[2]: GetLocation, GetCountryCode \n";
        // A cached country code skips this whole block, GetSettings included, so sdkEnabled then
        // keeps whatever a previous settings request stored, or false if there was none.
        if(dataMgr.getCountryCode().Length == 0)
        {
            // Location runs on the Zenmeza host. GetLocation clears its flag before its first
            // yield, so this wait always covers the current attempt.
            Zenmeza.instance.StartCoroutine(Coroutine_GetLocation());
            while (!Zenmeza.getLocationComplete)
            {
                yield return new WaitForSeconds(1.0f);
            }
            if (debugLevel > 0) Debug.Log("Coroutine InitSequence: location: " + locationStr);

           // Geocoding needs both a position and a Google key; otherwise the IP lookup supplies
           // position and country code together. A timed-out GPS read still leaves a non-empty
           // string built from the cached fix, so it takes the geocoding path.
           if (locationStr != null && locationStr.Length > 0 && Zenmeza.instance.googleAPIKey.Length > 0)
           {
                Zenmeza.instance.StartCoroutine(Coroutine_GetCountryCode());
                while (!Zenmeza.getCountryCodeComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: countryCode: " + countryCode);
            }
            else
            {
                // The IP lookup fills both countryCode and locationStr, so the settings request
                // below gets a position even without location services.
                Zenmeza.instance.StartCoroutine(Coroutine_GetLatLongAndCountryCodeFropIPAddress());
                while (!Zenmeza.getLatLongAndCountryCodeFropIPAddress)
                {
                    yield return new WaitForSeconds(1.0f);
                }
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: countryCode: " + countryCode);

                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: location: " + locationStr);
            }
            // GetSettings
            if (debugLevel > 0) messageLog += "InitSequence[3]: GetSettings \n";
            // Settings follow the location block because the request sends locationStr and
            // countryCode; the reply decides sdkEnabled, which gates every later step.
            instance.StartCoroutine(Coroutine_GetSettings());
            while (!Zenmeza.getSettingsComplete)
            {
                yield return new WaitForSeconds(1.0f);
            }
            if (debugLevel > 0) Debug.Log("Coroutine InitSequence: sdk.enabled: " + sdkEnabled);
        }

        // sdk is enabled
        if (sdkEnabled)
        {
            // PostUserSessionGuest
            if (dataMgr.userSessionToken == null)
            {
                // Uses the API session token from step 1; the user requests that follow wait until
                // dataMgr.userSessionToken is set.
                if (debugLevel > 0) messageLog += "InitSequence[4]: PostUserSessionGuest \n";
                instance.StartCoroutine(Coroutine_PostUserSessionGuest());
                while (!Zenmeza.postUserSessionGuestComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }
                // Logged as null when the guest request failed; the final check then reports
                // failure.
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: userSessionToken: " + dataMgr.userSessionToken);
            }
            else
            {
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: userSessionToken found");
            }

            // GetApp
            if (dataMgr.getAppAchievements().Count == 0)
            {
                // Runs only while no app achievements are cached; the colors and the title reach
                // the UI only after a fresh fetch.
                if (debugLevel > 0) messageLog += "InitSequence[5]: GetApp \n";
                instance.StartCoroutine(Coroutine_GetApp());
                while (!Zenmeza.getAppComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }
                // The hook and the achievements page are optional, and each is updated only when
                // Zenmeza has one.
                if (Zenmeza.instance.zenmezaHook != null)
                {
                    Zenmeza.instance.zenmezaHook.setBackgroundColor(dataMgr.getAppBackgroundColor());
                    Zenmeza.instance.zenmezaHook.setTextColor(dataMgr.getAppTextColor());
                }
                if (Zenmeza.instance.zenmezaAchievementsPage != null)
                {
                    Zenmeza.instance.zenmezaAchievementsPage.setAppTitle(dataMgr.getAppTitle());
                }
            }
            else
            {
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: appAchievements found");
            }

            // GetUserAchievements
            if (dataMgr.getUserAchievements().Count == 0)
            {
                if (debugLevel > 0) messageLog += "InitSequence[6]: GetUserAchievements \n";
                // GetUserAchievements clears its flag before its first yield and sets it on both
                // success and failure, so this loop ends either way.
                instance.StartCoroutine(Coroutine_GetUserAchievements());
                while (!Zenmeza.getUserAchievementsComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }

            }
            else
            {
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: userAchievments found");
            }

            // Location is read a second time and, if a position exists, uploaded for the user; the
            // upload is not awaited, so the account request below can overlap it.
            if(dataMgr.apiSessionToken != null && dataMgr.userSessionToken != null)
            {
                if (debugLevel > 0) messageLog += "InitSequence[7]: GetLocation \n";
                // Started on this class's host, unlike the first location read, which runs on
                // Zenmeza.
                instance.StartCoroutine(Coroutine_GetLocation());
                while (!Zenmeza.getLocationComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }
                // locationStr can still hold a value from the first read or the IP lookup, so if
                // this read fails, that earlier position is uploaded.
                if(locationStr.Length > 0)
                {
                    instance.StartCoroutine(Coroutine_PostUserLocation());
                }
            }

            // GetUserAccount
            if(dataMgr.apiSessionToken != null && dataMgr.userSessionToken != null)
            {
                if (debugLevel > 0) messageLog += "InitSequence[8]: GetUserAccount \n";
                // GetUserAccount sets its flag in both branches, so the wait ends even when the
                // request fails.
                instance.StartCoroutine(Coroutine_GetUserAccount());
                while (!Zenmeza.getUserAccountComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }
            }

            // UserReward
            if (dataMgr.getUserRewards().Count == 0)
            {
                // Only an empty cached reward list triggers the request; a non-empty list from an
                // earlier run is kept unchanged.
                if (debugLevel > 0) messageLog += "InitSequence[9]: GetUserReward \n";
                instance.StartCoroutine(Coroutine_GetUserReward());
                while (!Zenmeza.getUserRewardComplete)
                {
                    yield return new WaitForSeconds(1.0f);
                }
            }
            else
            {
                if (debugLevel > 0) Debug.Log("Coroutine InitSequence: userRewards found");
            }

        }

        timer.Stop();
        long timeDiffMs = timer.ElapsedMilliseconds;
        messageLog += "InitSequence: time: " + timeDiffMs + " Mseconds \n";

        // Success needs both tokens and an enabled SDK; any other outcome, including a disabled
        // SDK on a server that answered, ends as failure.
        if(dataMgr.apiSessionToken != null && dataMgr.userSessionToken != null && sdkEnabled == true)
        {
            sdkInitialized = true;
            Zenmeza.instance.setsdkInitialized(true);
        }

        // Pushes the log once more so that the timing line appended above reaches Zenmeza.
        Zenmeza.instance.updateMessageLog(messageLog);

        // notify callback
        if (callbackGameObj != null)
        {
            // Uses the same test as the sdkInitialized check above, so the message sent always
            // agrees with that flag.
            if (dataMgr.apiSessionToken != null && dataMgr.userSessionToken != null && sdkEnabled == true)
            {
                // With DontRequireReceiver, a callback object lacking this method raises no error.
                callbackGameObj.SendMessage("onZenmezaInitSuccess", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                callbackGameObj.SendMessage("onZenmezaInitFailure", SendMessageOptions.DontRequireReceiver);
            }
        }
    }


    /// <summary>
    /// Runs only the session request; callers learn when it ends by polling
    /// Zenmeza.getSessionComplete.
    /// </summary>
    public static void GetSession()
    {
        instance.StartCoroutine(Coroutine_GetSession());
    }

    /// <summary>
    /// Posts device details to the session endpoint and hands the reply to the data manager, which
    /// InitSequence then reads for the API session token. The completion flag is cleared first and
    /// set again after every outcome.
    /// </summary>
    static IEnumerator Coroutine_GetSession()
    {

        if (debugLevel > 0) Debug.Log("Coroutine GetSession: start");

        Zenmeza.getSessionComplete = false;
        string checkThisURL = serverApiUrl + "api/session";
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.appKey = appKey;

        messageLog += "GetSession: deviceModel: "+ SystemInfo.deviceModel +"\n";
        // Escaped because it goes into the query string; the raw value appears only in the log.
        string deviceModelStr = WWW.EscapeURL(SystemInfo.deviceModel);
        messageLog += "GetSession: deviceModelStr: " + deviceModelStr + "\n";
        messageLog += "GetSession: deviceName: " + SystemInfo.deviceName + "\n";
        messageLog += "GetSession: deviceType: " + SystemInfo.deviceType + "\n";
        messageLog += "GetSession: operatingSystem: " + SystemInfo.operatingSystem + "\n";
        string operatingSystemStr = WWW.EscapeURL(SystemInfo.operatingSystem);
        messageLog += "GetSession: operatingSystemStr: " + operatingSystemStr + "\n";
        messageLog += "GetSession: language: " + Application.systemLanguage.ToString() + "\n";
        string languageStr = WWW.EscapeURL(Application.systemLanguage.ToString());
        messageLog += "GetSession: languageStr: " + languageStr + "\n";

        // Stays "unknown" only when no current region is available; otherwise a two-letter code
        // such as "US" is sent, unescaped, as the country parameter.
        string regionNameStr = "unknown";
        System.Globalization.RegionInfo localReg = System.Globalization.RegionInfo.CurrentRegion;
        if (localReg != null)
        {
            regionNameStr = localReg.TwoLetterISORegionName;
            messageLog += "GetSession: ISORegionName: " + regionNameStr + "\n";
        }
        else
        {
            messageLog += "GetSession: ISORegionName: unknown \n";
        }

        // The position parameter is the fixed pair -1.0,-1.0 rather than locationStr, and the body
        // is an empty JSON object, so all details travel in the query. Yielding the started
        // coroutine suspends until PostURL finishes, so the flags read below are final.
        yield return Zenmeza.instance.StartCoroutine(webAsync.PostURL(checkThisURL + "?latlng="+"-1.0,-1.0" +"&sdk_version="+ "v2" + "&platform="+ "Unity" 
                                                            + "&device="+ deviceModelStr + "&firmware="+ operatingSystemStr 
                                                            + "&language="+ languageStr + "&country="+ regionNameStr,
                                                                "{}"));

        // isResponseCompleted separates a finished exchange from one that never finished; within a
        // finished one, isURLcompletedWithError picks success or error handling.
        if (webAsync.isResponseCompleted == true)
        {
            if (webAsync.isURLcompletedWithError == false)
            {
                if (debugLevel > 0) Debug.Log("Coroutine GetSession: response: " + webAsync.resultStr);
                while (dataMgr == null) yield return null;
                // Whatever text the parser returns is appended to the log.
                messageLog += dataMgr.parsePostSessionResponse(webAsync.resultStr);

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetSessionSuccess", "Coroutine GetSession: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
            else if (webAsync.isURLcompletedWithError == true)
            {
                if (debugLevel > 0) Debug.LogError("Coroutine GetSession: Error response: " + webAsync.resultStr);
                messageLog += "GetSession: Error response: ";
                // The error body also goes through the session parser, so its text lands in the
                // log.
                messageLog += dataMgr.parsePostSessionResponse(webAsync.resultStr) + "\n";

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetSessionFailed", "Coroutine GetSession: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetSession: response not completed: ");
            messageLog += "GetSession: response not completed \n";
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetSessionFailed", "Coroutine GetSession: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        // Set on all three outcomes, so the poll in InitSequence never stalls on a failed session
        // request.
        Zenmeza.getSessionComplete = true;

        if (debugLevel > 0) Debug.Log("Coroutine GetSession: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    /// <summary>
    /// Runs on the Zenmeza host, while most other wrappers use this class's instance.
    /// </summary>
    public static void GetLocation()
    {
        Zenmeza.instance.StartCoroutine(Coroutine_GetLocation());
    }

    /// <summary>
    /// Reads the device position through Unity's location service and stores it in locationStr as
    /// "latitude,longitude". The completion flag is cleared at the start and set on each of the
    /// four exits: disabled by user, timeout, failure and success.
    /// </summary>
    static IEnumerator Coroutine_GetLocation()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetLocation: start");
        Zenmeza.getLocationComplete = false;

        // First, check if user has location service enabled
        if (!Input.location.isEnabledByUser)
        {
            // This exit sends no callback message and does not push the log to Zenmeza;
            // locationStr keeps its earlier value.
            string messageStr = "LocationService: disabled by user \n";
            print(messageStr);
            messageLog += messageStr;
            Zenmeza.getLocationComplete = true;
            yield break;
        }

        // Start service before querying location
        Input.location.Start(500f, 500f);
        messageLog += "LocationService: status: " + Input.location.status.ToString() + "\n";

        // Get current GPS position
        LocationInfo currentGPSPosition = Input.location.lastData;
        // lastData is read right after Start, before the service reports running, so it holds the
        // last cached fix; it is kept as the fallback position for a timeout.
        string gpsString = "LocationService: last location::" + currentGPSPosition.latitude + "//" + currentGPSPosition.longitude + "\n";
        if (debugLevel > 0) print(gpsString);
        messageLog += gpsString;

        // Wait until service initializes
        int maxWait = LocationServiceTimeout;
        // Polls once a second for at most LocationServiceTimeout seconds. With the default of 5, a
        // status change during the first four waits leaves maxWait at 1 or more; after the fifth
        // wait it is 0, which the next check treats as a timeout.
        while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
        {
            yield return new WaitForSeconds(1);
            messageLog += "LocationService: waiting " + maxWait + " \n";
            maxWait--;
        }

        // Service didn't initialize in time
        if (maxWait < 1)
        {
            string messageStr = "LocationService: Timed out \n";
            if (debugLevel > 0) print(messageStr);
            messageLog += messageStr;

            // The cached fix read before waiting becomes the position, so a timeout still yields a
            // non-empty locationStr.
            locationStr = currentGPSPosition.latitude + "," + currentGPSPosition.longitude;
            Input.location.Stop();
            Zenmeza.getLocationComplete = true;

            if (callbackGameObj != null)
               callbackGameObj.SendMessage("onLocationFailed", messageStr, SendMessageOptions.DontRequireReceiver);
            yield break;
        }

        // Connection has failed
        if (Input.location.status == LocationServiceStatus.Failed)
        {
            // A failed service leaves locationStr unchanged, so an earlier position, if any, stays
            // in use.
            string messageStr = "LocationService: Unable to determine device location \n";
            if (debugLevel > 0) print(messageStr);
            messageLog += messageStr;
            Input.location.Stop();
            Zenmeza.getLocationComplete = true;

            if (callbackGameObj != null)
                callbackGameObj.SendMessage("onLocationFailed", messageStr, SendMessageOptions.DontRequireReceiver);
            yield break;
        }
        // Access granted and location value could be retrieved
        else
        {
            // Any status other than Failed after the wait lands here; the fresh lastData replaces
            // the cached fix and becomes locationStr.
            string messageStr =
            "LocationService: Location: " + Input.location.lastData.latitude + " "
            + Input.location.lastData.longitude + " "
            + Input.location.lastData.altitude + " "
            + Input.location.lastData.horizontalAccuracy + " "
            + Input.location.lastData.timestamp + "\n";
            if (debugLevel > 0) print(messageStr);
            messageLog += messageStr;

            locationStr = Input.location.lastData.latitude + "," + Input.location.lastData.longitude;

            if (callbackGameObj != null)
                callbackGameObj.SendMessage("onLocationSuccess", messageStr, SendMessageOptions.DontRequireReceiver);
        }
        // The service is stopped after each read, so each call starts it again and waits for it
        // anew.
        Input.location.Stop();
        Zenmeza.getLocationComplete = true;
        Zenmeza.instance.updateMessageLog(messageLog);
    }

    public static void GetCountryCode()
    {
        instance.StartCoroutine(Coroutine_GetCountryCode());
    }

    /// <summary>
    /// Asks the Google geocoding service for the country at locationStr, limited to country results
    /// and using the key from Zenmeza, then reads the parsed code back from the data manager into
    /// countryCode. The completion flag is set after every outcome.
    /// </summary>
    static IEnumerator Coroutine_GetCountryCode()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetCountryCode: start");

        string checkThisURL = "https://maps.googleapis.com/maps/api/geocode/json";
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();

        yield return Zenmeza.instance.StartCoroutine(webAsync.GetURL(checkThisURL + "?latlng=" + locationStr + "&result_type=country" + "&key=" + Zenmeza.instance.googleAPIKey));

        if (webAsync.isResponseCompleted == true)
        {
            if(webAsync.isURLcompletedWithError == false)
            {
                if (debugLevel > 0) Debug.Log("Coroutine GetCountryCode: response: " + webAsync.resultStr);
                while (dataMgr == null) yield return null;
                messageLog += dataMgr.parseGetCountryCodeResponse(webAsync.resultStr);
                // On failure countryCode keeps its previous value, and InitSequence sends that
                // value to the settings request.
                countryCode = dataMgr.getCountryCode();

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetCountryCodeSuccess", "Coroutine GetCountryCode: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
            else if(webAsync.isURLcompletedWithError == true)
            {
                if (debugLevel > 0) Debug.LogError("Coroutine GetCountryCode: Error response: " + webAsync.resultStr);
                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetCountryCodeFailed", "Coroutine GetCountryCode: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetCountryCode: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetCountryCodeFailed", "Coroutine GetCountryCode: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        Zenmeza.getCountryCodeComplete = true;

        if (debugLevel > 0) Debug.Log("Coroutine GetCountryCode: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    public static void GetLatLongAndCountryCodeFropIPAddress()
    {
        instance.StartCoroutine(Coroutine_GetLatLongAndCountryCodeFropIPAddress());
    }

    /// <summary>
    /// Fetches position and country from the IP lookup service in one request, lets the data
    /// manager parse the reply, then copies its country code, latitude and longitude into the
    /// static fields. Unlike the other requests it uses the WWW-based getter, whose end is read
    /// from isURLcheckingCompleted.
    /// </summary>
    static IEnumerator Coroutine_GetLatLongAndCountryCodeFropIPAddress()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetLatLongAndCountryCodeFropIPAddress: start");

        string checkThisURL = geoIpUrl;
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();

        yield return Zenmeza.instance.StartCoroutine(webAsync.GetURL_UsingWWW(checkThisURL));

        if (webAsync.isURLcheckingCompleted == true)
        {
            if(webAsync.isURLcompletedWithError == false)
            {
                if (debugLevel > 0) Debug.Log("Coroutine GetLatLongAndCountryCodeFropIPAddress: response: " + webAsync.resultStr);
                while (dataMgr == null) yield return null;
                messageLog += dataMgr.parseGetTelizeResponse(webAsync.resultStr);
                countryCode = dataMgr.getCountryCode();
                // Rebuilt in the same "latitude,longitude" form that GetLocation writes, so later
                // steps cannot tell which source supplied it.
                locationStr = dataMgr.getLatitude() + "," + dataMgr.getLongitude();

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetLatLongAndCountryCodeFropIPAddressSuccess", 
                                                "Coroutine GetLatLongAndCountryCodeFropIPAddress: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
            else if(webAsync.isURLcompletedWithError == true)
            {
                if (debugLevel > 0) Debug.LogError("Coroutine GetLatLongAndCountryCodeFropIPAddress: Error response: " + webAsync.resultStr);
                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetLatLongAndCountryCodeFropIPAddressFailed", 
                                                "Coroutine GetLatLongAndCountryCodeFropIPAddress: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetLatLongAndCountryCodeFropIPAddress: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetLatLongAndCountryCodeFropIPAddressFailed", "Coroutine GetLatLongAndCountryCodeFropIPAddress: response not completed",
                                            SendMessageOptions.DontRequireReceiver);
            }
        }
        // Set after every outcome; InitSequence polls this flag to leave the IP branch.
        Zenmeza.getLatLongAndCountryCodeFropIPAddress = true;

        if (debugLevel > 0) Debug.Log("Coroutine GetLatLongAndCountryCodeFropIPAddress: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield return true;
    }

    /// <summary>
    /// The caller's string replaces the shared locationStr; it is sent as given and is also reused
    /// by later settings requests.
    /// </summary>
    public static void PostUserLocation(string inputLocation)
    {
        locationStr = inputLocation;
        instance.StartCoroutine(Coroutine_PostUserLocation());
    }

    /// <summary>
    /// Uploads locationStr for the current user as a small JSON body. It waits, one second at a
    /// time, for the data manager and the user session token, and it has no completion flag, so
    /// callers cannot poll for its end.
    /// </summary>
    static IEnumerator Coroutine_PostUserLocation()
    {
        if (debugLevel > 0) Debug.Log("Coroutine PostUserLoction: start");

        while (dataMgr == null) { yield return new WaitForSeconds(1.0f); }
        while (dataMgr.userSessionToken == null) { yield return new WaitForSeconds(1.0f); }

        string checkThisURL = serverApiUrl + "user/location";
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = dataMgr.userSessionToken;
        webAsync.appKey = appKey;

        // For locationStr "52.52,13.41" the body is {"latlng": "52.52,13.41"}.
        yield return Zenmeza.instance.StartCoroutine(webAsync.PostURL(checkThisURL, "{\"latlng\": \"" + locationStr + "\"}"));

        // Only isResponseCompleted is tested, so an exchange that finished with an error status
        // also logs the reply and sends onPostUserLocationSuccess.
        if (webAsync.isResponseCompleted == true)
        {
            if (debugLevel > 0) Debug.Log("Coroutine PostUserLoction: response: " + webAsync.resultStr);
            messageLog += "PostUserLocation: " + webAsync.resultStr + " \n";

            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onPostUserLocationSuccess", "Coroutine PostUserLoction: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine PostUserLoction: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onPostUserLocationFailed", "Coroutine PostUserLoction: response not completed", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (debugLevel > 0) Debug.Log("Coroutine PostUserLoction: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    /// <summary>
    /// Runs on the Zenmeza host.
    /// </summary>
    public static void GetApp()
    {
        Zenmeza.instance.StartCoroutine(Coroutine_GetApp());
    }

    /// <summary>
    /// Loads app data for the user into the data manager and passes achievements and LP figures to
    /// the achievements page when one exists. While the SDK is disabled it returns without setting
    /// getAppComplete; InitSequence reaches it only with the SDK enabled.
    /// </summary>
    static IEnumerator Coroutine_GetApp()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetApp: start");

        // Run only if sdk is enabled
        if (!sdkEnabled)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetApp: sdk is disabled!");
            messageLog += "GetApp: sdk is disabled! \n";
            yield break;
        }

        // Waits frame by frame for the data manager and then keeps waiting until a user session
        // token appears.
        while (dataMgr == null) { yield return null;  }
        while (dataMgr.userSessionToken == null) { yield return null; }

        string checkThisURL = serverApiUrl + "app";
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = dataMgr.userSessionToken;
        webAsync.appKey = appKey;

        yield return Zenmeza.instance.StartCoroutine(webAsync.GetURL(checkThisURL));

        // An error reply and an unfinished one both take the failure branch.
        if (webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetApp: response: " + webAsync.resultStr);
            while (dataMgr == null) yield return null;
            // At debugLevel 1 the reply is still parsed into the data manager; only the returned
            // text is left out of the log.
            if (debugLevel > 1)
                messageLog += dataMgr.parseGetAppResponse(webAsync.resultStr);
            else
                dataMgr.parseGetAppResponse(webAsync.resultStr);
            if (Zenmeza.instance.zenmezaAchievementsPage != null)
            {
                Zenmeza.instance.zenmezaAchievementsPage.setAppAchievements(dataMgr.getAppAchievements());
                Zenmeza.instance.zenmezaAchievementsPage.setAppAchievableLP(dataMgr.getAppAchievableLP());
                Zenmeza.instance.zenmezaAchievementsPage.setAppLPEarned(dataMgr.getAppLPEarned());
            }

            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetAppSuccess", "Coroutine GetApp: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetApp: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetAppFailed", "Coroutine GetApp: response not completed:", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (debugLevel > 0) Debug.Log("Coroutine GetApp: finish");
        // Set on both branches, after the callback messages.
        Zenmeza.getAppComplete = true;
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    public static void GetSettings()
    {
        instance.StartCoroutine(Coroutine_GetSettings());
    }

    /// <summary>
    /// Sends device details with the current locationStr and countryCode to the settings endpoint
    /// and, on success, copies the parsed sdkEnabled flag into this class and into Zenmeza.
    /// Failures leave sdkEnabled as it was.
    /// </summary>
    static IEnumerator Coroutine_GetSettings()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetSettings: start");

        string checkThisURL = serverApiUrl + "settings";
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.appKey = appKey;

        messageLog += "GetSettings: deviceModel: " + SystemInfo.deviceModel + "\n";
        string deviceModelStr = WWW.EscapeURL(SystemInfo.deviceModel);
        messageLog += "GetSettings: deviceModelStr: " + deviceModelStr + "\n";
        messageLog += "GetSettings: deviceName: " + SystemInfo.deviceName + "\n";
        messageLog += "GetSettings: deviceType: " + SystemInfo.deviceType + "\n";
        messageLog += "GetSettings: operatingSystem: " + SystemInfo.operatingSystem + "\n";
        string operatingSystemStr = WWW.EscapeURL(SystemInfo.operatingSystem);
        messageLog += "GetSettings: operatingSystemStr: " + operatingSystemStr + "\n";
        messageLog += "GetSettings: language: " + Application.systemLanguage.ToString() + "\n";
        string languageStr = WWW.EscapeURL(Application.systemLanguage.ToString());
        messageLog += "GetSettings: languageStr: " + languageStr + "\n";

        // Computed and logged only; the request sends countryCode from the location steps, not
        // this region.
        string regionNameStr = "unknown";
        System.Globalization.RegionInfo localReg = System.Globalization.RegionInfo.CurrentRegion;
        if (localReg != null)
        {
            regionNameStr = localReg.TwoLetterISORegionName;
            messageLog += "GetSettings: ISORegionName: " + regionNameStr + "\n";
        }
        else
        {
            messageLog += "GetSettings: ISORegionName: unknown \n";
        }
       
        // An empty locationStr or countryCode goes out as an empty parameter, e.g.
        // "latlng=&sdk_version=v2", when no position or country was found.
        yield return Zenmeza.instance.StartCoroutine(webAsync.GetURL(checkThisURL + "?latlng=" + locationStr +"&sdk_version="+ "v2" + "&platform="+ "Unity" 
                                                            + "&device="+ deviceModelStr + "&firmware="+ operatingSystemStr + "&language="+ languageStr + "&country="+ countryCode));

        // This first check only logs; the actual handling follows in the second check on the same
        // flag.
        if (webAsync.isResponseCompleted == true)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetSettings: response: " + webAsync.resultStr);
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetSettings: response not completed: ");
        }

        if (webAsync.isResponseCompleted == true)
        {
            if (webAsync.isURLcompletedWithError == false)
            {
                if (debugLevel > 0) Debug.Log("Coroutine GetSettings: response: " + webAsync.resultStr);
                while (dataMgr == null) yield return null;
                
                messageLog += "GetSettings: response: ";
                messageLog += dataMgr.parseGetSettingsResponse(webAsync.resultStr);
                // This value gates every user-level request in this class and decides whether the
                // sequence succeeds.
                sdkEnabled = dataMgr.sdkEnabled;
                Zenmeza.instance.setsdkEnabled(sdkEnabled);

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetSettingsSuccess", "Coroutine GetSettings: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
            else if (webAsync.isURLcompletedWithError == true)
            {
                if (debugLevel > 0) Debug.LogError("Coroutine GetSettings: Error response: " + webAsync.resultStr);
                messageLog += "GetSettings: Error response: ";
                messageLog += dataMgr.parseGetSettingsResponse(webAsync.resultStr) + "\n";

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onGetSettingsFailed", "Coroutine GetSettings: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetSettings: response not completed: ");
            messageLog += "GetSettings: response: not completed \n";
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetSettingsFailed", "Coroutine GetSettings: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        // Set on every outcome so the sequence always moves past the settings step.
        Zenmeza.getSettingsComplete = true;

        if (debugLevel > 0) Debug.Log("Coroutine GetSettings: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    public static void PostUserSessionGuest()
    {
        instance.StartCoroutine(Coroutine_PostUserSessionGuest());
    }

    /// <summary>
    /// Opens a guest user session with the API session token from GetSession and parses the reply
    /// into the data manager. While the SDK is disabled it returns before touching its completion
    /// flag.
    /// </summary>
    static IEnumerator Coroutine_PostUserSessionGuest()
    {
        if (debugLevel > 0) Debug.Log("Coroutine PostUserSessionGuest: start");

        // Run only if sdk is enabled
        if (!sdkEnabled)
        {
            if (debugLevel > 0) Debug.Log("Coroutine PostUserSessionGuest: sdk is disabled!");
            messageLog += "PostUserSessionGuest: sdk is disabled! \n";
            yield break;
        }

        Zenmeza.postUserSessionGuestComplete = false;

        string checkThisURL = serverApiUrl + "user/session/guest";
        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        // Reads apiSessionToken without waiting for it, so GetSession has to have finished first.
        webAsync.apiSessionToken = dataMgr.apiSessionToken;
        webAsync.appKey = appKey;

        yield return Zenmeza.instance.StartCoroutine(webAsync.PostURL(checkThisURL, "{}"));

        if (webAsync.isResponseCompleted == true)
        {
            if(webAsync.isURLcompletedWithError == false)
            {
                if (debugLevel > 0) Debug.Log("Coroutine PostUserSessionGuest: response: " + webAsync.resultStr);
                while (dataMgr == null) yield return null;
                messageLog += dataMgr.parsePostUserSessionGuestResponse(webAsync.resultStr);

                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onPostUserSessionGuestSuccess", "Coroutine PostUserSessionGuest: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (debugLevel > 0) Debug.LogError("Coroutine PostUserSessionGuest: Error response: " + webAsync.resultStr);
                if (callbackGameObj != null)
                {
                    callbackGameObj.SendMessage("onPostUserSessionGuestFailed", "Coroutine PostUserSessionGuest: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine PostUserSessionGuest: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onPostUserSessionGuestFailed", "Coroutine PostUserSessionGuest: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        Zenmeza.postUserSessionGuestComplete = true;

        if (debugLevel > 0) Debug.Log("Coroutine PostUserSessionGuest: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    public static void GetUserAchievements()
    {
        instance.StartCoroutine(Coroutine_GetUserAchievements());
    }

    /// <summary>
    /// Loads the user's achievements into the data manager, then pushes them to the achievements
    /// page and the LP balance to the rewards page, when those pages exist.
    /// </summary>
    static IEnumerator Coroutine_GetUserAchievements()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetUserAchievements: start");

        // Run only if sdk is enabled
        if (!sdkEnabled)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserAchievements: sdk is disabled!");
            messageLog += "GetUserAchievements: sdk is disabled! \n";
            yield break;
        }

        // Cleared before the first yield, so the poll in InitSequence waits for this run's result.
        Zenmeza.getUserAchievementsComplete = false;

        string checkThisURL = serverApiUrl + "user/achievements";

        while (dataMgr == null) yield return null;
        while (dataMgr.userSessionToken == null) yield return null;

        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = dataMgr.userSessionToken;
        webAsync.appKey = appKey;
        yield return Zenmeza.instance.StartCoroutine(webAsync.GetURL(checkThisURL));

        if (webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserAchievements: response: " + webAsync.resultStr);
            // The parse text is always logged here, while GetApp and GetUserReward log it only
            // above debugLevel 1.
            messageLog += dataMgr.parseGetUserAchievements(webAsync.resultStr);
            if (Zenmeza.instance.zenmezaAchievementsPage != null)
            {
                Zenmeza.instance.zenmezaAchievementsPage.setUserAchievements(dataMgr.getUserAchievements());
            }

            if (Zenmeza.instance.zenmezaRewardsPage != null)
            {
                Zenmeza.instance.zenmezaRewardsPage.userLPBalance = dataMgr.getUserLPBalance();
            }

            Zenmeza.getUserAchievementsComplete = true;

            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetUserAchievementsSuccess", "Coroutine GetUserAchievements: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserAchievements: response not completed: ");
            Zenmeza.getUserAchievementsComplete = true;
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetUserAchievementsFailed", "Coroutine GetUserAchievements: response not completed:", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (debugLevel > 0) Debug.Log("Coroutine GetUserAchievements: finish");
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    public static void GetUserAccount()
    {
        instance.StartCoroutine(Coroutine_GetUserAccount());
    }

    /// <summary>
    /// Loads the user's account, stores it in the static userAccount and hands it to the account
    /// page when one exists.
    /// </summary>
    static IEnumerator Coroutine_GetUserAccount()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetUserAccount: start");

        // Run only if sdk is enabled
        if (!sdkEnabled)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserAccount: sdk is disabled!");
            messageLog += "GetUserAccount: sdk is disabled! \n";
            yield break;
        }

        String checkThisURL = serverApiUrl + "user/account";

        while (dataMgr == null) yield return null;
        while (dataMgr.userSessionToken == null) yield return null;

        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = dataMgr.userSessionToken;
        webAsync.appKey = appKey;

        // Started on this class's instance rather than on the Zenmeza host.
        yield return instance.StartCoroutine(webAsync.GetURL(checkThisURL));

        if (webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserAccount: response: " + webAsync.resultStr);
            messageLog += dataMgr.parseGetUserAccountResponse(webAsync.resultStr);
            // Only a successful reply replaces userAccount; on failure the previous object, or the
            // empty one created at start-up, stays.
            userAccount = dataMgr.getUserAccount();
            if(Zenmeza.instance.zenmezaAccountPage != null)
            {
                Zenmeza.instance.zenmezaAccountPage.setUserAccount(userAccount);
            }

            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetUserAccountSuccess", "Coroutine GetUserAccount: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserAccount: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetUserAccountFailed", "Coroutine GetUserAccount response not completed:", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (debugLevel > 0) Debug.Log("Coroutine GetUserAccount: finish");
        Zenmeza.getUserAccountComplete = true;
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }

    public static void GetUserReward()
    {
        instance.StartCoroutine(Coroutine_GetUserReward());
    }

    /// <summary>
    /// Loads the user's rewards, stores the list here and in Zenmeza and, if the list is not empty,
    /// refreshes the rewards page and starts loading reward images.
    /// </summary>
    static IEnumerator Coroutine_GetUserReward()
    {
        if (debugLevel > 0) Debug.Log("Coroutine GetUserReward: start");

        // Run only if sdk is enabled
        if (!sdkEnabled)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserReward: sdk is disabled!");
            messageLog += "GetUserReward: sdk is disabled! \n";
            yield break;
        }

        String checkThisURL = serverApiUrl + "user/reward?lp=50";

        while (dataMgr == null) yield return null;
        while (dataMgr.userSessionToken == null) yield return null;

        ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
        webAsync.userSessionToken = dataMgr.userSessionToken;
        webAsync.appKey = appKey;

        yield return Zenmeza.instance.StartCoroutine(webAsync.GetURL(checkThisURL));

        if (webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false)
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserReward: response: " + webAsync.resultStr);
            if (debugLevel > 1)
                messageLog += dataMgr.parseGetUserReward(webAsync.resultStr);
            else
                dataMgr.parseGetUserReward(webAsync.resultStr);

            userRewards = dataMgr.getUserRewards();
            Zenmeza.instance.setUserRewards(userRewards);

            // An empty list still counts as success; only the page update and the image loading
            // are skipped.
            if ( userRewards.Count > 0)
            {
               if (debugLevel > 0) Debug.Log("Coroutine GetUserReward: userRewards: " + userRewards.Count);
               if (Zenmeza.instance.zenmezaRewardsPage != null)
               {
                   Zenmeza.instance.zenmezaRewardsPage.updateUserRewards(userRewards);
               }
               Zenmeza.LoadRewardImages();
            }

            if (callbackGameObj != null)
            {
                // The message carries the reward count, e.g. "Coroutine GetUserReward:
                // userRewards: 3", not the raw reply.
                callbackGameObj.SendMessage("onGetUserRewardSuccess", "Coroutine GetUserReward: userRewards: " + userRewards.Count , SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (debugLevel > 0) Debug.Log("Coroutine GetUserReward: response not completed: ");
            if (callbackGameObj != null)
            {
                callbackGameObj.SendMessage("onGetUserRewardFailed", "Coroutine GetUserReward: response not completed:", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (debugLevel > 0) Debug.Log("Coroutine GetUserReward: finish");
        Zenmeza.getUserRewardComplete = true;
        Zenmeza.instance.updateMessageLog(messageLog);
        yield break;
    }



}// Zenmeza_Sequences_InitSequence : MonoBehaviour
