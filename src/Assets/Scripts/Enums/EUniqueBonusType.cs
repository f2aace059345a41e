/// <summary>
/// Unique bonus kinds; None is the zero default, UniqueTerrain is one.
/// </summary>
public enum EUniqueBonusType
{
    None = 0,
    UniqueTerrain
}
