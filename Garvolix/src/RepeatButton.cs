/*
 * A button that, while held, keeps firing onClick with more than 0.05 seconds between clicks once
 * it has been held for over 0.3 seconds.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RepeatButton : Button
{
    float holdTimer = 0f;
    float repeatTimer = 0f;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        holdTimer = 0f;
    }

    void Update()
    {
        if (IsPressed())
        {
            holdTimer += UnityEngine.Time.deltaTime;
            repeatTimer += UnityEngine.Time.deltaTime;

            if (holdTimer > 0.3f && repeatTimer > 0.05f)
            {
                // An inactive or non-interactable button skips the click without resetting the
                // repeat timer.
                if (IsActive() == false || IsInteractable() == false)
                {
                    return;
                }

                onClick.Invoke();
                repeatTimer = 0;
            }
        }
    }
}
