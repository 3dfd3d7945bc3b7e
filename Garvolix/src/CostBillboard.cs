/*
 * Shows a resource cost above a tracked object by popping each resource icon into view one after
 * another, then fading, shrinking and lowering it before the billboard closes. Create fills the
 * map and sets a one-unit upward offset, Start lays out the cells, and each cell gets its own
 * tween sequence with a later start delay than the one before.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class CostBillboard : BillboardBaseMenu
{
    public Dictionary<GameResource, int> ResourceMap;

    [SerializeField]
    public ResourceLayout ResourceLayout;

    public static CostBillboard Create(GameObject trackedObject, Dictionary<GameResource, int> resourceMap)
    {
        var menu = Load<CostBillboard>();
        menu.TrackedObject = trackedObject;
        menu.ResourceMap = resourceMap;
        menu.Offset = Vector3.up;

        return menu;
    }

    /// <summary>
    /// Displayed at the same time as other billboards. Costs get queued
    /// while other billboards are displayed.
    /// </summary>
    /// <returns>self</returns>
    public CostBillboard WithStandardPriority()
    {
        // Returns the same instance so it can be chained after Create.
        BillboardType = BillboardType.Standard;
        return this;
    }


    private void Start()
    {
        RefreshCost();
    }

    private void RefreshCost()
    {
        ResourceLayout.InitPreformattedMap(ResourceMap);

        // Icons start hidden at zero scale and their start delays are staggered by 0.4 s: the
        // first icon starts at 0.2 s, the second at 0.6 s and the third at 1.0 s.
        float delay = 0.2f;
        foreach (var cell in ResourceLayout.Cells)
        {
            cell.Value.Icon.transform.localScale = Vector3.zero;
            Animate(cell.Value.Icon.transform, delay);
            delay += 0.4f;
        }
    }

    public void OnCollectClicked()
    {
        MenuManager.Instance.BillboardManager.ClearTooltip();
    }

    /// <summary>
    /// Grows the icon to full size in 0.3 s, then starts a 0.8 s fade of all its graphics. It
    /// shrinks the icon over 10 s while moving it 50 units down in 0.8 s, and calls Close when the
    /// shrink ends, about delay plus 10.3 s. Every cell's sequence ends with that Close call.
    /// </summary>
    void Animate(Transform cell, float delay)
    {
        var showDuration = 0.3f;
        var fadeDuration = 10f;
        var reduceAnimationDuration = 0.8f;

        Sequence seq = DOTween.Sequence();

        seq.SetDelay(delay);
        seq.Append(cell.DOScale(Vector3.one, showDuration).SetEase(Ease.OutBack));
        seq.AppendCallback(()=>
                FadeHierarchy(cell, reduceAnimationDuration, 0f)
        );
        seq.Append(cell.DOScale(Vector3.zero, fadeDuration));
        seq.Join(cell.DOBlendableLocalMoveBy(new Vector3(0, -50, 0), reduceAnimationDuration).SetEase(Ease.InSine));
        seq.AppendCallback(Close);
    }

    protected void FadeIntoNothingness(Transform t, float delay)
    {
        Sequence seq = DOTween.Sequence()
            .AppendCallback(() => FadeHierarchy(t, 1f, 0f))
            .Append(t.DOScale(Vector3.zero, 10f))
            .Join(t.DOLocalMoveY(t.localPosition.y - 40, 1f).SetEase(Ease.InSine))
            .AppendCallback(Close);

        seq.Pause();

        // A zero-length tween acts as the delay timer and starts the paused sequence when it
        // completes.
        t.DOLocalMove(t.localPosition, 0).SetDelay(delay)
            .OnComplete(() => seq.Play())
            .Play();
    }

    /// <summary>
    /// Fades into (or out of) nonexistence the t transform and all children
    /// </summary>
    protected void FadeHierarchy(Transform t, float duration, float fadeValue)
    {
        var images = t.GetComponentsInChildren<Graphic>();
        foreach (var image in images)
        {
            image.DOFade(fadeValue, duration).SetEase(Ease.InSine);
        }
    }

    /// <summary>
    /// Create sets the offset to Vector3.up, so this leaves it at zero.
    /// </summary>
    public override void RefreshOffset()
    {
        Offset.y = 0;
    }
}
