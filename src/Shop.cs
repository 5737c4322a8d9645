/*
 * Diamond shop popup that shows how many diamonds are missing and offers a video for more.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shop : MonoBehaviour
{
    public static Shop instance;
    public Text needMoreText;

    void Awake()
    {
        instance = this;
    }

    public void SetNeedMore(int x)
    {
        // With x = 40, the localized text gets 40 in place of {0}.
        needMoreText.text = LocalizationManager.instance.GetLocalizedValue("NEED_MORE_DIAMONDS").Replace("{0}", x.ToString());
    }

    public void Video_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND);
    }

    public void IncreaseDiamondsVideoBonus()
    {
        Configuration.instance.diamondsVideoBonus = System.Math.Min(Configuration.instance.diamondsVideoBonus + 5, 30);
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
