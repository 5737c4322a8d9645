/// <summary>
/// Defines the different types that a developer can receive from ironSource's media.
/// </summary>
public enum Click_Impression
{
	/// <summary>
	/// Lowercase names, so ToString yields "click" or "impression" exactly.
	/// </summary>
	click,
	impression
}
