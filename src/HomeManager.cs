using System.Collections;
using UnityEngine;

public class HomeManager : MonoBehaviour
{
    public static HomeManager instance;
    public GroundMusic groundMusic;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        StartCoroutine(ShowSongs());
    }

    // IsReady starts the catalogue (bundled, cached or downloaded) and turns true once it is in.
    IEnumerator ShowSongs()
    {
        while (!RemoteFilesData.instance.IsReady())
        {
            yield return null;
        }
        if (SongList.instance != null)
        {
            SongList.instance.ShowSongs();
        }
    }
}
