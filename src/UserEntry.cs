/*
 * Holds one player's record for a Firebase Realtime Database and moves it between the database,
 * the device's PlayerPrefs and the local best scores. An entry is built in one of three ways: from
 * a leaderboard snapshot with a score and a rank, from a full user snapshot through Bind, or from
 * a signed-in FirebaseUser and the device's best scores. Saving uses multi-path updates, so a
 * score lands under /Users and under /LeaderBoards in one request. Backup packs PlayerPrefs into
 * the gameData JSON, and RestoreGameData writes that JSON back.
 */
using Facebook.MiniJSON;
using Facebook.Unity;
using Firebase.Auth;
using Firebase.Database;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserEntry {
    public string auId;
    public string fbId;
    public string name;
    public string photoUrl;

    public string gameData;
    public string createdDate;
    public string lastDate;
    public string lang;
    public string version;
    public Dictionary<string, int> scores = new Dictionary<string, int>();
    public Dictionary<string, long> ranks = new Dictionary<string, long>();

    public UserEntry() { }

    /// <summary>
    /// The snapshot key is the user id and its value the score on boardid; a value that fails to
    /// parse leaves that board out of scores, but the rank is still kept.
    /// </summary>
    public UserEntry(DataSnapshot snapshot, string boardid, long rank) {
        this.auId = snapshot.Key;
        int score;
        if (ParseInt(snapshot.Value, out score)) {
            this.scores[boardid] = score;
        }
        this.ranks[boardid] = rank;
    }

    /// <summary>
    /// Only songs with a best score above zero are listed, keyed by board id; "Total" is their sum
    /// and is left out when that sum is zero.
    /// </summary>
    public UserEntry(FirebaseUser user, string fbId) {
        this.auId = user.UserId;
        this.name = user.DisplayName;
        this.photoUrl = user.PhotoUrl != null ? user.PhotoUrl.ToString() : null;
        this.fbId = fbId;
        this.createdDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        int total = 0;
        foreach (Item song in RemoteFilesData.instance.songList.Values) {
            int best = CoreData.GetBestScore(song.path);
            if (best > 0) {
                this.scores[Util.SongToBoardId(song.path)] = best;
                total += best;
            }
        }
        if (total > 0) {
            this.scores["Total"] = total;
        }
    }

    public UserEntry(DataSnapshot snapshot) {
        this.auId = snapshot.Key;
        Bind(snapshot);
    }

    /// <summary>
    /// Fields missing from the snapshot keep their current values, and scores are merged into the
    /// existing map, so Bind can add or overwrite boards but never drops one.
    /// </summary>
    public void Bind(DataSnapshot snapshot) {
        name = ReadString(snapshot, "name", name);
        fbId = ReadString(snapshot, "fbId", fbId);
        gameData = ReadString(snapshot, "gameData", gameData);
        createdDate = ReadString(snapshot, "createdDate", createdDate);
        lastDate = ReadString(snapshot, "lastDate", lastDate);
        lang = ReadString(snapshot, "lang", lang);
        version = ReadString(snapshot, "version", version);
        foreach (DataSnapshot child in snapshot.Child("score").Children) {
            int score;
            if (ParseInt(child.Value, out score)) {
                scores[child.Key] = score;
            }
        }
    }

    private static string ReadString(DataSnapshot snapshot, string key, string current) {
        DataSnapshot child = snapshot.Child(key);
        // A child that holds a nested map is treated as absent, so a branch is never written into
        // a string field.
        return child.Exists && !(child.Value is IDictionary<string, object>) ? child.Value.ToString() : current;
    }

    private static bool ParseInt(object value, out int result) {
        // The value is first turned into invariant-culture text, so any numeric type parses the
        // same way: 1200 gives true, while 12.5 fails NumberStyles.Integer and gives false.
        string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        return int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// Without auId there is no path to write, so nothing is sent. Each score is written twice,
    /// into the user's score map and under its leaderboard, and /Links maps the Facebook id back to
    /// auId.
    /// </summary>
    public void SaveProfiles() {
        if (this.auId == null) {
            return;
        }

        Dictionary<string, object> values = new Dictionary<string, object>();
        string userBaseLink = "/Users/" + this.auId;

        values[userBaseLink + "/name"] = name;
        if (fbId != null) {
            values[userBaseLink + "/fbId"] = fbId;
            values["/Links/" + fbId] = auId;
        }
        if (scores != null) {
            Dictionary<string, object> scorelist = new Dictionary<string, object>();
            foreach (var score in this.scores) {
                scorelist[score.Key] = score.Value;
                values["/LeaderBoards/" + score.Key + "/" + this.auId] = score.Value;
            }
            // A multi-path update replaces the value at each listed path, so the user's stored
            // score map becomes exactly this one.
            values[userBaseLink + "/score"] = scorelist;
        }
        // The returned task is not awaited, so the method returns before the write completes.
        CoreUser.instance.db.UpdateChildrenAsync(values);
    }

    /// <summary>
    /// Updates the local map and both leaderboards in one request, then requests fresh ranks for
    /// this board and for "Total".
    /// </summary>
    public void SaveScores(string boardId, int score, int total) {
        this.scores[boardId] = score;
        this.scores["Total"] = total;
        Dictionary<string, object> scoreinfo = new Dictionary<string, object>();
        scoreinfo["/LeaderBoards/" + boardId + "/" + this.auId] = score;
        scoreinfo["/LeaderBoards/Total/" + this.auId] = total;
        scoreinfo["/Users/" + this.auId + "/score/" + boardId] = score;
        scoreinfo["/Users/" + this.auId + "/score/Total"] = total;
        CoreUser.instance.db.UpdateChildrenAsync(scoreinfo);

        SetMyRank(boardId);
        SetMyRank("Total");
    }

    public void Backup() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["/Users/" + this.auId + "/gameData"] = GetGameData();
        data["/Users/" + this.auId + "/lang"] = Configuration.GetLanguageID();
        data["/Users/" + this.auId + "/lastDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        data["/Users/" + this.auId + "/version"] = Application.version;
        // createdDate is sent once and then cleared, so later backups from this entry leave the
        // stored creation time alone.
        if (createdDate != null) {
            data["/Users/" + this.auId + "/createdDate"] = this.createdDate;
            this.createdDate = null;
        }
        CoreUser.instance.db.UpdateChildrenAsync(data);
    }

    /// <summary>
    /// A missing or zero rank triggers a request through CoreUser first. The value returned is
    /// whatever ranks holds right afterwards, or 0 when the board still has no entry.
    /// </summary>
    public long GetMyRank(string boardID) {
        if (!this.ranks.ContainsKey(boardID) || this.ranks[boardID] == 0) {
            SetMyRank(boardID);
        }

        if (this.ranks.ContainsKey(boardID)) {
            return this.ranks[boardID];
        }

        return 0;
    }

    public void SetMyRank(string boardID) {
        CoreUser.instance.GetFriendList(boardID);
    }

    private string GetGameData() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["noads"] = PlayerPrefs.GetInt("noads");
        data["bonus_fb_login"] = PlayerPrefs.GetInt("bonus_fb_login");

        data["bonus_sharing"] = PlayerPrefs.GetInt("bonus_sharing");

        data["diamonds"] = PlayerPrefs.GetInt("diamonds");

        data["themes"] = PlayerPrefs.GetString("themes");
        data["selected_theme"] = PlayerPrefs.GetInt("selected_theme");

        data["balls"] = PlayerPrefs.GetString("balls");
        data["selected_ball"] = PlayerPrefs.GetInt("selected_ball");
        data["RateLater"] = PlayerPrefs.GetInt("RateLater", 0);
        data["dailygift_number"] = PlayerPrefs.GetInt("dailygift_number");
        data["dailygift_date"] = PlayerPrefs.GetString("dailygift_date");
        data["retry"] = PlayerPrefs.GetInt("retry");
        data["revive"] = PlayerPrefs.GetInt("revive");
        data["istop1"] = PlayerPrefs.GetInt("istop1");
        data["perfect_count"] = PlayerPrefs.GetInt("perfect_count");


        foreach (Item song in RemoteFilesData.instance.songList.Values) {
            if (CoreData.GetSongType(song.path, song.type) == SONGTYPE.OPEN) {
                data["beststars" + song.path] = PlayerPrefs.GetInt("beststars" + song.path);
                // Songs that already have a board score skip their raw entry, because
                // RestoreGameData rebuilds those entries from scores.
                if (!this.scores.ContainsKey(Util.SongToBoardId(song.path))) {
                    data[song.path] = PlayerPrefs.GetString(song.path);
                }
            }
        }

        foreach (AchievementObj achievement in CoreData.instance.achievementList) {
            // Only received achievements are stored, so after a restore every other achievement
            // has no status key, since all of them are deleted first.
            if (achievement.status == AchievementStatus.RECEIVED) {
                data[AchievementObj.PRE_STATUS + achievement.type.ToString()] = PlayerPrefs.GetInt(AchievementObj.PRE_STATUS + achievement.type.ToString(), 0);
            }
        }


        return Utilities.ToJson(data);
    }

    /// <summary>
    /// Order matters: per-song keys are wiped and rebuilt from scores, achievement statuses are
    /// deleted, and then the JSON is applied on top. Without gameData nothing runs; if the JSON
    /// fails to deserialise, only UpdateAchievement and Save run.
    /// </summary>
    public void RestoreGameData() {
        if (gameData == null) {
            return;
        }

        object data = Facebook.MiniJSON.Json.Deserialize(gameData);

        if (data != null) {
            PlayerPrefs.SetInt("opened_song_total", 0);
            if (this.scores != null) {
                foreach (Item song in RemoteFilesData.instance.songList.Values) {
                    PlayerPrefs.DeleteKey("bestscore" + song.path);
                    PlayerPrefs.DeleteKey("beststars" + song.path);
                    PlayerPrefs.DeleteKey(song.path);
                }
                foreach (KeyValuePair<string, int> pair in this.scores) {
                    // Each scored board becomes an OPEN song with that best score, which covers
                    // the songs that GetGameData left out of the JSON.
                    PlayerPrefs.SetInt("bestscore" + Util.BoardToSongId(pair.Key), pair.Value);
                    PlayerPrefs.SetString(Util.BoardToSongId(pair.Key), SONGTYPE.OPEN.ToString());
                }
            }
            foreach (AchievementObj achievement in CoreData.instance.achievementList) {
                PlayerPrefs.DeleteKey(AchievementObj.PRE_STATUS + achievement.type.ToString());
            }
            foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)data) {
                switch (pair.Key) {
                    case "diamonds":
                        int dia;
                        if (int.TryParse(pair.Value.ToString(), out dia)) {
                            CoreData.instance.SetDiamonds(dia);
                        }
                        break;
                    case "noads":
                    case "bonus_fb_login":
                    case "bonus_sharing":
                    case "selected_theme":
                    case "selected_ball":
                    case "dailygift_number":
                    case "RateLater":
                    case "retry":
                    case "revive":
                    case "istop1":
                    case "perfect_count":
                        DataUpdate_Int(pair);
                        break;

                    default:
                        // Keys such as themes, balls, dailygift_date and song paths fall through
                        // to here and are stored as strings.
                        if (pair.Key.Contains("beststars") || pair.Key.Contains("bestscore") || pair.Key.Contains(AchievementObj.PRE_STATUS)) {
                            DataUpdate_Int(pair);
                        } else {
                            PlayerPrefs.SetString(pair.Key, pair.Value.ToString());
                        }
                        break;
                }

            }
        }
        CoreData.instance.UpdateAchievement();
        PlayerPrefs.Save();
    }

    private void DataUpdate_Int(KeyValuePair<string, object> pair) {
        int data;
        // JSON numbers are read back from their text; a value that fails to parse is skipped, and
        // nothing is written for that key.
        if (int.TryParse(pair.Value.ToString(), out data)) {
            PlayerPrefs.SetInt(pair.Key, data);
        }
    }
}
