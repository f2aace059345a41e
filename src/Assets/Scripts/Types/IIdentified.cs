/// <summary>
/// Anything that exposes an integer id through GetId.
/// </summary>
public interface IIdentified
{
    int GetId();
}
