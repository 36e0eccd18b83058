using UnityEngine;
using UnityEngine.UI;

namespace EvmeLor.State
{
	/// <summary>
	/// One costume in the picker's scroll content. It shows the costume greyed out until unlocked,
	/// with the picker's locked and unlocked materials.
	/// </summary>
	public class CostumeController : MonoBehaviour
	{
		[SerializeField] private GoodType costumeName;

		public GoodType CostumeName { get { return costumeName; } }

		public void SetUnlocked(bool isUnlocked)
		{
			var manager = GetComponentInParent<CostumeUIManager>();
			GetComponent<Image>().material = isUnlocked ? manager.unlocked : manager.locked;
		}
	}
}
