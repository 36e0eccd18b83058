// Stand-in for Unity's UI (uGUI) components: nothing is drawn or hit-tested; they keep their values,
// and a Button's onClick is invoked by code or tests.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public Material material { get; set; }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;

		public bool IsInteractable()
		{
			return interactable;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		// Listeners added from code are not copied to an instantiated copy, as in Unity.
		protected internal override void OnInstantiated(Component original)
		{
			onClick = new ButtonClickedEvent();
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public enum MovementType { Elastic = 1, Clamped }

		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
		public MovementType movementType { get; set; } = MovementType.Elastic;
	}
}
