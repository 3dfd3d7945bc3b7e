/*
 * Shared base for tweet cells. Init stores the tweet and a removal callback, then calls OnInit so
 * a subclass can fill itself in. Hide runs OnHide and sets the Animator's Opened flag to false to
 * play the closing animation. DestroySelf reports to the owner through removeAction before
 * destroying the object.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class TweetCellBase : MonoBehaviour
{
    public RectTransform RectTransform;

    public BaseTweet Tweet;

    private Action<TweetCellBase> removeAction;

    public void Init(BaseTweet _tweet, Action<TweetCellBase> _removeAction)
    {
        Tweet = _tweet;
        removeAction = _removeAction;
        OnInit();
    }

    protected virtual void OnInit()
    {
    }

    public virtual void PlayAnimation(ResourceDictionary reward)
    {
    }

    protected IEnumerator AutoHide()
    {
        // Waits Tweet.HideTime seconds before hiding.
        yield return new WaitForSeconds(Tweet.HideTime);
        Hide();
    }

    public void Hide()
    {
        OnHide();
        StopCoroutine(AutoHide());
        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().SetBool("Opened", value: false);
        SoundManager.Instance.PlaySoundEffect("mycity_tweet_removed");
    }

    protected virtual void OnHide()
    {
    }

    public void DestroySelf()
    {
        // The owner is notified first, while the cell is still intact, so it can reflow the
        // remaining cells.
        if (removeAction != null)
        {
            removeAction(this);
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
