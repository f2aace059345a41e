/// <summary>
/// Finds the first loaded object of type T afresh on every read, without caching.
/// </summary>
public static class Singleton<T> where T : UnityEngine.Object
{
    public static T Instance => UnityEngine.Object.FindObjectOfType<T>();
}
