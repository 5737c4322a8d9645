/// <summary>
/// Defines the rewards earned by watching a rewarded ad.
/// </summary>
public enum VIDEOREWARD
{
    /// <summary>
    /// Diamond
    /// </summary>
	SKIPABLE,
    /// <summary>
    /// Ball
    /// </summary>
	UNLOCKBALL,
    /// <summary>
    /// Theme
    /// </summary>
	UNLOCKTHEME,
    /// <summary>
    /// Song
    /// </summary>
	UNLOCKSONG,
	/// <summary>
	/// CONTINUE is 4; inserting members above it would renumber it and everything after.
	/// </summary>
	CONTINUE,
    /// <summary>
    /// Diamond
    /// </summary>
	GETDIAMOND,
    /// <summary>
    /// Diamond
    /// </summary>
	X2DIAMOND,
	/// <summary>
	/// UPLOADSONG is 7, placed between the diamond rewards.
	/// </summary>
	UPLOADSONG,
    /// <summary>
    /// Diamond
    /// </summary>
	SKIPABLE_ENDGAME,
    /// <summary>
    /// Diamond
    /// </summary>
	SKIPABLE_SCROLL
}
