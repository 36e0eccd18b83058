/*
 * Drives each run of the game through Unity coroutines and promise chains that branch on the
 * static phase value. Start launches ProcessMenu, which waits in DetectPlay for input and then
 * goes either to the movement tutorial or straight into ProcessPlay. ProcessPlay runs
 * InitializeAttempt and then loops in UpdatePlay while the player is alive, scoring elapsed time,
 * dropping props and pausing for level-ups. It then hands off to OnEndGame, whose promise chain
 * shows results, saves the session and restarts ProcessPlay on the next touch. Score, attempt
 * count and phase live in static and instance fields that other managers read.
 */
using UnityEngine;
using System.Collections;
using System;
using EvmeLor;
using EvmeLor.Util;
using EvmeLor.Store;
using RSG;
using EvmeLor.Achievements;
using Logger = EvmeLor.Logger;
using Random = UnityEngine.Random;

public class GameLoop : MonoBehaviour, IScore
{
	public const bool DEBUG = true;
	/// <summary>
	/// Set in Awake and exposed through Instance, so the last GameLoop to wake is the one returned.
	/// </summary>
	private static GameLoop instance;
	/// <summary>
	/// Seconds between prop drops; after each drop check it is replaced by
	/// PoolManager.GetNextDropTime, so this 2 applies only to the first wait.
	/// </summary>
	private float dropWait = 2f;

	static Player _player = null;

	public static GameLoop Instance
	{
		get { return instance; }
	}

	public static bool paused;

	/// <summary>
	/// Seconds survived in the current attempt; InitializeAttempt zeroes it and UpdatePlay adds
	/// Time.deltaTime each frame.
	/// </summary>
	private static double currentScore = 0;
	public static double CurrentScore
	{
		get { return currentScore; }
	}

	public double Score{ get { return currentScore; } }
	/// <summary>
	/// Holds the score from before the latest frame's increment, set just before currentScore
	/// grows.
	/// </summary>
	public static double prevScore { get; private set; }

	/// <summary>
	/// Incremented at the start of InitializeAttempt, so it is 0 only before the first run and
	/// greater than 1 on every replay.
	/// </summary>
	public int attempt { get; private set; }

	/// <summary>
	/// Finds the root object named Player on first access and caches its Player component in a
	/// static field for later calls.
	/// </summary>
	public static Player player{
		get{ 
			if (_player == null) {
				_player = GameObject.Find ("/Player").GetComponent<Player> ();
			}
			return _player;
		}
	}

	GameObject propsPool;

	float lastDropTime;

	private static GamePhase _phase;
	public static GamePhase phase{
		get{
			return _phase;
		}
		// Records the outgoing phase in phasePrevious before switching, so every assignment
		// overwrites it, even one that sets the same value again.
		set{
			phasePrevious = _phase;
			Logger.Log (value);
			_phase = value;
		}
	}

	public static bool isRewardScreen { get; set;}

	public static GamePhase phasePrevious{ get; private set; }

    public static bool isModalUp { get; set; }

    /// <summary>
    /// Combined into a TimeSpan in DetectPlay; if more time than this has passed since the last
    /// login, a returning player goes through the tutorial again.
    /// </summary>
    public int tutorialThresholdDays;
	public int tutorialThresholdHours;
	public int tutorialThresholdMinutes;

    /// <summary>
    /// Locks the screen to landscape and loads achievements and stats, then starts the asset copy
    /// and the menu flow as separate coroutines; the menu flow does not wait for the copy to
    /// finish.
    /// </summary>
    public void Start ()
	{
		Logger.Log( "GameLoop Begin Start()" ) ;

		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		Screen.orientation = ScreenOrientation.Landscape;

		AchievementsManager.LoadAchievements ();

		StatsManager.instance.OnStart ();

		StartCoroutine( StreamingAssetsUtility.MoveAssetsToCache() );

		StartCoroutine(ProcessMenu() );

		Logger.Log( "GameLoop End Start()" );
	}

