/// <summary>
/// Marker interface with no members, carried through ISerializable state calls.
/// </summary>
public interface IData
{
}
