/*
 * Dims the screen around a spotlight that follows a UI element. LinkToTransform gives the Image
 * its own material, records the target's viewport position, and tweens the "_MaskTex" scale and
 * the image alpha in. Update keeps that position current and recomputes the texture offset every
 * frame. SubscribeTo fades out and destroys the mask once a matching game event arrives.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ShadowMask : BaseUIElement
{
    [SerializeField] private Image mask;
    #region mask tracker
    private RectTransform linkedRect;
    private Vector3 worldPosition;
    private Vector2 viewportPosition;
    #endregion

    private Tween zoom, fade;

    public static ShadowMask Load() {
        return Instantiate(Assets.Load<ShadowMask>("GUI/Shadow Mask"));
    }

    void Update() {
        if (linkedRect != null && worldPosition != linkedRect.position) {
            worldPosition = linkedRect.position;
            viewportPosition = GameController.Instance.UICamera.WorldToViewportPoint(worldPosition);
        }

        Vector2 scale = mask.material.GetTextureScale("_MaskTex");
        // Maps the viewport position to a texture offset. Viewport x 0.75 with scale 3 gives 0.5 -
        // 0.5 * 1.5 = -0.25; x 0.5 gives 0.5 at any scale.
        Vector2 offset = new Vector2(0.5f - (viewportPosition.x * 2f - 1) * (scale.x * 0.5f),
                                     0.5f - (viewportPosition.y * 2f - 1) * (scale.y * 0.5f));

        mask.material.SetTextureOffset("_MaskTex", offset);
    }

    public void SubscribeTo(GameEvent ge, GuideParameters parameters) {
        EventManager.Instance.Subscribe(EventSubscription.Create(ge, (data) => {
            EventTriggered(data, parameters);
        }));
    }

    private void EventTriggered(EventData data, GuideParameters parameters) {
        bool equals = true;
        // Every parameter except "event" must equal the event's value. Ints become doubles so that
        // 3 matches 3.0, a null event value does not count as a mismatch, and with no other
        // parameters any firing closes the mask.
        foreach (KeyValuePair<string, object> pair in parameters.Dictionary) {
            if (pair.Key == "event") { continue; }
            object eventObj = data.Get<object>(pair.Key);
            object paramObj = pair.Value;

            if (eventObj is System.Int32) {
                eventObj = Convert.ToDouble(eventObj);
            }
            if (paramObj is System.Int32) {
                paramObj = Convert.ToDouble(paramObj);
            }

            if (eventObj != null && !paramObj.Equals(eventObj)) {
                equals = false;
                break;
            }
        }
        if (equals) {
            Annihilate();
        }
    }

    public void LinkToTransform(RectTransform rect,float delay) {
        if (mask == null) { return; }
        mask.enabled = true;
        linkedRect = rect;
        worldPosition = linkedRect.position;
        viewportPosition = GameController.Instance.UICamera.WorldToViewportPoint(worldPosition);
        // Copying the material keeps the texture scale and offset changes off the shared material
        // asset.
        mask.material = Instantiate(mask.material);
        AnimateMaskScale(mask, 0, 3, 3,delay);
    }

    public void Unlink() {
        mask.enabled = false;
    }

    private void AnimateMaskScale(Image image, float from, float to, float duration, float delay) {
        zoom.Kill();
        fade.Kill();

        float temp = from;
        // The y scale follows the screen aspect: at 1920x1080, a scale of 3 gives 3 / 1920 * 1080
        // = 1.6875.
        zoom = DOTween.To(()=> temp, x=> { temp = x; image.material.SetTextureScale("_MaskTex", new Vector2(temp, temp / Screen.width * Screen.height)); }, to, duration)
               .SetEase(Ease.OutCubic)
               .SetDelay(delay)
               .SetId(this);
        image.color = Color.clear;
        fade = image.DOFade(0.7f, duration)
               .SetDelay(delay)
               .SetId(this);
    }

    public void Annihilate() {
        mask.DOFade(0, 0.5f).OnComplete(DestroySelf);
    }
}
