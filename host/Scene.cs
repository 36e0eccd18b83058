/*
 * Builds the scene's root objects in code, each carrying the components that other code looks up
 * by name or singleton. Plain roots get their components at once. Objects whose components need
 * inspector values are made inactive first, filled in through public fields or the reflection
 * helper Set, and then activated so their components wake with those values. Child finds or
 * creates nested objects along a slash-separated path and adds only the components the end object
 * lacks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EvmeLor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The game's root objects as the scene carries them: one object for each component that the code finds by
/// name or through its singleton, with the inspector values those components read. The scene's UI tree,
/// prefabs and art are not built.
/// </summary>
public static class Scene
{
	public static void Build()
	{
		// The MainCamera tag is what Unity's Camera.main looks for, so that lookup returns this
		// camera.
		var camera = Root("Main Camera", typeof(Camera), typeof(Animator), typeof(CameraControls));
		camera.tag = "MainCamera";
		// Child also creates BlurParent under the camera, since it makes each missing object along
		// the path.
		Child(camera, "BlurParent/BlurCamera", typeof(Camera), typeof(BlurOptimized));
		Root("UI Camera (Overlay)", typeof(Camera));

		var core = Root("Core", typeof(AdManager));
		Child(core, "Notifications", typeof(NotificationManager), typeof(LaunchReceiver));
		Child(core, "EventSystem", typeof(EventSystem));
		Root("SocialManager", typeof(SocialManager));

		Root("StatsManager", typeof(StatsManager));

		// The object stays inactive while its private lists are written, so its component wakes
		// only after storeStock, inventory and durations are in place.
		var goods = Inactive("GoodsManager", typeof(GoodsManager));
		// Set writes by field name through reflection, because these are private serialized fields
		// with no public setter.
		Set(goods.GetComponent<GoodsManager>(), "storeStock", new List<Good> {
			new Good("Coins", GoodType.COINPKG00, 500, 99, false, "Store/Coins0", "A pile of coins"),
			new Good("Coins", GoodType.COINPKG01, 1500, 199, false, "Store/Coins1", "A sack of coins"),
			new Good("Star Candy", GoodType.INVINCIBILITY00, 1, 100, true, "Store/Candy0", "Invincibility"),
			new Good("Star Candy", GoodType.INVINCIBILITY01, 3, 250, true, "Store/Candy1", "Invincibility"),
			new Good("Umbrella", GoodType.SHIELD00, 1, 100, true, "Store/Umbrella0", "A shield"),
			new Good("Umbrella", GoodType.SHIELD01, 3, 250, true, "Store/Umbrella1", "A shield"),
		});
		Set(goods.GetComponent<GoodsManager>(), "inventory", new List<Good> {
			new Good("Coins", GoodType.COINPKG00, 0, 0, true, "", ""),
			new Good("Star Candy", GoodType.INVINCIBILITY00, 1, 0, true, "", ""),
			new Good("Umbrella", GoodType.SHIELD00, 1, 0, true, "", ""),
		});
		Set(goods.GetComponent<GoodsManager>(), "durations", new List<float> { 10f, 8f, 3f });
		goods.SetActive(true);

		// XPManager and LootManager share this object, so the loot values below are set before
		// either of them wakes.
		var xp = Inactive("XPManager", typeof(XPManager), typeof(LootManager));
		var loot = xp.GetComponent<LootManager>();
		loot.lootDuration = 4f;
		loot.hazardBaseOdds = new List<float> { 1f, 1.5f, 0.5f, 2f };
		// hazardScaleMax goes through Set, unlike the public fields around it.
		Set(loot, "hazardScaleMax", 3f);
		// The curve runs linearly from (0, 1) to (100, 2); at 50, for example, it gives 1.5.
		loot.playerLevelOddsMult = AnimationCurve.Linear(0f, 1f, 100f, 2f);
		loot.waveOneTimeRewardMult = 10f;
		xp.SetActive(true);

		var pool = Inactive("PoolManager", typeof(PoolManager));
		var pools = pool.GetComponent<PoolManager>();
		pools.dropMinMax = new Vector2(0.5f, 2f);
		pools.baseDifficulty = AnimationCurve.Linear(0f, 1f, 120f, 10f);
		// Each of the four curves spans 0 to 120. At 0 the first gives 10 and the rest give 0; at
		// 120 they give 4, 4, 3 and 2.
		pools.dropOdds = new[] {
			AnimationCurve.Linear(0f, 10f, 120f, 4f),
			AnimationCurve.Linear(0f, 0f, 120f, 4f),
			AnimationCurve.Linear(0f, 0f, 120f, 3f),
			AnimationCurve.Linear(0f, 0f, 120f, 2f),
		};
		pool.SetActive(true);

		var player = Inactive("Player", typeof(Player), typeof(Animator), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D));
		player.layer = LayerMask.NameToLayer("Player");
		var giblet = player.GetComponent<Player>();
		giblet.accel = 40f;
		giblet.brake = 80f;
		giblet.decel = 30f;
		giblet.speedMax = 8f;
		// Paths that share a first segment reuse the Sound child found by Transform.Find, so
		// Sound, Sound/Idle and Sound/Death are each made only once.
		foreach (var sound in new[] { "Sound/Invincible", "Sound/LaughBreathy", "Sound/Idle/NastyIdiot", "Sound/UmbrellaHit", "Sound/Death/Impact" })
			Child(player, sound, typeof(AudioSource));
		Child(player, "DustRunTextured", typeof(ParticleSystem));
		player.SetActive(true);

		var level = Root("Level");
		foreach (var side in new[] { "RockMonsterLeft", "RockMonsterRight" })
		{
			// Each side gets its own monster object, so the SFX children below are made under each
			// monster rather than shared.
			var monster = Child(level, "GroundForeground/" + side, typeof(CircleCollider2D), typeof(Animator), typeof(Prop));
			foreach (var sound in new[] { "SFX/Falling", "SFX/HitGround", "SFX/HitGiblet" })
				Child(monster, sound, typeof(AudioSource));
		}
		Root("Props");
		Root("Spawn", typeof(Animator));
		Root("FX");
		Root("FXPool");
		Root("FXRepo");
		Root("SFXRepo");

		Root("LightingManager", typeof(LightingManager));
		Root("SceneSetupManager", typeof(SceneSetupManager));
		Root("AudioManager", typeof(AudioManager));
		Root("InputManager", typeof(InputManager));
		var ui = Inactive("UIManager", typeof(UIManager));
		ui.GetComponent<UIManager>().successText = new[] { "Nice dodging!", "Legendary!" };
		ui.GetComponent<UIManager>().failureText = new[] { "Squashed again.", "So close!" };
		ui.SetActive(true);

		// GameLoop is activated last, after every other object above has been created and
		// activated.
		var loop = Inactive("GameLoop", typeof(GameLoop));
		var game = loop.GetComponent<GameLoop>();
		game.tutorialThresholdDays = 7;
		loop.SetActive(true);
	}

	/// <summary>
	/// The object is active, so each component's Awake runs as soon as that component is added.
	/// </summary>
	static GameObject Root(string name, params Type[] components)
	{
		var go = new GameObject(name);
		foreach (var type in components)
			go.AddComponent(type);
		return go;
	}

	/// <summary>An object whose components wake only when it is activated, once its inspector values are set.</summary>
	static GameObject Inactive(string name, params Type[] components)
	{
		var go = new GameObject(name);
		// Deactivating before adding components holds back their Awake and OnEnable until
		// SetActive(true) is called.
		go.SetActive(false);
		foreach (var type in components)
			go.AddComponent(type);
		return go;
	}

	/// <summary>Finds or makes each object along the path from the scene roots, and adds the components it lacks.</summary>
	public static GameObject Child(string path, params Type[] components)
	{
		return Child(null, path, components);
	}

	/// <summary>Finds or makes each object along the path under parent (from the scene roots without one), and adds the components it lacks.</summary>
	public static GameObject Child(GameObject parent, string path, params Type[] components)
	{
		Transform at = parent == null ? null : parent.transform;
		foreach (var name in path.Split('/'))
		{
			// With a parent, the search covers that transform's direct children; without one, the
			// leading slash limits GameObject.Find to scene roots.
			Transform next = at != null ? at.Find(name) : GameObject.Find("/" + name) != null ? GameObject.Find("/" + name).transform : null;
			if (next == null)
			{
				// A missing segment is created and becomes the next level down.
				next = new GameObject(name).transform;
				// A null parent leaves the new object as a scene root. Passing false keeps its
				// local position, rotation and scale instead of preserving world values.
				next.SetParent(at, false);
			}
			at = next;
		}
		foreach (var type in components)
			if (at.GetComponent(type) == null)
				at.gameObject.AddComponent(type);
		return at.gameObject;
	}

	/// <summary>Sets a private serialized field, as the inspector does.</summary>
	public static void Set(object component, string field, object value)
	{
		// GetField returns null for a missing or misspelled field name, and SetValue then throws
		// NullReferenceException.
		component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
	}
}
