/*
 * Keeps one persistent sound player that preloads named clips two seconds after startup and plays
 * them on demand when sound is enabled in Configuration. Each Play method passes its clip name to
 * PlaySingleSound. That method rotates through four AudioPlayer channels, so up to four effects
 * can overlap before a channel is reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Next channel to play on, cycling from 0 to 3.
    /// </summary>
    int channel;
    private string gameButton = "click";
    /// <summary>
    /// Unity serializes these public names, so the Inspector can replace the clip names. The
    /// private button click name stays fixed.
    /// </summary>
    public string gameCompleted = "gameCompleted";
    public string star = "star";
    public string die = "die";
    public string select = "select";
    public string coins = "coins";
    public string impactExtend = "impactExtend";
    public string buy = "buy";
    public string checkPoint = "checkPoint";
    public string diamond = "diamond";
    public float soundVolume = 0.2f;

    public static SoundManager instance; // Allow Other Scene To Access This Script

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        StartCoroutine(DelayLoad());
    }

    IEnumerator DelayLoad()
    {
        // Loading waits two seconds after Start, and it loads whichever clip names the fields hold
        // at that moment.
        yield return new WaitForSeconds(2f);
        //Load sound
        AudioPlayer.Load(gameButton);
        AudioPlayer.Load(gameCompleted);
        AudioPlayer.Load(star);
        AudioPlayer.Load(die);
        AudioPlayer.Load(select);
        AudioPlayer.Load(coins);
        AudioPlayer.Load(impactExtend);
        AudioPlayer.Load(buy);
        AudioPlayer.Load(checkPoint);
        AudioPlayer.Load(diamond);
    }

    public void PlaySingleSound(string type)
    {
        if (Configuration.instance.SoundIsOn())
        {
            AudioPlayer.Play(channel, type, soundVolume, false);
            channel++;
            // After channels 0, 1, 2 and 3 have been used, the counter wraps back to 0.
            if (channel == 4)
            {
                channel = 0;
            }
        }
    }

    public void PlayGameButton()
    {
        PlaySingleSound(gameButton);
    }

    public void PlaySelect()
    {
        PlaySingleSound(select);
    }

    public void PlayGameCompleted()
    {
        PlaySingleSound(gameCompleted);
    }

    public void PlayDie()
    {
        PlaySingleSound(die);
    }

    public void PlayStar()
    {
        PlaySingleSound(star);
    }

    public void PlayCheckPoint()
    {
        PlaySingleSound(checkPoint);
    }

    /// <summary>
    /// Plays the same coins clip as PlayCoins.
    /// </summary>
    public void PlayCollect()
    {
        PlaySingleSound(coins);
    }

    public void PlayCoins()
    {
        PlaySingleSound(coins);
    }

    public void PlayImpactExtend()
    {
        PlaySingleSound(impactExtend);
    }

    public void PlayBuy()
    {
        PlaySingleSound(buy);
    }

    public void PlayDiamond()
    {
        PlaySingleSound(diamond);
    }
}
