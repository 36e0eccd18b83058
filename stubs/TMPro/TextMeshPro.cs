// Stand-in for TextMesh Pro's UI text and font asset: nothing is drawn; they keep their values.
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : Object
	{
		public Material material;
	}

	public class TextMeshProUGUI : UnityEngine.UI.Graphic
	{
		public string text { get; set; } = "";
		public Color outlineColor { get; set; } = Color.black;
		public TMP_FontAsset font { get; set; }
		public Material fontMaterial { get; set; }
	}
}
