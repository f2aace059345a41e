/// <summary>
/// Terraform animation kinds; None, the zero value, is the default.
/// </summary>
public enum ETerraformAnim
{
    None = 0,
    Fall = 1
}
