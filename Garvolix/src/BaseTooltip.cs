/*
 * Base for tooltips tied to one target type. Expand lets the subclass fill its content, moves the
 * tooltip to the target's chosen point and opens it through the Animator's "Opened" bool; if the
 * Animator is not initialized, it sets the scale to one instead. Close does the reverse, with zero
 * scale.
 */
using UnityEngine;

public abstract class BaseTooltip<T> : BaseUIElement where T : TooltipTarget
{
    [SerializeField] private Animator animator;
    [SerializeField] protected RectTransform rectTransform;

    protected abstract void Init(T target);

    public void Expand(T target)
    {
        Init(target);
        rectTransform.position = target.TooltipPosition();

        if (animator.isInitialized)
        {
            animator.SetBool("Opened", true);
        }
        else
        {
            transform.localScale = Vector3.one;
        }
    }

    public void Close()
    {
        if (animator.isInitialized)
        {
            animator.SetBool("Opened", false);
        }
        else
        {
            transform.localScale = Vector3.zero;
        }
    }
}
