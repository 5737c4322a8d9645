/*
 * Handles the continue screen's buttons: watch a rewarded video to continue, or give up and show
 * the game-over panel.
 */
using UnityEngine;

public class ContinueUI : MonoBehaviour
{
    public void Continue_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.CONTINUE);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
        UIController.ui.gameover.SetActive(true);
    }
}
