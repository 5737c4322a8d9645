/// <summary>
/// Pairs an achievement type with its status. CoreData stores each status under PRE_STATUS followed
/// by the type name.
/// </summary>
public class AchievementObj
{
    public const string PRE_STATUS = "achievement_";
    public AchievementType type;
    public AchievementStatus status;
}
