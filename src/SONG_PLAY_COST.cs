/// <summary>
/// Defines methods within which the songs can be unlocked temporarily.
/// </summary>
public enum SONG_PLAY_COST
{
    /// <summary>
    /// Always unlocked.
    /// </summary>
	None,
    /// <summary>
    /// Diamond
    /// </summary>
	Diamonds,
	/// <summary>
	/// RewardVideo is 2, Live 3 and Free 4, while None stays 0.
	/// </summary>
	RewardVideo,
	Live,
	Free
}
