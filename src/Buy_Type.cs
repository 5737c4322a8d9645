/// <summary>
/// Defines the type of item from which the continue transaction was conducted from.
/// </summary>
public enum Buy_Type
{
    /// <summary>
    /// Ball
    /// </summary>
	BALL,
    /// <summary>
    /// Song
    /// </summary>
	SONG,
    /// <summary>
    /// Continue
    /// </summary>
	CONTINUE,
	/// <summary>
	/// LOCAL_SONG is last, so it takes value 3 and earlier values stay unchanged.
	/// </summary>
	LOCAL_SONG
}
