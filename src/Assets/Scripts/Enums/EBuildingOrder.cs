/// <summary>
/// Building groups numbered 0 to 7; Other is zero, the default value.
/// </summary>
public enum EBuildingOrder
{
    Other = 0,
    Base,
    Energy,
    Elevator,
    House,
    Water,
    Spices,
    Happiness
}
