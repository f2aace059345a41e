// Values are the layer toggle indices (LayersController).
public enum ELayerType
{
    None = -1,
    Surface = 0,
    Energy = 1,
    Water = 2,
    People = 3,
    Utility = 4,
    Anomaly = 5
}
