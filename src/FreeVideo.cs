/*
 * Chooses on Awake which free reward the popup offers, then grants it. When
 * ItweenShakeEffect.isShake() is true, the offer is the hourly diamond gift. Otherwise it is the
 * first locked ball, then the first locked theme, then the first song that is not open; with none
 * of these it stays the diamond video. Watch_Click pays the hourly gift at once or asks AdsManager
 * for a rewarded video. CompletedVideoAds unlocks the chosen item and closes.
 */
using UnityEngine;

public class FreeVideo : MonoBehaviour
{
    public static FreeVideo instance;
    public FREEVIDEO_TYPE type = FREEVIDEO_TYPE.DIAMOND;
    public int itemId;
    public string songPath;

    void Awake()
    {
        // ShowPopUp opens no second popup while this one exists; once Close destroys it, Unity's
        // null test on instance is true again.
        instance = this;
        if (ItweenShakeEffect.isShake())
        {
            type = FREEVIDEO_TYPE.HOURLY;
            return;
        }
        for (int i = 0; i < CoreData.ballCount; i++)
        {
            if (CoreData.GetBallStatus(i) == THEME_STATUS.LOCKED)
            {
                type = FREEVIDEO_TYPE.BALL;
                itemId = i;
                return;
            }
        }
        for (int i = 0; i < CoreData.themeCount; i++)
        {
            if (CoreData.GetThemeStatus(i) == THEME_STATUS.LOCKED)
            {
                type = FREEVIDEO_TYPE.THEME;
                itemId = i;
                return;
            }
        }
        foreach (Item song in RemoteFilesData.instance.songList.Values)
        {
            if (CoreData.GetSongType(song.path, song.type) != SONGTYPE.OPEN)
            {
                type = FREEVIDEO_TYPE.SONG;
                songPath = song.path;
                return;
            }
        }
    }

    public static void ShowPopUp()
    {
        if (instance == null)
        {
            Util.ShowPopUp("FreeVideo");
        }
    }

    public void Watch_Click()
    {
        // The hourly gift needs no video.
        if (type == FREEVIDEO_TYPE.HOURLY)
        {
            TopBar.instance.UpdateDiamond(Configuration.instance.diamondsVideoBonus, Income_Type.HOURLY_GIFT);
            Configuration.SetGiftTime("hourlygift_time");
            Close();
            return;
        }
        VIDEOREWARD reward = VIDEOREWARD.GETDIAMOND;
        if (type == FREEVIDEO_TYPE.BALL)
        {
            reward = VIDEOREWARD.UNLOCKBALL;
        }
        else if (type == FREEVIDEO_TYPE.THEME)
        {
            reward = VIDEOREWARD.UNLOCKTHEME;
        }
        else if (type == FREEVIDEO_TYPE.SONG)
        {
            reward = VIDEOREWARD.UNLOCKSONG;
        }
        AdsManager.instance.ShowRewardAds(reward);
    }

    public void CompletedVideoAds()
    {
        // A DIAMOND offer matches no branch here and only closes the popup.
        if (type == FREEVIDEO_TYPE.BALL)
        {
            CoreData.SetBallStatus(itemId, THEME_STATUS.OPENED);
            AnalyticHelper.Item_Buy(Buy_Type.BALL, itemId.ToString());
        }
        else if (type == FREEVIDEO_TYPE.THEME)
        {
            CoreData.SetThemeStatus(itemId, THEME_STATUS.OPENED);
        }
        else if (type == FREEVIDEO_TYPE.SONG)
        {
            CoreData.OpenSong(songPath);
            AnalyticHelper.Item_Buy(Buy_Type.SONG, songPath);
            if (SongList.instance != null)
            {
                SongList.instance.ShowSongs();
            }
        }
        Close();
    }

    public void IncreaseDiamondsVideoBonus()
    {
        // Adds 5 per call up to 30: 20 becomes 25, 28 becomes 30, and 30 stays 30.
        Configuration.instance.diamondsVideoBonus = System.Math.Min(Configuration.instance.diamondsVideoBonus + 5, 30);
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
