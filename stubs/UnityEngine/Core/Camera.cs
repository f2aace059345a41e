// Stand-in for UnityEngine.Camera: an orthographic camera whose screen/world maps use its position, orthographicSize and the Screen size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public int cullingMask { get; set; } = -1;

        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindObjects(typeof(Camera), false))
                {
                    // Picks the first enabled camera whatever its tag, while Unity's Camera.main
                    // returns the enabled camera tagged MainCamera.
                    if (((Camera)o).enabled) return (Camera)o;
                }
                return null;
            }
        }

        private float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * k, c.y + (position.y - Screen.height / 2f) * k, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3((position.x - c.x) / k + Screen.width / 2f, (position.y - c.y) / k + Screen.height / 2f, position.z - c.z);
        }

        public void Render() { }
    }
}
