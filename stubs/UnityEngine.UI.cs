// Stand-in for Unity's UI (UnityEngine.UI): the fields that the game's scripts set and read. Nothing is drawn;
// the start prints them as text.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = "";
		public Color color;
	}

	public class Image : MonoBehaviour
	{
		public Color color;
		public Sprite sprite;
	}

	public class Slider : MonoBehaviour
	{
		public RectTransform fillRect;
		public float maxValue;
		public float value;
	}

	public class Toggle : MonoBehaviour
	{
		public bool isOn;
	}

	public class Dropdown : MonoBehaviour
	{
		public int value;
	}
}
