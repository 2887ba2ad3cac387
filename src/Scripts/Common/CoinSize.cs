/// <summary>
/// Three coin size categories, from small through medium to large.
/// </summary>
public enum CoinSize
{
    Small,
    Medium,
    Large
}
