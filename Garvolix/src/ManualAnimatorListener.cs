/*
 * Runs the assigned TriggeredAction when TriggerAction is called and does nothing if none is set;
 * an Animator is required on the same object.
 */
using UnityEngine;

[RequireComponent( typeof( Animator ) )]
public class ManualAnimatorListener : MonoBehaviour 
{
    public System.Action TriggeredAction;

    public void TriggerAction()
    {
        if ( TriggeredAction != null )
        {
            TriggeredAction();
        }
    }	
}
