/*
 * Animates this RectTransform's height to fit a line count, interpolating linearly from minHeight
 * at one line to maxHeight at maxLines.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TextboxSizer : MonoBehaviour
{
    [SerializeField]
    private Text text;

    [Header("Properties")]
    [SerializeField]
    private int minHeight;
    [SerializeField]
    private int maxHeight;
    [SerializeField]
    private int maxLines;

    #region

    public void Resize(int lineCount)
    {
        if (text != null)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();

            // Example: min 100, max 300, maxLines 5 and lineCount 3 give 100 + 200/4 × 2 = 200.
            // lineCount is not clamped, so 7 gives 400.
            float h = (minHeight + (maxHeight - minHeight) / (maxLines - 1f) * (lineCount - 1));

            // Keeps the width and tweens over 0.2 s with OutBack, which slightly overshoots.
            rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, h), 0.2f).SetEase(Ease.OutBack);
        }
    }

    #endregion
}
