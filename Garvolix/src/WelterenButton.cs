/*
 * Plays the general click sound effect when the pointer goes down, after the normal button
 * handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WelterenButton : Button {

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        SoundManager.Instance.PlaySoundEffect("mycity_general_click");
    }
}
