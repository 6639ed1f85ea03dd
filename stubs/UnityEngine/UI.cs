// Stand-in for the Unity engine (UnityEngine.UI, UIModule): UI components hold their state and draw nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public static class RectTransformUtility
	{
		// No touches reach the stand-in: no screen point is inside a rectangle.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) { return false; }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class Image : Graphic
	{
		float fill = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
	}

	public class RawImage : Graphic
	{
		static Texture2D white;

		public Texture texture { get; set; }

		// As in Unity, an empty RawImage shows a white texture.
		public Texture mainTexture
		{
			get
			{
				if (texture != null) return texture;
				if (white == null) white = new Texture2D();
				return white;
			}
		}
	}

	public class Text : Graphic
	{
		string value = "";

		public string text { get { return value; } set { this.value = value ?? ""; } }
		public int fontSize { get; set; } = 14;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		/// <summary>
		/// Does nothing here; Unity makes it the EventSystem's selected object.
		/// </summary>
		public virtual void Select() { }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		readonly ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return clicked; } }
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		string value = "";
		// Serialized as in Unity, so a scene (here the host) wires it.
		[SerializeField] Text m_TextComponent;
		readonly SubmitEvent endEdit = new SubmitEvent();

		// Shown in its text component as it changes.
		public string text
		{
			get { return value; }
			set
			{
				this.value = value ?? "";
				if (m_TextComponent != null) m_TextComponent.text = this.value;
			}
		}
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
		public SubmitEvent onEndEdit { get { return endEdit; } }

		/// <summary>
		/// Does nothing here; Unity focuses the field so that it takes typed input.
		/// </summary>
		public void ActivateInputField() { }
	}

	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Elastic = 1, Clamped = 2 }

		// Serialized as in Unity, so a scene (here the placeholder rule) wires it.
		[SerializeField] RectTransform m_Content;
		public RectTransform content { get { return m_Content; } }
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public bool vertical { get; set; } = true;
		public Vector2 velocity { get; set; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
		public Vector2 normalizedPosition { get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); } }
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { PreferredSize = 2 }

		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}

	public class GridLayoutGroup : UIBehaviour
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// Read-only here and always zero; Unity's spacing can be set.
		/// </summary>
		public Vector2 spacing { get; }
	}

	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { EnvelopeParent = 4 }

		public AspectMode aspectMode { get; set; }
		public float aspectRatio { get; set; } = 1f;
	}

	public class CanvasScaler : UIBehaviour
	{
		public float matchWidthOrHeight { get; set; }
	}
}
