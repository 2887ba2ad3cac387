// Stand-in for the PowerupExpansion namespace that ChallengeLogic imports: nothing of it is used, and its origin is unknown.
namespace PowerupExpansion
{
    public static class PowerupExpansionPlaceholder
    {
    }
}
