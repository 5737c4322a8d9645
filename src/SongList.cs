/*
 * Builds one text row per song, catalogue songs first and then local ones, and handles a tap on a
 * row. ShowSongs rebuilds every row at Start, whenever RemoteFilesData raises onSongListLoaded,
 * and after each purchase or removal. Play opens an open song and requests a video for a video
 * song. Otherwise it spends diamonds if enough are held, or reports how many are missing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SongList : MonoBehaviour
{
    public static SongList instance;

    void Awake()
    {
        instance = this;
        // The handler is added in Awake and removed in OnDestroy, so the loader never calls a
        // destroyed list.
        RemoteFilesData.instance.onSongListLoaded += ShowSongs;
    }

    void Start()
    {
        ShowSongs();
    }

    void OnDestroy()
    {
        if (RemoteFilesData.instance != null)
        {
            RemoteFilesData.instance.onSongListLoaded -= ShowSongs;
        }
    }

    public void ShowSongs()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject old = transform.GetChild(i).gameObject;
            // Detaching first takes the old rows out of the layout at once, since Destroy only
            // removes them at the end of the frame.
            old.transform.SetParent(null, false);
            Destroy(old);
        }
        foreach (Item song in RemoteFilesData.instance.songList.Values)
        {
            AddRow(song);
        }
        foreach (Item song in RemoteFilesData.instance.localSongList.Values)
        {
            AddRow(song);
        }
    }

    void AddRow(Item song)
    {
        // The row's name is the song's path: Play and OpenSong read it back.
        GameObject row = new GameObject(song.path);
        row.transform.SetParent(transform, false);
        SONGTYPE type = CoreData.GetSongType(song.path, song.type);
        // A locked song shows its price: "Song (video)" for a video song and "Song (40)" for one
        // costing 40 diamonds.
        string price = type == SONGTYPE.VIDEO ? "video" : song.diamonds.ToString();
        row.AddComponent<Text>().text = type == SONGTYPE.OPEN ? song.name : song.name + " (" + price + ")";
    }

    Item GetSong(string path)
    {
        Item song;
        if (!RemoteFilesData.instance.songList.TryGetValue(path, out song))
        {
            RemoteFilesData.instance.localSongList.TryGetValue(path, out song);
        }
        return song;
    }

    public void Play(Transform row)
    {
        Item song = GetSong(row.name);
        if (song == null)
        {
            return;
        }
        SONGTYPE type = CoreData.GetSongType(song.path, song.type);
        if (type == SONGTYPE.OPEN)
        {
            Util.GoToGamePlay(song.path);
        }
        else if (type == SONGTYPE.VIDEO)
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, row);
        }
        else
        {
            int diamonds = CoreData.instance.GetDiamonds();
            if (diamonds >= song.diamonds)
            {
                TopBar.instance.UpdateDiamond(-song.diamonds);
                OpenSong(row);
            }
            else
            {
                // With 25 held and a price of 40, the message asks for 15 more.
                Util.ShowNeedMore(song.diamonds - diamonds);
            }
        }
    }

    public void OpenSong(Transform row)
    {
        CoreData.OpenSong(row.name);
        AnalyticHelper.Item_Buy(Buy_Type.SONG, row.name);
        ShowSongs();
    }

    public void PrepareShowFileSelector(float delay)
    {
        StartCoroutine(ShowFileSelector(delay));
    }

    IEnumerator ShowFileSelector(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (FileSelector.instance == null)
        {
            Util.ShowPopUp("FileSelector");
        }
    }

    public void Upload_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UPLOADSONG);
    }

    public void RemoveLocal(string path)
    {
        RemoteFilesData.instance.RemoveSongLocal(path);
        AnalyticHelper.LocalSongAdd(2);
        ShowSongs();
    }
}
