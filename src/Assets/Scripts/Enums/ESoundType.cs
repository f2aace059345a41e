/// <summary>
/// Sound categories; GetSound has lists only for SFX, UI and WorldSFX.
/// </summary>
public enum ESoundType
{
    SFX,
    UI,
    Music,
    Ambient,
    WorldSFX
}
