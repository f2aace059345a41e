/// <summary>
/// Byte-wide discovery flags: low bits Hidden, Open, PreOpen, Scanned, high bits four marks; Closed
/// is zero, and Mask_Discovery combines the four marks into 240.
/// </summary>
[System.Flags]
public enum EDiscovery : byte
{
    Closed = 0,
    Hidden = 1,
    Open = 2,
    PreOpen = 4,
    Scanned = 8,
    Mark_Anomaly = 16,
    Mark_Hole = 32,
    Mark_Resource = 64,
    Mark_FloorSolid = 128,
    OpenVisual = Open | PreOpen,
    Mask_TileDisposition = Hidden,
    Mask_ComponentDepositTurn = Open,
    Mask_ExtractorDepositTurn = PreOpen,
    Mask_DarkDiscoveryPoints = Hidden | Open | PreOpen,
    Mask_Discovery = Mark_Anomaly | Mark_Hole | Mark_Resource | Mark_FloorSolid
}
