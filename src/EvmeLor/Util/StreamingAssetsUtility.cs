using System.Collections;
using System.IO;
using UnityEngine;

namespace EvmeLor.Util
{
	public static class StreamingAssetsUtility
	{
		/// <summary>
		/// Copies every file under the streaming assets into the cache folder, keeping sub-folders,
		/// one file a frame. Files already in the cache are left alone, so only the first start copies.
		/// </summary>
		public static IEnumerator MoveAssetsToCache()
		{
			string source = Application.streamingAssetsPath;
			if (!Directory.Exists(source))
				yield break;

			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(Application.temporaryCachePath, Path.GetRelativePath(source, file));
				if (!File.Exists(target))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(file, target);
				}
				yield return null;
			}
		}
	}
}
