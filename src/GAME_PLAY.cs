/// <summary>
/// Three play modes; NORMAL is 0, which is the enum's default.
/// </summary>
public enum GAME_PLAY
{
    NORMAL,
    GRID2,
    GRID3
}