    /// <summary>
    /// Unity calls Awake before Start, so time scale is reset to 1 and Instance is set before this
    /// object's Start begins the menu flow.
    /// </summary>
    public void Awake ()
	{
		Time.timeScale = 1;
		instance = this;
		Logger.LogLevel = LoggingLevel.None;
		Logger.Log( "Initializing logger" );
		Logger.Log( "GameLoop Begin Awake()" );

		Logger.Log ("GameLoop End Awake() - Application.persistentDataPath: {0}", Application.persistentDataPath);
	}

	/// <summary>
	/// Enters the Menu phase, waits for the menu display to finish, then blocks in DetectPlay until
	/// the player acts.
	/// </summary>
	IEnumerator ProcessMenu(){
		phase = GamePhase.Menu;
		yield return StartCoroutine( UIManager.DisplayMenu(true) );
		yield return StartCoroutine( DetectPlay() );
	}

	/// <summary>
	/// True while the store screen is visible, the external wait screen exists and is active, or
	/// the modal flag is set; DetectPlay keeps waiting in any of these cases.
	/// </summary>
	bool IsExternalScreenActive(){
		return GameObject.Find ("/WorldUI").transform.Find ("StoreScreen1").gameObject.activeInHierarchy || (GameObject.Find ("/Main Camera/ExternalWaitScreen") != null && GameObject.Find ("/Main Camera/ExternalWaitScreen").activeInHierarchy)
            || isModalUp;
	}

	IEnumerator DetectPlay(){
		// Because && binds tighter than ||, this waits while the phase is Menu or Results with
		// neither side pressed, or while an external screen is up, or while the phase is Costumes.
		// For example, in Menu with a left press and no store or modal open, the loop ends and the
		// Menu case runs.
		while ((phase == GamePhase.Menu || phase == GamePhase.Results) && (!InputManager.leftPressed && !InputManager.rightPressed) || IsExternalScreenActive () || phase == GamePhase.Costumes) {
			yield return 0;
		}
		switch (phase) {
		case GamePhase.Tutorial:
			yield return StartCoroutine (ProcessMovementTutorial ());
			phase = GamePhase.Play;
			StartCoroutine (ProcessPlay ());
			break;
		case GamePhase.Menu:
			// With 1 day, 0 hours and 0 minutes the threshold is 24 hours; a player returning
			// after 30 hours, or one who never completed the tutorial, is sent to the Tutorial
			// case through goto.
			var threshold = new TimeSpan(tutorialThresholdDays, tutorialThresholdHours, tutorialThresholdMinutes, 0);
			Logger.Log ("Threshold: {0}, LastLogin: {1}, Time since last login: {2}", threshold, StatsManager.instance.lastLogin, StatsManager.instance.TimeSpanSinceLastLogin ());
			if (StatsManager.instance.TimeSpanSinceLastLogin () > threshold || !StatsManager.instance.tutorialCompleted) {
				phase = GamePhase.Tutorial;
				goto case GamePhase.Tutorial;
			} else {
				phase = GamePhase.Play;
				AnalyticsLogger.LogEvent ("Start from Menu");
				StartCoroutine( UIManager.DisplayMenu(false) );
				StartCoroutine (ProcessPlay ());
			}
			break;
		case GamePhase.Results:
			// A replay from Results clears props, loot and effects at once, before ProcessPlay
			// starts.
			phase = GamePhase.Play;
			SanitizeScene ();
			StartCoroutine (ProcessPlay ());
			break;
		case GamePhase.Store:
			// From the store, waits until the phase becomes Menu, Results or Tutorial, then
			// restarts DetectPlay to handle that phase.
			while (phase != GamePhase.Menu && phase != GamePhase.Results && phase != GamePhase.Tutorial) {
				yield return 0;
			}
			StartCoroutine (DetectPlay ());
			break;
		}
	}

