using RSG;
using EvmeLor.UI;
using UnityEngine;

namespace EvmeLor.Upsell
{
	/// <summary>
	/// Buys a store good with coins once the player confirms. It rejects with ModalException when
	/// the player cancels and with NotEnoughCurrencyException when the coins are short.
	/// </summary>
	public class VirtualGoodUpsellOffer : IUpsellOffer
	{
		private Good _good;

		public VirtualGoodUpsellOffer(Good good)
		{
			_good = good;
		}

		public IPromise Process()
		{
			var modal = new ConfirmationModal("\nBuy " + _good.Name + "?",
				string.Format("{0:N0} {1} for {2:N0} Monies", _good.Amount, _good.Name, _good.Cost), GameObject.Find("UI Camera (Overlay)"));

			return modal.Open().Then(() =>
			{
				if (GoodsManager.GetCurrencyAmount() < _good.Cost)
				{
					throw new NotEnoughCurrencyException(Constants.PhraseContainer.NotEnoughMonies);
				}

				GoodsManager.ModifyCurrencyAmount(-(int)_good.Cost);
				GoodsManager.ModifyInventoryAmount(_good.Type, (int)_good.Amount);
				GoodsManager.SaveInventory();
				UIManager.UpdateWallet();
				UIManager.OnPurchaseSuccess(_good);
			});
		}
	}
}
