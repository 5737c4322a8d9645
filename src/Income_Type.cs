/// <summary>
/// Defines types of revenue generation.
/// </summary>
public enum Income_Type
{
    /// <summary>
    /// In-app Purchase.
    /// </summary>
	IAP,
    /// <summary>
    /// Play
    /// </summary>
	PLAY,
    /// <summary>
    /// Video
    /// </summary>
	VIDEO,
    /// <summary>
    /// Video X2
    /// </summary>
	VIDEO_X2,
    /// <summary>
    /// Achievement reward collection.
    /// </summary>
	ACHIEVEMENT,
    /// <summary>
    /// Reward collection for Sharing.
    /// </summary>
	SHARE,
    /// <summary>
    /// Sharing
    /// </summary>
	SHARING,
    /// <summary>
    /// Daily reward
    /// </summary>
	DAILY_GIFT,
    /// <summary>
    /// NONE is 8, not 0, so a default-initialized Income_Type reads as IAP rather than NONE.
    /// </summary>
    NONE,
    HOURLY_GIFT,
    COLLECT_DIAMOND,
    COLLECT_STARS
}