    /// <summary>
    /// Scripted tutorial in two legs. Each leg spawns a coin and fakes input on one side unless the
    /// user presses the other side, and it ends once the coin object is no longer active.
    /// tutorialComplete gains one flag per leg and is passed to the UI calls.
    /// </summary>
    private IEnumerator ProcessMovementTutorial ()
	{

		// Holds TutorialCompletionState flags; it starts at 0, meaning no leg is done.
		byte tutorialComplete = 0;

		// disable stuff
		StartCoroutine (UIManager.DisplayProgress(false));
		StartCoroutine (UIManager.DisplayOptions (false, false));
		StartCoroutine (UIManager.DisplayLogo (false));
		StartCoroutine (UIManager.DisplayHighScore (false));
		UIManager.Instance.HideChangeCostumeButton ();

		UIManager.Instance.HideRightPanel ("Wallet");
		UIManager.Instance.HideRightPanel ("Powerups");

		// old tutorial animation
		yield return StartCoroutine (UIManager.DisplayTutorial (false));

		GameObject coin = LootManager.InstantiateCurrency (new Vector3 (5.5f, -0.8f, -1f));
		StartCoroutine (UIManager.DisplayMovementTutorialRadial (true, tutorialComplete));

		AnalyticsLogger.LogEvent ("Tutorial Started");

		yield return StartCoroutine (UIManager.DisplayMovementTutorialHint (true, tutorialComplete));

		while ((tutorialComplete & (byte)TutorialCompletionState.LeftCompleted) == 0) //this byte operation is essentially a boolean check if the lower bit is set
		{

			// Once the player reaches x = 0 the faked left input is dropped and speed is zeroed;
			// before that, left input is faked every frame unless the user is holding right.
			if (player.transform.position.x <= 0) {
				InputManager.leftPressed = false;
				InputManager.leftDown = false;
				player.speed = 0;
			} else if (!InputManager.rightDown && !InputManager.rightPressed) {
				InputManager.leftPressed = true;
				InputManager.leftDown = true;
			}

			player.MovePlayer ();

			// don't let the player leave the screen
			Vector3 pos = player.transform.position;
			pos.x = Mathf.Max (pos.x, 0);
			player.transform.position = pos;

			// Progress grows with distance from 0: x = 2.325 shows 0.5 and x = 4.65 shows a full
			// radial.
			UIManager.UpdateMovementTutorialRadial (player.transform.position.x / 4.65f, tutorialComplete);
			// An inactive coin ends the leg: the radial is forced full, all input is cleared and
			// speed is zeroed before the flag is set, which also ends the while loop.
			if (!coin.activeSelf) {
				UIManager.UpdateMovementTutorialRadial (1, tutorialComplete);
				player.speed = 0;
				InputManager.rightPressed = false;
				InputManager.rightDown = false;
				InputManager.leftPressed = false;
				InputManager.leftDown = false;
				player.MovePlayer ();  // we need to come to a complete stop before moving on to next leg of the tutorial
				tutorialComplete |= (byte)TutorialCompletionState.LeftCompleted;
			}
			yield return 0;


		}

		StartCoroutine (UIManager.DisplayMovementTutorialRadial (false, 0));
		yield return StartCoroutine(UIManager.DisplayMovementTutorialHint (false, 0));

        yield return StartCoroutine(UIManager.DisplayMovementTutorialConfirmation());

		// Respawns the player and plays the spawn animation before the mirrored second leg, whose
		// coin sits at x = -5.5.
		player.RestartPlayer ();
		GameObject.Find ("/Spawn").GetComponent<Animator> ().SetTrigger ("isSpawning");

		coin = LootManager.InstantiateCurrency (new Vector3 (-5.5f, -0.8f, -1f));
		StartCoroutine (UIManager.DisplayMovementTutorialRadial (true, tutorialComplete));

		yield return StartCoroutine (UIManager.DisplayMovementTutorialHint (true, tutorialComplete));

		// Mirrors the first leg with the sides swapped: the player is clamped to x <= 0 and the
		// radial uses x / -4.65, so x = -4.65 gives 1.
		while ((tutorialComplete & (byte)TutorialCompletionState.RightCompleted) == 0) {
            // we control the speed, because we are playing pretend and don't want to accidentally trip them up

            if (player.transform.position.x >= 0)
            {
				InputManager.rightPressed = false;
				InputManager.rightDown = false;
				player.speed = 0;
			} else if (!InputManager.leftDown && !InputManager.leftPressed) {
				InputManager.rightPressed = true;
				InputManager.rightDown = true;
			}
			player.MovePlayer ();

			// don't let the player leave the screen

			Vector3 pos = player.transform.position;
			pos.x = Mathf.Min (pos.x, 0);
			player.transform.position = pos;

			UIManager.UpdateMovementTutorialRadial (player.transform.position.x / -4.65f, tutorialComplete);
			if (!coin.activeSelf) {
				UIManager.UpdateMovementTutorialRadial (1, tutorialComplete);
				player.speed = 0;
				InputManager.rightPressed = false;
				InputManager.rightDown = false;
				InputManager.leftPressed = false;
				InputManager.leftDown = false;
   
                player.MovePlayer();  // we need to come to a complete stop before moving on to next leg of the tutorial
				tutorialComplete |= (byte)TutorialCompletionState.RightCompleted;
			}
			yield return 0;
		}

        // The tutorial is marked complete and the inventory and wallet are saved and refreshed
        // only after both legs have finished.
        StatsManager.instance.CompletedTutorial();
        GoodsManager.SaveInventory ();
		UIManager.UpdateWallet ();

		StartCoroutine (UIManager.DisplayMovementTutorialRadial (false, 1));
		yield return StartCoroutine(UIManager.DisplayMovementTutorialHint (false, 1));

		yield return StartCoroutine(UIManager.DisplayMovementTutorialConfirmation());

        StartCoroutine(UIManager.DisplayMovementTutorialCompletion());

        StartCoroutine(UIManager.DisplayProgress(true));

		UIManager.Instance.DisplayRightPanel ("Wallet");
		UIManager.Instance.DisplayRightPanel ("Powerups");

    }

