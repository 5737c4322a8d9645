/// <summary>
/// Defines the different status types for an achievement.
/// </summary>
public enum AchievementStatus
{
	/// <summary>
	/// NONE is 0, so a default-initialized status reads as NONE, not LOCK.
	/// </summary>
	NONE,
    /// <summary>
    /// Achievement completed but there is unclaimed reward.
    /// </summary>
    UNLOCK,
    /// <summary>
    /// Achievement completed with reward acquired.
    /// </summary>
    RECEIVED,
    /// <summary>
    /// Achievement not completed.
    /// </summary>
    LOCK
}
