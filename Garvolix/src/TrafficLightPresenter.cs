/*
 * Switches green and red signal objects for four road directions. Each Set…LightsState call
 * activates that direction's green objects and deactivates its red ones when isGreen is true, and
 * does the reverse when it is false. Directions are independent of each other.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficLightPresenter : MonoBehaviour
{
    public List<GameObject> UpGreenLights;
    public List<GameObject> UpRedLights;
    
    public List<GameObject> DownGreenLights;
    public List<GameObject> DownRedLights;
    
    
    public List<GameObject> LeftGreenLights;
    public List<GameObject> LeftRedLights;
    
    public List<GameObject> RightGreenLights;
    public List<GameObject> RightRedLights;
    
    
    #region
    
    private void SetLightsActive(List<GameObject> lights, bool isActive)
    {
        // A null list is skipped, so a direction may have only one colour assigned.
        if(lights != null)
        {
            foreach(GameObject l in lights)
            {
                l.SetActive(isActive);
            }
        }
    }
    
    #endregion
    
    #region
    
    public void SetUpLightsState(bool isGreen)
    {
        // Green and red for a direction are always set to opposite states.
        SetLightsActive(UpGreenLights, isGreen);
        SetLightsActive(UpRedLights, !isGreen);
    }
    
    public void SetDownLightsState(bool isGreen)
    {
        SetLightsActive(DownGreenLights, isGreen);
        SetLightsActive(DownRedLights, !isGreen);
    }
    
    public void SetLeftLightsState(bool isGreen)
    {
        SetLightsActive(LeftGreenLights, isGreen);
        SetLightsActive(LeftRedLights, !isGreen);
    }
    
    public void SetRightLightsState(bool isGreen)
    {
        SetLightsActive(RightGreenLights, isGreen);
        SetLightsActive(RightRedLights, !isGreen);
    }
    
    #endregion
}
