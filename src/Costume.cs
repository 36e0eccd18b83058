using System;
using UnityEngine;

/// <summary>
/// An unlockable costume: its place in the picker, its two-line title and its store product id.
/// Name is the costume prefab under Characters/Costumes.
/// </summary>
[Serializable]
public class Costume : Good
{
	[SerializeField] private int index;
	[SerializeField] private string topText;
	[SerializeField] private string bottomText;
	[SerializeField] private string productID;

	public Costume(int index, string topText, string bottomText, string productID, string name, GoodType type, uint amount, uint cost, bool isVirtualPurchase, string imagePath, string description)
		: base(name, type, amount, cost, isVirtualPurchase, imagePath, description)
	{
		this.index = index;
		this.topText = topText;
		this.bottomText = bottomText;
		this.productID = productID;
	}

	public int Index { get { return index; } }
	public string TopText { get { return topText; } }
	public string BottomText { get { return bottomText; } }
	public string ProductID { get { return productID; } }
}
