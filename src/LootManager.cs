/*
 * Spawns coin pickups for hazards, scaling the number of coins by player level, and keeps them
 * under one scene container so they can be removed together. SpawnCurrency combines a per-type
 * base odd with GetHazardScale. Each coin is then taken from SimplePool, parented, launched and
 * given a lifetime. Awake must run first, because the static methods read instance and
 * prefabCurrency.
 */
using UnityEngine;

public class LootManager : MonoBehaviour 
{
	// Static Instance
	public static LootManager instance;

	// Storage Bins
	static Transform lootRepo;

	// Properties
	public float lootDuration;
	/// <summary>
	/// Indexed by the PropType value cast to int, so its order must follow that enum.
	/// </summary>
	public System.Collections.Generic.List<float> hazardBaseOdds;
	[SerializeField] private float hazardScaleMax;
	public AnimationCurve playerLevelOddsMult;
	public float playerLevelOneTimeRewardMult;
	public float waveOneTimeRewardMult;

	// Resources
	public static GameObject prefabCurrency;

	// Object Lifecycle

	void Awake()
	{
		instance = this;

		// Storage Bins
		lootRepo = new GameObject("LootRepo").transform;

		// Resources
		prefabCurrency = Resources.Load("Currency/Coin") as GameObject;
	}

	// Static Methods

    public static void SpawnCurrency(Vector3 position, PropType type)
    {
        // The whole part of odds is spawned outright, and the fraction is the chance of one more
        // coin. With odds 2.5, two coins always drop and a third drops half the time.
        float odds = instance.hazardBaseOdds[(int)type] * (float)instance.GetHazardScale((int)XPManager.Instance.playerLevel);
		for (int i = 0; i < (int)odds; i++)
        {
			LootManager.InstantiateCurrencyWithSelfDestruct(position);
		}
		
		// Spawn another currency whose weight is the decimal portion of the current mult
        if (UnityEngine.Random.value <= odds%1)
        {
			LootManager.InstantiateCurrencyWithSelfDestruct(position);
		}
	}

    /// <summary>
    /// Reads XPManager from this same GameObject. It maps level linearly from
    /// PlayerLevelStart..PlayerLevelMax onto 0..1, bends that with a 1/Difficulty power, and
    /// stretches it to 1..hazardScaleMax. For example, start 1, max 11, level 6, Difficulty 2 and
    /// hazardScaleMax 3 give 0.5, then 0.707, then 2.414.
    /// </summary>
    public double GetHazardScale(int level)
    {
		XPManager XP = GetComponent<XPManager>();

		double result = level - XP.PlayerLevelStart;
		result /= XP.PlayerLevelMax - XP.PlayerLevelStart;

		result = Mathf.Pow((float)result, 1f/XP.Difficulty);

		result *= hazardScaleMax - 1;

		result += 1;

		return result;
	}

	public static GameObject InstantiateCurrency(Vector3 position)
	{
		if (lootRepo == null)
			lootRepo = new GameObject("LootRepo").transform;
		GameObject item = SimplePool.Spawn(prefabCurrency, position, Quaternion.Euler(0, 0, 0));
		item.transform.parent = lootRepo;
		item.name = "Coin";
        
		// A random start time keeps coins spawned together from animating in step.
		item.GetComponent<Animator>().Play("Enabled", 0, Random.value);

		AudioSource spawnSound = item.transform.Find("Sound/Spawn").GetComponent<AudioSource>();
		spawnSound.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
		spawnSound.Play();

		return item;
	}

	static void InstantiateCurrencyWithSelfDestruct(Vector3 position)
	{
		GameObject item = InstantiateCurrency(position);
        
		// Rotating the right vector by 0 to 180 degrees throws the coin at speed 3 somewhere in
		// the upper half circle.
		item.GetComponent<Rigidbody2D>().velocity = (Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right * 3);
		int randomAngularVelocity = Random.Range(50, 200);
		// Even values spin one way and odd values the other, which picks the spin direction
		// without a second random draw.
		randomAngularVelocity *= (randomAngularVelocity % 2 == 0) ? 1:-1;
		item.GetComponent<Rigidbody2D>().angularVelocity = randomAngularVelocity;

		item.GetComponent<Currency>().StartSelfDestructTimer(instance.lootDuration);
	}

	public static void ClearLoot()
	{
		// Destroying the container also destroys every coin parented under it. InstantiateCurrency
		// recreates the container when it is gone.
		Destroy(GameObject.Find("/LootRepo"));
	}

}
