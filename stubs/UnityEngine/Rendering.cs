// Stand-in for the Unity engine, not Unity itself: an orthographic camera and sprites with no art
// (a Sprite is a named blank placeholder), with only the members that src/ and stubs/Host use.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public const float PixelsPerUnit = 32f;
        public int pixelWidth = 41 * 32;
        public int pixelHeight = 21 * 32;

        public static Camera main
        {
            get { return FindObjectOfType<Camera>(); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 at = transform.position;
            return new Vector3(at.x + (screen.x - pixelWidth / 2f) / PixelsPerUnit, at.y + (screen.y - pixelHeight / 2f) / PixelsPerUnit, at.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 at = transform.position;
            return new Vector3((world.x - at.x) * PixelsPerUnit + pixelWidth / 2f, (world.y - at.y) * PixelsPerUnit + pixelHeight / 2f, world.z - at.z);
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Texture2D : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
