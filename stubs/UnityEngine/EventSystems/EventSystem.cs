// Stand-in for Unity's EventSystem: no pointer input is processed; it keeps the selected object.
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}
	}
}
