/*
 * Represents a pooled currency pickup. Re-enabling it resets its physics, and
 * StartSelfDestructTimer can expire it. When a living player touches it, one unit is added to the
 * goods total, the stats counters and the wallet display, a twinkle and a sound play, and the
 * pickup goes back to the pool. Die waits the given span, turns the collider off so the pickup can
 * no longer be collected, waits two more seconds, then despawns. Its this != null checks end it
 * early if the object is destroyed meanwhile.
 */
using UnityEngine;
using System.Collections;

public class Currency : MonoBehaviour {

	/// <summary>
	/// Pooled objects are reused, so the collider Die may have disabled is turned back on and any
	/// leftover motion is cleared.
	/// </summary>
	public void OnEnable()
	{
		GetComponent<CircleCollider2D>().enabled = true;

		Rigidbody2D rb = gameObject.GetComponent<Rigidbody2D>();
		rb.velocity = Vector2.zero;
		rb.angularVelocity = 0f;
	}

	public IEnumerator Die(float span)
	{
		float startTime = Time.time;
		while(Time.time <= startTime + span && this != null)
		{
			yield return 0;
		}

		if(this != null)
		{
			GetComponent<CircleCollider2D>().enabled = false;	
		}

		startTime = Time.time;
		while(Time.time <= startTime + 2f && this != null)
		{
			yield return 0;
		}

		if(this != null)
		{
			Remove();
		}
	}

	void Remove()
	{
		// Stopping coroutines first keeps a pending Die timer from acting on this object after it
		// has been collected.
		StopAllCoroutines();
		SimplePool.Despawn(gameObject);
	}

	public void StartSelfDestructTimer(float span)
	{
		StartCoroutine(Die(span));
	}

	//collects, spawns effect, inc currency
	void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider.gameObject.layer == LayerMask.NameToLayer("Player") && GameLoop.player.isAlive)
		{
			int currencyVal = 1;
			GoodsManager.ModifyCurrencyAmount(currencyVal);

			StatsManager.instance.currencyCurrent += (uint)currencyVal;
			StatsManager.instance.currencyWave += (uint)currencyVal;
			StatsManager.instance.currencyCollected += (ulong)currencyVal;

			UIManager.UpdateWallet();

			// Runs on GameLoop's instance because Remove, called just after, stops every coroutine
			// on this object.
			GameLoop.Instance.StartCoroutine(Twinkle());
			
			PlayCollectionSound();

			Remove();
		}
	}

	IEnumerator Twinkle()
	{
		Quaternion randomRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
		GameObject prefabTwinkle = GameObject.Find("/FXRepo").transform.Find("Twinkle").gameObject;
		GameObject twinklego = SimplePool.Spawn(prefabTwinkle, transform.position, randomRotation);

		Animator twinkle = twinklego.GetComponent<Animator>();
		twinkle.transform.position = transform.position;
		twinkle.transform.localScale = Vector3.one * Random.Range(0.333f, 0.666f);
		twinkle.transform.localRotation = randomRotation;
		twinkle.GetComponent<SpriteRenderer>().flipX = Random.value >= 0.5f ? true : false;
		twinkle.GetComponent<SpriteRenderer>().flipY = Random.value >= 0.5f ? true : false;
		twinkle.gameObject.SetActive(true);

		while(twinkle.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
		{
			yield return 0;
		}

		SimplePool.Despawn(twinkle.gameObject);
	}

	void PlayCollectionSound()
	{
		AudioSource prefabCollectionSound = transform.Find("Sound/Collect").GetComponent<AudioSource>();

		GameObject collectionGO = new GameObject("CollectionSFX", typeof(AudioSource));
		collectionGO.transform.parent = GameObject.Find("/SFXRepo").transform;
		AudioSource collectionSound = collectionGO.GetComponent<AudioSource>();
		collectionSound.clip = prefabCollectionSound.clip;
		collectionSound.volume = prefabCollectionSound.volume;
		collectionSound.pitch = Random.Range(0.95f, 1.2f);
		collectionSound.Play();

		Destroy(collectionGO, collectionSound.clip.length / collectionSound.pitch);
	}
}
