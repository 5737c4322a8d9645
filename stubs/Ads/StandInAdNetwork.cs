// Stand-in for the ad network SDK: videos and interstitials "load" when cached and, shown, report back to AdsManager after 1 s real time.
using System.Collections;
using UnityEngine;

public class StandInAdNetwork : AdNetwork
{
    public bool skipNextVideo;
    public bool failLoads;
    public bool bannerShown;

    bool videoReady;
    bool interstitialReady;

    public override void init()
    {
    }

    public override void loadBanner()
    {
        bannerStatus = failLoads ? BANNER_STATUS.FAILED : BANNER_STATUS.LOADED;
    }

    public override void showBanner()
    {
        bannerShown = true;
    }

    public override void hideBanner()
    {
        bannerShown = false;
    }

    public override void cacheAdVideo()
    {
        videoReady = !failLoads;
    }

    public override bool isAdVideoAvailable()
    {
        return videoReady;
    }

    public override void showAdVideo()
    {
        if (videoReady)
        {
            videoReady = false;
            StartCoroutine(Show(false));
        }
    }

    public override void cacheInterstitialVideo()
    {
        interstitialReady = !failLoads;
        if (interstitialReady)
        {
            AdsManager.instance.InterstitialAdReadyEvent();
        }
        else
        {
            AdsManager.instance.InterstitialAdLoadFailedEvent("no fill");
        }
    }

    public override bool isInterstitialVideoAvailable()
    {
        return interstitialReady;
    }

    public override void showInterstitialVideo()
    {
        if (interstitialReady)
        {
            interstitialReady = false;
            StartCoroutine(Show(true));
        }
    }

    IEnumerator Show(bool interstitial)
    {
        AdsManager.instance.ToggleGameActivities(true);
        yield return new WaitForSecondsRealtime(1f);
        if (interstitial)
        {
            AdsManager.instance.InterstitialAdClosedEvent();
        }
        else if (skipNextVideo)
        {
            skipNextVideo = false;
            AdsManager.instance.RewardedVideoAdSkipped();
            AdsManager.instance.RewardedVideoAdClosedEvent();
        }
        else
        {
            AdsManager.instance.RewardedVideoAdRewardedEvent();
            AdsManager.instance.RewardedVideoAdClosedEvent();
        }
        AdsManager.instance.ToggleGameActivities(false);
    }
}
