/// <summary>
/// Defines if the user is a new user or a old user.
/// </summary>
public enum LOGIN_TYPE
{
    /// <summary>
	/// New user
	/// </summary>
	New_User,
    /// <summary>
	/// Old user
	/// </summary>
	Existing_User
}
