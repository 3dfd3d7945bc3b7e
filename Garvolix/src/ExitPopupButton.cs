/*
 * Makes a click on the Background button run the same action that Activate gives the main button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExitPopupButton : GenericPopupButton
{
    [SerializeField]
    public Button Background;
    public override void Activate(Action onClick)
    {
        base.Activate(onClick);
        Background.onClick.AddListener(() => { onClick(); });
    }
}
