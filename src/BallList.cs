/*
 * Tracks the ball selected on the home screen and unlocks it after a rewarded video.
 */
using UnityEngine;

public class BallList : MonoBehaviour
{
    public static BallList instance;
    public int selectedBall;

    void Awake()
    {
        instance = this;
    }

    public void Video_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL);
    }

    /// <summary>
    /// Leaves the selected ball as the only CURRENT one. Any CURRENT ball is demoted to OPENED,
    /// including the selection marked just before, and then the selection is set CURRENT and saved.
    /// </summary>
    public void UnlockBall()
    {
        CoreData.SetBallStatus(selectedBall, THEME_STATUS.OPENED);
        for (int i = 0; i < CoreData.ballCount; i++)
        {
            if (CoreData.GetBallStatus(i) == THEME_STATUS.CURRENT)
            {
                CoreData.SetBallStatus(i, THEME_STATUS.OPENED);
            }
        }
        CoreData.SetBallStatus(selectedBall, THEME_STATUS.CURRENT);
        CoreData.SetSelectedBall(selectedBall);
        AnalyticHelper.ChangeBall(selectedBall);
        AnalyticHelper.Item_Buy(Buy_Type.BALL, selectedBall.ToString());
    }
}
