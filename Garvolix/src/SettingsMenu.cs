/*
 * Binds the music, sound and notification toggles to stored settings and shows the username. It
 * opens the support FAQ and reflects the Google Play Games sign-in state on a button. Initialize
 * reads the settings and creates three social-authentication subscriptions. OnOpen registers those
 * subscriptions and OnClose removes them, so the button reacts to sign-in events only while the
 * menu is open. Each event handler, and the return from the achievements screen, redraws the
 * button from whatever social platform is active.
 */
#define LOG_INFO

using DG.Tweening;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Helpshift;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using NanoUtils;


public class SettingsMenu : BaseMenu
{
  [SerializeField]
  private Toggle musicToggle = null;

  [SerializeField]
  private Toggle soundToggle = null;

	[SerializeField]
	private Toggle notificationsToggle = null;

  [SerializeField]
  private RectTransform musicSlider = null;

  [SerializeField]
  private RectTransform soundSlider = null;

	[SerializeField]
	private RectTransform notificationsSlider = null;

  /// <summary>
  /// Slider knobs move to +toggleOffset when a toggle is on and to -toggleOffset when it is off.
  /// </summary>
  [SerializeField]
  private float toggleOffset = 0f;

  [SerializeField]
  private Text usernameLabel = null;

  [SerializeField]
  private GameObject supportButton = null;


  [Header( "Google Play" )]
  [SerializeField]
  private GameObject googlePlayButton;
  [SerializeField]
  private Text googlePlayButtonLabel;
	[SerializeField]
	private Image googlePlayButtonBackground;
	[SerializeField]
	private Image googlePlayButtonIcon;
	[SerializeField]
	private Sprite googlePlayButtonSpriteConnected;
	[SerializeField]
	private Sprite googlePlayButtonSpriteConnecting;
	[SerializeField]
	private Sprite googlePlayButtonSpriteDisconnected;

  private const string googlePlayConnected = "Google Play - Connected";
  private const string googlePlayConnecting = "Google Play - Connecting";
  private const string googlePlayDisconnected = "Log in to Google Play";


	/// <summary>
	/// These are created once in Initialize, registered on each OnOpen and removed on each OnClose.
	/// </summary>
	private EventSubscription subSocialAuthStart;
	private EventSubscription subSocialAuthSuccess;
	private EventSubscription subSocialAuthFail;


	public static SettingsMenu Create()
  {
    SettingsMenu popup = Load<SettingsMenu>();

    return popup;
  }

  protected override void Initialize()
  {
    this.musicToggle.isOn = NanoSettings.Music;
    this.soundToggle.isOn = NanoSettings.Sound;
    this.notificationsToggle.isOn = NanoSettings.Notifications;

    // A null username is shown as an empty label.
    this.usernameLabel.text = ELVIVEX.GameBridge.Instance.Username ?? string.Empty;

    this.RefreshGooglePlayButton();
    this.googlePlayButton.SetActive( true );

    this.subSocialAuthStart = EventSubscription.Create( GameEvent.SocialAuthenticationStarted, SocialAuthenticationStarted );
		this.subSocialAuthSuccess = EventSubscription.Create( GameEvent.SocialAuthenticationSuccess, SocialAuthenticationSuccess );
		this.subSocialAuthFail = EventSubscription.Create( GameEvent.SocialAuthenticationFailed, SocialAuthenticationFailed );
  }


	private void SocialAuthenticationFailed( EventData eventData )
	{
		logger.I( "SocialAuthenticationFailed" );
		this.RefreshGooglePlayButton();
	}

	private void SocialAuthenticationSuccess( EventData eventData )
	{
		logger.I( "SocialAuthenticationSuccess(user: {0})", eventData.Get<string>( "userId" ) );
		this.RefreshGooglePlayButton();
	}

  private void SocialAuthenticationStarted( EventData eventData )
  {
    logger.I( "SocialAuthenticationStarted" );
    // Forces the connecting look, whatever the current authentication state.
    this.RefreshGooglePlayButton( true );
  }


	/// <summary>
	/// Picks one of three looks: connecting (disconnected sprite, greyscale), connected, or
	/// disconnected. Connecting is checked first, so it overrides an authenticated state.
	/// </summary>
	private void RefreshGooglePlayButton( Boolean startedConnecting = false )
	{
		logger.I( "Social.Active is {0}", Social.Active.GetType() );
		// Any active social platform that is not Play Games is treated as no Play Games platform.
		PlayGamesPlatform gpgSocial = Social.Active as PlayGamesPlatform;
		logger.I( "GPG Social exists -> {0}", gpgSocial != null );

		if (gpgSocial != null)
		{
			if (startedConnecting)
			{
				logger.I( "GPG Started connecting..." );
				this.googlePlayButtonLabel.text = SettingsMenu.googlePlayConnecting;
				this.googlePlayButtonBackground.sprite = this.googlePlayButtonSpriteDisconnected;
				this.googlePlayButtonBackground.material = Utility.GreyscaleUIMaterial;
			}
			else if (gpgSocial.IsAuthenticated())
			{
				logger.I( "GPG Already authenticated" );
				this.googlePlayButtonLabel.text = SettingsMenu.googlePlayConnected;
				this.googlePlayButtonBackground.sprite = this.googlePlayButtonSpriteConnected;
				this.googlePlayButtonBackground.material = null;
			}
			else
			{
				logger.I( "GPG Disconnected" );
				this.googlePlayButtonLabel.text = SettingsMenu.googlePlayDisconnected;
				this.googlePlayButtonBackground.sprite = this.googlePlayButtonSpriteDisconnected;
				this.googlePlayButtonBackground.material = null;
			}
		}
		else
		{
			this.googlePlayButtonLabel.text = SettingsMenu.googlePlayDisconnected;
			this.googlePlayButtonBackground.sprite = this.googlePlayButtonSpriteDisconnected;
			this.googlePlayButtonBackground.material = null;
		}
	}


