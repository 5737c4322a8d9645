/// <summary>
/// Themes and ball status.
/// </summary>
public enum THEME_STATUS
{
    /// <summary>
    /// LOCKED is 0, so an unset status reads as locked.
    /// </summary>
    LOCKED,
    CURRENT,
    OPENED
}
