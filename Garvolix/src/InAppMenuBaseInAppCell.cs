/*
 * Adds the reward image and center point that purchasable cells share.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class InAppMenuBaseInAppCell : InAppMenuCell
{
    public Image RewardImage;
    public Transform Center;
}