	/// <summary>
	/// attempt is still 0 on the first call, so the login update runs once per GameLoop, before
	/// InitializeAttempt increments attempt.
	/// </summary>
	private IEnumerator ProcessPlay(){


		if (attempt == 0) {
			StatsManager.instance.UpdateLogin ();
		}

		AudioManager.Instance.soundTrack = Camera.main.transform.Find ("Soundtracks/Play/One").GetComponent<AudioSource> ();
		AudioManager.Instance.soundTrackB = Camera.main.transform.Find ("Soundtracks/Play/Two").GetComponent<AudioSource> ();

		// The camera animator stays off during play and is turned back on once OnEndGame returns;
		// OnEndGame returns after one frame while its promise chain keeps running.
		Camera.main.GetComponent<Animator> ().enabled = false;

		// Replays play a rewind sound and reset the day-night cycle to the current wave level,
		// using 1 if the level is lower.
		if (attempt > 0) {
			GameObject.Find ("Level/Sound/Rewind").GetComponent<AudioSource> ().Play ();
			yield return StartCoroutine( LightingManager.instance.ResetDayNightCycle (Mathf.Max (1, XPManager.Instance.waveLevel), 1) );
		}

		yield return StartCoroutine (InitializeAttempt ());

        StartCoroutine(UIManager.DisplayPlay(true));


        yield return StartCoroutine (UpdatePlay ());

		yield return StartCoroutine (OnEndGame ());

		Camera.main.GetComponent<Animator> ().enabled = true;
	}

	/// <summary>
	/// Increments the attempt count and resets the score; on replays it waits for the Spawn
	/// animator to reach its Poof state before setting up the field.
	/// </summary>
	IEnumerator InitializeAttempt(){

		attempt++;

		StatsManager.instance.ProcessAttempt ();

		currentScore = 0;

		if (attempt > 1) {
			Animator animator = GameObject.Find ("/Spawn").GetComponent<Animator> ();
			animator.SetTrigger ("isSpawning");
			while(!animator.GetCurrentAnimatorStateInfo(0).IsName("Poof")){
				yield return 0;
			}
		}

		// Started without waiting on it; ClearPlayField itself waits until the phase is Menu or
		// Play before it clears the scene and restarts the player.
		StartCoroutine (ClearPlayField ());

		XPManager.Instance.OnEnable ();

		UIManager.Instance.DisplayRightPanel ("Powerups");

		// Each powerup button is enabled only if the inventory holds at least one of that powerup.
		UIManager.Instance.SetButtonInteractability ("Powerups/Invincible", (GoodsManager.GetInvincibilityAmount () > 0) ? true : false);
		UIManager.Instance.SetButtonInteractability ("Powerups/Shield", (GoodsManager.GetShieldAmount () > 0) ? true : false);

		propsPool = GameObject.Find ("/Props");

		paused = false;

		StatsManager.instance.currencyWave = 0u;

		Time.timeScale = 1;
		
		// Initializes the ad agent only when no rewarded video is available yet.
		if (!Supersonic.Agent.isRewardedVideoAvailable() )
		{
			AdManager.instance.SupersonicInit();
		}

	}

