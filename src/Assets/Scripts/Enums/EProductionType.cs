/// <summary>
/// Production kinds; Consume, Stockpile and Base are aliases of Consumption, Presence and None.
/// </summary>
public enum EProductionType
{
    Production = 0,
    Consumption,
    Presence,
    None,
    Consume = Consumption,
    Stockpile = Presence,
    Base = None
}
