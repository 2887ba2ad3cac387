/// <summary>
/// Leaderboard time ranges, each given an explicit integer value from 0 to 2.
/// </summary>
public enum GCBoardTimeSpan
{
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0,
}
