/// <summary>
/// Leaderboard scope, global or friends, with explicit integer values 1 and 0.
/// </summary>
public enum GCCollectionType
{
    GLOBAL = 1,
    FRIENDS = 0
}
