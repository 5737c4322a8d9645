/// <summary>
/// Status of Song
/// </summary>
public enum SONG_STATUS
{
    /// <summary>
    /// song_fail is 0, so a default status reads as a failure.
    /// </summary>
    song_fail,
    song_start,
    song_end,
    song_retry,
    song_revival
}
