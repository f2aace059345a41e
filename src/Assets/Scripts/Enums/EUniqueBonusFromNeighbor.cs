public static class EUniqueBonusFromNeighbor
{
    public const EUniqueBonusType None = EUniqueBonusType.None;
}
