/*
 * Holds a terraform animation's type, back and main frames, and optionally a nested asset for the
 * cave variant.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TerraformAnimInfo", menuName = "Data/Anim/TerraformAnimInfo")]

public class TerraformAnimInfo : ScriptableObject
{
    public ETerraformAnim AnimType;

    public bool HasCaveAnim;

    public TerraformAnimInfo caveAnimInfo;

    public Sprite[] Back;
    public Sprite[] Main;
}
