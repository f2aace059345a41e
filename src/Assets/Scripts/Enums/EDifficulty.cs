/// <summary>
/// No named values; a field of this type holds zero unless cast.
/// </summary>
public enum EDifficulty
{
}
