/// <summary>
/// Possible results from an iOS dialog, including rating and remind choices.
/// </summary>
public enum IOSDialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED
}
