/*
 * Turns game events into Firebase Analytics events. Each public helper builds a dictionary,
 * usually starting from GetDefaultParam, adds its own keys and hands it to LogEvent, which turns
 * the values into typed Parameters. Until isReady is true, events are kept in queueData in call
 * order; the first LogEvent after that sends the whole queue before its own event. Nothing in this
 * class sets isReady, so events stay queued until other code sets it.
 */
using Firebase;
using Firebase.Analytics;
using Facebook.Unity;
using Firebase.Database;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class AnalyticHelper {
    /// <summary>
    /// Holds already-converted parameters and keeps growing for as long as isReady is false.
    /// </summary>
    public static List<KeyValuePair<string, Parameter[]>> queueData = new List<KeyValuePair<string, Parameter[]>>();
    public static bool isReady;
    
    #region Merged from ClickButtonType
    /// <summary>
    /// The enum member name is used as the event name.
    /// </summary>
    public static void ButtonClick(FIRE_EVENT type) {
        LogEvent(type.ToString(), GetDefaultParam());
    }
    public static void PreviewSong_Click(string songName) {
        Dictionary<string, object> param = GetDefaultParam();
        param.Add("song_name", songName);
        LogEvent(FIRE_EVENT.PreviewSong.ToString(), param);
    }

    public static void ChangeBall(int ballid) {
        Dictionary<string, object> param = GetDefaultParam();
        param.Add("ball_id", ballid);
        LogEvent(FIRE_EVENT.Change_Ball.ToString(), param);
    }

    public static void ChangeTheme(int themeid) {
        Dictionary<string, object> param = GetDefaultParam();
        param.Add("theme_id", themeid);
        LogEvent(FIRE_EVENT.Change_Theme.ToString(), param);
    }
    #endregion
    #region Merged from LogHelper
    public static void FireString(string data) {
        LogEvent(data);
    }

    /// <summary>
    /// The indexer lets entries in data overwrite the default "session" or "location" without the
    /// exception Add would throw on a duplicate key.
    /// </summary>
    public static void FireEvent(FIRE_EVENT type, Dictionary<string, object> data = null) {
        Dictionary<string, object> param = GetDefaultParam();
        if (data != null) {
            foreach (KeyValuePair<string, object> pair in data) {
                param[pair.Key] = pair.Value;
            }
        }
        LogEvent(type.ToString(), param);
    }

    /// <summary>
    /// Passes false, so no location is attached to notification clicks.
    /// </summary>
    public static void FireNotifications(string id) {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("notification_id", id);
        LogEvent(FIRE_EVENT.Notifications_Click.ToString(), param);
    }
    #endregion

    public static void FacebookLogin(LOGIN_TYPE type) {
        Dictionary<string, object> param = GetDefaultParam();
        param.Add("login_type", type.ToString());
        LogEvent(FIRE_EVENT.Facebook_Login.ToString(), param);
    }
    public static void Rank_View(FIRE_EVENT type, string boardID) {
        Dictionary<string, object> param = GetDefaultParam();
        param.Add("board_id", boardID);
        LogEvent(type.ToString(), param);
    }

    /// <summary>
    /// 1 logs an add and 2 logs a remove; any other value logs nothing.
    /// </summary>
    public static void LocalSongAdd(int type) {
        switch (type) {
            case 1: FireEvent(FIRE_EVENT.LocalSong_Add); break;
            case 2: FireEvent(FIRE_EVENT.LocalSong_Remove); break;
        }
    }

    #region Merged from AdsHelper
    /// <summary>
    /// The event name is the prefix plus the enum name, e.g. rad_impression or rad_click, with the
    /// reward type sent as a string.
    /// </summary>
    public static void Rad(Click_Impression ci, VIDEOREWARD type) {
        Dictionary<string, object> param = GetDefaultParam();
        param.Add("reward", type.ToString());

        LogEvent("rad_" + ci.ToString(), param);
    }

    public static void Fad(Click_Impression ci) {
        Dictionary<string, object> param = GetDefaultParam();

        LogEvent("fad_" + ci.ToString(), param);
    }

    public static void Bad(Click_Impression ci) {
        Dictionary<string, object> param = GetDefaultParam();

        LogEvent("bad_" + ci.ToString(), param);
    }
    #endregion

    #region Merged from IAPHelper
    public static void IAP_Impression() {
        Dictionary<string, object> param = GetDefaultParam(false);

        LogEvent("iap_" + Click_Impression.impression.ToString(), param);
    }
    public static void IAP_Click(string pack_id, string pack_name, string price) {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("pack_id", pack_id);
        param.Add("pack_name", pack_name);
        param.Add("price", price);

        LogEvent("iap_" + Click_Impression.click.ToString(), param);
    }
    #endregion

    #region Merged from SongHelper

    /// <summary>
    /// Local songs are sent only as "local_song", so their path and name are not logged. song_time
    /// is added only when positive, and the retry or revival fields only for those two statuses,
    /// with count sent as a string.
    /// </summary>
    public static void Song(SONG_STATUS st, Item song, float song_time = 0, int count = 0, SONG_PLAY_COST cost = SONG_PLAY_COST.None) {
        Dictionary<string, object> param = GetDefaultParam(false);
        bool isLocal = RemoteFilesData.instance.IsLocalSong(song.path);
        if (!isLocal) {
            param.Add("song_id", song.path);
            param.Add("song_name", song.name);
            param.Add("song_type", song.type);
        }
        else {
            param.Add("song_id", "local_song");
        }

        if (song_time > 0) {
            param.Add("song_time", song_time);
        }

        if (st == SONG_STATUS.song_retry) {
            param.Add("retry_times", count.ToString());
            param.Add("retry_cost", cost.ToString());
        }

        if (st == SONG_STATUS.song_revival) {
            param.Add("revival_times", count.ToString());
            param.Add("revival_cost", cost.ToString());
        }
        
        LogEvent(st.ToString(), param);
    }

    public static void Currency_Income(Income_Type income_type, float income_value) {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("income_type", income_type.ToString());
        param.Add("income_value", income_value.ToString());

        LogEvent("currency_income", param);
    }

    /// <summary>
    /// item_id is left out when null or empty.
    /// </summary>
    public static void Item_Buy(Buy_Type item_type, string item_id = null) {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("item_type", item_type.ToString());
        if (!string.IsNullOrEmpty(item_id)) {
            param.Add("item_id", item_id);
        }

        LogEvent("item_buy", param);
    }
    
    /// <summary>
    /// Starts from an empty dictionary, so tutorial events carry no session or location; the extra
    /// fields are added only for "tutorial_finish".
    /// </summary>
    public static void Tutorial(string name, float total_time = 0, int score = 0, int stars = 0, int revival_times = 0, int retry_times = 0) {
        Dictionary<string, object> param = new Dictionary<string, object>() { };
        if (name == "tutorial_finish") {
            param.Add("total_time", total_time);
            param.Add("score", score);
            param.Add("stars", stars);
            param.Add("revival_times", revival_times);
            param.Add("retry_times", retry_times);
        }
        LogEvent(name, param);
    }

    #endregion

    #region Merged from ABTestHelper

    public static void ABTest() {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("group", Configuration.IsABTestNew() ? "new" : "old");
        LogEvent("ab_test", param);
    }

    #endregion

    #region Merged from TimeHelper
    /// <summary>
    /// DateTime.Now.ToString uses the device culture, so the format of start_time can differ
    /// between devices.
    /// </summary>
    public static void Start_Session() {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("country", SuperpoweredSDK.instance.GetDeviceCountry());
        param.Add("start_time", System.DateTime.Now.ToString());

        LogEvent("session", param);
    }

    /// <summary>
    /// Logs only when Session_Duration is stored and deletes that key, so a duration is reported
    /// once; Session_Play is read but left in place. Start and end both use the event name
    /// "session".
    /// </summary>
    public static void End_Session() {
        if (PlayerPrefs.HasKey("Session_Duration")) {
            float duration = PlayerPrefs.GetFloat("Session_Duration", 0);
            PlayerPrefs.DeleteKey("Session_Duration");

            float play = PlayerPrefs.GetFloat("Session_Play", 0);
            Dictionary<string, object> param = GetDefaultParam(false);
            param.Add("country", SuperpoweredSDK.instance.GetDeviceCountry());
            param.Add("duration", duration.ToString());
            param.Add("play", play.ToString());
            param.Add("end_time", System.DateTime.Now.ToString());
            LogEvent("session", param);
        }
    }
    #endregion
    #region Merged from LogHelper
    /// <summary>
    /// Session ids above 20 are grouped, e.g. 7 gives "7" and 21 gives "20+"; the value is always a
    /// string.
    /// </summary>
    public static Dictionary<string, object> GetDefaultParam(bool includeScreen = true) {
        int id = Configuration.instance.sessionID;

        Dictionary<string, object> param = new Dictionary<string, object>() {
            { "session", id > 20 ? "20+" : id.ToString() },
        };

        if (includeScreen) {
            param.Add("location", Configuration.instance.GetCurrentLocation());
        }

        return param;
    }
    /// <summary>
    /// int and long become integer Parameters, float and double become double Parameters, and
    /// anything else is sent as its ToString text, with null sent as an empty string.
    /// </summary>
    static void LogEvent(string name, Dictionary<string, object> param = null) {
        List<Parameter> parameters = new List<Parameter>();
        if (param != null) {
            foreach (KeyValuePair<string, object> pair in param) {
                if (pair.Value is int || pair.Value is long) {
                    parameters.Add(new Parameter(pair.Key, Convert.ToInt64(pair.Value)));
                } else if (pair.Value is float || pair.Value is double) {
                    parameters.Add(new Parameter(pair.Key, Convert.ToDouble(pair.Value)));
                } else {
                    parameters.Add(new Parameter(pair.Key, pair.Value == null ? string.Empty : pair.Value.ToString()));
                }
            }
        }
        // Conversion happens before this check, so queued events keep the values they had when
        // logged.
        if (!isReady) {
            queueData.Add(new KeyValuePair<string, Parameter[]>(name, parameters.ToArray()));
            return;
        }
        // Queued events go out first, in the order they were added, then the current one.
        foreach (KeyValuePair<string, Parameter[]> queued in queueData) {
            FirebaseAnalytics.LogEvent(queued.Key, queued.Value);
        }
        queueData.Clear();
        FirebaseAnalytics.LogEvent(name, parameters.ToArray());
    }
    #endregion

}
