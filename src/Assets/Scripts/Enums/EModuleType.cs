/// <summary>
/// Seven module kinds numbered 0 to 6, with ArtificialLight first.
/// </summary>
public enum EModuleType
{
    ArtificialLight = 0,
    WaterSystem,
    NoiseFilter,
    TradeShuttle,
    StableQuark,
    UnstableQuark,
    Dome
}
