/*
 * Keeps a shadow sprite at the fixed ground height endHeight, under its parent. As the parent
 * falls from startHeight toward endHeight, the shadow grows from startScale to endScale and fades
 * from startColor to endColor along an ease-out curve.
 */
using UnityEngine;

public class PropShadow : MonoBehaviour 
{
	public float startHeight;
	public float endHeight;
	public Vector3 defaultScale;
	public float startScale;
	public float endScale;
	public Color startColor;
	public Color endColor;

	public void Init(float startHeight){
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer> ();
		this.startHeight = startHeight;
		Vector3 position = transform.parent.position;
		position.y = endHeight;
		position.z += 0.5f;
		transform.position = position;
		transform.rotation = Quaternion.identity;
		transform.localScale = defaultScale * startScale;
		spriteRenderer.color = startColor;
	}

	public void UpdateShadow(float height){
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer> ();
		// ratio is 0 at the start height and 1 at the ground. val = 1 - 2^(-10·ratio), so at ratio
		// 0.5 val is about 0.97 and the shadow is nearly full size halfway down. Lerp clamps
		// negative val to the start values.
		float ratio = (height - startHeight) / (endHeight - startHeight);
		float val = -Mathf.Pow(2f, -10f*ratio) + 1.0f;
		Vector3 position = transform.parent.position;
		position.y = endHeight;
		position.z += 0.5f;
		transform.position = position;
		transform.rotation = Quaternion.identity;
		transform.localScale = defaultScale * Mathf.Lerp(startScale, endScale, val);
		spriteRenderer.color = Color.Lerp (startColor, endColor, val);
	}
}
