/// <summary>
/// Exposes the music, sound and notification on/off preferences as static properties backed by
/// NanoPrefs. Each getter saves true the first time its key is missing, so every setting defaults
/// to on. Setters store the value and raise the matching change event only when it differs from the
/// current one.
/// </summary>
public static class NanoSettings
{
    public static bool Music
    {
        get
        {           
            // Reading has a side effect: a missing key is saved as true before being read back.
            if (!NanoPrefs.HasKey(PreferenceParameters.Music))
            {
                NanoPrefs.SetBool(PreferenceParameters.Music, true);
            }
            return NanoPrefs.GetBool(PreferenceParameters.Music);
        }
        set
        {
            // Compares through the getter, so assigning the current value writes nothing and
            // raises no event; this also creates the key if it was missing.
            if (Music != value)
            {
                NanoPrefs.SetBool(PreferenceParameters.Music, value);

                if (MusicSettingChanged != null)
                {
                    MusicSettingChanged(value);
                }
            }
        }
    }

    public static bool Sound
    {
        get
        {
            if (!NanoPrefs.HasKey(PreferenceParameters.Sound))
            {
                NanoPrefs.SetBool(PreferenceParameters.Sound, true);
            }
            return NanoPrefs.GetBool(PreferenceParameters.Sound);
        }
        set
        {
            if (Sound != value)
            {
                NanoPrefs.SetBool(PreferenceParameters.Sound, value);

                if (SoundSettingChanged != null)
                {
                    SoundSettingChanged(value);
                }
            }
        }
    }

    public static bool Notifications
    {
        get
        {
            if (!NanoPrefs.HasKey(PreferenceParameters.Notifications))
            {
                NanoPrefs.SetBool(PreferenceParameters.Notifications, true);
            }
            return NanoPrefs.GetBool(PreferenceParameters.Notifications);
        }
        set
        {
            if (Notifications != value)
            {
                NanoPrefs.SetBool(PreferenceParameters.Notifications, value);

                if (NotificationsSettingChanged != null)
                {
                    NotificationsSettingChanged(value);
                }
            }
        }
    }

    /// <summary>
    /// Handlers receive the new value, raised only after it has been stored; the other two events
    /// follow the same rule.
    /// </summary>
    public static event MusicSettingChangedHandler MusicSettingChanged;
    public delegate void MusicSettingChangedHandler(bool current);

    public static event SoundSettingChangedHandler SoundSettingChanged;
    public delegate void SoundSettingChangedHandler(bool current);

    public static event NotificationsSettingChangedHandler NotificationsSettingChanged;
    public delegate void NotificationsSettingChangedHandler(bool current);
}
