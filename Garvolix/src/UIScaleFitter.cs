/*
 * Scales a RectTransform uniformly against its parent's rect, either to fit inside it or to cover
 * it, on Start, whenever its dimensions change, and from the context menu.
 */
using UnityEngine;

public class UIScaleFitter : MonoBehaviour
{
    public enum FitMode
    {
        Smallest,
        Largest
    }

    [SerializeField]
    private FitMode _FitMode;

    private void Start()
    {
        CalculateAndApplyScaling();
    }

    [ContextMenu("Apply Scaling")]
    public void CalculateAndApplyScaling()
    {
        RectTransform parentRect = base.transform.parent as RectTransform;
        RectTransform ownRect = base.transform as RectTransform;
        // Each ratio is the parent size over this rect's size; a zero own width or height makes
        // that ratio infinite.
        float widthRatio = parentRect.rect.width / ownRect.rect.width;
        float heightRatio = parentRect.rect.height / ownRect.rect.height;
        float scale = 1f;
        switch (_FitMode)
        {
            case FitMode.Smallest:
                // Smallest takes the lower ratio so the whole rect fits inside: a 800x600 parent
                // with a 400x400 child gives ratios 2 and 1.5, and scale 1.5. Largest takes 2,
                // which covers the parent.
                scale = ((!(widthRatio > heightRatio)) ? widthRatio : heightRatio);
                break;
            case FitMode.Largest:
                scale = ((widthRatio < heightRatio) ? heightRatio : widthRatio);
                break;
        }
        // rect ignores localScale, so repeated calls recompute from the unscaled size and do not
        // compound.
        ownRect.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>
    /// Unity calls this when the rect's size changes, so the scale follows layout changes.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        CalculateAndApplyScaling();
    }
}
