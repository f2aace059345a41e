/*
 * Positions and scales a sprite as a horizontal or vertical line: the offset plus depth vector
 * sets position at z 10, and width or height sets that axis' scale.
 */
using UnityEngine;

public class WorldLine : MonoBehaviour
{
    [SerializeField] private SpriteRenderer lineRendere;

    public void DrawHorizontal(float verticalOffset, float width, Vector3 depthYOffset)
    {
        transform.position = depthYOffset+new Vector3(0, verticalOffset,10);
        transform.localScale=new Vector3(width,1,1);
    }
    
    public void DrawVertical(float horizontalOffset, float height, Vector3 depthYOffset)
    {
        transform.position = depthYOffset+new Vector3(horizontalOffset, 0,10);
        transform.localScale=new Vector3(1,height,1);
    }

    public void SetSpriteOrder(int depth)
    {
        // Deeper lines sort further back: depth 2 gives -200, behind depth 1 at -100.
        lineRendere.sortingOrder = -100 * depth;
    }
    public void SetMaterial(Material[] materials)
    {
        lineRendere.materials=materials;
    }

}
