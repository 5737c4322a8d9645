/// <summary>
/// Numbers named locations in order: POPUP_CLOSE is explicitly 0, HOME is 1, and so on up to
/// PLAY_GAME at 20.
/// </summary>
public enum LOCATION_NAME
{
    POPUP_CLOSE = 0,
    HOME,
    SETTINGS,
    ACHIEVEMENT,
    SHOP,
    LEADERBOARD,
    FREE_GIFT,
    BALL_LIST,
    PREPARE_GAME,
    RESULT_GAME,
    CONTINUE_GAME,
    TIPS,
    DAILY_GIFT,
    LANGUAGE_SELECTION,
    SELECT_LOCALSONG,
    RATE_US,
    ACHIEVEMENT_POPUP,
    CREDIT,
    LOADING_GAME,
    DOWNLOAD_SONG,
    PLAY_GAME
}
