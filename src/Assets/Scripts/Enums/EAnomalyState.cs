/// <summary>
/// Four anomaly states; None is an alias of Hidden, both zero.
/// </summary>
public enum EAnomalyState
{
    Hidden = 0,
    Open,
    InResearch,
    Closed,
    None = Hidden
}
