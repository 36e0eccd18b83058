/*
 * Drives a button's Animator from pointer events, ignoring all of them while
 * UIManager.isUIClickable is false. isPressed records a press in progress, so entering or leaving
 * the button toggles isOnButton only while it is held. Releasing fires isDepressed only if the
 * pointer has left the button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RSG;

public class ButtonHandler : MonoBehaviour
{
    Animator animator;
    bool isPressed = false;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void OnPress()
    {
        // Only a press also requires the Button to be interactable.
        if (UIManager.isUIClickable && GetComponent<Button>().IsInteractable())
        {
            isPressed = true;
            animator.SetBool("isOnButton", true);
            animator.SetTrigger("isPressed");

        }
    }

    public void OnDepress()
    {
        if (UIManager.isUIClickable)
        {
            isPressed = false;
            // isOnButton is still false here only when the pointer left the button during the
            // press.
            if (!animator.GetBool("isOnButton"))
                animator.SetTrigger("isDepressed");
        }
    }

    public void OnClick()
    {
        if (UIManager.isUIClickable)
        {
            // The AudioSource is optional. When it is present, each click gets a random pitch
            // between 0.8 and 1.2.
            if (GetComponent<AudioSource>())
                GetComponent<AudioSource>().pitch = Random.Range(0.8f, 1.2f);

            animator.SetTrigger("isClicked");
        }
    }

    public void OnEnter()
    {
        if (UIManager.isUIClickable)
        {
            if (isPressed)
                animator.SetBool("isOnButton", true);
        }
    }

    public void OnExit()
    {
        if (UIManager.isUIClickable)
        {
            if (isPressed)
                animator.SetBool("isOnButton", false);
        }
    }

}
