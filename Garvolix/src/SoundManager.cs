/*
 * Central audio control: picks day, night or low-level background music by polling once per
 * real-time second, plays sound effects on a shared source and on registered level sources, and
 * shifts the music mixer for menus. Both mute flags start off in Awake and take their saved values
 * only when GameStart reads NanoSettings; later changes arrive through the settings events. Music
 * changes go through PlayBackgroundMusic, which runs one tagged DOTween sequence at a time to fade
 * out, swap the clip and fade in. Code can take over music with AssumeDirectControl, which pauses
 * the automatic choice until RelinquishDirectControl.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Core;
using UnityEngine.Audio;
using System;
using System.Linq;

[Serializable]
public class SoundManager : MonoBehaviour {

    /// <summary>
    /// Resolved through GameController on every access, so it needs GameController.Instance to
    /// exist.
    /// </summary>
    public static SoundManager Instance {
        get { return GameController.Instance.SoundManager; }
    }

    [SerializeField] private string currentTrack;

    [SerializeField] private AudioSource BGM_Player;
    [SerializeField] private AudioSource SFX_Player;

    [SerializeField] private AudioMixerGroup BGMMixerGroup;
    [SerializeField] private AudioMixerGroup SFXMixerGroup;
    [SerializeField] private AudioMixerGroup VoiceMixerGroup;

    private bool _bgmOn = true;
    public bool BGM_ON {
        get {
            return _bgmOn;
        }
        // Setting this also mutes or unmutes the music source and re-requests the current track.
        set {
            _bgmOn = value;
            BGM_Player.mute = !_bgmOn;

            if ( !string.IsNullOrEmpty ( currentTrack ) ) {
                PlayBackgroundMusic ( currentTrack );
            }
        }
    }

    private bool _sfxOn = true;
    public bool SFX_ON {
        get {
            return _sfxOn;
        }
        // Applies to the shared effects source and to every registered level and voice source.
        set {
            _sfxOn = value;
            SFX_Player.mute = !_sfxOn;
            LevelPlayers.ForEach ( source => source.mute = !_sfxOn );
        }
    }

    /// <summary>
    /// Sources added through the Register methods, kept so that SFX_ON can mute them all.
    /// </summary>
    private readonly List<AudioSource> LevelPlayers = new List<AudioSource> ();
    private Playlist currentPlaylist = null;
    /// <summary>
    /// When true, the one-second tick leaves music untouched.
    /// </summary>
    private bool assumedDirectControl = false;

    private const string TWEEN_NEW_SONG = "TWEEN_NEW_SONG";

    private const string DAY_PLAYLIST = "DAY_PLAYLIST";
    private const string NIGHT_PLAYLIST = "NIGHT_PLAYLIST";

    public void Awake () {
        Init ();
    }

    /// <summary>
    /// Subscribes before forcing both flags off, so audio stays silent until GameStart or a
    /// settings event turns it on. Any running tick is stopped first, so a repeated Init leaves
    /// only one tick running.
    /// </summary>
    private void Init () {
        NanoSettings.MusicSettingChanged += OnMusicSettingChanged;
        NanoSettings.SoundSettingChanged += OnSoundSettingChanged;
        BGM_ON = false;
        SFX_ON = false;

        this.StopAllCoroutines();
        this.StartCoroutine(Tick());
    }

    public void GameStart () {
        OnMusicSettingChanged ( NanoSettings.Music );
        OnSoundSettingChanged ( NanoSettings.Sound );
    }

    private string lastPlayedSound;
    private double lastPlayedSoundEndTime;

    /// <summary>
    /// Every frame, passes the playlist the playback position and clip length, using 0 when no clip
    /// is loaded.
    /// </summary>
    private void Update () {
        float duration = ( BGM_Player.clip == null ) ? 0 : BGM_Player.clip.length;
        if ( currentPlaylist != null ) {
            currentPlaylist.Update ( BGM_Player.time, duration );
        }
    }

    /// <summary>
    /// Uses real time, so music choice continues while Time.timeScale is 0.
    /// </summary>
    private IEnumerator Tick() {
        while ( true ) {
            ChooseBackgroundMusic();
            yield return new WaitForSecondsRealtime ( 1f );
        }
    }

    void OnDestroy() {
        // Unsubscribes from the static settings events so they no longer reference a destroyed
        // manager.
        NanoSettings.MusicSettingChanged -= OnMusicSettingChanged;
        NanoSettings.SoundSettingChanged -= OnSoundSettingChanged;
        StopAllCoroutines();
    }

    private void OnMusicSettingChanged (bool current) {
        BGM_ON = current;
    }

    private void OnSoundSettingChanged (bool current) {
        SFX_ON = current;
    }

    /// <summary>
    /// Waits until the game is loaded and a day/night controller exists. With no playlist it
    /// requests level music. With a playlist it keeps the day playlist only while the low-level day
    /// track is current, and keeps the night playlist only at night; otherwise it requests level
    /// music. Requesting the track already playing returns early in PlayBackgroundMusic, so this
    /// runs every second without restarting music.
    /// </summary>
    private void ChooseBackgroundMusic () {
        if ( assumedDirectControl ) {
            //sound manager does not
            //have control over the music
            return;
        }

        if ( GameController.Instance == null ) {
            return;
        }

        if ( !GameController.Instance.GameLoaded ) {
            //game object is still not ready
            return;
        }

        if ( DayNightController.Instance == null ) {
            return;
        }
        
        if ( currentPlaylist == null ) {
            PlayLevelMusic ( DayNightController.Instance.IsDay );
        } else {
            if ( DayNightController.Instance.IsDay && ( currentPlaylist.Name == DAY_PLAYLIST && currentTrack == Sound.DaytimeTheme_LowLevel ) ) {
                return;
            }

            if ( !DayNightController.Instance.IsDay && currentPlaylist.Name == NIGHT_PLAYLIST ) {
                return;
            }
            PlayLevelMusic ( DayNightController.Instance.IsDay );
        }
    }

    /// <summary>
    /// The default-friend visit case always gets the low-level day theme, whatever the time of day.
    /// </summary>
    private void PlayLevelMusic ( bool isDay ) {
        if ( GameController.Instance.VisitManager.IsDefaultFriend ) {
            PlayBackgroundMusic ( Sound.DaytimeTheme_LowLevel );
        } else if ( isDay ) {
            PlayDayMusic();
        } else {
            PlayNightMusic();
        }
    }
    
    /// <summary>
    /// Plays nothing until the game-start warning has been recorded as shown. Only a level strictly
    /// above the threshold gets the full day theme.
    /// </summary>
    private void PlayDayMusic () {
        if ( !NanoPrefs.GetBool ( PreferenceParameters.GameStartWarningMessageShown ) ) {
            return;
        }

        if ( GameController.Instance.GameLoaded && GameState.Instance.PlayerState.Level > Sound.DaytimeThemeLevelThreshold ) {
            PlayBackgroundMusic(Sound.DaytimeTheme, 1f);
        } else {
            PlayBackgroundMusic(Sound.DaytimeTheme_LowLevel, 1f);
        }
    }

    private void PlayNightMusic () {
        PlayBackgroundMusic ( Sound.NighttimeTheme, 1f );
    }

    public void PlaySplashMusic () {
        PlayBackgroundMusic ( "mycity_music_splash_screen_loop", 1f );
    }

    /// <summary>
    /// Returns early when the track is already current. A playlist that does not contain the new
    /// track is dropped. Any previous transition is killed by its id without completing, then the
    /// new sequence fades out, waits, loads the clip by the name in currentTrack and fades back in.
    /// Example: with defaults, the volume drops to 0 instantly and rises to 1 over 1 second.
    /// currentTrack is updated even when the player is inactive, so a later request for the same
    /// track returns early.
    /// </summary>
    public void PlayBackgroundMusic ( string music, float fadeOut = 0, float fadeIn = 1f, float waitingDelay = 0f ) {
        if ( currentTrack == music ) {
            return;
        }
        if ( currentPlaylist != null && !currentPlaylist.Contains ( music ) ) {
            currentPlaylist = null;
        }
        // Fading out is skipped only after StopBackgroundMusic has cleared the track to empty.
        bool shouldFade = currentTrack != string.Empty;
        currentTrack = music;
        if ( BGM_Player != null && BGM_Player.isActiveAndEnabled ) {
            DOTween.Kill(TWEEN_NEW_SONG, false);
            Sequence sequence = DOTween.Sequence().SetId(TWEEN_NEW_SONG);

            if ( shouldFade ) {
                sequence.Append(BGM_Player.DOFade(0f, fadeOut));
            }
            
            if ( waitingDelay > 0 ) {
                sequence.AppendInterval( waitingDelay );
            }

            sequence.AppendCallback(() => {
                BGM_Player.clip = SoundLoader.BackgroundMusic(currentTrack);
                BGM_Player.Play();
            });
            
            sequence.Append(BGM_Player.DOFade(1f, fadeIn));
        }
    }

    /// <summary>
    /// Acts only while music is enabled. The track name is cleared after the fade completes, so it
    /// stays set while music is off.
    /// </summary>
    public void StopBackgroundMusic ( float fadeOut = 0 ) {
        if ( currentTrack == string.Empty ) {
            return;
        }
        if ( BGM_ON && BGM_Player != null && BGM_Player.isActiveAndEnabled ) {
            Sequence sequence = DOTween.Sequence ();
            sequence.Append ( BGM_Player.DOFade ( 0f, fadeOut ) );
            sequence.AppendCallback ( () => {
                BGM_Player.Stop ();
                BGM_Player.clip = null;
                BGM_Player.time = 0f;
                currentTrack = string.Empty;
            } );
        }
    }

    /// <summary>
    /// Does nothing while effects are off or there is no effects source. With unique set, the same
    /// effect is not replayed until its previous play's end time, measured on server time as start
    /// plus clip length, has passed. Example: a 2 second clip started at server time 100 blocks
    /// unique repeats until 102. With isExclusive set, music pauses for the clip length plus the
    /// delay, then resumes and ramps from silence to full over 4 seconds; this happens even when a
    /// unique repeat was suppressed.
    /// </summary>
    public void PlaySoundEffect ( string soundEffect, bool isExclusive = false, float unpauseDelay = 0f, bool unique = false ) {
        if ( SFX_ON && SFX_Player != null ) {
            AudioClip soundEffectAudioClip = SoundLoader.SoundEffect(soundEffect);

            bool isAlreadyPlayed = lastPlayedSound == soundEffect &&
                                   lastPlayedSoundEndTime > ELVIVEX.Time.CurrentTimeServer &&
#pragma warning disable RECS0018 // Comparison of floating point numbers with equality operator
                                   lastPlayedSoundEndTime != 0;
#pragma warning restore RECS0018 // Comparison of floating point numbers with equality operator

            bool shouldPlay = !unique || !isAlreadyPlayed;
            
            if (shouldPlay) {
                SFX_Player.PlayOneShot(soundEffectAudioClip);
                lastPlayedSound = soundEffect;
                lastPlayedSoundEndTime = ELVIVEX.Time.CurrentTimeServer + soundEffectAudioClip.length;
            }

            if ( isExclusive ) {
                BGM_Player.Pause ();
                DOTween.Sequence ()
                    .AppendInterval ( soundEffectAudioClip.length + unpauseDelay )
                    .AppendCallback ( BGM_Player.UnPause )
                    .AppendCallback(() => {
                        FadeBackground( 0, 1f, 4f); // hotfix to fix a bug when while unmuting effect miuisc was looping
                    }).Play ();
            }
        }
    }

    /// <summary>
    /// The SFX_ON check happens when the delay ends, not when the effect is scheduled.
    /// </summary>
    public void PlaySoundEffectWithDelay ( string soundEffect, float delay, bool isExclusive = false, float unpauseDelay = 0f, bool unique = false ) {
        DOTween.Sequence ()
            .SetDelay ( delay )
            .AppendCallback ( () => {
                PlaySoundEffect ( soundEffect, isExclusive, unpauseDelay, unique );
            } );
    }

    public void PlayRandomSoundEffect ( string[] soundEffectList, bool isExclusive = false, float unpauseDelay = 0f, bool unique = false ) {
        PlaySoundEffect ( NanoUtils.Utility.Random ( soundEffectList ), isExclusive, unpauseDelay, unique );
    }

    /// <summary>
    /// The new source takes the current effects mute state at once and is routed to the effects
    /// mixer group.
    /// </summary>
    public void RegisterSFXSource ( AudioSource source ) {
        LevelPlayers.Add ( source );
        source.mute = !SFX_ON;
        source.outputAudioMixerGroup = SFXMixerGroup;
    }

    /// <summary>
    /// Routed to the voice group but still muted by SFX_ON, since it joins the same list.
    /// </summary>
    public void RegisterVoiceSource ( AudioSource source ) {
        LevelPlayers.Add ( source );
        source.mute = !SFX_ON;
        source.outputAudioMixerGroup = VoiceMixerGroup;
    }

    public void UnregisterSource ( AudioSource source ) {
        LevelPlayers.Remove ( source );
    }

    protected static NanoLog logger = NanoLog.CreateLogger ( typeof ( SoundManager ).Name, new Color ( 1, 0.29f, 0.55f ), true );

    public void AssumeDirectControl () {
        this.assumedDirectControl = true;
    }

    /// <summary>
    /// Re-evaluates music at once instead of waiting for the next tick.
    /// </summary>
    public void RelinquishDirectControl () {
        this.assumedDirectControl = false;
        ChooseBackgroundMusic ();
    }

    /// <summary>
    /// Builds and starts a new playlist unless the current one's Equals accepts the given tracks.
    /// </summary>
    public void StartPlaylist ( string[] tracks, int delay = 0, bool randomize = false, bool loop = false ) {
        if ( currentPlaylist == null || !currentPlaylist.Equals ( tracks ) ) {
            currentPlaylist = Playlist.Create ( tracks, delay, randomize, loop );
            currentPlaylist.Play ();
        }
    }

    /// <summary>
    /// Tweens the global listener volume. The fixed id lets a new fade replace one still running.
    /// </summary>
    private void FadeTo ( float endValue, float duration ) {
        DOTween.Kill ( "Fade", false );
        DOTween.To ( () => AudioListener.volume, (float x) => AudioListener.volume = x, endValue, duration ).SetId ( "Fade" ).Play ();
    }

    /// <summary>
    /// Jumps the music source to start, then tweens to end, so any fade already running is
    /// overridden from that point.
    /// </summary>
    private void FadeBackground ( float start, float end, float duration ) {
        BGM_Player.volume = start;
        BGM_Player.DOFade ( end, duration );
    }

    public void FadeOutBackgroundForMenus() {
        FadeBackgroundSounds(0.7f, 0.5f);
    }

    public void FadeInBackgroundForMenus() {
        FadeBackgroundSounds(1, 0.5f);
    }

    /// <summary>
    /// Converts a 0 to 1 level into the mixer's exposed "volume" parameter: 1 gives -8 and 0.7
    /// gives -8 - 0.3 × 20 = -14. A running menu fade is killed first, so toggling menus quickly
    /// does not leave two tweens fighting over the parameter.
    /// </summary>
    private void FadeBackgroundSounds(float toValue, float duration) {
        float fadeValue = -8f - (1- toValue) * 20f;
        DOTween.Kill("BGM_Fade", false);
        DOTween
            .To(() =>
            {
                float value = 0;
                BGMMixerGroup.audioMixer.GetFloat("volume", out value);
                return value;
            }, x => BGMMixerGroup.audioMixer.SetFloat("volume", x), fadeValue, duration)
            .SetId("BGM_Fade");
    }
}
