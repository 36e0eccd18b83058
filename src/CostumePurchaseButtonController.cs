/*
 * Switches a store button between a "Buy" look that shows the price and a "Use" look. Start finds
 * the child image and the two labels by object name, and finds the parent manager that supplies
 * both sprites. While the button is enabled it listens to the static purchase event, so a purchase
 * flips it to "Use".
 */
using System.Linq;
using EvmeLor;
using EvmeLor.Store;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CostumePurchaseButtonController : MonoBehaviour 
{
	Color _green = new Color(0.8f, 0.9f, 0.1f, 1f);
	Color _white = new Color(1f, 1f, 1f, 1f);

	private Image _image;
	private TextMeshProUGUI _lowerText;
	private TextMeshProUGUI _upperText;
	private CostumeUIManager _manager;

	void Start()
	{
		_image = GetComponentsInChildren<Image>().FirstOrDefault(c => c.name == "Image");
		_lowerText = GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(c => c.name == "Text");
		_upperText = GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(c => c.name == "Price");
		_manager = GetComponentInParent<CostumeUIManager>();
	}

	void OnEnable() 
	{
		IAPManager.CostumePurchased += IAPManager_CostumePurchased;
	}

	void OnDisable()
	{
		IAPManager.CostumePurchased -= IAPManager_CostumePurchased;
	}

	/// <summary>
	/// The purchased costume is ignored, so any costume purchase switches this button to the
	/// unlocked look.
	/// </summary>
	private void IAPManager_CostumePurchased(Costume obj)
	{
		UpdateButtonState(true, 0);
	}

	/// <summary>
	/// Start must have run first, because both branches use the cached image, labels and manager.
	/// </summary>
	public void UpdateButtonState(bool unlocked, int price)
	{
		if (unlocked)
		{
			_upperText.gameObject.SetActive(false);
			_lowerText.text = "Use";
			_image.sprite = _manager.useButtonImage;
			_image.color = _white;
		}
		else
		{
			// Price is in hundredths, so 199 becomes 1.99 and is formatted with the current
			// culture's currency format.
			_upperText.text = ((decimal)price / 100).ToString("C");
			_upperText.gameObject.SetActive(true);
			_lowerText.text = "Buy";
			_image.sprite = _manager.purchaseButtonImage;
			_image.color = _green;
		}
	}
}
