/// <summary>
/// Explicit values 0 to 14; ResourceAnimations builds one destination per value, in this order.
/// </summary>
public enum EResourceType
{
    Metal = 0,
    Food = 1,
    Energy = 2,
    Water = 3,
    Workers = 4,
    House = 5,
    Population = 6,
    Science = 7,
    Research = 8,
    TerraTech = 9,
    Money = 10,
    Spices = 11,
    Glass = 12,
    Electronics = 13,
    Quarks = 14
}
