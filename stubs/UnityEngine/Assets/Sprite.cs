// Stand-in for UnityEngine.Sprite: a blank image area of a texture (placeholders get a blank 100x100 texture).
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect? spriteRect;

        public Texture2D texture => spriteTexture ??= new Texture2D(100, 100);

        public Rect rect => spriteRect ?? new Rect(0f, 0f, texture.width, texture.height);

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return new Sprite { spriteTexture = texture, spriteRect = rect, pivot = pivot };
        }
    }
}
