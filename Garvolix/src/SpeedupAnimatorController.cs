/*
 * Spawns a speedup animation prefab. OnTrigger runs the optional TriggeredAction, and OnComplete
 * destroys the object.
 */
using System;
using UnityEngine;

public class SpeedupAnimatorController : MonoBehaviour
{
    public Action TriggeredAction;

    public static SpeedupAnimatorController Create(RectTransform parent, Action triggeredAction = null)
    {
        SpeedupAnimatorController result = GameObject.Instantiate(Assets.Load<SpeedupAnimatorController>("Prefabs/SpeedupAnimationPrefab"));
        // Local parenting first puts it at the parent; moving it with world position kept then
        // leaves it at that spot under the floating layer.
        result.transform.SetParent(parent, false);
        result.transform.SetParent(MenuManager.Instance.FloatingLayer, true);
        result.TriggeredAction = triggeredAction;
        return result;
    }

    public void OnComplete()
    {
        Destroy(gameObject);
    }
    public void OnTrigger()
    {
        if (TriggeredAction != null)
        {
            TriggeredAction();
        }
    }
}
