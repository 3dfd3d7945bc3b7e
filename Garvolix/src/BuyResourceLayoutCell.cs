/*
 * Resource layout cell that adds a gems button and a gem amount text.
 */
using DG.Tweening;
using MsgPack;
using MsgPack.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuyResourceLayoutCell : ResourceLayoutCell
{
	public Button GemsButton;

	public Text GemsAmount;
}
