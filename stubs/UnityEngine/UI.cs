// Stands in for the engine's UI components (UnityEngine.UI) and Canvas/CanvasGroup; they hold their values, no rendering.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1f;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Button : MonoBehaviour, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled)
			{
				onClick.Invoke();
			}
		}
	}

	public class InputField : MonoBehaviour
	{
		public string text = "";
	}

	public class ScrollRect : MonoBehaviour
	{
		RectTransform m_content;

		// A blank ScrollRect standing in for missing scene content scrolls its "Content" child, as the project's scenes lay it out.
		public RectTransform content
		{
			get
			{
				if (m_content == null && gameObject.m_placeholder)
				{
					m_content = (RectTransform)transform.FindChild("Content");
				}
				return m_content;
			}
			set { m_content = value; }
		}
		public Vector2 normalizedPosition;

		public float verticalNormalizedPosition
		{
			get { return normalizedPosition.y; }
			set { normalizedPosition.y = value; }
		}
	}

	public class LayoutElement : MonoBehaviour
	{
		public float minHeight = -1f;
		public float preferredHeight = -1f;
	}
}
