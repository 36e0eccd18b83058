/*
 * Drives the player character: MovePlayer turns input into a signed horizontal speed, FixedUpdate
 * applies it to the rigidbody and flips the sprite, and the same speed switches dust particles and
 * the idle and laugh voice loops. A prop contact counts a shield hit, is absorbed while
 * invincible, or kills the player and records the hazard name that Die uses to pick animations,
 * sounds, shake and effects. ActivatePowerup starts invincibility as a tracked chain of
 * coroutines, or a shield that lasts a number of hits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using RSG;

public class Player : MonoBehaviour, IBlockWithPowerUp, IEventSource, IUsePowerUp
{
	private bool _isAlive = true;
	public bool isAlive
	{
		get
		{
			return this._isAlive;
		}
		protected set
		{
			this._isAlive = value;
		}
	}

	private Vector3 spawnPos;

	//Abilities
	public float accel; //acceleration
	public float brake; //brake accel
	public float decel;	//deceleration
	public float speedMax; //max movement speed

	public float speed;
	/// <summary>
	/// Taken from the killing prop's name, with both RockMonster variants folded into RockMonster;
	/// Die parses it as a PropType, so a name that is no member makes Enum.Parse throw.
	/// </summary>
	public string hazard;

	public bool canBecomeInvincible = true;

	private AudioSource _invincibilitySFX;

	public AudioSource ActiveTrack
	{
		get
		{
			return activeTrack;
		}
	}

	public AudioSource invincibilitySFX
	{
		get
		{
			if(_invincibilitySFX == null)
			{
				_invincibilitySFX = transform.Find("Sound/Invincible").GetComponent<AudioSource>();
			}

			return _invincibilitySFX;
		}
	}

	private AudioSource laughBreathy = null;
	private AudioSource activeTrack = null;
	/// <summary>
	/// Copied from the laugh source's configured volume; used as full volume and as the fade rate.
	/// </summary>
	private float laughVolumeMax = 0f;
	private AudioSource idleNastyIdiot = null;
	private float runThreshold = 0.2f;

	private AudioSource umbrellaHit = null;

	bool isFadingTrack = false;
	bool isDustFXPlaying = false;

	/// <summary>
	/// inputSpeedDelta is an acceleration per second, scaled by deltaTime once at the end. Pressing
	/// toward the current direction uses accel, pressing against it uses brake, and neither or both
	/// pressed decelerates toward zero.
	/// </summary>
	public void MovePlayer()
	{
		float oldSpeed = speed;
		float inputSpeedDelta = 0f;
		if(InputManager.leftPressed && !InputManager.rightPressed)
		{
			if(speed <= 0f)
			{
				inputSpeedDelta = -accel;
			}
			else
			{
				inputSpeedDelta = -brake;
			}
		}
		else if(InputManager.rightPressed && !InputManager.leftPressed)
		{
			if(speed >= 0f)
			{
				inputSpeedDelta = accel;
			}
			else
			{
				inputSpeedDelta = brake;
			}
		}
		else
		{
			if(Time.deltaTime > 0)
			{
				// Example: decel 10 and deltaTime 0.02 give a step of 0.2; with speed 0.15 that
				// would overshoot, so the else branch picks -speed/deltaTime, which lands speed
				// exactly on zero once scaled back by deltaTime.
				if(Mathf.Abs(speed) > decel * Time.deltaTime)
				{
					inputSpeedDelta = -Mathf.Sign(speed) * decel;
				}
				else
				{
					inputSpeedDelta = -speed / Time.deltaTime;
				}
			}
		}
		speed += inputSpeedDelta * Time.deltaTime;
		speed = Mathf.Sign(speed) * Mathf.Clamp(Mathf.Abs(speed), 0f, speedMax);
		
		GetComponent<Animator>().SetFloat("absSpeed", Mathf.Abs(speed));

		// Dust runs while moving and not slowing down, and stops once speed shrinks or reaches
		// zero; the flag makes Play and Stop fire only on changes.
		float dSpeed = Mathf.Abs(speed) - Mathf.Abs(oldSpeed);
		if(dSpeed >= 0f && Mathf.Abs(speed) > 0f)
		{
			if(!isDustFXPlaying)
			{
				isDustFXPlaying = true;
				transform.Find("DustRunTextured").GetComponent<ParticleSystem>().Play();
			}
		}
		else
		{
			if(isDustFXPlaying)
			{
				isDustFXPlaying = false;
				transform.Find("DustRunTextured").GetComponent<ParticleSystem>().Stop();
			}
		}

		Emote();
	}

	/// <summary>
	/// Skipped while invincible. When idle, a playing laugh fades out first; once it is silent or
	/// stopped, the idle loop starts and stops the laugh. When moving, the laugh restarts or
	/// returns to full volume.
	/// </summary>
	private void Emote()
	{
		if(!isInvincible)
		{
			if(IsIdle())
			{
				if(IsLaughing() && laughBreathy.volume > 0f)
				{
					float duration = 1f;
					// Example: laughVolumeMax 0.8 loses 0.8 times deltaTime per frame, so from
					// full volume it reaches zero after about one second.
					laughBreathy.volume -= (Time.deltaTime / duration) * laughVolumeMax;
				}
				else if(!IsIdling())
				{
					EmoteIdle();
				}
			}
			else if(!IsLaughing() || laughBreathy.volume < laughVolumeMax)
			{
				EmoteLaugh();
			}
		}
	}

	private bool IsEmoting()
	{
		return IsLaughing() || IsIdling();
	}

	private void StopEmoting()
	{
		StopEmoteLaughing();
		StopEmoteIdle();
	}

	private bool IsLaughing()
	{
		bool isLaughing = false;
		if(laughBreathy.isPlaying)
		{
			isLaughing = true;
		}
		return isLaughing;
	}

	private void EmoteLaugh()
	{
		// Volume is reset before the playing check, so a laugh that was fading comes back to full
		// without restarting.
		laughBreathy.volume = laughVolumeMax;
		if(!IsLaughing())
		{
			StopEmoteIdle();
			laughBreathy.Play();
			activeTrack = laughBreathy;
		}
	}

	private void StopEmoteLaughing()
	{
		laughBreathy.Stop();
	}

	private bool IsIdling()
	{
		bool isIdling = false;
		if(idleNastyIdiot.isPlaying)
		{
			isIdling = true;
		}
		return isIdling;
	}

	private bool IsIdle()
	{
		bool isIdle = false;
		if(Mathf.Abs(speed) < runThreshold)
		{
			isIdle = true;
		}
		return isIdle;
	}

	private void EmoteIdle()
	{
		if(!IsIdling())
		{
			StopEmoteLaughing();
			idleNastyIdiot.Play();
			activeTrack = idleNastyIdiot;
		}
	}

	private void StopEmoteIdle()
	{
		idleNastyIdiot.Stop();
	}

	public void FixedUpdate()
	{
		// Vector2.right times speed has zero y, so vertical velocity is replaced with zero every
		// physics step.
		GetComponent<Rigidbody2D>().velocity = Vector2.right * speed;
		
		Orient();
	}

	/// <summary>
	/// Plays the hazard's Die state and sounds, stops dust and emotes, reports the death, and
	/// shakes the camera by a per-hazard amount, which is zero for unlisted types.
	/// </summary>
	public IPromise Die()
	{
		transform.Find("Sound/Death/Impact").GetComponent<AudioSource>().Play();
		transform.Find("DustRunTextured").GetComponent<ParticleSystem>().Stop();

		StopEmoting();

		Animator animator = GetComponent<Animator>();

		animator.Play("Die" + hazard);

		PropType deathType = (PropType)Enum.Parse(typeof(PropType), hazard);
		StatsManager.instance.PlayerDied(deathType);

		float cameraShake = 0f;
		
		switch(deathType)
		{
		case PropType.Anvil:
			cameraShake = CameraControls.instance.cameraShakeAnvil;
			break;

		case PropType.RockMonster:
			cameraShake = CameraControls.instance.cameraShakeRockMonster;
			break;

			case PropType.Lightning:
			cameraShake = CameraControls.instance.cameraShakeLightning;
			StartCoroutine(UIManager.FlashLightning());
			SpawnSmoke();
			break;
			case PropType.Cow:
			cameraShake = CameraControls.instance.cameraShakeCow;
			break;
		}

		StartCoroutine(UIManager.CameraShake(cameraShake));
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		speed = 0f;

		// Each AudioSource on the hazard's Death child plays with a per-hazard random pitch; for
		// Lightning only clips whose names contain fireball or laugh are repitched.
		AudioSource[] tauntAS = transform.Find("Sound/Death/" + hazard).GetComponents<AudioSource>();
		
		foreach(AudioSource deathSFX in tauntAS)
		{
			switch(deathType)
			{
				case PropType.Anvil:
					deathSFX.pitch = UnityEngine.Random.Range(1.2f, 1.4f);
					break;

				case PropType.RockMonster:
					deathSFX.pitch = UnityEngine.Random.Range(0.7f, 0.8f);
					break;

				case PropType.Cow:
					deathSFX.pitch = UnityEngine.Random.Range(0.9f, 1.0f);
					break;

				case PropType.Lightning:
					if(deathSFX.clip.name.Contains("fireball"))
					{
						deathSFX.pitch = UnityEngine.Random.Range(0.95f, 1.1f);
					}
					else if(deathSFX.clip.name.Contains("laugh"))
					{
						deathSFX.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
					}
					break;
			}
			deathSFX.Play();
		}

		// Resolves once all four finish: the cloned effects are destroyed, the social photo is
		// captured, the death animation has played through, and no taunt is still playing.
		return Promise.All(
			Explode(),
			UIManager.Instance.CaptureSocialPhoto(),
			UIManager.Instance.promiseTimer.WaitUntil(data => {
				string deathAnimName = "Die" + hazard;
				if(hazard == "RockMonster")
				{
					deathAnimName = "Bleed" + hazard;
				}

				return animator.GetCurrentAnimatorStateInfo(0).IsName(deathAnimName) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
			}),
			UIManager.Instance.promiseTimer.WaitUntil(data => {
				bool isFinishedPlaying = true;
				foreach(AudioSource as_ in tauntAS)
				{
					if(as_.isPlaying)
					{
						isFinishedPlaying = false;
					}
				}
				
				return isFinishedPlaying;
			})
		);
	}

	/// <summary>
	/// Clones each ParticleSystem under the hazard's FXRepo death object at the player's position
	/// moved 2 units down on z, parents them under FXPool (created if absent) and plays them. The
	/// promise then waits until every clone compares equal to null, which for Unity objects means
	/// destroyed.
	/// </summary>
	private IPromise Explode()
	{
		ParticleSystem[] effectsTarget = GameObject.Find(string.Format("/FXRepo/Death{0}", hazard)).GetComponentsInChildren<ParticleSystem>();
		ParticleSystem[] effects = new ParticleSystem[effectsTarget.Length];

		System.Func<IPromise> CreateExplodePromise = delegate {
			return UIManager.Instance.promiseTimer.WaitUntil(data => {
				bool isFinished = true;

				for(int i = 0; i < effects.Length; i++)
				{
					if(effects[i] != null)
					{
						isFinished = false;
					}
				}

				return isFinished;
			});
		};

		return Promise.Resolved()
		.Then(
			() => { 
				for(int e = 0; e < effectsTarget.Length; e++)
				{
					effects[e] = Instantiate(effectsTarget[e].gameObject, transform.position - 2f * Vector3.forward, Quaternion.identity).GetComponent<ParticleSystem>();
					
					GameObject fxPool = GameObject.Find("/FXPool");
					if(!fxPool)
					{
						fxPool = new GameObject("FXPool");
					}
					effects[e].transform.parent = fxPool.transform;
					effects[e].Play();
					effects[e].GetComponent<FXCleanup>().enabled = true;
				}
			}
		)
		.Then(CreateExplodePromise);
	}

	public void SpawnSmoke()
	{
		GameObject smoke = Instantiate(Resources.Load("FX/Smoke"), transform.position -new Vector3(0, 0, 1) * 1f, Quaternion.Euler(270, 0, 0)) as GameObject;
		smoke.transform.parent = GameObject.Find("/FX").transform;

		smoke = Instantiate(Resources.Load("FX/SmokeTextured"), transform.position -new Vector3(0, 0, 1) * 1f, Quaternion.Euler(270, 0, 0)) as GameObject;
		smoke.transform.parent = GameObject.Find("/FX").transform;
	}

	/// <summary>
	/// Below 0.1 absolute speed the scale is left alone, so the player keeps facing its last
	/// direction when nearly stopped.
	/// </summary>
	private void Orient()
	{
		Vector3 playerscale = transform.localScale;
		if(Mathf.Abs(speed) > 0.1f)
		{
			playerscale.x = Mathf.Sign(speed) * Mathf.Abs(playerscale.x);
			transform.localScale = playerscale;
		}
	}

	/// <summary>
	/// Undoes what a fatal contact set. Speed becomes a tiny positive value, below runThreshold and
	/// the 0.1 facing threshold, so the player starts idle without turning.
	/// </summary>
	public void RestartPlayer()
	{
		transform.position = spawnPos;
		GetComponent<Collider2D>().enabled = true;
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		GetComponent<Rigidbody2D>().isKinematic = false;
		speed = Mathf.Epsilon;
		isAlive = true;
		GetComponent<Animator>().Play("Idle", 0, 0f);
		GetComponent<Animator>().SetFloat("absSpeed", 0f);

		transform.Find("DustRunTextured").GetComponent<ParticleSystem>().Clear();
	}

	public void Disappear()
	{
		GetComponent<SpriteRenderer>().flipX = false;
		GameLoop.player.gameObject.SetActive(false);

		GameObject.Find("/Spawn").GetComponent<Animator>().Play("Poof", 0, 0f);
	}

	/// <summary>
	/// Appends a suffix to Giblet to name the animator controller loaded from Resources; an unknown
	/// product ID loads plain Giblet.
	/// </summary>
	public void ChangeCostume(Costume costume)
	{
		string headName = "Giblet";
		switch(costume.ProductID)
		{
			case "ballerinacost":
				headName += "Tutu";
				break;

			case "dealwithitcost":
				headName += "Shades";
				break;

			case "floatercost":
				headName += "InnerTube";
				break;

			case "hipstercost":
				headName += "Moustache";
				break;

			case "hockeycost":
				headName += "Hockey";
				break;

			case "hukilaucost":
				headName += "HulaSkirt";
				break;

			case "monarchcost":
				headName += "Monarch";
				break;

			case "nerdcost":
				headName += "Glasses";
				break;

			case "noseitallcost":
				headName += "ClownNose";
				break;

			case "notaherocost":
				headName += "SuperHero";
				break;

			case "thecountcost":
				headName += "Vampire";
				break;

			case "thedeceivercost":
				headName += "Devil";
				break;

			case "treetoppercost":
				headName += "Angel";
				break;

			case "trumpcardcost":
				headName += "TheD";
				break;

			case "vikingcost":
				headName += "VikingHat";
				break;
		}

		StatsManager.instance.ProcessCurrentCostume(costume);

		GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(headName);
		RestartPlayer();

		GameLoop.player.gameObject.SetActive(true);
		GameObject.Find("/Spawn").GetComponent<Animator>().Play("Poof", 0, 0f);
	}

	IEnumerator RegisterSoundEffects() {
		yield return 0;
		laughBreathy = transform.Find("Sound/LaughBreathy").GetComponent<AudioSource>();
		laughVolumeMax = laughBreathy.volume;
		idleNastyIdiot = transform.Find("Sound/Idle/NastyIdiot").GetComponent<AudioSource>();
		umbrellaHit = transform.Find("Sound/UmbrellaHit").GetComponent<AudioSource>();
	}

	void Start()
	{
		spawnPos = transform.position;
		StartCoroutine(RegisterSoundEffects());
		ChangeCostume(StatsManager.instance.CurrentCostume);

		GetComponent<SpriteRenderer>().material.SetColor("_Key", Color.magenta);
	}

	/// <summary>
	/// Invincible contacts raise BlockWithPowerUp with INVINCIBILITY00, and shielded ones count a
	/// hit and raise it with SHIELD00. Otherwise the player dies, with the collider disabled and
	/// the body made kinematic so no further contacts arrive.
	/// </summary>
	public void OnCollisionEnter2D(Collision2D collision) 
	{
		if(collision.gameObject.layer == LayerMask.NameToLayer("Prop"))
		{
			bool contactInvincibility = false;
			GoodType? powerupAttempted = default(GoodType?);
			if(!isInvincible)
			{
				if(isShielded)
				{
					shieldHits++;

					umbrellaHit.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
					umbrellaHit.Play();

					contactInvincibility = true;
					powerupAttempted = GoodType.SHIELD00;
				}
				else
				{
					isAlive = false;
					hazard = collision.gameObject.name;
					if(hazard == "RockMonsterLeft" || hazard == "RockMonsterRight")
					{
						hazard = "RockMonster";
					}

					GetComponent<Collider2D>().enabled = false;
					GetComponent<Rigidbody2D>().isKinematic = true;
				}
			}

			//used to check invincibility
			else
			{
				contactInvincibility = true;
				powerupAttempted = GoodType.INVINCIBILITY00;

				//kill the invincibility if a prop is pushing the player
				for(int i = 0; i < collision.contacts.Length; i++)
				{
					// Example: speed 3 against a contact whose normal x is -1 gives signs 1 and
					// -1, so speed is zeroed; the layer test reads the other collider and is the
					// same on every iteration.
					if(collision.collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
					{
						if(Mathf.Sign(speed) != Mathf.Sign(collision.contacts[i].normal.x))
						{
							speed = 0;
						}
					}
				}
			}

			if(contactInvincibility && powerupAttempted.HasValue && BlockWithPowerUp != null)
			{
				BlockWithPowerUp(powerupAttempted.Value);
			}
		}
	}

	/// <summary>
	/// Repeats the push check on every frame of contact, in any state, so a prop held against the
	/// player keeps zeroing its speed.
	/// </summary>
	public void OnCollisionStay2D(Collision2D collision)
	{
		//kill the invincibility if a prop is pushing the player
		for(int i = 0; i < collision.contacts.Length; i++)
		{
			if(collision.collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
			{
				if(Mathf.Sign(speed) != Mathf.Sign(collision.contacts[i].normal.x))
				{
					speed = 0;
				}
			}
		}
	}

	/// <summary>
	/// Trigger version of the prop contact: a shielded player only counts the hit, with no sound or
	/// event, and an invincible player is unaffected.
	/// </summary>
	public void OnTriggerEnter2D(Collider2D collider)
	{

		if(collider.gameObject.layer == LayerMask.NameToLayer("Prop"))
		{
			if(!isInvincible)
			{
				if(isShielded)
				{
					shieldHits++;
				}
				else
				{
					isAlive = false;
					hazard = collider.gameObject.name;
					if(hazard == "RockMonsterLeft" || hazard == "RockMonsterRight")
					{
						hazard = "RockMonster";
					}

					GetComponent<Collider2D>().enabled = false;
					GetComponent<Rigidbody2D>().isKinematic = true;
				}
			}
		}
	}

	#region IBlockWithPowerUp Members
	public event Action<GoodType> UsePowerUp;
	public event Action<GoodType> BlockWithPowerUp;
	public GoodType goodConsumed { get; private set;}
	#endregion


	bool _isInvincible = false;
	public bool isInvincible
	{
		get{ return _isInvincible;}
		private set
		{
			_isInvincible = value;
			if(_isInvincible)
			{
				invincibilitySFX.Play();
			}
			else
			{
				invincibilitySFX.Stop();
			}
		}
	}

	#region IUsePowerUp Members
	public bool isShielded { get; private set;}
	private int shieldHits = 0;

	/// <summary>
	/// Records the type, starts its coroutine, and raises UsePowerUp even for types with no case
	/// here.
	/// </summary>
	public void ActivatePowerup(GoodType type)
	{
		goodConsumed = type;

		switch(type)
		{
		case GoodType.INVINCIBILITY00 :
			StartCoroutine(InitInvincibleCoRoutines());
			break;

		case GoodType.SHIELD00:
			StartCoroutine(ActivateShield());
			break;
		}

		if(UsePowerUp != null)
		{
			UsePowerUp(type);
		}
	}
	#endregion

	/// <summary>
	/// Holds every started invincibility routine, nested stages included, so a new invincibility or
	/// a shield can stop the whole chain at once.
	/// </summary>
	List<IEnumerator> _invincibleCoRoutines = new List<IEnumerator>();

	/// <summary>
	/// Stops any earlier chain, waits one frame, then starts a fresh one, so a repeated pickup
	/// restarts the timing instead of stacking.
	/// </summary>
	IEnumerator InitInvincibleCoRoutines()
	{
		StopInvincibleCoRoutines();
		yield return 0;
		StartInvincibleCoRoutine(ActivateInvincibility());
	}

	void StopInvincibleCoRoutines()
	{
		foreach(IEnumerator routine in _invincibleCoRoutines)
		{
			StopCoroutine(routine);
		}
		_invincibleCoRoutines.Clear();

		transform.Find("Sound/Invincible/Splatter").GetComponent<AudioSource>().Stop();
	}

	Coroutine StartInvincibleCoRoutine(IEnumerator routine)
	{
		_invincibleCoRoutines.Add(routine);
		return StartCoroutine(routine);
	}

	/// <summary>
	/// Runs the four stages in turn, each yield waiting for the previous stage's coroutine;
	/// canBecomeInvincible stays false until the buffer-zone stage.
	/// </summary>
	IEnumerator ActivateInvincibility()
	{
		isShielded = false;
		isInvincible = true;
		canBecomeInvincible = false;
		float rainbowSeed = UnityEngine.Random.value;
		float startTime = Time.time;

		yield return StartInvincibleCoRoutine(EnterInvincibility());
		yield return StartInvincibleCoRoutine(AnimateInvincibilityRainbow(startTime, rainbowSeed));
		yield return StartInvincibleCoRoutine(EnterInvincibilityBufferZone(startTime, rainbowSeed));
		yield return StartInvincibleCoRoutine(ExitInvincibility());
	}

	/// <summary>
	/// Each channel follows |sin| of one time base, repeating every 2 seconds, with phases 60 and
	/// 120 degrees apart, then gains 16/255 (alpha too). Example: when Time.time equals offset, r
	/// is 0.063 and g and b are 0.929.
	/// </summary>
	Color GetRainbowColor(float offset)
	{
		Color rainbowValue = Color.white;
		rainbowValue.r = Mathf.Abs( Mathf.Sin(((Time.time - offset) / 2) * Mathf.PI) );
		rainbowValue.g = Mathf.Abs( Mathf.Sin(((Time.time - offset) / 2) * Mathf.PI + (Mathf.PI * 1 / 3)) );
		rainbowValue.b = Mathf.Abs( Mathf.Sin(((Time.time - offset) / 2) * Mathf.PI + (Mathf.PI * 2 / 3)) );

		return rainbowValue + (Color.white * 16/255);
	}

	private IEnumerator EnterInvincibility()
	{			
		Animator animator = GetComponent<Animator>();
		animator.Play("InvincibleEnter");
		while(!animator.GetCurrentAnimatorStateInfo(0).IsName("InvincibleEnter"))
		{
			yield return 0;
		}

		transform.Find("Sound/Invincible/Gulp").GetComponent<AudioSource>().Play();
		yield return new WaitForSeconds(0.05f);
		transform.Find("Sound/Invincible/Choir").GetComponent<AudioSource>().Play();

		// 12/22 is about 0.545 of the entry clip; the gold key colour is applied once that point
		// is passed.
		float entryTransitionDuration = 12 / 22f;
		while(animator.GetCurrentAnimatorStateInfo(0).normalizedTime < entryTransitionDuration)
		{
			yield return 0;
		}

		GetComponent<SpriteRenderer>().material.SetColor("_Key", new Color(255/255f, 214/255f, 41/255f));

		yield return 0;
	}

	/// <summary>
	/// Skipped when a shield has taken over; otherwise the exit clip plays through before
	/// power-ups, Idle, the magenta key and the invincible flag are restored.
	/// </summary>
	IEnumerator ExitInvincibility()
	{
		if(!isShielded)
		{
			Animator animator = GetComponent<Animator>();
			animator.Play("InvincibleExitEnd");
			while(!animator.GetCurrentAnimatorStateInfo(0).IsName("InvincibleExitEnd"))
			{
				yield return 0;
			}

			while(animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1.0f)
			{
				yield return 0;
			}

			StartCoroutine(UIManager.EnablePowerups(true));
			animator.Play("Idle");
			GetComponent<SpriteRenderer>().material.SetColor("_Key", Color.magenta);

			isInvincible = false;
		}

		yield return 0;
	}

	IEnumerator AnimateInvincibilityRainbow(float startTime, float rainbowSeed)
	{
		// Example: a 10 second invincibility gives 8 seconds of rainbow here and leaves the last 2
		// for the buffer zone; clearing isInvincible ends it early.
		float invincibleDuration = GoodsManager.InvinciblityDuration - 2f;

		while(isInvincible && Time.time <= startTime + invincibleDuration)
		{
			GetComponent<SpriteRenderer>().material.SetColor("_Color", GetRainbowColor(rainbowSeed));
			
			yield return 0;
		}

		yield return 0;
	}

	/// <summary>
	/// Power-ups and canBecomeInvincible come back here, so a new pickup during the last stretch
	/// restarts the chain while the rainbow continues to the full duration.
	/// </summary>
	IEnumerator EnterInvincibilityBufferZone(float startTime, float rainbowSeed)
	{
		bool burpPlayed = false;
		bool splatterPlayed = false;

		StartCoroutine(UIManager.EnablePowerups(true));
		canBecomeInvincible = true;

		GetComponent<Animator>().Play("InvincibleExitStart", 0, 0f);

		transform.Find("Sound/Invincible/Scream").GetComponent<AudioSource>().Play();

		while(isInvincible && Time.time <= startTime + GoodsManager.InvinciblityDuration)
		{
			GetComponent<SpriteRenderer>().material.SetColor("_Color", GetRainbowColor(rainbowSeed));
			
			yield return 0;

			// startTime is when invincibility began, so if the rainbow stage ran at least 0.33
			// seconds, both offsets have passed and both sounds play after this loop's first
			// frame.
			if(Time.time >= startTime + 0.18f && !burpPlayed)
			{
				burpPlayed = true;
				transform.Find("Sound/Invincible/Burp").GetComponent<AudioSource>().Play();
			}

			if(Time.time >= startTime + 0.33f && !splatterPlayed)
			{
				splatterPlayed = true;
				transform.Find("Sound/Invincible/Splatter").GetComponent<AudioSource>().Play();
			}
		}

		transform.Find("Sound/Invincible/Splatter").GetComponent<AudioSource>().Stop();

		yield return 0;
	}

	/// <summary>
	/// Cancels any invincibility chain, then shields until GoodsManager.ShieldDuration hits are
	/// counted or isShielded is cleared, as ActivateInvincibility does. The exit animation, Idle
	/// and power-up re-enabling happen only when invincibility has not taken over.
	/// </summary>
	IEnumerator ActivateShield()
	{
		StopInvincibleCoRoutines();

		if(isInvincible)
		{
			GetComponent<SpriteRenderer>().material.SetColor("_Key", Color.magenta);
		}

		Animator animator = GetComponent<Animator>();
		isInvincible = false;
		isShielded = true;
		shieldHits = 0;

		//Interrupt ongoing emotes
		animator.StopPlayback();

		animator.Play("ShieldEnter");

		while(isShielded && (shieldHits < GoodsManager.ShieldDuration))
		{
			yield return 0;
		}

		if(!isInvincible)
		{
			animator.Play("ShieldExit");
			while(!animator.GetCurrentAnimatorStateInfo(0).IsName("ShieldExit"))
			{
				yield return 0;
			}

			while(animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1.0f)
			{
				yield return 0;
			}
		}

		isShielded = false;

		if(!isInvincible)
		{
			GetComponent<Animator>().Play("Idle");
			StartCoroutine(UIManager.EnablePowerups(true));
		}
	}
}
