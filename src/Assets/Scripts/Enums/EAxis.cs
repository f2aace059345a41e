/// <summary>
/// The three axes, with X as 0, Y as 1 and Z as 2.
/// </summary>
public enum EAxis
{
    X,
    Y,
    Z
}
