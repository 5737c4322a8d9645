/*
 * Base class for the ad providers that AdsManager holds as its main and secondary networks. Each
 * subclass implements banner loading and display, plus caching and showing of rewarded and
 * interstitial videos, and reports whether a video is available before showing it.
 */
using UnityEngine;

public abstract class AdNetwork : MonoBehaviour
{
    public enum BANNER_STATUS
    {
        LOADING,
        LOADED,
        FAILED
    }

    public BANNER_STATUS bannerStatus;

    public abstract void init();
    public abstract void loadBanner();
    public abstract void showBanner();
    public abstract void hideBanner();
    public abstract void cacheAdVideo();
    public abstract bool isAdVideoAvailable();
    public abstract void showAdVideo();
    public abstract void cacheInterstitialVideo();
    public abstract bool isInterstitialVideoAvailable();
    public abstract void showInterstitialVideo();
}
