/*
 * Theme picker that unlocks the selected theme through a video and makes it current.
 */
using UnityEngine;

public class ThemeList : MonoBehaviour
{
    public static ThemeList instance;
    public int selectedTheme;

    void Awake()
    {
        instance = this;
    }

    public void Video_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKTHEME);
    }

    public void UnlockTheme()
    {
        CoreData.SetThemeStatus(selectedTheme, THEME_STATUS.OPENED);
        // Any theme marked CURRENT goes back to OPENED first, so after the loop only selectedTheme
        // is current.
        for (int i = 0; i < CoreData.themeCount; i++)
        {
            if (CoreData.GetThemeStatus(i) == THEME_STATUS.CURRENT)
            {
                CoreData.SetThemeStatus(i, THEME_STATUS.OPENED);
            }
        }
        CoreData.SetThemeStatus(selectedTheme, THEME_STATUS.CURRENT);
        CoreData.SetSelectedTheme(selectedTheme);
        AnalyticHelper.ChangeTheme(selectedTheme);
    }
}
