using System.IO;
using UnityEngine;

namespace EvmeLor
{
	/// <summary>
	/// Picks the picture a share sends. From the menu or the tutorial there is no death selfie yet,
	/// so it is the stock picture that StreamingAssetsUtility copies into the cache; from anywhere
	/// else it is the selfie of the last death, which is also where the selfie is saved.
	/// </summary>
	public class ShareImageChooser
	{
		public string ImagePath { get; private set; }

		public ShareImageChooser(ShareType lastShareType, GamePhase phase)
		{
			bool hasSelfie = phase != GamePhase.Menu && phase != GamePhase.Tutorial;
			ImagePath = Path.Combine(Application.temporaryCachePath, hasSelfie ? "Selfie.png" : "Share.png");
		}
	}
}
