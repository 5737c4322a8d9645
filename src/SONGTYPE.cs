/// <summary>
/// Defines different ways the songs can be unlocked 
/// </summary>
public enum SONGTYPE
{
    /// <summary>
    /// VIDEO is 0, so an unset song type reads as VIDEO, not LOCK.
    /// </summary>
    VIDEO,//ads
    OPEN,//diamond
    LOCK,
    INVITE//select song for play
}
