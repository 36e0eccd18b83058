/*
 * Supplies falling hazards and decides what falls next and when. GetEnemy reuses an inactive
 * pooled object of the requested type or loads a new one from Resources. ReturnEnemy deactivates
 * and resets an object so it can be reused, and ClearEnemies destroys the whole pool.
 * GetNextDropType and GetNextDropTime evaluate inspector curves at the current score. The static
 * methods rely on Awake having set instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour
{
	private static PoolManager instance;
    
	public static PoolManager Instance { get { return instance; } }
    
	public Vector2 dropMinMax;
    
	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// GetEnemy returns an enemy from the pool or instantiates a new one if there are none left
	/// </summary>

	static List<GameObject> enemies = new List<GameObject>();
	/// <summary>
	/// The pool is searched in order, and the first inactive object whose Prop type matches is
	/// reused. RockMonster is never pooled: one of the two scene monsters is picked at random, and
	/// null is returned if it is not idle, so callers must handle a null result. Every returned
	/// object is passed to Init with the requested type.
	/// </summary>
	public static GameObject GetEnemy(PropType type = PropType.Anvil)
	{
		GameObject go = null;

		for (int i = 0; i < enemies.Count; i++)
		{
			// Get the first available instance
			if (!enemies[i].activeSelf && enemies[i].GetComponent<Prop>().type == type)
				go = enemies[i];
            
            if (go != null)
                break;
		}

		if (go == null)
		{
            string prefabPath = "Props/";

			switch (type)
			{
				case PropType.Anvil:
                    prefabPath += "Anvil";
					break;
				case PropType.Cow:
                    prefabPath += "Cow";
					break;
				case PropType.Lightning:
                    prefabPath += "Lightning";
                    break;
				case PropType.RockMonster:
                    int rnd = UnityEngine.Random.Range(0, 2);
                    if (rnd == 0) { 
                        go = GameObject.Find("/Level/GroundForeground/RockMonsterLeft");
                    } else {
                        go = GameObject.Find("/Level/GroundForeground/RockMonsterRight");
                    }
                    var animator = go.GetComponent<Animator>();
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        go = null;
                    }
                    break;
			}

            if (type != PropType.RockMonster)
            {
                // New objects appear at the Props object's position and join the pool at once, so
                // they can be reused after ReturnEnemy deactivates them.
                go = Instantiate(Resources.Load<GameObject>(prefabPath), GameObject.Find("/Props").transform.position, Quaternion.identity);
                go.name = type.ToString();

                enemies.Add(go);
            }
		}
		else
		{
            // Don't need to do anything else now since the object is already placed in our pool
		}
        
		if (go)
			go.GetComponent<Prop>().Init(type);
        
		return go;
	}
    
	/// <summary>
	/// ReturnEnemy deactivates an enemy and resets its values
	/// </summary>

	public static void ReturnEnemy (GameObject go)
	{
		// Deactivating is what marks the object as free for GetEnemy. Position, rotation and
		// physics are reset so the next use starts from rest.
		go.SetActive(false);
		go.transform.localPosition = Vector2.zero;
		go.transform.rotation = Quaternion.identity;
        
		if (go.GetComponent<Rigidbody2D>() != null)
		{
			go.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			go.GetComponent<Rigidbody2D>().angularVelocity = 0;
		}
	}

	/// <summary>
	/// ClearEnemies destroys all created enemy drops
	/// </summary>

	public static void ClearEnemies()
	{
		foreach (GameObject go in enemies) {
			Destroy (go);
		}

		// Reset RockMonster animation if still taunting
		var animator = GameObject.Find("/Level/GroundForeground/RockMonsterLeft").GetComponent<Animator>();
		animator.Play("Idle");
        animator.SetBool("isTaunting", false);
		animator.GetComponent<Prop>().isDying = false;
		// Reset RockMonster animation if still taunting
		animator = GameObject.Find("/Level/GroundForeground/RockMonsterRight").GetComponent<Animator>();
		animator.Play("Idle");
        animator.SetBool("isTaunting", false);
		animator.GetComponent<Prop>().isDying = false;

		// A fresh list is needed, because the destroyed objects would otherwise stay in the
		// search.
		enemies = new List<GameObject>();
	}

	/// <summary>
	/// Get a random drop based on the weighted randomization of the odds curves
	/// </summary>

	public AnimationCurve baseDifficulty = new AnimationCurve();
	/// <summary>
	/// One curve per drop type, indexed by PropType value, gives that type's weight at the current
	/// score. Weights are truncated to whole numbers.
	/// </summary>
	public AnimationCurve[] dropOdds = new AnimationCurve[4];

	public static PropType GetNextDropType()
	{
		PropType type = PropType.Anvil;
		float posScore = (float)GameLoop.CurrentScore;
		int max = 0;
        

		for (int i = 0; i < instance.dropOdds.Length; i++)
		{
			max += (int)instance.dropOdds[i].Evaluate(posScore);
		}
        if (max != 0)
        {
            

            // A weighted pick over the running total of weights. With weights 3, 1, 0, 2 the total
            // is 6 and rnd runs from 1 to 6: 1 to 3 give type 0, 4 gives type 1, and 5 to 6 give
            // type 3. A type with weight 0 is never chosen.
            int rnd = UnityEngine.Random.Range(1, max+1);
            int current = 0;
            for (int i = 0; i < instance.dropOdds.Length; i++)
            {
                current += (int)instance.dropOdds[i].Evaluate(posScore);

                if (rnd <= current)
                {
                    type = (PropType)i;
                    break;
                }
            }
        } else {
            // When every weight is zero, the exclusive upper bound means only type 0 or 1 can come
            // out.
            type = (PropType)UnityEngine.Random.Range(0, 2);
        }

		return type;
	}

	public static float GetNextDropTime()
	{
		float time = -1;
		float posScore = (float)GameLoop.CurrentScore;
		float difficulty = instance.baseDifficulty.Evaluate(posScore);
        
        // Insanity
        if (GameLoop.CurrentScore - XPManager.Instance.waveStart > XPManager.Instance.waveLength &&
            GameLoop.CurrentScore - XPManager.Instance.waveStart < XPManager.Instance.waveLength + XPManager.Instance.insanityLength-XPManager.Instance.insanityBufferEnd)
		{
            // Inside the insanity window, from waveLength up to waveLength + insanityLength -
            // insanityBufferEnd past waveStart, difficulty is forced to the maximum.
            difficulty = 10f;
		}

		// Pseudo clamped difficulty between 0 and 1, then get time
		difficulty = Mathf.Clamp(difficulty, 0, 10);
		// Difficulty 0..10 becomes 0..1, and higher values move the time from dropMinMax.y toward
		// dropMinMax.x. With dropMinMax (0.5, 2) and difficulty 5 the result is 1.25. A difficulty
		// of 0 or less leaves the time at -1.
		difficulty /= 10f;

		// If something is actually going to drop, give it a time
		if (difficulty > 0)
			time = Mathf.Lerp(instance.dropMinMax.y, instance.dropMinMax.x, difficulty);
        
		return time;
	}
}
