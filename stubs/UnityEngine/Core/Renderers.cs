// Stand-in for UnityEngine.Renderer, SpriteRenderer and TrailRenderer: state only (nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        /// <summary>
        /// Plain value; Unity's getter clones the material per renderer.
        /// </summary>
        public Material material { get; set; }

        public Material[] materials { get; set; } = new Material[0];
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
    }
}
