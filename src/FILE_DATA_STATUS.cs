public enum FILE_DATA_STATUS
{
    /// <summary>
    /// NONE is 0, the value an unset field holds.
    /// </summary>
    NONE,
    NEED_UPDATE,
    ERROR,
    READY
}
