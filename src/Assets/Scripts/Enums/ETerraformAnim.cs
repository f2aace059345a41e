public enum ETerraformAnim
{
    None = 0
}
