/// <summary>
/// One complexity value, Any, which is zero and so the default.
/// </summary>
public enum EComplexity
{
    Any = 0
}
