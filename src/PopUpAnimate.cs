/// <summary>
/// Defines the Animation of the popup on it's display and dismiss event.
/// </summary>
public enum PopUpAnimate
{
	/// <summary>
	/// SLIDEDOWN is 0, the default animation for an unset field.
	/// </summary>
	SLIDEDOWN,
	FADEIN
}
