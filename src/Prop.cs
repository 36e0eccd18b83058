/*
 * Drives a falling prop. Fall plays its fall animation and sound at a per-type pitch, while Update
 * keeps the child shadow matched to the prop's height. The collision handler sets pitches for
 * anvils and cows, and the trigger handler for rock monsters and lightning. Striking an
 * unprotected player plays a hit sound and sets isTaunting. Any other collision plays a ground
 * sound, may spawn currency, and starts Die. Die waits out the Taunt or Die animation and then
 * returns the object to the pool. isDying keeps Die from being started twice.
 */
using System.Collections;
using UnityEngine;
using RSG;

public class Prop : MonoBehaviour
{
	private AudioSource _fallingSFX;
	private AudioSource _hitGroundSFX;
	private AudioSource _hitGibletSFX;

	private PropShadow shadow;

	public Vector3 offset = new Vector3(0.0f, 4.0f, 0.0f);

	public Vector3 currencyOffset = new Vector3(0.0f, 4.0f, 0.0f);

	private Vector2 velocityPrev;

	public PropType type { get; protected set;}
	public Vector2 size { get; private set; }
	/// <summary>
	/// Looked up lazily under the child "SFX/Falling" and cached after the first access, as are the
	/// other two sounds.
	/// </summary>
	public AudioSource fallingSFX{
		get{
			if(_fallingSFX == null){
				_fallingSFX = transform.Find("SFX/Falling").GetComponent<AudioSource>();
			}
			return _fallingSFX;
		}
	}

	public AudioSource hitGroundSFX{
		get{
			if(_hitGroundSFX == null){
				_hitGroundSFX = transform.Find("SFX/HitGround").GetComponent<AudioSource>();
			}
			return _hitGroundSFX;
		}
	}

	public AudioSource hitGibletSFX{
		get{
			if(_hitGibletSFX == null){
				_hitGibletSFX = transform.Find("SFX/HitGiblet").GetComponent<AudioSource>();
			}
			return _hitGibletSFX;
		}
	}

	public bool isDying { get; set; }

	public void Awake()
	{
		Physics2D.IgnoreLayerCollision(13, 9);
		shadow = GetComponentInChildren<PropShadow>();
		// Size is the collider's world-space bounds at the moment of Awake.
		size = GetComponent<Collider2D>().bounds.size;
	}

	/// <summary>
	/// Call after placing the prop at its spawn height: the shadow takes the current y as its start
	/// height.
	/// </summary>
	public void Init(PropType type)
	{
		if (shadow != null) {
			shadow.Init (transform.position.y);
		}
		this.type = type;
	}

	/// <summary>
	/// Plays Land, or Taunt for a cow when the player is dead and isTaunting is set. It then waits
	/// frame by frame until the animator is in the Taunt or Die state.
	/// </summary>
	private IEnumerator Die(){
		Animator animator = GetComponent<Animator>();
		switch(type){
		default:
			// Play death animation
			animator.Play("Land");
			break;
		case PropType.Cow:
			// Play death animation
			if( GameLoop.player.isAlive == false && animator.GetBool("isTaunting") == true){
				animator.Play("Taunt");
			} else {
				animator.Play("Land");
			}

			break;
		}

		while(animator.GetCurrentAnimatorStateInfo(0).IsName("Taunt") == false && animator.GetCurrentAnimatorStateInfo(0).IsName("Die") == false){
			yield return 0;
		}

		// Taunt is held until its normalized time reaches 3, that is, three passes of the clip.
		if(animator.GetCurrentAnimatorStateInfo(0).IsName("Taunt")){
			while(animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 3.0f){
				yield return 0;
			}
		}

		// Only the Die path pools the object, after the clip ends and the ground sound finishes.
		// Rock monsters stay in the scene.
		if(animator.GetCurrentAnimatorStateInfo(0).IsName("Die")){
			while(animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f){
				yield return 0;
			}

			while(hitGroundSFX.isPlaying){
				yield return 0;
			}

			if(type != PropType.RockMonster){
				PoolManager.ReturnEnemy(gameObject);
			}
		}

		isDying = false;
	}

	public void Fall() {
		Animator animator = GetComponent<Animator>();
		animator.enabled = true;
		// The Animator and this component are both enabled before the fall starts.
		GetComponent<Prop>().enabled = true;
		GetComponent<Animator>().Play("Fall");
		switch(type){
		case PropType.Anvil:
			fallingSFX.pitch = Random.Range(0.48f, 0.52f);
			break;
		case PropType.RockMonster:
			fallingSFX.pitch = Random.Range(0.75f, 0.85f);
			break;
		case PropType.Cow:
			fallingSFX.pitch = Random.Range(0.975f, 1.025f);
			break;
		case PropType.Lightning:
			fallingSFX.pitch = Random.Range(0.9f, 1.025f);
			break;
		}
		fallingSFX.Play();
	}