  protected override void OnOpen()
  {
    base.OnOpen();

		// Redrawn on every open, because sign-in events are not received while the menu is closed.
		RefreshGooglePlayButton();

		EventManager.Instance.Subscribe( this.subSocialAuthStart );
		EventManager.Instance.Subscribe( this.subSocialAuthSuccess );
		EventManager.Instance.Subscribe( this.subSocialAuthFail );
  }


  protected override void OnClose()
  {
	  logger.I( "SUBS: AuthStart:{0} AuthSuccess:{1} AuthFail:{2}", this.subSocialAuthStart != null, this.subSocialAuthSuccess != null, this.subSocialAuthFail != null );
		// A subscription is removed only if it was created.
		if (this.subSocialAuthStart != null)
			EventManager.Instance.Unsubscribe( this.subSocialAuthStart );
		if (this.subSocialAuthSuccess != null)
			EventManager.Instance.Unsubscribe( this.subSocialAuthSuccess );
		if (this.subSocialAuthFail != null)
			EventManager.Instance.Unsubscribe( this.subSocialAuthFail );

		// The base close runs after every subscription is removed.
		base.OnClose();
  }


  /// <summary>
  /// Receives the toggle's new value; it stores the setting and animates the matching knob.
  /// </summary>
  public void OnMusicToggled( bool currentValue )
  {
    NanoSettings.Music = currentValue;

    this.MoveSlider( this.musicSlider, currentValue );
  }

  public void OnSoundToggled( bool currentValue )
  {
    NanoSettings.Sound = currentValue;

    this.MoveSlider( this.soundSlider, currentValue );
  }

	public void OnNotificationsToggled( bool currentValue )
	{
		NanoSettings.Notifications = currentValue;

		this.MoveSlider( this.notificationsSlider, currentValue );
	}


  public void OnSupportClicked()
  {
    HelpshiftSdk helpshift = HelpshiftSdk.getInstance();
    // The username becomes the support user identifier; the metadata and FAQ config are sent as
    // empty dictionaries.
    helpshift.setUserIdentifier( ELVIVEX.GameBridge.Instance.Username );
    Dictionary<string,object> userData = new Dictionary<string,object>();
    helpshift.updateMetaData( userData );
    Dictionary<string,object> config = new Dictionary<string,object>();
    helpshift.showFAQs( config );
  }

  /// <summary>
  /// Calls to this method written in code are removed unless UNITY_ANDROID is defined; the method
  /// itself still exists.
  /// </summary>
  [System.Diagnostics.Conditional( "UNITY_ANDROID" )]
  public void OnGooglePlayClicked()
  {
		PlayGamesPlatform gpgSocial = Social.Active as PlayGamesPlatform;
		logger.I( "GPG Social exists -> {0}", gpgSocial != null );

		// A signed-in player sees achievements; otherwise social platform setup runs again with
		// true, which may raise the authentication events handled above.
		if (gpgSocial != null && gpgSocial.IsAuthenticated())
    {
      gpgSocial.ShowAchievementsUI( ReturnedFromAchievementUI );
    }
    else
    {
			logger.I( "Attempting to reauthenticate GPG" );
			GameController.Instance.InitSocialPlatform( true );
    }
  }

	private void ReturnedFromAchievementUI( UIStatus status )
	{
    logger.I( "Returned from AchievementsUI with status: {0}", status );
    // A NotAuthorized return tells the game controller the platform is no longer authenticated,
    // before the button is redrawn.
    if (status == UIStatus.NotAuthorized)
    {
      GameController.Instance.SocialPlatformAuthenticated( false );
    }
		this.RefreshGooglePlayButton();
	}


  protected void MoveSlider( RectTransform slider, bool currentValue )
  {
    // Stops any running tween on the knob first, so quick toggles do not fight. With an offset of
    // 20, the knob slides to x=20 when on and to x=-20 when off, over 0.3s.
    slider.DOKill();
    slider.DOLocalMoveX( this.toggleOffset * ( currentValue ? 1 : -1 ), 0.3f );
  }
}
