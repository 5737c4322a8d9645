/*
 * Holds game-wide settings and session bookkeeping, and wraps many of the PlayerPrefs keys the
 * game reads and writes. The first instance survives scene loads: it sets the frame rate, loads
 * remote variables from a bundled text resource, bumps the session counter and assigns the A/B
 * group once. Later copies destroy themselves. Start waits for the analytics dependency check and
 * then opens a session. OnApplicationPause saves timings and backs up the user, and
 * GetCurrentLocation reports the screen in view by checking singletons in a fixed order.
 */
using System;
using System.Collections;
using UnityEngine;

public class Configuration : MonoBehaviour
{
    public static Configuration instance;

    public int eventThemeId = -1;
    public int diamondsVideoBonus = 10;
    public AnimationCurve defaultCurve;

    [HideInInspector]
    public int sessionID;
    [HideInInspector]
    public float playDuration;
    [HideInInspector]
    public bool isTutorial;

    public bool isNoAds
    {
        // Ads count as off only when the stored flag is exactly 1; a missing key means ads are on.
        get { return PlayerPrefs.GetInt("noads", 0) == 1; }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            // GameInput scales the finger step by 60 / targetFrameRate.
            Application.targetFrameRate = 60;
            RemoteVariables.Load((Resources.Load("RemoteVariables") as TextAsset).text);

            // Counts launches, so the first session ever gets 1.
            sessionID = PlayerPrefs.GetInt("sessionID", 0) + 1;
            PlayerPrefs.SetInt("sessionID", sessionID);
            if (!PlayerPrefs.HasKey("abtest_new"))
            {
                // The integer overload excludes the maximum, so the group is 0 or 1. It is chosen
                // once and kept, and the analytics call reports it only on that first assignment.
                PlayerPrefs.SetInt("abtest_new", UnityEngine.Random.Range(0, 2));
                AnalyticHelper.ABTest();
            }
            // The tutorial flag holds only while the stored play count is still 0.
            isTutorial = PlayerPrefs.GetInt("PlayCount", 0) == 0;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        StartCoroutine(StartAnalytics());
    }

    IEnumerator StartAnalytics()
    {
        var task = Firebase.FirebaseApp.CheckAndFixDependenciesAsync();
        while (!task.IsCompleted)
        {
            yield return null;
        }
        if (task.Result == Firebase.DependencyStatus.Available)
        {
            // Sessions are logged only when dependencies are available. The previous session is
            // closed before a new one starts.
            AnalyticHelper.isReady = true;
            AnalyticHelper.End_Session();
            AnalyticHelper.Start_Session();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            PlayerPrefs.SetFloat("Session_Duration", Time.realtimeSinceStartup);
            PlayerPrefs.SetFloat("Session_Play", playDuration);
            PlayerPrefs.Save();
            // The backup runs only when a user object exists.
            if (CoreUser.instance != null && CoreUser.instance.user != null)
            {
                CoreUser.instance.user.Backup();
            }
        }
    }

    public bool SoundIsOn()
    {
        // Sound and music default to on when they have never been set.
        return PlayerPrefs.GetInt("sound", 1) == 1;
    }

    public bool MusicIsOn()
    {
        return PlayerPrefs.GetInt("music", 1) == 1;
    }

    public LOCATION_NAME GetCurrentLocation()
    {
        // Gameplay screens come first: game over wins over continue, which wins over play or
        // prepare depending on whether a run is active.
        if (UIController.ui != null)
        {
            if (UIController.ui.gameover.activeSelf)
            {
                return LOCATION_NAME.RESULT_GAME;
            }
            if (UIController.ui.continueui.activeSelf)
            {
                return LOCATION_NAME.CONTINUE_GAME;
            }
            return GameController.controller.game ? LOCATION_NAME.PLAY_GAME : LOCATION_NAME.PREPARE_GAME;
        }
        // Outside gameplay, the first open panel in the order shop, leaderboard, free gift wins.
        // The result is HOME when only the home manager exists, and LOADING_GAME otherwise.
        if (Shop.instance != null)
        {
            return LOCATION_NAME.SHOP;
        }
        if (BoardManager.instance != null)
        {
            return LOCATION_NAME.LEADERBOARD;
        }
        if (FreeVideo.instance != null)
        {
            return LOCATION_NAME.FREE_GIFT;
        }
        return HomeManager.instance != null ? LOCATION_NAME.HOME : LOCATION_NAME.LOADING_GAME;
    }

    public static string GetWrongPlay()
    {
        return PlayerPrefs.GetString("wrong_play", string.Empty);
    }

    public static void SetWrongPlay(string value)
    {
        PlayerPrefs.SetString("wrong_play", value);
    }

    public static string GetLanguageID()
    {
        return PlayerPrefs.GetString("language_id", string.Empty);
    }

    public static string GetDataVersion()
    {
        // Without a stored value, the remote default data version is returned.
        return PlayerPrefs.GetString("data_version", RemoteVariables.DefaultDataVersion);
    }

    public static void SetDataVersion(string version)
    {
        PlayerPrefs.SetString("data_version", version);
    }

    public static string GetLanguageVersion()
    {
        return PlayerPrefs.GetString("language_version", RemoteVariables.DefaultLanguageVersion);
    }

    public static void SetLanguageVersion(string version)
    {
        PlayerPrefs.SetString("language_version", version);
    }

    public static bool isTutorialAdOn()
    {
        return PlayerPrefs.GetInt("tutorial_ad", 0) == 1;
    }

    public static void SetTutorialAdOn()
    {
        PlayerPrefs.SetInt("tutorial_ad", 1);
    }

    public static bool IsABTestNew()
    {
        return PlayerPrefs.GetInt("abtest_new", 0) == 1;
    }

    // With no gift taken yet the hourly gift is ready at once.
    public static string GetGiftTime(string key)
    {
        return PlayerPrefs.GetString(key, DateTime.MinValue.ToString());
    }

    public static void SetGiftTime(string key)
    {
        // Stored as local time in the current culture's default text form.
        PlayerPrefs.SetString(key, DateTime.Now.ToString());
    }
}
