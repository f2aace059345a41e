/// <summary>
/// Terraform kinds; None marks an empty pattern cell, the Has values are conditions.
/// </summary>
public enum ETerraformType
{
    None = 0,
    Water,
    Mountain,
    Mineral,
    Explosion,
    Fire,
    Steam,
    Curse,
    HasCanyon,
    HasFlat,
    HasMountain
}
