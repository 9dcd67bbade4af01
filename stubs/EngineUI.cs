// Stand-in for the Unity engine's UI components the game's screens use (Text, Image, Button, ScrollRect,
// Canvas, CanvasGroup, EventSystem). Not Unity's code: plain holders of what the scripts set and read.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public int sortingOrder;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Text : Graphic
	{
		public string text = "";
		public Font font;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Button : Behaviour
	{
		public bool interactable = true;
	}

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		public int pixelDragThreshold = 10;
	}
}
