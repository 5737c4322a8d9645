/*
 * Persists player progress in PlayerPrefs: diamonds, the selected ball and theme, and each song's
 * best score, stars, type and version. It also stores the status of every ball and theme. A single
 * instance survives scene loads and keeps an achievement list filled from stored statuses, while
 * most accessors are static and work directly on PlayerPrefs keys. Ball and theme statuses share
 * one encoding, a string with one digit per item, read and written through GetStatusList and
 * SetStatus.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoreData : MonoBehaviour
{
    /// <summary>
    /// Fixed lengths of the ball and theme status strings. Ids passed to the status methods must be
    /// below them.
    /// </summary>
    public const int ballCount = 6;
    public const int themeCount = 5;

    public static CoreData instance;

    public Gradient[] ballGradient;
    [HideInInspector]
    public List<AchievementObj> achievementList;

    string currentSong = string.Empty;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            // Builds one entry per AchievementType value, in enum order.
            achievementList = new List<AchievementObj>();
            foreach (AchievementType type in System.Enum.GetValues(typeof(AchievementType)))
            {
                achievementList.Add(new AchievementObj { type = type });
            }
            UpdateAchievement();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void UpdateAchievement()
    {
        foreach (AchievementObj achievement in achievementList)
        {
            // Achievements that were never stored read as LOCK.
            achievement.status = (AchievementStatus)PlayerPrefs.GetInt(AchievementObj.PRE_STATUS + achievement.type.ToString(), (int)AchievementStatus.LOCK);
        }
    }

    public int GetDiamonds()
    {
        return PlayerPrefs.GetInt("diamonds", 0);
    }

    public void SetDiamonds(int diamonds)
    {
        PlayerPrefs.SetInt("diamonds", diamonds);
    }

    public void IncreaseDiamonds(int amount)
    {
        // Reads the stored total, adds to it and writes it back, so a negative amount subtracts.
        SetDiamonds(GetDiamonds() + amount);
    }

    public Item GetCurrentSong()
    {
        Item song;
        // Looks in the remote catalogue first, then the local songs. If neither has the path, the
        // default value is returned.
        if (!RemoteFilesData.instance.songList.TryGetValue(currentSong, out song))
        {
            RemoteFilesData.instance.localSongList.TryGetValue(currentSong, out song);
        }
        return song;
    }

    public void SetCurrentSong(string path)
    {
        currentSong = path;
    }

    // Stores the theme a song is played with: the selected one, or a random opened one.
    public void SetSelectedThemeBySong(string songPath, bool random)
    {
        int theme = PlayerPrefs.GetInt("selected_theme", 0);
        if (random)
        {
            List<int> opened = new List<int>();
            for (int i = 0; i < themeCount; i++)
            {
                if (GetThemeStatus(i) != THEME_STATUS.LOCKED)
                {
                    opened.Add(i);
                }
            }
            // If no theme counts as opened, the globally selected theme is kept.
            if (opened.Count > 0)
            {
                // The upper bound is excluded, so every index in the opened list can be picked.
                theme = opened[Random.Range(0, opened.Count)];
            }
        }
        PlayerPrefs.SetInt("theme_" + songPath, theme);
    }

    public static int GetSelectedBall()
    {
        return PlayerPrefs.GetInt("selected_ball", 0);
    }

    public static void SetSelectedBall(int id)
    {
        PlayerPrefs.SetInt("selected_ball", id);
    }

    public static int GetSelectedTheme(string songID)
    {
        // A song's own stored theme wins; otherwise the global selection is used.
        if (PlayerPrefs.HasKey("theme_" + songID))
        {
            return PlayerPrefs.GetInt("theme_" + songID);
        }
        return PlayerPrefs.GetInt("selected_theme", 0);
    }

    public static void SetSelectedTheme(int id)
    {
        PlayerPrefs.SetInt("selected_theme", id);
    }

    public static int GetBestScore(string songId)
    {
        return PlayerPrefs.GetInt("bestscore" + songId, 0);
    }

    public static void SetBestScore(int score, string songId)
    {
        PlayerPrefs.SetInt("bestscore" + songId, score);
    }

    public static int GetBestStars(string path)
    {
        return PlayerPrefs.GetInt("beststars" + path, 0);
    }

    public static void SetBestStars(int stars, string path)
    {
        PlayerPrefs.SetInt("beststars" + path, stars);
    }

    public static SONGTYPE GetSongType(string path, string defaultType)
    {
        SONGTYPE type;
        // The key is the song path itself, with no prefix.
        string stored = PlayerPrefs.GetString(path, string.Empty);
        // Parsing ignores case. If neither the stored text nor the default parses, type stays at
        // the enum's zero value.
        System.Enum.TryParse(stored == string.Empty ? defaultType : stored, true, out type);
        return type;
    }

    public static void SetSongType(string path, SONGTYPE type)
    {
        PlayerPrefs.SetString(path, type.ToString());
    }

    public static void OpenSong(string path)
    {
        SetSongType(path, SONGTYPE.OPEN);
        // Adds one on every call, whether or not the song was already open.
        PlayerPrefs.SetInt("opened_song_total", SongUnlockCount() + 1);
    }

    public static int SongUnlockCount()
    {
        return PlayerPrefs.GetInt("opened_song_total", 0);
    }

    public static int GetSongVersion(string song)
    {
        return PlayerPrefs.GetInt("version" + song, 0);
    }

    public static void SetSongVersion(string song, int version)
    {
        PlayerPrefs.SetInt("version" + song, version);
    }

    // The grid phases with decoy copies are the new group's side of the A/B test.
    public static bool CheckNewChallenge()
    {
        return Configuration.IsABTestNew();
    }

    public static THEME_STATUS GetBallStatus(int id)
    {
        // Subtracting '0' turns the stored digit back into the enum value.
        return (THEME_STATUS)(GetStatusList("balls", ballCount)[id] - '0');
    }

    public static void SetBallStatus(int id, THEME_STATUS status)
    {
        SetStatus("balls", ballCount, id, status);
    }

    public static THEME_STATUS GetThemeStatus(int id)
    {
        return (THEME_STATUS)(GetStatusList("themes", themeCount)[id] - '0');
    }

    public static void SetThemeStatus(int id, THEME_STATUS status)
    {
        SetStatus("themes", themeCount, id, status);
    }

    // One digit per item, the THEME_STATUS value; item 0 is CURRENT until something is stored.
    static string GetStatusList(string key, int count)
    {
        string list = PlayerPrefs.GetString(key, string.Empty);
        if (list == string.Empty)
        {
            // With count 5 and nothing stored, the list is the CURRENT digit followed by four
            // '0's.
            list = ((int)THEME_STATUS.CURRENT).ToString();
        }
        // PadRight never shortens a string. A stored list shorter than count is padded the same
        // way, so any later items read as status 0.
        return list.PadRight(count, '0');
    }

    static void SetStatus(string key, int count, int id, THEME_STATUS status)
    {
        char[] list = GetStatusList(key, count).ToCharArray();
        // Rewrites one digit and stores the whole string again. A status value must be 0 to 9 to
        // fit in one character.
        list[id] = (char)('0' + (int)status);
        PlayerPrefs.SetString(key, new string(list));
    }
}
