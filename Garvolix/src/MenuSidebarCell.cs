/*
 * Shows or hides the selected image and instantly fades the unselected image out or in. It plays a
 * punch-scale animation on selection; subclasses can extend OnSelect and OnDeselect.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MenuSidebarCell : BaseUIElement
{
    [SerializeField]
    protected Image unselected;
    [SerializeField]
    protected Image selected;
    
    public void SetSelected(bool _selected)
    {
        selected.gameObject.SetActive(_selected);
        unselected.DOFade(_selected ? 0 : 1, 0);
        
        if (_selected)
        {
            OnSelect();
        }
        else
        {
            OnDeselect();
        }
    }

    protected virtual void Animate()
    {
        // Killing with completion snaps any running punch to its end first, so a new punch starts
        // from the resting scale.
        selected.rectTransform.DOKill(true);
        selected.transform.DOPunchScale(new Vector3(.5f, .5f, .5f), 0.4f, 0, 1f);
    }

    protected virtual void OnSelect()
    {
        Animate();
    }

    protected virtual void OnDeselect()
    {

    }
}
