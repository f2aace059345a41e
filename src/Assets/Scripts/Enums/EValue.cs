/// <summary>
/// One named value, Any, which is also the zero default.
/// </summary>
public enum EValue
{
    Any = 0
}
