/// <summary>
/// Event list
/// </summary>
public enum FIRE_EVENT
{
    /// <summary>
    /// Start is 0, and each later member is one more than the member above it, so inserting or
    /// reordering members changes every later value.
    /// </summary>
    Start,
    Play,
    Continue,
    Finish,
    Button_Menu,
    Button_FreeVideo,
    Button_Share,
    Button_Tips,
    Button_Replay,
    Button_DailyReward,
    Button_Shop,
    Button_Settings,
    Button_Rate_Us,
    Button_Remove_Ads,
    Wrong_Play,
    Wrong_Play_Fixed,
    First_Open_Game,
    /// <summary>
    /// The five daily reward members hold consecutive values 17 to 21, so DailyReward_1 plus 2
    /// gives DailyReward_3.
    /// </summary>
    DailyReward_1,
    DailyReward_2,
    DailyReward_3,
    DailyReward_4,
    DailyReward_5,
    Change_Language,
    Change_Theme,
    Change_Ball,
    VideoNoneSkipable_Attempt,
    VideoNoneSkipable_Play,
    VideoNoneSkipable_Finish,
    VideoNoneSkipable_Loaded,
    VideoNoneSkipable_LoadFailed,
    VideoSkipable_Attempt,
    VideoSkipable_Play,
    VideoSkipable_Finish,
    PreviewSong,
    Facebook_Login,
    Facebook_Share,
    Twitter_Share,
    Friend_Rank_View,
    Global_Rank_View,
    Notifications_Click,
    LocalSong,
    LocalSong_Add,
    LocalSong_Remove,
    Join_Easter_Event,
    Change_Adn,
    FreeVideo_AutoOpen,
    FreeVideo_Click_Normal,
    FreeVideo_Click_Force,
    BannerAds_Show,
    BannerAds_Loaded,
    /// <summary>
    /// This is the last member, with value 50.
    /// </summary>
    BannerAds_LoadFailed
}
