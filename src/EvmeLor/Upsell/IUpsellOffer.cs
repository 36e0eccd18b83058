using RSG;

namespace EvmeLor.Upsell
{
	/// <summary>
	/// An upsell offer; Process resolves when it is done and rejects when it fails.
	/// </summary>
	public interface IUpsellOffer
	{
		IPromise Process();
	}
}
