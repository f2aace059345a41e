/// <summary>
/// Three anomaly kinds, numbered 0 to 2 in declaration order.
/// </summary>
public enum EAnomalyType
{
    QuarkDeposit,
    AbandonedBase,
    UnderMountain
}
