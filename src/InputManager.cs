/*
 * Turns raw touches into four static flags that other scripts read as left or right input. Each
 * Update clears the flags and then sorts every touch by its horizontal position into zones that
 * depend on the game phase. Touches are ignored while a UI element is selected or the store screen
 * is open. The Down flags are set only on the frame a touch begins, while the Pressed flags stay
 * set for as long as a finger is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour
{
   
    public static bool leftDown = false;
    public static bool rightDown = false;
    public static bool leftPressed = false;
    public static bool rightPressed = false;

    /// <summary>
    /// Returned as (min, max) in pixels, but only y is read. In the tutorial the left zone ends at
    /// 35% of the screen width, otherwise at 50%, so 350 or 500 pixels on a 1000-pixel screen.
    /// </summary>
    private Vector2 leftButtonBounds
    {
        get 
        {
            switch (GameLoop.phase)
		    {
                case GamePhase.Tutorial:
                    return new Vector2(0f, Screen.width / 100f * 35);
                default:
                    return new Vector2(0f, Screen.width / 100f * 50);
             }
        }
    }
    /// <summary>
    /// Only x is read. In the tutorial a touch must lie right of 65% of the width, which leaves the
    /// middle 30% inert. Otherwise it must lie right of 50%, so a touch exactly at the midpoint
    /// counts for neither side.
    /// </summary>
    private Vector2 rightButtonBounds
    {
        get 
        {
            switch (GameLoop.phase)
            {
                case GamePhase.Tutorial:
                    return new Vector2(Screen.width / 100f * 65, Screen.width);
                default:
                    return new Vector2(Screen.width / 100f * 50, Screen.width);
            }  
        }
    }
	// Update is called once per frame
	void Update ()
	{
        // The flags are reset every frame, so they only ever describe the current frame's touches.
        leftDown = false;
        rightDown = false;
        leftPressed = false;
        rightPressed = false;
        
        //going through every touch on every frame...
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.touches[i].phase == TouchPhase.Began)
            {
                var currentSelectedGameObject = GameObject.Find("/Core/EventSystem").GetComponent<EventSystem>().currentSelectedGameObject;
                var storeScreen = GameObject.Find("/WorldUI").transform.Find("StoreScreen0").gameObject;
                if (currentSelectedGameObject == null && !storeScreen.activeSelf)
                {
                    if (Input.touches[i].position.x < leftButtonBounds.y)
                        leftDown = true;
                    else if (Input.touches[i].position.x > rightButtonBounds.x)
                        rightDown = true;
                }
            }
            if (Input.touches[i].phase == TouchPhase.Began || Input.touches[i].phase == TouchPhase.Moved || Input.touches[i].phase == TouchPhase.Stationary)
            {
                var currentSelectedGameObject = GameObject.Find("/Core/EventSystem").GetComponent<EventSystem>().currentSelectedGameObject;
                var storeScreen = GameObject.Find("/WorldUI").transform.Find("StoreScreen0").gameObject;
                if (currentSelectedGameObject == null && !storeScreen.activeSelf)
                {
                    if (Input.touches[i].position.x < leftButtonBounds.y)
                        leftPressed = true;
                    else if (Input.touches[i].position.x > rightButtonBounds.x)
                        rightPressed = true;
                }
            }
        }
	}
}
