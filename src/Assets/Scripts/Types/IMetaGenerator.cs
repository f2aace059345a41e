/// <summary>
/// Marker interface with no members; implementers are tagged by type only.
/// </summary>
public interface IMetaGenerator
{
}
