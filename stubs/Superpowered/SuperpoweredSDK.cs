// Stand-in for the Superpowered native music-player plug-in: plays a loaded mp3 by the clock (no sound).
using System.IO;
using UnityEngine;

public class SuperpoweredSDK : MonoBehaviour
{
    public static SuperpoweredSDK instance;
    public string sdCardPath;
    public string deviceCountry = "US";
    public float musicLength;

    string loaded;
    bool playing;
    float position;
    float startedAt;
    float speed = 1f;
    float volume = 1f;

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

    public bool LoadMusic(string path)
    {
        Unload();
        if (path != null && path.StartsWith("file://"))
        {
            path = path.Substring(7);
        }
        try
        {
            using (FileStream fs = File.OpenRead(path))
            {
                musicLength = (float)new NLayer.MpegFile(fs).Duration.TotalSeconds;
            }
        }
        catch
        {
            musicLength = 0f;
        }
        if (musicLength <= 0f)
        {
            musicLength = 0f;
            return false;
        }
        loaded = path;
        return true;
    }

    public bool IsReady()
    {
        return loaded != null;
    }

    public float GetPosition()
    {
        if (playing)
        {
            float now = Time.realtimeSinceStartup;
            position += (now - startedAt) * speed;
            startedAt = now;
            if (position >= musicLength)
            {
                position = musicLength;
                playing = false;
            }
        }
        return position;
    }

    public void SetPosition(float t, bool play)
    {
        position = Mathf.Clamp(t, 0f, musicLength);
        playing = play && IsReady() && position < musicLength;
        startedAt = Time.realtimeSinceStartup;
    }

    public void SmoothPlay(float fade)
    {
        SetPosition(GetPosition(), true);
    }

    public void SmoothStop(float fade = 0.5f)
    {
        GetPosition();
        playing = false;
    }

    public void SetVolume(float v)
    {
        volume = v;
    }

    public void SetSpeed(float s)
    {
        GetPosition();
        speed = s;
    }

    public bool IsPlaying()
    {
        GetPosition();
        return playing;
    }

    public void RemoveMusic(string path)
    {
        if (loaded != null && (loaded == path || loaded.EndsWith("/" + path)))
        {
            Unload();
        }
    }

    public string AndroidSdCardPath()
    {
        return sdCardPath;
    }

    public string GetDeviceCountry()
    {
        return deviceCountry;
    }

    void Unload()
    {
        loaded = null;
        playing = false;
        position = 0f;
        musicLength = 0f;
    }
}
