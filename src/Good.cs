using System;
using UnityEngine;

/// <summary>
/// A store or inventory entry: its kind, how many, its price, and what the shelf shows. Kept by
/// GoodsManager and written to the inventory file, so it holds no engine objects.
/// </summary>
[Serializable]
public class Good
{
	[SerializeField] private string name;
	[SerializeField] private GoodType type;
	[SerializeField] private uint amount;
	[SerializeField] private uint cost;
	[SerializeField] private bool isVirtualPurchase;
	[SerializeField] private string imagePath;
	[SerializeField] private string description;

	public Good(string name, GoodType type, uint amount, uint cost, bool isVirtualPurchase, string imagePath, string description)
	{
		this.name = name;
		this.type = type;
		this.amount = amount;
		this.cost = cost;
		this.isVirtualPurchase = isVirtualPurchase;
		this.imagePath = imagePath;
		this.description = description;
	}

	public string Name { get { return name; } }
	public GoodType Type { get { return type; } }
	public uint Amount { get { return amount; } }
	/// <summary>
	/// In-game currency for a virtual purchase; otherwise the real-money price in hundredths.
	/// </summary>
	public uint Cost { get { return cost; } }
	public bool IsVirtualPurchase { get { return isVirtualPurchase; } }
	public string ImagePath { get { return imagePath; } }
	public string Description { get { return description; } }

	/// <summary>
	/// Adds delta to the amount; the amount never drops below zero.
	/// </summary>
	public void ModifyStock(int delta)
	{
		amount = (uint)Math.Max(0L, amount + delta);
	}
}
