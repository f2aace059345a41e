// Values index the world SFX sound list of SoundPlayer.
public enum EWorldSfxType
{
    Explosive,
    FrozenWater,
    MeltIce
}
