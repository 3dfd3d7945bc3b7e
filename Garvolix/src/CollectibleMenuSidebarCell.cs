/*
 * A sidebar cell that can show a lock: when locked it shows the lock holder, greys the unselected
 * graphic and disables its button, and lockText reads "Level " plus the given level in both
 * states.
 */
using UnityEngine;
using UnityEngine.UI;
public class CollectibleMenuSidebarCell : MenuSidebarCell
{
    [SerializeField]
    private GameObject lockHolder;

    [SerializeField]
    private Text lockText;

    [SerializeField]
    private Material greyscaleMaterial;

    public CollectibleMenuTab Tab;

    public void SetLocked(bool locked, int level)
    {
        this.lockHolder.SetActive(locked);
        this.lockText.text = "Level " + level;
        ((Graphic)this.unselected).material = (locked ? this.greyscaleMaterial : null);
        this.unselected.GetComponent<Button>().interactable = (!locked);
    }
}
