/// <summary>
/// Bonus kinds; None is zero, so a default value means no bonus.
/// </summary>
public enum EBonusType
{
    None = 0,
    Production,
    Happiness
}