	IEnumerator UpdatePlay(){

		// Runs one pass per frame until the player dies; the powerup hint check below runs after
		// either branch.
		while (player.isAlive) {

			// A level-up shows up as the fractional part of playerLevel falling: going from 2.95
			// to 3.05 compares 0.05 with 0.95 and runs OnLevelUp, and that pass adds no score.
			if (XPManager.Instance.playerLevel % 1 < XPManager.Instance.playerLevelPrev % 1) {
				yield return StartCoroutine (OnLevelUp ());
			} else {

				prevScore = currentScore;
				// The score counts seconds of scaled time, so it stops growing while OnLevelUp
				// holds timeScale at 0.
				currentScore += Time.deltaTime;

				UIManager.SetProgressRadial ();
				UIManager.SetScore ();

				DropProps ();

				player.MovePlayer ();

				yield return 0;
			}

			// Shows the powerup hint in a three-second window around the end of a wave unless its
			// arrow is already active; with waveStart 30 and waveLength 10, the window runs from
			// score 39 up to, but not including, 42.
			if ((float)currentScore >= XPManager.Instance.waveStart + XPManager.Instance.waveLength - 1 &&
				(float)currentScore < XPManager.Instance.waveStart + XPManager.Instance.waveLength + 2 &&
				!GameObject.Find ("UI Camera (Overlay)/Canvas/Powerups/Invincible").transform.Find ("HintArrow").gameObject.activeSelf) {
				
				StartCoroutine (UIManager.DisplayPowerupHint ());
			
			}
		}
	}

	/// <summary>
	/// Called every frame from UpdatePlay, but acts only once dropWait seconds of Time.time have
	/// passed since the last drop check.
	/// </summary>
	void DropProps(){
		if (Time.time >= lastDropTime + dropWait) {
			lastDropTime = Time.time;
			dropWait = PoolManager.GetNextDropTime ();
			// A wait of zero or less skips this drop; lastDropTime was already updated, so the
			// next check happens on the next frame.
			if (dropWait > 0) {
				PropType dropType = PoolManager.GetNextDropType ();
				var fallingProp = PoolManager.GetEnemy (dropType);

				// RockMonster props skip placement and activation here and go straight to Fall.
				switch (dropType) {
				case PropType.RockMonster:
					break;
				default:
					fallingProp.transform.parent = propsPool.transform;
					fallingProp.transform.localPosition = Vector3.zero;
					fallingProp.transform.rotation = Quaternion.Euler (0, 0, 0);
					// Random size between 0.9 and 1.1, mirrored on the x axis half the time.
					fallingProp.transform.localScale = Random.Range (0.9f, 1.1f) * new Vector3 (Random.value < 0.5f ? 1 : -1, 1f, 1f);

					Vector3 freeSpace = Vector3.zero;
					// Picks an x inside the bounds of the Props collider and adds the prop's own
					// offset.
					freeSpace.x += Random.Range (propsPool.GetComponent<Collider> ().bounds.min.x, propsPool.GetComponent<Collider> ().bounds.max.x);
					freeSpace += fallingProp.GetComponent<Prop> ().offset;
					fallingProp.transform.localPosition += freeSpace;

					int groundMask = 1 << LayerMask.NameToLayer ("Ground");

					// Picks a new spot while a sphere whose radius is the prop's size.x overlaps
					// the Ground layer.
					while (Physics.CheckSphere (fallingProp.transform.position, fallingProp.GetComponent<Prop> ().size.x, groundMask)) {
						Logger.LogWarning ("Redo");

						// reset back to standard position
						fallingProp.transform.localPosition = Vector3.zero;

						// pick another random spot
						freeSpace = Vector3.zero;
						freeSpace.x += Random.Range (propsPool.GetComponent<Collider> ().bounds.min.x, propsPool.GetComponent<Collider> ().bounds.max.x);
						freeSpace += fallingProp.GetComponent<Prop> ().offset;
						fallingProp.transform.localPosition += freeSpace;
					}
						
					fallingProp.SetActive (true);
					break;
				}

				// Calls Fall only if GetEnemy returned a live object.
				if (fallingProp) {
					fallingProp.GetComponent<Prop> ().Fall ();
				}
			}
		}
	}

