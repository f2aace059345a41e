/*
 * Serializable state of one map layer: its size, tiles, holes, solid-floor flags, discovery,
 * anomalies, dust storm and winter status, with queries that filter anomalies by state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class LevelData : IData
{
    public int width;
    public int height;
    public int depth;
    public TileData[] tiles;
    public Location[] holes;
    public bool[] mapFloorSolid;
    public AnomalyData[] anomalies;
    public EDiscovery[] mapDiscovery;
    public DustStormEvent dustStormEvent;
    public int lastDustStormTurn;
    public bool winterIsActive;
    public ELayerType layer;

    /// <summary>
    /// Runtime-only flag that is not saved with the rest of the layer.
    /// </summary>
    [NonSerialized] public bool IsSetted;

    public void SetSize(int x, int y, int z)
    {
        width = x;
        height = y;
        depth = z;
    }

    public bool TryGetAnomaly(Location location, out AnomalyData anomaly)
    {
        // Closed anomalies are skipped; if the array is null, the result is null and false is
        // returned.
        anomaly = anomalies?.FirstOrDefault(a => a.state != EAnomalyState.Closed && a.location == location);
        return anomaly != null;
    }

    public List<AnomalyData> GetActiveAnomalies()
    {
        // Hidden and Closed anomalies are excluded.
        return anomalies.Where(a => a.state == EAnomalyState.Open || a.state == EAnomalyState.InResearch).ToList();
    }

    public List<AnomalyData> GetAnomalies(EAnomalyType type, bool isOpen = true)
    {
        // With isOpen false, every anomaly of the type is returned whatever its state; otherwise
        // only Open or InResearch ones are returned.
        return anomalies.Where(a => a.type == type && (a.state == EAnomalyState.Open || a.state == EAnomalyState.InResearch || !isOpen)).ToList();
    }
}
