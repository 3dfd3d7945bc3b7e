/*
 * Base store cell that exposes its background and button and replays a transition, chosen from its
 * order number, each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class InAppMenuCell : MonoBehaviour
{
    public Transform Background;
    public Button Button;
    [SerializeField]
    private Animator animator;

    protected int orderNumber;

    private void OnEnable()
    {
        // Order numbers 1, 2 and 3 play Transition 2, 3 and 1.
        Animate((orderNumber%3)+1);
    }

    public void Animate(int variant)
    {
        animator.SetTrigger("Transition " + variant);
    }

    public abstract void ButtonClicked_Buy();
}
