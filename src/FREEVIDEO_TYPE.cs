/// <summary>
/// Defines the type of product that can be gained via rewarded Ad view.
/// </summary>
public enum FREEVIDEO_TYPE
{
    /// <summary>
    /// Song
    /// </summary>
	SONG,
    /// <summary>
    /// Ball
    /// </summary>
	BALL,
    /// <summary>
    /// Theme
    /// </summary>
	THEME,
    /// <summary>
    /// Diamond
    /// </summary>
	DIAMOND,
	/// <summary>
	/// HOURLY takes value 4, after the four documented product kinds.
	/// </summary>
	HOURLY
}