	/// <summary>
	/// Freezes the game for the level-up screen while the player's animation keeps running, then
	/// restores the animator, the audio and the time scale.
	/// </summary>
	IEnumerator OnLevelUp(){

		// Saves the current animation state and its normalized time so the animation resumes from
		// the same point afterwards.
		int currentAniHash = player.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).shortNameHash;
		float currentAniTime = player.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).normalizedTime;

		Time.timeScale = 0f;
		// With timeScale at 0, only an animator set to unscaled time can play the LevelUp clip.
		player.GetComponent<Animator> ().updateMode = AnimatorUpdateMode.UnscaledTime;
		player.GetComponent<Animator> ().Play ("LevelUp", -1, 0f);

		// Clearing ignoreListenerPause lets AudioManager.Pause silence the soundtrack as well; it
		// is set back to true on exit.
		AudioManager.Instance.soundTrack.ignoreListenerPause = false;
		AudioManager.Pause (true);

		yield return StartCoroutine(UIManager.DisplayLevelUp(true));

		player.GetComponent<Animator> ().updateMode = AnimatorUpdateMode.Normal;
		player.GetComponent<Animator> ().Play (currentAniHash, -1, currentAniTime);

		AudioManager.Pause (false);
		AudioManager.Instance.soundTrack.ignoreListenerPause = true;

		Time.timeScale = 1;

	}

    /// <summary>
    /// Builds one promise chain for the results, the optional upsell and the reward screen; the
    /// coroutine itself ends after one frame, and the last step of the chain starts the next
    /// ProcessPlay.
    /// </summary>
    IEnumerator OnEndGame()
	{
		phase = GamePhase.Results;
		paused = true;

		// Set inside the upsell claim and read later by ShowTips, which runs only after the upsell
		// promises have resolved, so it holds the claim result by then.
		bool didClaimPrize = false;

		UIManager.Instance.SetButtonInteractability ("Powerups/Invincible", false);
		UIManager.Instance.SetButtonInteractability ("Powerups/Shield", false);

		// Hides the wallet and powerups and runs the death animation in parallel, then stops the
		// music, shows results, saves, and waits for a touch before hiding the results.
		var uberPromise = Promise.Resolved ()
			.ThenAll (() =>
				new IPromise[] {
					UIManager.Instance.Out ("Wallet"),
					UIManager.Instance.Out ("Powerups"),
					player.Die ()
				})
			.Then (() => {
				AudioManager.Instance.soundTrack.Stop();
				AudioManager.Instance.soundTrackB.Stop();
			})
			.Then (() => UIManager.Instance.DisplayResults ())
			.Then (() => SaveSession ())
			.Then (() => UIManager.Instance.promiseTimer.WaitUntil (_ => (InputManager.leftPressed || InputManager.rightPressed)))
			.Then (() => AnalyticsLogger.LogEvent ("Results Touch To Continue"))
			.Then (() => UIManager.Instance.HideResults ())
			.Then (() => {
				phase = GamePhase.Upsell;
			})
		;

		var timer = new CostumeTimer ();
		// The upsell is offered when the costume timer is ready or the run lasted at least 6
		// seconds; otherwise the scene is unblurred and reset straight away.
		if (timer.IsCostumeReady || Score >= 6) {
			uberPromise = uberPromise
					.Then(() => UIManager.Instance.DisplayUpsell())
					.Then(() => {
						// Wraps the claim in a new promise so the chain resumes only once the
						// claim result is known, without passing the bool along.
						var promise = new Promise();
						UIManager.Instance.ClaimUpsellReward()
							.Then(claimedPrize => {
								didClaimPrize = claimedPrize;
								promise.Resolve();
							})
							.Done();
						return promise;
					})
				;
		}
		else {
			uberPromise = uberPromise
				.Then (() => UIManager.Instance.PlayUpsellMusic ())
				.Then (() => UIManager.Instance.UnblurScene ())
				.Then (() => ResetScene ())
			;
		}

		// The reward screen waits for a press while neither the store nor the costumes phase is
		// active and no modal is up, then hides its widgets, flips the three buttons and starts
		// the next attempt.
		uberPromise
			.Then (() => isRewardScreen = true)
			.ThenAll (() => new IPromise[] {
				UIManager.Instance.ShowTips(didClaimPrize),
				UIManager.Instance.DisplayThumbToPlay (),
				UIManager.Instance.DisplayRate (),
				UIManager.Instance.ShowChangeCostumeButton ()
			})
			.Then (() => UIManager.Instance.promiseTimer.WaitUntil (
					_ => (
						(InputManager.leftPressed || InputManager.rightPressed) &&
					(phase != GamePhase.Store && phase != GamePhase.Costumes) && !isModalUp))
			)
			.Then (() => {
				AnalyticsLogger.LogEvent ("Start from Reward");
				UIManager.Instance.HideChangeCostumeButton ();
				UIManager.Instance.HidePrize ();
				UIManager.Instance.HideRate ();
				UIManager.Instance.HideThumbToPlay ();
				UIManager.Instance.HideTips ();
				UIManager.Instance.SetAllInteractableButtons (false, true);
			})
			.ThenAll(() => new IPromise[] {
				UIManager.Instance.Flop("Wallet/Button"),
				UIManager.Instance.Flop("Powerups/Invincible"),
				UIManager.Instance.Flop("Powerups/Shield")
			})
			.Then (() => {
				phase = GamePhase.Play;
				isRewardScreen = false;
				StartCoroutine (ProcessPlay ());
			})
			.Done ();

		yield return 0;

	}

	/// <summary>
	/// Runs as a step of the end-game chain; the player level is rounded down first, so 3.7 is
	/// reported as 3.
	/// </summary>
	public IPromise SaveSession(){
		
		return Promise.Resolved ().Then(() => {

			GoodsManager.SaveInventory();
			long levelRounded = (long)Math.Floor(XPManager.Instance.playerLevel);
			StatsManager.instance.ProcessScore (currentScore, XPManager.Instance.waveLevel, levelRounded);
			StatsManager.instance.ProcessCurrency ();
		});

	}

	/// <summary>
	/// Clears pooled enemies, loot and every object under /FX; GetComponentsInChildren includes the
	/// root's own Transform, so /FX itself is destroyed too.
	/// </summary>
	public void SanitizeScene(){
		PoolManager.ClearEnemies ();
		LootManager.ClearLoot ();

		if (GameObject.Find ("/FX")) {
			Transform[] fxChildren = GameObject.Find ("/FX").GetComponentsInChildren<Transform> ();
			foreach (Transform fxChild in fxChildren) {
				Destroy (fxChild.gameObject);
			}
		}
	}

	/// <summary>
	/// Waits until the phase is Menu or Play, then clears the scene and restarts the player.
	/// </summary>
	IEnumerator ClearPlayField(){
		while (phase != GamePhase.Menu && phase != GamePhase.Play) {
			yield return 0;
		}
		SanitizeScene ();
		player.RestartPlayer ();
	}


	/// <summary>
	/// Does the same clearing as ClearPlayField as a promise step, with no phase wait, and also
	/// plays the spawn animation; the end-game chain uses it when no upsell is offered.
	/// </summary>
	public IPromise ResetScene ()
	{
		return Promise.Resolved().Then (() => {
			SanitizeScene ();
			player.RestartPlayer ();
			GameObject.Find ("/Spawn").GetComponent<Animator> ().SetTrigger ("isSpawning");
		});
	}
}
