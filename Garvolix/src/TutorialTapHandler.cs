/*
 * Restricts level taps during a tutorial. A short or long tap reaches an object's tutorial tap
 * method only if that object was focused with the matching mode, or if level touches are unlocked.
 * Enable clears the unlock and subscribes to menu events that block menu touches when a menu is
 * shown and allow them once it is opened. Disable removes those subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class TutorialTapHandler : StandardTapHandler
{
    /// <summary>
    /// Flags let one object allow both tap kinds, which is Focus's default.
    /// </summary>
    [System.Flags]
    public enum TutorialTapMode
    {
        Short = 1,
        Long = 2
    }

    private Dictionary<LevelObjectController, TutorialTapMode> availableObjects = new Dictionary<LevelObjectController, TutorialTapMode>();

    private List<EventSubscription> subs;
    private bool unlocked;

    public TutorialTapHandler()
    {
        this.subs = new List<EventSubscription>
        {
            EventSubscription.Create(GameEvent.MenuShown, MenuShown),
            EventSubscription.Create(GameEvent.MenuOpened, MenuOpened)
        };
    }

    public void Enable()
    {
        unlocked = false;
        foreach (var sub in subs)
        {
            EventManager.Instance.Subscribe(sub, false);
        }
    }

    public void Disable()
    {
        foreach (var sub in subs)
        {
            EventManager.Instance.Unsubscribe(sub);
        }
    }

    public void SetLevelObjectTouchesAllowed(bool unlock)
    {
        unlocked = unlock;
    }

    public void Focus(LevelObjectController loc, TutorialTapMode mode = TutorialTapMode.Short | TutorialTapMode.Long)
    {
        // Focusing an already focused object keeps its first mode.
        if (loc != null && !availableObjects.ContainsKey(loc))
        {
            availableObjects.Add(loc, mode);
        }
    }

    public void Unfocus(LevelObjectController loc)
    {
        if (loc != null && availableObjects.ContainsKey(loc))
        {
            availableObjects.Remove(loc);
        }
    }

    public override void OnTap(PointerEventData data)
    {
        var fetchedObject = RaycastSingleTarget<LevelObjectController>() ?? TargetOnGridPosition();
        if (fetchedObject != null) 
        {
            TutorialTapMode mode;
            // An unfocused object yields mode 0, which passes neither flag test, so only unlocking
            // lets its tap through.
            availableObjects.TryGetValue(fetchedObject, out mode);
            if (this.unlocked || (mode & TutorialTapMode.Short) == TutorialTapMode.Short)
            {
                fetchedObject.OnTutorialTap();
            }
        }
    }

    public override void OnLongTap()
    {
        var fetchedObject = RaycastSingleTarget<LevelObjectController>() ?? TargetOnGridPosition();
        if (fetchedObject != null)
        {
            TutorialTapMode mode;
            availableObjects.TryGetValue(fetchedObject, out mode);
            // Long taps need the Long flag, independent of whether Short was granted.
            if (this.unlocked || (mode & TutorialTapMode.Long) == TutorialTapMode.Long)
            {
                fetchedObject.OnTutorialLongTap();
            }
        }
    }

    public List<LevelObjectController> UnfocusAll()
    {
        // Keys are copied before Clear so the caller gets the objects that were focused.
        var result = new List<LevelObjectController>(this.availableObjects.Keys);
        this.availableObjects.Clear();
        return result;
    }

    private void MenuShown(EventData obj)
    {
        MenuManager.Instance.BlockMenuTouches();
    }
    private void MenuOpened(EventData obj)
    {
        MenuManager.Instance.AllowMenuTouches();
    }
}
