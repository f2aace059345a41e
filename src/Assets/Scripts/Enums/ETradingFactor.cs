/// <summary>
/// Trading factors; DustStorm is zero, so it is the default value.
/// </summary>
public enum ETradingFactor
{
    DustStorm,
    Winter
}
