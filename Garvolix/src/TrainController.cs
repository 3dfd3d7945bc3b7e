/*
 * Unity component holding a train's profile id and animator state name, with an Animator looked up
 * lazily and cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainController : MonoBehaviour
{
    public int ProfileId;

    public const string AnimatorInStation = "InStation";

    private Animator animator;
    public Animator Animator
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            return animator;
        }
    }
}