	public void Update()
	{
		if(shadow){
			shadow.UpdateShadow(transform.position.y);
		}

		switch(type){
		case PropType.Lightning:
		case PropType.RockMonster:
			if(gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Fall")){
				// The finished Fall state persists across frames, so isDying keeps Die from being
				// started every frame.
				if(gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f && isDying == false){
					isDying = true;
					StartCoroutine(Die ());
				}
			}
			break;
		}
	}

	/// <summary>
	/// Records the velocity from before the physics step, so the collision handler can restore the
	/// pre-impact velocity.
	/// </summary>
	public void FixedUpdate(){
		Rigidbody2D rigidbody2D = GetComponent<Rigidbody2D>();
		if(rigidbody2D){
			velocityPrev = rigidbody2D.velocity;
		}
	}

	public void OnCollisionEnter2D(Collision2D collision)
	{
		if(fallingSFX != null){
			fallingSFX.Stop();
		}
		if(collision.gameObject.layer == LayerMask.NameToLayer("Player") &&
			collision.gameObject.GetComponent<Player>().isInvincible == false && collision.gameObject.GetComponent<Player>().isShielded == false){
			// A hit sound is skipped while the ground sound plays, and vice versa, so the two
			// impact sounds never overlap.
			if(hitGroundSFX.isPlaying == false){
				switch(type){
				case PropType.Anvil:
					hitGibletSFX.pitch = Random.Range(0.7f, 0.8f);
					break;
				case PropType.Cow:
					hitGibletSFX.pitch = Random.Range(0.85f, 0.95f);
					break;
				}
				hitGibletSFX.Play();
			}
			gameObject.GetComponent<Animator>().SetBool("isTaunting", true);
			if(GetComponent<Rigidbody2D>() != null){
				// Puts back the velocity from the last FixedUpdate, with NaN parts zeroed.
				GetComponent<Rigidbody2D>().velocity = SanitizeVector2(velocityPrev);
			}
		} else if(isDying == false) {
			if(hitGibletSFX.isPlaying == false){
				switch(type){
				case PropType.Anvil:
					hitGroundSFX.pitch = Random.Range(0.9f, 1.1f);
					break;
				case PropType.Cow:
					hitGroundSFX.pitch = Random.Range(0.75f, 0.85f);
					break;
				}
				hitGroundSFX.Play();
			}
			// Currency only drops while a player exists and is alive.
			if(GameLoop.player != null){
				if(GameLoop.player.isAlive){
					LootManager.SpawnCurrency(transform.position + currencyOffset, type);
				}
			}
			// Find returns null when there is no root FX object, which tests as false, so an empty
			// one is created.
			if(GameObject.Find("/FX") == false){
				new GameObject("FX");
			}
			isDying = true;
			StartCoroutine(Die ());
		}
	}

	public void OnTriggerEnter2D(Collider2D collider)
	{
		if(fallingSFX != null){
			fallingSFX.Stop();
		}
		if(collider.gameObject.layer == LayerMask.NameToLayer("Player") &&
			collider.gameObject.GetComponent<Player>().isInvincible == false && collider.gameObject.GetComponent<Player>().isShielded == false){
			if(hitGroundSFX.isPlaying == false){
				switch(type){
				case PropType.RockMonster:
					hitGibletSFX.pitch = Random.Range(0.8f, 1.1f);
					break;
				case PropType.Lightning:
					hitGibletSFX.pitch = Random.Range(0.1f, 1.15f);
					break;
				}
				hitGibletSFX.Play();
			}
			gameObject.GetComponent<Animator>().SetBool("isTaunting", true);
			if(GetComponent<Rigidbody2D>() != null){
				GetComponent<Rigidbody2D>().velocity = SanitizeVector2(velocityPrev);
			}
		} else {
			if(hitGibletSFX.isPlaying == false){
				switch(type){
				case PropType.RockMonster:
					hitGroundSFX.pitch = Random.Range(0.65f, 0.75f);
					break;
				case PropType.Lightning:
					hitGroundSFX.pitch = Random.Range(0.75f, 0.9f);
					break;
				}
				hitGroundSFX.Play();
			}
			// The trigger path never starts Die here. It only spawns currency when the other
			// collider is named GroundCollider.
			if(GameLoop.player.isAlive){
                if (collider.name == "GroundCollider")
                {
                    LootManager.SpawnCurrency(transform.position + currencyOffset, type);
                }
			}
		}
	}

	/// <summary>
	/// Replaces each NaN component with 0 and leaves the others unchanged.
	/// </summary>
	private Vector2 SanitizeVector2(Vector2 vector){
		vector.x = float.IsNaN(vector.x) ? 0.0f : vector.x;
		vector.y = float.IsNaN(vector.y) ? 0.0f : vector.y;
		return vector;
	}
}
