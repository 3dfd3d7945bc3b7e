using System;
using UnityEngine;
using UnityEngine.UI;

//General purpose popup that allows multiple actions to be performed with a string description and a
//button to close.
public class GenericPopup : BaseMenu
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text description;
    [SerializeField]
    private Text title;
    //A game object that will be toggled on/off depending on if a buy or undo button is utilized.
    [SerializeField]
    private GameObject activeButtonsContainer;

    //Header for the inspector
    [Header("Buttons")]
    [SerializeField]
    private YellowPopupButton yellowButton;
    [SerializeField]
    private ExitPopupButton exitButton;

    //Universal action to perform on menu destroy.
    private Action executedOnDestroy;

    protected static GenericPopup CreateNotification(string description, string title, Action onClick = null, Action onExit = null)
    {
        var menu = Load<GenericPopup>();

        // The onClick and onExit arguments are accepted but never stored here.
        menu.description.text = description;
        menu.title.text = title;

        return menu;
    }

    //On pressing a button, its assigned action will be stored and the menu destroyed.
    public void OnButtonClicked(Action onClick, bool exit = true)
    {
        if(exit)
        {
            // The action is stored and not run now, so it only runs after the menu has been
            // destroyed.
            executedOnDestroy = onClick;
            base.ExitMenu();
        }
        else
        {
            if (onClick != null)
                onClick();
        }
        
    }

    public override void DestroySelf()
    {
        // The base destroy runs first and the stored action after it, so the action sees the popup
        // already gone.
        base.DestroySelf();

        if (executedOnDestroy != null)
            executedOnDestroy();
    }


}
