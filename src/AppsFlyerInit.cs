/*
 * Initializes and then starts AppsFlyer with the key and iOS app id set in the inspector.
 */
using UnityEngine;

public class AppsFlyerInit : MonoBehaviour
{
    public string iosAppId;
    public string appsFlyerKey;

    void Start()
    {
        AppsFlyer.initSDK(appsFlyerKey, iosAppId);
        AppsFlyer.startSDK();
    }
}
