/*
 * Holds a border's sprite frame sets as a ScriptableObject asset, one array each for the straight
 * edges, the four corners and the two slices with their left and right variants.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BorderAnimInfo", menuName = "Data/Anim/BorderAnimInfo")]
public class BorderAnimInfo : ScriptableObject
{
    public Sprite[] Border_Top;
    public Sprite[] Border_Left;
    public Sprite[] Border_Right;

    public Sprite[] BorderC_TopLeft;
    public Sprite[] BorderC_TopRight;
    public Sprite[] BorderC_BottomLeft;
    public Sprite[] BorderC_BottomRight;

    public Sprite[] Slice0;

    public Sprite[] Slice0_Left;
    public Sprite[] Slice0_Right;

    public Sprite[] Slice1;
    public Sprite[] Slice1_Left;
    public Sprite[] Slice1_Right;
}
