/*
 * Drives a repeating day and night cycle. Each frame it advances currentTime, a fraction of one
 * full cycle whose day part comes first. It maps that fraction to a sun angle and a gradient
 * position, then sets the sun's direction, colour and shadows, the ambient light, global shader
 * colours and the road light factor. Edit mode shows noon, highlight mode blends toward noon, and
 * players below a configured level see noon permanently. The phase is stored as an offset from a
 * fraction derived from server time. The offset is saved on destroy, quit and pause, and reapplied
 * in Start.
 */
using UnityEngine;

public class DayNightController : MonoBehaviour
{
    public static DayNightController Instance { get; set; }


    /// <summary>
    /// Each assignment toggles the shader keyword and broadcasts EditModeChange, even when the
    /// value does not change.
    /// </summary>
    public bool EditMode
    {
        get { return editMode; }
        set
        {
            editMode = value;
            if (editMode)
            {
                Shader.EnableKeyword("EDIT_MODE_ON");
            }
            else
            {
                Shader.DisableKeyword("EDIT_MODE_ON");
            }

            EventData e = EventData.Create(GameEvent.EditModeChange);
            e.Add("edit", editMode);
            EventManager.Instance.CallEvent(e);
        }
    }


    public bool HighlightMode
    {
        get { return highlightMode; }
        set
        {
            highlightMode = value;
        }
    }


    private bool IsTimeStopped
    {
        get { return editMode || highlightMode; }
    }


    /// <summary>
    /// True until 10 seconds before the day part ends, and always true while the tutorial level
    /// limit applies.
    /// </summary>
    public bool IsDay { get; private set; }


    /// <summary>
    /// Runs 0 to 0.5 during the day part and 0.5 to 1 during the night part, and indexes every
    /// gradient.
    /// </summary>
    public float NormalizedTime { get; private set; }


    [Range(0f, 360f)]
    public float northAngle = 300f;

    [Range(0f, 90f)]
    public float zenithAngle = 60f;

    [Range(0f, 180f)]
    public float sunArc = 60f;

    public float dayDuration = 900f;
    public float nightDuration = 300f;

    /// <summary>
    /// The day part occupies [0, dayTimeFraction) and the night part the rest, up to 1.
    /// </summary>
    [Range(0f, 1f)]
    public float currentTime = 0.25f;

    public GameObject sun;

    public Gradient sunColorGradient = new Gradient();
    public Gradient skyColorGradient = new Gradient();
    public Gradient ambientColorGradient = new Gradient();
    public Gradient waterColorGradient = new Gradient();
    public Gradient shadowStrenghtGradient = new Gradient();

    public float highlightTransitionTime = 1f;

    /// <summary>
    /// Minimum change in sun angle, in degrees, before the sun transform is rotated again.
    /// </summary>
    [Range(0, 0.1f)]
    public float shadowRefreshAngle;

    public bool debugStopTimeOfDay;

    private Vector3 currentSunVector;
    private Color currentSunColor;
    private Color currentSkyColor;
    private Color currentAmbientColor;
    private float highlightTransitionProgress;

    [Range(-0.1f, 0.1f)]
    public float lightsOnOffset = 0f;

    [Range(0.1f, 1f)]
    public float lightsOnRange = 0.3f;

    [Range(0.05f, 2f)]
    public float lightsOnSpeed = 0.6f;

    private bool editMode = false;
    private bool highlightMode = false;
    /// <summary>
    /// Starts outside the clamped range 0..1, so the first computed factor always differs and gets
    /// written.
    /// </summary>
    private float lastRoadLightFactor = -1;

    private Vector3 northVector;
    private Vector3 eastVector;
    private Vector3 zenithVector;
    private Vector3 sunNormal;

    private float cycleDuration;
    private float dayTimeFraction;
    private float nightTimeFraction;
    private float noonFraction;
    private float midnightFraction;
    private float musicSwitchFraction;

    private float sunProgression;
    private float gradientProgression;
    private float lastSunAngle;

    private int roadLightFactorId;
    private int waterEnvColorId;


    public float GetLightFactorForOffset(float offset)
    {
        float myOffset = offset * lightsOnRange * 0.01f - lightsOnOffset;
        // PingPong makes this 0 at NormalizedTime 0.25, 0.25 at 0 and 0.5, and 0.5 at 0.75. The
        // value therefore passes 0.25 at the day and night boundaries, and the steep multiplier
        // turns lights fully on just after it. The offset term shifts that switch point per
        // caller.
        float time = Mathf.PingPong(NormalizedTime - 0.25f, 0.5f) + myOffset;
        return Mathf.Clamp((time - 0.25f) * 10000 * lightsOnSpeed, 0, 1);
    }


