// Stand-in for Unity's UI package, not Unity itself: Text, Image and Button, with only the members
// that src/ and stubs/Host use.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : MonoBehaviour
    {
    }
}
