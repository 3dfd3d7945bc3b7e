/*
 * Runs a shared perk tooltip that opens and closes through an Animator bool named Open. Opening a
 * different perk while one is shown first plays the close animation and stores the move and text
 * update as a pending action. The CloseAnimationFinished animation event then runs that action and
 * opens again, or hides the object when nothing is pending. Open ignores the perk already shown,
 * and Close clears the perk so the same one can be opened again.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class ManagerPerkTooltip : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text mainDescription;
    [SerializeField]
    private Text secondaryDescription;

    private ManagerPerkProfile perk;
    private bool isOpened;

    private Action modificationAction;

    private void Refresh()
    {
        this.title.text = this.perk.Name;
        this.mainDescription.text = this.perk.Description;

        // The bonus is a fraction shown as a whole percent, truncated: 0.155 gives 15.
        this.secondaryDescription.text = string.Format("Every level gives an extra {0}%", (int)(this.perk.LevelUpBonus * 100d));
    }

    public void Open(ManagerPerkProfile perk, Transform parent, Transform orderingParent)
    {
        if (this.perk != perk)
        {
            this.perk = perk;

            if (isOpened)
            {
                Reopen(() =>
                {
                    // Local position is zeroed before parenting with local values kept, which
                    // places the tooltip on the anchor parent's origin. The second SetParent keeps
                    // that world position but moves it under the ordering parent, so it is drawn
                    // in that parent's order.
                    transform.localPosition = Vector3.zero;
                    transform.SetParent(parent, false);
                    transform.SetParent(orderingParent, true);

                    Refresh();
                });
            }
            else
            {
                gameObject.SetActive(true);
                transform.localPosition = Vector3.zero;
                transform.SetParent(parent, false);
                transform.SetParent(orderingParent, true);

                Refresh();
                isOpened = true;
                InitiateOpenAnimation();
            }
        }
    }

    /// <summary>
    /// Hides at once, with no animation, and marks the tooltip closed.
    /// </summary>
    public void Reset()
    {
        isOpened = false;
        gameObject.SetActive(false);
    }

    public void Close()
    {
        perk = null;
        // Dropping any pending action makes the close animation end in hiding, even if a reopen
        // was queued.
        modificationAction = null;
        InitiateCloseAnimation();
    }

    private void Reopen(Action modify)
    {
        modificationAction = modify;
        InitiateCloseAnimation();
    }

    private void InitiateOpenAnimation()
    {
        if (animator.isInitialized)
        {
            this.animator.SetBool("Open", true);
        }
    }

    private void InitiateCloseAnimation()
    {
        if (animator.isInitialized)
        {
            this.animator.SetBool("Open", false);
        }
    }

    /* ANIMATION EVENTS */
    protected void CloseAnimationFinished()
    {
        if (modificationAction != null)
        {
            modificationAction();
            modificationAction = null;
            InitiateOpenAnimation();
        }
        else
        {
            this.isOpened = false;
            gameObject.SetActive(false);
        }
    }
}