    public void MakeNoon()
    {
        currentTime = noonFraction;
    }


    public void MakeMidnight()
    {
        currentTime = midnightFraction;
    }


    public float GetPersistentTime()
    {
        // The phase is the fractional part of server seconds divided by the cycle length. With a
        // 1200 s cycle and 3000 s, 2.5 gives 0.5.
        double seconds = ELVIVEX.Time.CurrentTimeServer / cycleDuration;
        return (float)(seconds - (int)seconds); // fractional part
    }


    protected void InitReferences()
    {
        if (sun == null)
        {
            sun = GameObject.Find("Sun");
        }
    }


    protected void Awake()
    {
        // The newest instance wins, and any earlier one's GameObject is destroyed.
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;

        roadLightFactorId = Shader.PropertyToID("_RoadLightFactor");
        waterEnvColorId = Shader.PropertyToID("_WaterEnvColor");

        InitReferences();
    }


    protected void Start()
    {
        InitReferences();
        UpdateStaticParameters();

        LoadPersistentDaytimeOffset();
        IsDay = currentTime < musicSwitchFraction;
    }


    protected void UpdateStaticParameters()
    {
        // Builds the sun's frame. North is the x axis turned about up by northAngle, east is
        // perpendicular to it, zenith is north tilted about east by zenithAngle, and sunNormal is
        // the axis the sun rotates around.
        northVector = Quaternion.AngleAxis(northAngle, Vector3.up) * new Vector3(1f, 0f, 0f);
        eastVector = Vector3.Cross(northVector, Vector3.up);
        zenithVector = Quaternion.AngleAxis(zenithAngle, eastVector) * northVector;
        sunNormal = Vector3.Cross(zenithVector, eastVector);

        // With the defaults 900 and 300, the cycle is 1200 s, dayTimeFraction 0.75, noon 0.375,
        // midnight 0.875, and the music switch 890/1200, about 0.742.
        cycleDuration = dayDuration + nightDuration;
        dayTimeFraction = dayDuration / cycleDuration;
        nightTimeFraction = 1f - dayTimeFraction;
        noonFraction = dayTimeFraction * 0.5f;
        midnightFraction = dayTimeFraction + nightTimeFraction * 0.5f;
        musicSwitchFraction = (dayDuration - 10f) / cycleDuration; //10 seconds before end of day time
    }


    protected void UpdateDynamicParameters(float timeOfDay)
    {
        // During the day sunProgression rises from 0 to 1. At night it falls back from 1 to 0, so
        // the sun retraces its arc. With the defaults, 0.375 gives sun 0.5 and gradient 0.25, and
        // 0.875 gives sun 0.5 and gradient 0.75.
        if (timeOfDay < dayTimeFraction)
        {
            sunProgression = timeOfDay / dayTimeFraction;
            gradientProgression = sunProgression * 0.5f;
        }
        else
        {
            sunProgression = (1f - timeOfDay) / nightTimeFraction;
            gradientProgression = 1f - sunProgression * 0.5f;
        }

        NormalizedTime = gradientProgression;
    }


