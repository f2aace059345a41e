/*
 * Renders each camera frame through the serialized material by blitting the source to the
 * destination in OnRenderImage.
 */
using UnityEngine;

public class PostProcess : MonoBehaviour
{
    [SerializeField] private Material material;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Debug.Log("!!!");
        Graphics.Blit(source, destination, material);
    }
}
