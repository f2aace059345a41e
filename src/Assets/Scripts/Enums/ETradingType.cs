/// <summary>
/// Trading kinds: All, the zero default, or only Buy or Sell.
/// </summary>
public enum ETradingType
{
    All = 0,
    Buy = 1,
    Sell = 2
}
