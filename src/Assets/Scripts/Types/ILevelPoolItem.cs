/// <summary>
/// Contract for level pool items, with one deactivation callback.
/// </summary>
public interface ILevelPoolItem
{
    void OnDeactivateLPC();
}
