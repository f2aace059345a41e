/// <summary>
/// Declares no named values, so a variable of it holds zero.
/// </summary>
public enum ETerraformingCategory
{
}
