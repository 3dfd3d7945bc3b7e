/*
 * Opens an airport stage tooltip after a 0.2 second hover by cloning a tooltip template next to
 * that template. The template's Instantiated flag lets only one clone of it be open at a time
 * across every target that shares it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AirportStageTooltipTarget : TooltipTarget
{
    [SerializeField] private AirportStageTooltip tooltip;

    private AirportStageTooltip instance;

    [SerializeField] private Button.ButtonClickedEvent onClick = new Button.ButtonClickedEvent();
    
    public int StageNumber;

    protected override void OpenTooltip()
    {
        StartCoroutine(TooltipCoroutine());
    }

    private IEnumerator TooltipCoroutine()
    {
        yield return new WaitForSeconds(0.2f);
        
        if (instance == null && tooltip != null && !tooltip.Instantiated)
        {
            instance = Instantiate(tooltip);
            instance.gameObject.SetActive(true);
            instance.transform.SetParent(tooltip.transform.parent);
            instance.Expand(this);

            tooltip.Instantiated = true;
        }
    }

    protected override void CloseTooltip()
    {
        // Cancels a delayed open that is still waiting, so a hover shorter than 0.2 seconds shows
        // nothing.
        StopAllCoroutines();

        if (instance != null)
        {
            instance.Close();

            tooltip.Instantiated = false;
        }

        if (onClick != null)
        {
            // The serialized event fires on every close, whether or not a tooltip was shown.
            onClick.Invoke();
        }
    }

    public override Vector3 TooltipPosition()
    {
        // gets the corners of the recttransform of our widget
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        if (corners.Length < 4)
        {
            return Vector3.zero;
        }

        // then we calculate the position we want, which isn't the centre of the widget
        float centrex = (corners[0].x + corners[3].x)/2.0f;
        // Unity orders the corners bottom-left, top-left, top-right, bottom-right, so x is the
        // middle of the bottom edge and y is three quarters of the way up: a bottom of 100 and a
        // top of 200 give 175.
        float centrey = Mathf.Lerp(corners[0].y, corners[1].y, 0.75f);
        float tooltipz = rectTransform.position.z;

        return new Vector3(centrex, centrey, tooltipz);
    }
}
