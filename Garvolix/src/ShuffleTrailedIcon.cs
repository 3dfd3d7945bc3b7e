/*
 * Animates a resource icon that flies to a target with a tinted trail and particles. Init must run
 * first, because it stores the delay and the destination in SpecialLayer-local space.
 * BeginAnimation pops the icon in while it shakes for the delay, then moves it along a curved
 * path. At the end, OnAnimationEnd plays particles, fades the icon, plays a sound and schedules
 * destruction, and only then is the caller's callback invoked.
 */
using System;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class ShuffleTrailedIcon : MonoBehaviour {
    public Image Icon;
    public TrailRenderer Trail;
    public ParticleSystem Particles;

    private GameResource resource;
    private int newTotal;
    private float delay;
    private Vector3 destination;

    public ShuffleTrailedIcon Init(GameResource _resource,  float _delay, Vector2 _startingPosition, Vector3 _endPosition) {
        resource = _resource;
        delay = _delay;
        Icon.sprite = Assets.Load<Sprite>(resource.IconPath);

        // Tints a private instance of the trail material, so other icons sharing the original
        // material keep their colour.
        Trail.material = Instantiate(Trail.material);
        Trail.material.SetColor("_Color", resource.Color);
        
        var main = Particles.main;
        main.startColor = resource.Color;

        Trail.sortingLayerName = "UI";
        transform.position = _startingPosition;
        // Flattens z after world positioning, keeping the icon on the UI plane.
        transform.localPosition = transform.localPosition.SetZ(0);
        
        destination = MenuManager.Instance.SpecialLayer.InverseTransformPoint(_endPosition);

        return this;
    }

    public void BeginAnimation(Action callback) {
        
        transform.localScale = Vector3.zero;
        var startingPosition = transform.localPosition;
        var inverseDeltaX = startingPosition.x > destination.x ? 1 : -1;
        // The control point is the segment's midpoint, rotated 10 degrees about the view axis
        // around the start. The sign flips with horizontal direction, so the path bows to one side
        // whether the icon moves left or right.
        var quadratic = startingPosition + Quaternion.AngleAxis(-10 * inverseDeltaX, Vector3.back) * ((destination - startingPosition) * .5f);
        
        Particles.Play();

        // The shake is joined to the first scale tween and lasts the delay, so the flight waits
        // for whichever of the two is longer.
        var seq = DOTween.Sequence().
            Append(transform.DOScale(Vector3.one, .2f).SetEase(Ease.OutBack)).
            Join(transform.DOShakePosition(delay, 10f, 1, 90, false, true).SetEase(Ease.InOutSine)).
            Append(transform.DOScale(Vector3.one, .15f).SetEase(Ease.OutBack)).
            Append(transform.DOLocalPath(new Vector3[] { quadratic, destination }, 0.5f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InSine)).
            AppendCallback(OnAnimationEnd).
            AppendCallback(() => callback());
    }

    private void OnAnimationEnd() {

        Particles.Play();
        Icon.DOFade(0, .3f);
        // The 0.6 second delay outlasts the 0.3 second fade. The caller's callback, appended after
        // this one, runs before the object is destroyed.
        Destroy(gameObject, .6f);
        SoundManager.Instance.PlaySoundEffect("mycity_collect_collectible");
    }
}
