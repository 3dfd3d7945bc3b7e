/*
 * Drives the loading screen's text, progress bar and retry button from the game bridge's
 * connection events and the asset bundle events. Init must run once GameController's loading
 * screen exists; it subscribes, saves the current text and starts the splash music. Progress goes
 * to 0.1 on connection, 0.3 after first communication, 0.3 to 1.0 across the bundles, and 1 when
 * all have loaded. OnDestroy unsubscribes every handler so the static asset bundle events do not
 * keep calling into a destroyed object.
 */
using UnityEngine;

public class LoadingController : MonoBehaviour
{

	/// <summary>
	/// Holds the text shown before a problem message so ConnectionEstablished can put it back.
	/// </summary>
	private string backupLoadingText;
	private LoadingScreenView _loadingScreen;

	public void Init()
	{
		_loadingScreen = GameController.Instance.LoadingScreen;
		Subscribe();
		backupLoadingText = _loadingScreen.GetText();
		
		SoundManager.Instance.BGM_ON = NanoSettings.Music;
		SoundManager.Instance.PlaySplashMusic();
		SoundManager.Instance.AssumeDirectControl();
	}

	private void Subscribe()
	{
		ELVIVEX.GameBridge.Instance.OtherDeviceActive += OtherDeviceActive;
		ELVIVEX.GameBridge.Instance.MustUpdate += MustUpdate;
		ELVIVEX.GameBridge.Instance.ConnectionProblem += ConnectionProblems;
		ELVIVEX.GameBridge.Instance.ConnectionSuccess += ConnectionEstablished;
		ELVIVEX.GameBridge.Instance.FirstCommunicationDone += FirstCommunicationDone;
        ELVIVEX.GameBridge.Instance.ConnectionFailed += ConnectionFailed;

        AssetBundleController.OnSingleAssetBundleLoaded += DownloadProgressChanged;
		AssetBundleController.OnAssetBundleDownloadingStarted += DownloadingStarted;
		AssetBundleController.OnAllAssetBundlesLoaded += DownloadingFinished;
		AssetBundleController.OnAssetBundleError += DownloadingError;
	}

	private void OtherDeviceActive()
	{
		_loadingScreen.SetText("You must close the game on your other device!");
		_loadingScreen.HideProgressBar();
		_loadingScreen.ShowRetryButton();
	}

	private void MustUpdate()
	{
		_loadingScreen.SetText("You must update your game!");
	}

	private void DownloadingStarted()
	{
	}

	private void DownloadingError(string errorText)
	{
		_loadingScreen.SetText("Something went really wrong. See below:\n" + errorText);
		_loadingScreen.HideProgressBar();
		_loadingScreen.ShowRetryButton();
	}

	private void DownloadProgressChanged(int count, int total)
    {
        if (_loadingScreen != null)
		{
			_loadingScreen.SetText("Loading...");
			// Bundles fill the bar from 0.3 to 1.0: 3 of 6 loaded gives 0.3 + 0.7 × 0.5 = 0.65.
			_loadingScreen.SetProgress(0.3f + 0.7f * ((float)count / (float)total), true);
		}
	}

	private void DownloadingFinished()
	{
		_loadingScreen.SetProgress(1f, false);
		_loadingScreen.SetText("Opening game, just a sec!");
	}

	private void ConnectionEstablished()
	{
		_loadingScreen.SetProgress(0.1f, true);
		_loadingScreen.SetText(backupLoadingText);
	}

	private void FirstCommunicationDone()
	{
		_loadingScreen.SetProgress(0.3f, true);
	}

	private void ConnectionProblems()
	{
		// The current text is saved before being overwritten so a later successful connection
		// restores it.
		backupLoadingText = _loadingScreen.GetText();
		_loadingScreen.SetText("Experiencing problems, please wait...");
		_loadingScreen.HideProgressBar();
		_loadingScreen.ShowRetryButton();
	}

    private void ConnectionFailed()
    {
        backupLoadingText = _loadingScreen.GetText();
        _loadingScreen.SetText("Please check your internet connection...");
        _loadingScreen.HideProgressBar();
        _loadingScreen.ShowRetryButton();
    }

	private void OnDestroy()
	{
		AssetBundleController.OnAllAssetBundlesLoaded -= DownloadingFinished;
		AssetBundleController.OnAssetBundleDownloadingStarted -= DownloadingStarted;
		AssetBundleController.OnSingleAssetBundleLoaded -= DownloadProgressChanged;
		AssetBundleController.OnAssetBundleError -= DownloadingError;

		ELVIVEX.GameBridge.Instance.OtherDeviceActive -= OtherDeviceActive;
		ELVIVEX.GameBridge.Instance.MustUpdate -= MustUpdate;
		ELVIVEX.GameBridge.Instance.ConnectionProblem -= ConnectionProblems;
		ELVIVEX.GameBridge.Instance.ConnectionSuccess -= ConnectionEstablished;
		ELVIVEX.GameBridge.Instance.FirstCommunicationDone -= FirstCommunicationDone;
        ELVIVEX.GameBridge.Instance.ConnectionFailed -= ConnectionFailed;
    }
}
