using System;

/// <summary>
/// Defines the banner sizes that can be request.
/// </summary>
public enum IronSourceBannerSize
{
    /// <summary>
    /// standard banner. 320 x 50
    /// </summary>
    BANNER = 1,
    /// <summary>
    /// large banner. 320 x 90
    /// </summary>
    LARGE_BANNER,
    /// <summary>
    /// rectangle banner. 300 x 250
    /// </summary>
    RECTANGLE_BANNER,
    /// <summary>
    /// tablet banner. 728 x 90
    /// </summary>
    [Obsolete]
    TABLET_BANNER,
    /// <summary>
    /// smart banner. The size is chosen according to the device. (devices with resolution </br>
    /// less than 720 width will get 320X50 banner, otherwise 728X90 banner)
    /// </summary>
    SMART_BANNER
}
