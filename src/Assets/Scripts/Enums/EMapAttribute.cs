// Values index DataManager.modifierSprites.
public enum EMapAttribute
{
    /// <summary>
    /// Reordering these members moves each attribute onto another sprite index.
    /// </summary>
    DustStorms,
    Winter,
    BadSoil,
    FrozenWater,
    GenerateQuarks,
    StableQuark,
    UnstableQuark,
    OmegaReactor
}
