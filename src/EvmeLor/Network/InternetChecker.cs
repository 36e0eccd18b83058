using UnityEngine;

namespace EvmeLor.Network
{
	public static class InternetChecker
	{
		/// <summary>
		/// True when the device reports a carrier or local network; it does not ping a server.
		/// </summary>
		public static bool HasInternet()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}
	}
}
