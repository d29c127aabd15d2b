// Stand-in for Unity's UI (UnityEngine.UI): not the real Unity UI. Nothing is drawn; each element
// keeps what is set on it, for the game and the host to read.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}
