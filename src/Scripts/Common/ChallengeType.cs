/// <summary>
/// Challenge kinds: reach a score, reach a score in time, or none.
/// </summary>
public enum ChallengeType
{
    ReachScore,
    ReachScoreInTime,
    None
}
