// Stand-in for UnityEngine.QualitySettings, GUI, GUIUtility, Gizmos, Graphics and Physics2D: settings kept, nothing drawn, no colliders hit.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;

        public static void BeginGroup(Rect position, string text)
        {
        }

        public static void EndGroup()
        {
        }

        /// <summary>
        /// Always false, where Unity returns true when the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public struct RaycastHit2D
    {
        public Transform transform => null;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Always a miss: transform is null.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => new RaycastHit2D();
    }
}
