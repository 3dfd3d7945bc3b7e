/*
 * Shows a watch button that turns greyscale when disabled and passes its buy click to the callback
 * given to Init.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using NanoUtils;

/// <summary>
/// Hold rewarded video ad template.
/// </summary>
public class InAppMenuVideoCell : InAppMenuCell
{
	private Action clickAction;

	[SerializeField]
	private Image watchButton;
	
	public void Init(Action _clickAction, bool enabled) {
		this.clickAction = _clickAction;
		this.watchButton.material = enabled ? null : Utility.GreyscaleUIMaterial;

		return;
	}

	public override void ButtonClicked_Buy() {
		// Init must run first, since clickAction stays null until then.
		this.clickAction();
		return;
	}
}
