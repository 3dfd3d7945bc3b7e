/*
 * Hosts one content RectTransform inside a bubble. SetContent reparents the content into
 * contentContainer, destroying the previous content first by default. Resize tweens the bubble to
 * the content size plus Padding, never below minSize, and then centres the content.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Attempts to set a new size for the speech bubble using a Vector2 minSize and RectOffset Padding
/// to add space between the content and the bubble edges.
/// </summary>
public class SpeechbubbleSizer : MonoBehaviour
{
    private RectTransform content;
    [SerializeField] private Transform contentContainer;

    [Header("Properties")]
    [Tooltip("Negative values will be ignored")]
    [SerializeField] private Vector2 minSize;
    public RectOffset Padding;

    public bool HasContent { get { return content != null; } }

    public void Reset()
    {
        if(HasContent) DestroyImmediate(content.gameObject);
    }

    public void SetContent(RectTransform content, bool resizeImmediately = true, bool destroyPreviousContent = true)
    {
        // Skipped when the same object is set again, so re-setting content never destroys it.
        if(destroyPreviousContent && content != this.content) Reset();
        this.content = content;
        content.SetParent(contentContainer, false);
        if (resizeImmediately) Resize();
    }

    [ContextMenu("Resize")]
    public void Resize()
    {
        if(content != null)
        {
            RectTransform rt = GetComponent<RectTransform>();

            // Negative minimums are clamped to zero and written back to the field.
            if (minSize.x < 0) minSize.x = 0;
            if (minSize.y < 0) minSize.y = 0;

            // Content 200x80 with padding 10 on each side and a minSize of 250x50 gives 250x100.
            float width = Mathf.Max(minSize.x, content.sizeDelta.x + Padding.horizontal),
                  height = Mathf.Max(minSize.y, content.sizeDelta.y + Padding.vertical);

            rt.DOSizeDelta(new Vector2(width, height), 0.2f).SetEase(Ease.OutBack);

            content.anchorMax = new Vector2(0.5f, 0.5f);
            content.anchorMin = new Vector2(0.5f, 0.5f);
            content.anchoredPosition = Vector2.zero;
        }
    }
}
