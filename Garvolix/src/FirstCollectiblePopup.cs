/*
 * Shows the icon of a newly received collectible and, on Collect, plays a reward animation for the
 * stored amount before closing. CreateWithResource stores the resource and amount that Start and
 * Button_Collect later read.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FirstCollectiblePopup : BaseMenu
{
    [SerializeField]
    private Image icon;
    private GameResource collectible;
    private int amount;

    public static FirstCollectiblePopup CreateWithResource(GameResource _collectible,int _amount)
    {
        var menu = Load<FirstCollectiblePopup>();
        menu.collectible = _collectible;
        menu.amount = _amount;
        return menu;
    }


    private void Start()
    {
        // A non-collectible resource keeps the prefab's default sprite.
        if (collectible.IsCollectible)
        {
            icon.sprite = IconUtility.Collectible(collectible.ID);
        }               
    }

    public void Button_Collect()
    {
        // The icon's world position is turned into UI-camera viewport coordinates so the reward
        // animation starts where the icon appears on screen.
        var viewportPoint = (Vector2)GameController.Instance.UICamera.WorldToViewportPoint(icon.transform.position);
        AnimationData.Create(viewportPoint, new Dictionary<GameResource, int> { { collectible, amount }}, true).Play();
        ExitMenu();
    }







}
