/*
 * Base MonoBehaviour for UI elements with coroutine helpers that run an action after a delay or at
 * the end of the current frame, plus an overridable DestroySelf. Unity stops these coroutines when
 * the object is destroyed or deactivated, so the action may never run.
 */
using System.Collections;
using UnityEngine;

public class BaseUIElement : MonoBehaviour{
    public void ExecuteAfterSeconds(System.Action _function,float delay)
    {
        StartCoroutine(Coroutine_SecondsDelay(_function, delay));
    }

    protected void ExecuteNextFrame(System.Action _function){
		StartCoroutine(Coroutine_NextFrame(_function));
	}

	private IEnumerator Coroutine_NextFrame(System.Action _function) {
		yield return new WaitForEndOfFrame();
        _function();
	}

	private IEnumerator Coroutine_SecondsDelay(System.Action _function, float delay)
	{
		yield return new WaitForSeconds(delay);
		_function();
	}

	public virtual void DestroySelf(){
		Destroy(gameObject);
	}
}
