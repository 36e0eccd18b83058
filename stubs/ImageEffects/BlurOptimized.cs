// Stand-in for the standard assets' BlurOptimized camera effect: nothing is blurred; it keeps its size.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize = 3f;
	}
}
