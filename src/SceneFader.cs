/*
 * Keeps one persistent fader that shows an overlay while it switches scenes. When a song is given,
 * it first makes sure the song's audio file is on the device. For a catalogue song it downloads
 * new data if needed and waits, showing percent progress, until RemoteFilesData reports the file
 * ready. It then loads the file into the Superpowered player and marks the song current before
 * loading the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour
{
    public static SceneFader instance;
    public GameObject overlay;
    public Text progressText;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void FadeTo(string scene, string song)
    {
        StartCoroutine(FadeToScene(scene, song));
    }

    IEnumerator FadeToScene(string scene, string song)
    {
        ShowOverlay();
        if (song != null)
        {
            RemoteFilesData data = RemoteFilesData.instance;
            string path = song;
            if (!data.IsLocalSong(song))
            {
                // A local song plays from its own path; a catalogue song plays from its local
                // copy.
                path = RemoteFilesData.LocalPath(song);
                bool download = data.IsNewData(song);
                if (download)
                {
                    data.PrepareRemoteData(song);
                }
                // A bundled song is being copied from the APK; a download can also end in an error.
                while (data.currentFileStatus != FILE_DATA_STATUS.READY)
                {
                    string error = download ? data.GetError() : null;
                    // On an error the overlay hides and the scene is not loaded, so the player
                    // stays where they were.
                    if (error != null || data.currentFileStatus == FILE_DATA_STATUS.ERROR)
                    {
                        if (error != null)
                        {
                            SetError(error);
                        }
                        HideOverlay();
                        yield break;
                    }
                    if (progressText != null)
                    {
                        // GetProgress is used as a 0 to 1 fraction and truncated: 0.427 shows 42%.
                        progressText.text = (int)(data.GetProgress() * 100) + "%";
                    }
                    yield return null;
                }
            }
            SuperpoweredSDK.instance.LoadMusic(path);
            CoreData.instance.SetCurrentSong(song);
        }
        HideOverlay();
        SceneManager.LoadScene(scene);
    }

    public void ShowOverlay()
    {
        if (progressText != null)
        {
            progressText.text = string.Empty;
        }
        if (overlay != null)
        {
            overlay.SetActive(true);
        }
    }

    public void HideOverlay()
    {
        if (overlay != null)
        {
            overlay.SetActive(false);
        }
    }

    public void SetError(string error)
    {
        Util.ShowMessage(error);
    }
}
