// Values index the SFX sound list of SoundPlayer.
public enum ESfxType
{
    SurfaceBuild,
    SurfaceDemolish,
    UndergroundBuild,
    UndergroundDemolish,
    CaveRoom,
    FloorTransition
}
