/// <summary>
/// A global-namespace type, distinct from System.Runtime.Serialization.ISerializable.
/// </summary>
public interface ISerializable
{
    IData GetState();
    void SetState(IData data);
}
