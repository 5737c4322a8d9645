/*
 * Coordinates every ad shown by the game through one persistent singleton that forwards all
 * network work to the AdNetwork held in adn. Start picks the main or secondary network by device
 * country when a remote flag allows it, initializes it unless ads are turned off, and queues a
 * first cache after one second. A rewarded request stores its reward type and source so that
 * RewardedVideoAdRewardedEvent, when later invoked, can grant the matching reward. Interstitials
 * requested through RequestInterstitialVideo are rate-limited by adsTime, which is reset by a
 * granted reward, a closed interstitial and an app resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first AdsManager to wake; any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static AdsManager instance;

    /// <summary>
    /// Time.time of the last reset. It is set in Awake, so the first requested interstitial also
    /// waits a full RemoteVariables.AdsTime interval.
    /// </summary>
    float adsTime;

    VIDEOREWARD interstitialType = VIDEOREWARD.SKIPABLE_ENDGAME;
    /// <summary>
    /// Kept between the show call and the reward callback, together with source; only the
    /// UNLOCKSONG case reads source.
    /// </summary>
    VIDEOREWARD rewardType;
    Transform source;

    [HideInInspector]
    public AdNetwork adn;
    public AdNetwork mainAdn;
    public AdNetwork secondaryAdn;
    /// <summary>
    /// Matched against the upper-cased device country, so entries must be written in upper case to
    /// match.
    /// </summary>
    public List<string> secondaryCountries;

    bool isFirst = true;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            adsTime = Time.time;
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    void Start()
    {

        // With the flag off, or with an empty country or one not in the list, the main network is
        // used.
        if (RemoteVariables.EnablePokkt)
        {
            string country = SuperpoweredSDK.instance.GetDeviceCountry();
            if (!string.IsNullOrEmpty(country) && secondaryCountries.Contains(country.ToUpper()))
            {
                adn = secondaryAdn;
            }
            else
            {
                adn = mainAdn;
            }
        }
        else
        {
            adn = mainAdn;
        }
        if (!Configuration.instance.isNoAds)
        {
            adn.init();
        }

        StartCoroutine(PrepareVideo(1f, true));
    }
    
    /// <summary>
    /// Switches back to the main network and re-initializes it, marks the banner as LOADING, then
    /// loads the banner after a one-second delay.
    /// </summary>
    public void ChangeAdn()
    {
        adn = mainAdn;
        adn.init();
        adn.bannerStatus = AdNetwork.BANNER_STATUS.LOADING;
        StartCoroutine(PrepareShowBanner());
    }

    IEnumerator PrepareShowBanner()
    {
        yield return new WaitForSeconds(1f);
        adn.loadBanner();
    }

    /// <summary>
    /// If a video is ready it is shown and the impression logged. Otherwise a cache is requested;
    /// with wait the overlay is shown and one retry runs after three seconds with wait false, so a
    /// second miss shows the unavailable message instead of looping.
    /// </summary>
    public void ShowRewardAds(VIDEOREWARD type, Transform src = null, bool wait = true) {
        bool isAdReady = adn.isAdVideoAvailable();
        if (isAdReady) {
            adn.showAdVideo();
            rewardType = type;
            source = src;
            AnalyticHelper.Rad(Click_Impression.impression, rewardType);
        }
        else {
            adn.cacheAdVideo();
            if (wait) {
                rewardType = type;
                source = src;
                SceneFader.instance.ShowOverlay();
                StartCoroutine(WatingRewardedVideo());
            }
            else {
                Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("REWARD_VIDEO_UNAVAILABLE"));
            }
        }
    }
    
    /// <summary>
    /// WaitForSeconds counts scaled time, so while ToggleGameActivities holds Time.timeScale at 0
    /// this retry does not run.
    /// </summary>
    IEnumerator WatingRewardedVideo() {
        yield return new WaitForSeconds(3f);
        SceneFader.instance.HideOverlay();
        ShowRewardAds(rewardType, source, false);
    }
    
    public void InterstitialAdReadyEvent() {
        AnalyticHelper.FireEvent(FIRE_EVENT.VideoNoneSkipable_Loaded);
    }

    public void RequestInterstitialVideo() {
        // Example with AdsTime 30 and a reset at 100 s: a request at 125 s gives 25, which is not
        // above 30, so nothing is shown; at 131 s the ad is tried and adsTime becomes 131.
        if (!Configuration.instance.isNoAds && Time.time - adsTime > RemoteVariables.AdsTime) {
            adsTime = Time.time;
            ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
        }
    }

    /// <summary>
    /// Interstitial caching is skipped when ads are off, but the first-load rewarded cache below
    /// runs either way.
    /// </summary>
    IEnumerator PrepareVideo(float delay = 0f, bool isFirstLoad = false) {
        
        if(!Configuration.instance.isNoAds)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay);
            }

            adn.cacheInterstitialVideo();
        }

        if (isFirstLoad && !adn.isAdVideoAvailable())
        {
            adn.cacheAdVideo();
        }

    }

    public void LoadBanner()
    {
        if (!Configuration.instance.isNoAds)
        {
            adn.loadBanner();
        }
    }

    public void ShowBanner()
    {
        // Banner calls are skipped once the network reports FAILED.
        if(!Configuration.instance.isNoAds
           && adn.bannerStatus != AdNetwork.BANNER_STATUS.FAILED)
        {
            adn.showBanner();
        }
    }

    public void HideBanner()
    {
        if (!Configuration.instance.isNoAds
            && adn.bannerStatus != AdNetwork.BANNER_STATUS.FAILED)
        {
            adn.hideBanner();
        }
    }

    /// <summary>
    /// Reports FAILED when ads are off, so callers handle disabled ads like a failed banner.
    /// </summary>
    public AdNetwork.BANNER_STATUS GetBannerStatus() {
        if (!Configuration.instance.isNoAds) {
            return adn.bannerStatus;
        }
        return AdNetwork.BANNER_STATUS.FAILED;
    }

    /// <summary>
    /// Skips the adsTime check. If nothing is ready it only starts caching with no delay and does
    /// not show the ad once loaded.
    /// </summary>
    public void ShowInterstitialVideo(VIDEOREWARD type)
    {
        interstitialType = type;
        if (isFirst)
        {
            isFirst = false;
        }

        bool isAdReady = adn.isInterstitialVideoAvailable();
        if (isAdReady)
        {
            adn.showInterstitialVideo();
            AnalyticHelper.Fad(Click_Impression.impression);
        }
        else
        {
            StartCoroutine(PrepareVideo());
        }
    }

    public void InterstitialAdClickedEvent()
    {
        AnalyticHelper.Fad(Click_Impression.click);
    }

    public void RewardedVideoClickedEvent()
    {
        AnalyticHelper.Rad(Click_Impression.click, rewardType);
    }

    public void InterstitialAdLoadFailedEvent(string error) {
        AnalyticHelper.FireEvent(FIRE_EVENT.VideoNoneSkipable_LoadFailed);
    }

    /// <summary>
    /// Pausing freezes scaled time and stops the home music; HomeManager is checked because it may
    /// not exist in the current scene.
    /// </summary>
    public void ToggleGameActivities(bool isPause = true)
    {
        if (isPause)
        {
            Time.timeScale = 0;
            if (HomeManager.instance != null)
            {
                HomeManager.instance.groundMusic.StopMusic(false);
            }
        }
        else
        {
            Time.timeScale = 1;
            if (HomeManager.instance != null)
            {
                HomeManager.instance.groundMusic.ResumeMusic();
            }
        }
    }

    /// <summary>
    /// Restarts the interval and caches the next interstitial right away.
    /// </summary>
    public void InterstitialAdClosedEvent() {
        adsTime = Time.time;
        StartCoroutine(PrepareVideo());
    }

    /// <summary>
    /// Resetting adsTime here keeps an interstitial from following a rewarded video within the
    /// AdsTime interval.
    /// </summary>
    public void RewardedVideoAdRewardedEvent()
    {
        adsTime = Time.time;
        switch (rewardType)
        {
            // Each unlock case gives priority to an open FreeVideo screen before falling back to
            // the list that made the request.
            case VIDEOREWARD.UNLOCKBALL:
                if (FreeVideo.instance != null)
                {
                    FreeVideo.instance.CompletedVideoAds();
                }
                else if (BallList.instance != null)
                {
                    BallList.instance.UnlockBall();
                }
                break;
            case VIDEOREWARD.UNLOCKTHEME:
                if (FreeVideo.instance != null)
                {
                    FreeVideo.instance.CompletedVideoAds();
                }
                else if (ThemeList.instance != null)
                {
                    ThemeList.instance.UnlockTheme();
                }
                break;
            case VIDEOREWARD.UNLOCKSONG:
                if (FreeVideo.instance != null)
                {
                    FreeVideo.instance.CompletedVideoAds();
                }
                else if (source != null)
                {
                    SongList.instance.OpenSong(source);
                }
                else if (UIController.ui != null)
                {
                    UIController.ui.gameover.GetComponent<GameCompletedUI>().UnlockedVideo();
                }
                break;
            // Uses GameController and UIController without null checks, so it needs a running game
            // scene.
            case VIDEOREWARD.CONTINUE:
                GameController.controller.GameContinue(SONG_PLAY_COST.RewardVideo);
                UIController.ui.continueui.SetActive(false);
                break;
            // Credits the video bonus first, then both FreeVideo and Shop raise their bonus if
            // present.
            case VIDEOREWARD.GETDIAMOND:
                TopBar.instance.UpdateDiamond(Configuration.instance.diamondsVideoBonus, Income_Type.VIDEO);
                if (FreeVideo.instance != null)
                {
                    FreeVideo.instance.IncreaseDiamondsVideoBonus();
                }
                if (Shop.instance != null)
                {
                    Shop.instance.IncreaseDiamondsVideoBonus();
                }
                break;
            case VIDEOREWARD.UPLOADSONG:
                SongList.instance.PrepareShowFileSelector(0.3f);
                break;
            case VIDEOREWARD.X2DIAMOND:
                if (UIController.ui != null) {
                    UIController.ui.gameover.GetComponent<GameCompletedUI>().X2DiamondFinish();
                }
                break;
        }
    }

    /// <summary>
    /// Re-caches a video and, if the continue prompt is visible, cancels it since no reward will
    /// come.
    /// </summary>
    public void RewardedVideoAdSkipped()
    {
        Util.ShowMessage("Rewarded video was skipped!");
        adn.cacheAdVideo();
        if (UIController.ui != null && UIController.ui.continueui.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }
    }

    public void RewardedVideoAdClosedEvent()
    {
        adn.cacheAdVideo();
    }

    public void RewardedVideoAdShowFailedEvent(string error)
    {
        Util.ShowMessage("VideoError: " + error);
    }

    /// <summary>
    /// pauseStatus is false on resume, so returning to the app restarts the interstitial interval.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            adsTime = Time.time;
        }
    }

}
