/// <summary>
/// Defines the positions for banner ads.
/// </summary>
public enum IronSourceBannerPosition
{
    /// <summary>
    /// Banner ad will be placed on top.
    /// </summary>
    TOP = 1,
    /// <summary>
    /// Banner ad will be placed at bottom.
    /// </summary>
    BOTTOM
}
