/*
 * Displays one contract slot of a business building. A contract with a non-zero first reward
 * collectible, in a cell with dragging enabled, shows its reward icon at full opacity and a
 * duration adjusted by the building's buffs. Otherwise the cell is dimmed, shows a lock, or shows
 * as empty. Refresh hides the cell for a null contract. The focus hooks switch the images between
 * a greyscale material and the default one, and they clear the selection marker except when an
 * unlocked cell gains focus.
 */
using System;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class BusinessContractCell : ContractCell
{
	[SerializeField]
	protected Image enabledBackground;

	[SerializeField]
	protected Image disabledBackground;

	[SerializeField]
	protected Image lockImage;

	[SerializeField]
	protected Image emptyImage;

	[SerializeField]
	private Image selectedMarker;

	[SerializeField]
	private GameObject timeObject;

	[SerializeField]
	private Image timeIcon;

	[SerializeField]
	private Text timeLabel;

	/// <summary>
	/// Set this before a draggable, non-empty contract is refreshed, because OnRefresh reads its
	/// State.BuffList.
	/// </summary>
	[NonSerialized]
	public BusinessBuildingController Building;

	public override void Refresh(ContractProfile contract, bool unlocked, Transform liftedCellParent)
	{
		base.Refresh(contract, unlocked, liftedCellParent);
		if (contract == null)
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			Select(false);
		}
	}

	protected override void OnRefresh()
	{
		// A contract whose first reward collectible is 0 counts as empty, just like a missing
		// contract.
		bool isEmpty = Contract == null || Contract.Reward.GetFirstCollectible() == 0;
		bool isDraggable = dragAndDrop && !isEmpty;
		// Every non-draggable cell, including an empty one, draws its icon and enabled background
		// at alpha 0.6.
		Color color = new Color(1f, 1f, 1f, (!isDraggable) ? 0.6f : 1f);
		collectibleImage.color = color;
		enabledBackground.color = color;
		emptyImage.gameObject.SetActive(isEmpty);
		collectibleImage.gameObject.SetActive(!isEmpty);
		collectibleImage.sprite = (isEmpty ? null : IconUtility.Collectible(Contract.Reward.GetFirstCollectible()));
		disabledBackground.gameObject.SetActive(false);
		enabledBackground.gameObject.SetActive(!isEmpty);
		lockImage.gameObject.SetActive(!dragAndDrop && !isEmpty);
		timeObject.gameObject.SetActive(dragAndDrop && !isEmpty);
		if (dragAndDrop && !isEmpty)
		{
			long duration = Contract.Duration;
			foreach (BusinessBuff buff in Building.State.BuffList)
			{
				// Each buff may change duration through the ref parameter, so the shown time is
				// the result after all buffs, applied in list order.
				buff.ApplyDuration(ref duration, true);
			}
			// The long duration is cast to int before it is formatted.
			timeLabel.text = NanoTime.TimeToVerboseString((int)duration, true);
		}
	}

	protected override void OnFocus()
	{
		if (IsUnlocked)
		{
			Select(true);
		}
	}

	protected override void OnUnfocus()
	{
		enabledBackground.gameObject.SetActive(true);
		disabledBackground.gameObject.SetActive(false);
		enabledBackground.material = Utility.GreyscaleUIMaterial;
		collectibleImage.material = Utility.GreyscaleUIMaterial;
		lockImage.material = Utility.GreyscaleUIMaterial;
		timeIcon.material = Utility.GreyscaleUIMaterial;
		Select(false);
	}

	protected override void OnRestore()
	{
		enabledBackground.gameObject.SetActive(true);
		enabledBackground.material = null;
		collectibleImage.material = null;
		lockImage.material = null;
		timeIcon.material = null;
		Select(false);
	}

	private void Select(bool isSelected)
	{
		selectedMarker.gameObject.SetActive(isSelected);
	}
}
