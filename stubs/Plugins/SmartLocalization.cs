// Stand-in for the Smart Localization package: the game imports its namespace but uses none of its types.
namespace SmartLocalization
{
    public static class SmartLocalizationPlaceholder
    {
    }
}
