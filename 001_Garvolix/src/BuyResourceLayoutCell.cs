using DG.Tweening;
using I2.Loc;
using MsgPack;
using MsgPack.Serialization;
using NaCl.Error;
using WelterenUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// A resource cell with a gem button and its amount label.
/// </summary>
public class BuyResourceLayoutCell : ResourceLayoutCell
{
	public Button GemsButton;

	public Text GemsAmount;
}
