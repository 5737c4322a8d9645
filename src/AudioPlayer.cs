using System.Collections.Generic;
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
    static AudioPlayer instance;
    public int numChannels = 4;
    public bool sound = true;

    struct AudioPlayerData {
        public int id;
        public float time;
        public bool flag;
    }

    static Dictionary<string, AudioPlayerData> dictionary;
    static AudioPlayerData[] streams;

#if UNITY_ANDROID
    static AndroidJavaObject androidSoundPool;
    static AndroidJavaObject androidMediaPlayer;
#endif

    static bool paused;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
    }

    public static bool GetSound()
    {
        return instance.sound;
    }

    public static void SetSound(bool sound) {
        instance.sound = sound;
    }

    void Initialize()
    {
        dictionary = new Dictionary<string, AudioPlayerData>();
        streams = new AudioPlayerData[numChannels];

#if UNITY_ANDROID
        int maxStreams = numChannels;
        int streamType = 3;   // STREAM_MUSIC
        int srcQuality = 0;
        androidSoundPool = new AndroidJavaObject("android.media.SoundPool", maxStreams, streamType, srcQuality);
        androidMediaPlayer = new AndroidJavaObject("android.media.MediaPlayer");
#endif
    }

    void OnDestroy()
    {
#if UNITY_ANDROID
        if (androidMediaPlayer != null)
        {
            androidMediaPlayer.Call("release");
            androidMediaPlayer.Dispose();
            androidMediaPlayer = null;
        }

        if (androidSoundPool != null)
        {
            androidSoundPool.Call("release");
            androidSoundPool.Dispose();
            androidSoundPool = null;
        }
#endif

        streams = null;
        dictionary = null;
    }

    void Update()
    {
        if (!instance.sound || paused)
            return;

        float dt = Time.deltaTime;

        if (dt == 0f)
            return;

        for (int i = 0; i < instance.numChannels; i++)
        {
            if (streams[i].id != 0)
            {
                streams[i].time -= dt;
                if (streams[i].time < 0f)
                    streams[i].time = 0f;
            }
        }
    }

    // We can preload sounds, however that's not strictly necessary because we can
    // also load them when first playing them.Preloading means we can get a
    // SoundPool ID for every sound, even before it has been played.But any call
    // to Play() will stop any previously playing sound on that channel.

    public static void Load(string name)
    {
#if UNITY_ANDROID
        if (androidSoundPool == null || androidMediaPlayer == null || dictionary.ContainsKey(name))
            return;

        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject assets = activity.Call<AndroidJavaObject>("getAssets"))
        using (AndroidJavaObject fd = assets.Call<AndroidJavaObject>("openFd", name + ".mp3"))  // extension is needed!
        {
            float duration = 1f;

            long offset = fd.Call<long>("getStartOffset");
            long length = fd.Call<long>("getLength");

            using (AndroidJavaObject descriptor = fd.Call<AndroidJavaObject>("getFileDescriptor"))
            {
                // Figure out the duration of the sound.

                // It might seem a tad inefficient to both preload MediaPlayer and
                // SoundPool, but we really need both objects:

                // - MediaPlayer is used for checking how long each sound is. How I
                //   wish there was an easier way to do this...

                // - SoundPool is used for actually playing the sounds.

                androidMediaPlayer.Call("reset");
                androidMediaPlayer.Call("setDataSource", descriptor, offset, length);
                androidMediaPlayer.Call("prepare");

                int ms = androidMediaPlayer.Call<int>("getDuration");
                duration = ms / 1000f;
            }

            int priority = 1;

            // This actually loads the sound - when the sound loads successfully,
            // we get back a SOUND ID that's higher than 0. We store this in our
            // dictionary so we can refer to it later (we also know the duration 
            // of each sound).

            int soundID = androidSoundPool.Call<int>("load", fd, priority);
            if (soundID != 0)
            {
                AudioPlayerData data;
                data.id = soundID;
                data.time = duration;
                data.flag = true;

                dictionary.Add(name, data);
            }
            fd.Call("close");
        }
#endif
    }

    public static void Play(int channel, string name, float volume = 1f, bool loop = false)
    {
#if UNITY_ANDROID
        if (androidSoundPool == null)
            return;

        Stop(channel);
        AudioPlayerData data;
        if (Configuration.instance.SoundIsOn() && dictionary.TryGetValue(name, out data) && data.flag)
        {
            int loopFlag = loop ? -1 : 0; // loop never or forever
            float rate = 1f;    // playback speed
            int playID = androidSoundPool.Call<int>("play",
                data.id, volume, volume, 0, loopFlag, rate);

            if (playID != 0)
            {
                streams[channel].id = playID;
                streams[channel].time = loop ? float.PositiveInfinity : data.time;
            }
        }
#endif
    }

    public static void Stop(int channel)
    {
#if UNITY_ANDROID
        if (androidSoundPool != null && streams[channel].id != 0)
        {
            androidSoundPool.Call("stop", streams[channel].id);
            streams[channel].id = 0;
            streams[channel].time = 0f;
        }
#endif
    }

    public static bool IsPlaying(int channel)
    {
#if UNITY_ANDROID
        if (androidSoundPool != null && streams[channel].time != 0f)
            return true;
#endif
        return false;

    }

    public static void Pause()
    {
#if UNITY_ANDROID
        if (androidSoundPool != null && !paused)
        {
            paused = true;
            androidSoundPool.Call("autoPause");
        }
#endif
    }

    public static void Resume()
    {
#if UNITY_ANDROID
        if (androidSoundPool != null && paused)
        {
            paused = false;

            if (instance.sound)
            {
                androidSoundPool.Call("autoResume");
            }
            else
            {
                // Because SoundPool does not provide a function for unpausing
                // only certain streams, we simply stop them all.
                for (int i = 0; i < instance.numChannels; i++)
                    Stop(i);
            }
        }
#endif
    }
}
