/*
 * Buys a good through the store while showing a background spinner, and races the purchase against
 * a spinner timeout. Process starts the timer, which sets _isStillRacing, and then starts the
 * purchase. A timeout or a purchase failure during the race goes to Lose. A completed purchase
 * clears the flag, hides the spinner and credits the currency before resolving the returned
 * promise if it is still pending.
 */
using System;
using RSG;
using EvmeLor.UI;
using UnityEngine;

namespace EvmeLor.Upsell
{
	public class IAPUpsellOffer : IUpsellOffer
	{
		private Good _good;
		private GameObject _camera;

		private BackgroundSpinnerScreen _background;
		private PromiseTimer promiseTimer {get { return UIManager.Instance.promiseTimer; }}
		private bool _isStillRacing;

		public IAPUpsellOffer(Good good)
		{
			_good = good;
		}

		public IPromise Process()
		{
			_camera = GameObject.Find ("UI Camera (Overlay)");
			_background = new BackgroundSpinnerScreen (_camera, false);

			_background.Show ();
			var result = new Promise ();
			// The timer starts first so that _isStillRacing is already true when the purchase's
			// failure handler checks it.
			StartTimeoutTimer ().Catch (e => Lose (result, e));
			// The store product ID is the good's type name in lower case.
			var purchase = new Store.IAPManager ().BuyProductID (_good.Type.ToString ().ToLower ());
			purchase.Catch (e => { if (_isStillRacing) Lose (result, e); });
			// A timeout may already have rejected result, so it is resolved only while still
			// pending.
			purchase.Then (() => OnPurchaseComplete (_good)).Then (() => { if (result.CurState == PromiseState.Pending) result.Resolve (); });
			return result;
		}

		/// <summary>
		/// Ends the race as lost: hides the spinner, then rejects. A purchase completing later still
		/// credits the coins.
		/// </summary>
		private void Lose (Promise result, Exception exception)
		{
			_isStillRacing = false;
			_background.Hide ().Then (() => { if (result.CurState == PromiseState.Pending) result.Reject (exception); });
		}

		public IPromise StartTimeoutTimer()
		{
			_isStillRacing = true;
			// If neither side ended the race within spinnerTimeout, this rejects with
			// TimeoutException and the Catch in Process calls Lose. Otherwise it resolves quietly.
			return promiseTimer.WaitFor (UIManager.spinnerTimeout).Then (delegate
			{
				if (_isStillRacing) {
					_isStillRacing = false;
					return Promise.Rejected(new TimeoutException());
				}
				return Promise.Resolved();
			});
		}

		private IPromise OnPurchaseComplete(Good good)
		{
			_isStillRacing = false;
			_background.Hide ();
			return promiseTimer.WaitFor (.5f).Then (delegate {
				// The old balance is read before it is modified, so the animation can count up
				// from it.
				int preMonies = (int)GoodsManager.GetCurrencyAmount();
				GoodsManager.ModifyCurrencyAmount((int)good.Amount);
				UIManager.Instance.StartCoroutine(UIManager.AnimateUpdateToMonies((int)good.Amount, preMonies));
				GoodsManager.SaveInventory();
				UIManager.OnPurchaseSuccess(good);
			});
		
		}
	}
}