    protected void SetTimeOfDay(float timeOfDay)
    {
        UpdateDynamicParameters(timeOfDay);

        // sunProgression 0.5 gives 180 degrees. With sunArc 60, the ends are 210 and 150 degrees.
        float sunAngle = 180f - (sunProgression - 0.5f) * sunArc;

        //only make the shadow rotations when enough angle has passed
        if (Mathf.Abs(lastSunAngle - sunAngle) >= shadowRefreshAngle)
        {
            lastSunAngle = sunAngle;
            currentSunVector = Quaternion.AngleAxis(lastSunAngle, sunNormal) * zenithVector;

            var sunTransform = sun.GetComponent<Transform>();
            sunTransform.forward = currentSunVector;
            // The light is placed 20 units back along its own direction.
            sunTransform.position = currentSunVector * -20f;
        }

        currentSunColor = sunColorGradient.Evaluate(gradientProgression);

        var lightComponent = sun.GetComponent<Light>();
        lightComponent.color = currentSunColor;

        // The light is switched off when its colour is nearly black.
        lightComponent.enabled = currentSunColor.maxColorComponent > 0.01f;
        currentSkyColor = skyColorGradient.Evaluate(gradientProgression);

        Shader.SetGlobalColor("_ReflColor", currentSkyColor);

        currentAmbientColor = ambientColorGradient.Evaluate(gradientProgression);
        RenderSettings.ambientLight = currentAmbientColor;

        if (!editMode)
        {
            // Strength comes from the gradient's red channel, and shadows are hard only above
            // 0.05. Edit mode always turns shadows off.
            lightComponent.shadowStrength = shadowStrenghtGradient.Evaluate(gradientProgression).r;

            if (lightComponent.shadowStrength > 0.05)
            {
                lightComponent.shadows = LightShadows.Hard;
            }
            else
            {
                lightComponent.shadows = LightShadows.None;
            }
        }
        else
        {
            lightComponent.shadows = LightShadows.None;
        }

        // Uses the same curve as GetLightFactorForOffset with no per-object offset, but with a
        // multiplier of 1000 instead of 10000.
        float roadLightFactor = Mathf.Clamp((Mathf.PingPong(NormalizedTime - 0.25f, 0.5f) - lightsOnOffset - 0.25f) * 1000 * lightsOnSpeed, 0f, 1f);

        // lastRoadLightFactor is updated only after a write, so the value is retried on later
        // frames until RoadMaterial exists.
        if (lastRoadLightFactor != roadLightFactor)
        {
            if (RoadController.RoadMaterial)
            {
                RoadController.RoadMaterial.SetFloat(roadLightFactorId, roadLightFactor);
                Shader.SetGlobalFloat(roadLightFactorId, roadLightFactor);
                lastRoadLightFactor = roadLightFactor;
            }
        }

        Shader.SetGlobalColor(waterEnvColorId, waterColorGradient.Evaluate(gradientProgression));
    }


    public void DestroyTheSun()
    {
        Destroy(sun);
    }


    protected void Update()
    {
        bool isTutorial = false;
        if (GameController.Instance.GameLoaded)
        {
            int playerLevel = GameState.Instance.PlayerState.Level;
            // With the default limit of 0, no non-negative level counts as tutorial.
            int tutorialLimitLevel = Parameters.Instance.IntForKey("dayNightStartLevel", 0);
            isTutorial = playerLevel < tutorialLimitLevel;
        }

        if (isTutorial)
        {
            currentTime = noonFraction;
        }
        else
        {
            if (debugStopTimeOfDay == false)
            {
                float timeNext = currentTime + Time.deltaTime / cycleDuration;
                // Dropping the integer part wraps the value, so 0.999 plus 0.002 becomes 0.001.
                currentTime = Mathf.Clamp01(timeNext - (int)timeNext);
            }
        }

        if (highlightMode)
        {
            // Highlight mode moves the blend toward 1 over highlightTransitionTime seconds, and
            // leaving it moves the blend back toward 0.
            highlightTransitionProgress = Mathf.Clamp(highlightTransitionProgress + Time.deltaTime / highlightTransitionTime, 0f, 1f);
        }
        else
        {
            highlightTransitionProgress = Mathf.Clamp(highlightTransitionProgress - Time.deltaTime / highlightTransitionTime, 0f, 1f);
        }

        // Edit mode jumps straight to noon, but currentTime keeps advancing underneath, so the
        // cycle resumes at its running phase.
        SetTimeOfDay(editMode ? noonFraction : Mathf.Lerp(currentTime, noonFraction, highlightTransitionProgress));

        IsDay = currentTime < musicSwitchFraction || isTutorial;
    }


    private void SavePersistentDaytimeOffset()
    {
        // The offset lies in (-1, 1). It records how far the local phase is from the
        // server-derived one.
        float currentOffset = currentTime - GetPersistentTime();
        NanoPrefs.SetFloat(PreferenceParameters.PersistentDaytimeOffset, currentOffset);
    }


    private void LoadPersistentDaytimeOffset()
    {
        // The sum of the server fraction and the offset lies in (-1, 2). It is wrapped into [0, 1)
        // by whole cycles.
        currentTime = Mathf.Repeat(GetPersistentTime() + NanoPrefs.GetFloat(PreferenceParameters.PersistentDaytimeOffset, 0f), 1f);
    }


    private void OnDestroy()
    {
        SavePersistentDaytimeOffset();
    }


    private void OnApplicationQuit()
    {
        SavePersistentDaytimeOffset();
    }


    private void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app is paused, not when it resumes.
        if (pauseStatus)
        {
            SavePersistentDaytimeOffset();
        }
    }
}
