/*
 * Holds an anomaly's tint, icon and animation frame sets, stored as an editable ScriptableObject
 * asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnomalyAnimInfo", menuName = "Data/Anim/AnomalyAnimInfo")]
public class AnomalyAnimInfo : ScriptableObject
{
    public Color undergroundTint;
    public Sprite IconSprite;

    public Sprite[] Stars_Start;
    public Sprite[] Stars_Idle;
    public Sprite[] Stars_End;

    public Sprite[] Idle;
    public Sprite[] InResearch;

    public bool isLoopingAnimation = true;

    /// <summary>
    /// Offsets the frame by tile position, for example four frames at (3,6) gives 9 % 4, which is
    /// frame 1.
    /// </summary>
    public Sprite GetSprite(Sprite[] anim, Location location)
    {
        return anim[(location.x + location.y) % anim.Length];
    }
}
