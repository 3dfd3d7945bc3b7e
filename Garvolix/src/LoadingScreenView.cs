/*
 * Drives the loading-screen prefab: Update eases the bar's fillAmount toward a target value, and
 * the other public methods switch which child objects (bar holder, buttons, black shade, content
 * screen) are visible. The shade's DOTween fade and any pending hide coroutine are killed before
 * each new visibility change, so an older hide or fade cannot undo a newer one. The shade alpha
 * read in Awake is written back whenever a fade is cancelled, so the next fade starts from the
 * prefab's value. The two button handlers pass clicks to GameController.
 */
#region Directives

using DG.Tweening;
using Garvolix;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class LoadingScreenView : MonoBehaviour {
  #region Variables

  public Image loadingBar;
  public Text loadingText;
  public GameObject loadingHolder;

  public GameObject retryButton;
  public GameObject startButton;
  public GameObject blackShade;
  public GameObject screen;

  /// <summary>
  /// Fraction of the bar added or removed per frame, so bar speed depends on frame rate: at 0.02,
  /// going from empty to full takes 50 frames.
  /// </summary>
  public float progressStep = 0.02f;
  /// <summary>
  /// Target that Update moves fillAmount toward; SetProgress with animate set changes only this
  /// value.
  /// </summary>
  private float toProgress;
  /// <summary>
  /// Alpha of the shade Image as set in the prefab, captured in Awake because DOFade lowers it to
  /// 0.
  /// </summary>
  private float shadeAlpha;

  public Text versionLabel;
  public Text usernameLabel;
  public Text buildNumberLabel;

  #endregion

  /// <summary>
  /// Loads the prefab at "Prefabs/LoadingScreen" through Assets.Load and instantiates it under the
  /// given parent.
  /// </summary>
  public static LoadingScreenView Create(Transform parentTransform) {
    return Instantiate(Assets.Load<LoadingScreenView>("Prefabs/LoadingScreen"), parentTransform);
  }

  protected void Awake() {
    shadeAlpha = blackShade.GetComponent<Image>().color.a;
  }

  /// <summary>
  /// Coroutines and the shade tween are stopped on disable so a pending hide or fade cannot fire
  /// after the screen is reused, and the shade gets its alpha back for the next fade.
  /// </summary>
  protected void OnDisable() {
    StopAllCoroutines();
    blackShade.GetComponent<Image>().DOKill(false);
    RestoreShadeAlpha();
  }

  private void RestoreShadeAlpha() {
    var image = blackShade.GetComponent<Image>();
    var color = image.color;
    color.a = shadeAlpha;
    image.color = color;
  }

  /// <summary>
  /// Earlier coroutines and the fade are stopped first, so only this hide is pending. The active
  /// check is needed because a coroutine cannot be started on an inactive object.
  /// </summary>
  public void HideScreenNextFrame() {
    StopAllCoroutines();
    blackShade.GetComponent<Image>().DOKill(false);

    if (gameObject.activeInHierarchy) {
      StartCoroutine(HideScreenCoroutine());
    } else {
      Debug.LogWarning("Trying to hide the LoadingScreen when it's already hidden!");
    }
  }

  public void HideScreen() {
    gameObject.SetActive(false);
  }

  public void ShowScreen() {
    StopAllCoroutines();
    blackShade.GetComponent<Image>().DOKill(false);

    gameObject.SetActive(true);
    blackShade.SetActive(false);
    screen.SetActive(true);
  }

  public void SetText(string text) {
    loadingText.text = text;
  }
  public string GetText() {
    return loadingText.text;
  }
  /// <summary>
  /// With animate false, fillAmount and target match, so Update sees a delta of 0 and does nothing;
  /// with animate true, the bar steps toward the value over later frames.
  /// </summary>
  public void SetProgress(float progress, bool animate = false) {
    toProgress = progress;
    if (!animate) {
      loadingBar.fillAmount = progress;
    }
  }

  public void ShowProgressBar() {
    loadingHolder.SetActive(true);
  }

  public void HideProgressBar() {
    loadingHolder.SetActive(false);
  }
  public void ShowRetryButton() {
    retryButton.SetActive(true);
  }
  public void HideRetryButton() {
    retryButton.SetActive(false);
  }
  public void ShowStartButton() {
    startButton.SetActive(true);
  }
  public void HideStartButton() {
    startButton.SetActive(false);
  }
  /// <summary>
  /// A running fade is killed and its alpha restored so the shade shows at full prefab opacity,
  /// even if a fade was halfway through.
  /// </summary>
  public void ShowBlackShade() {
    blackShade.GetComponent<Image>().DOKill(false);
    RestoreShadeAlpha();
    screen.SetActive(false);
    blackShade.SetActive(true);
  }
  public void HideBlackShade() {
    blackShade.SetActive(false);
    screen.SetActive(true);
  }
  /// <summary>
  /// Hides the content, fades the shade to alpha 0 over one second, then deactivates the whole
  /// object; OnDisable then puts the shade's alpha back.
  /// </summary>
  public void FadeOutAndHide() {
    screen.SetActive(false);
    StopAllCoroutines();
    blackShade.GetComponent<Image>().DOKill(false);
    blackShade.GetComponent<Image>().DOFade(0, 1).OnComplete(() => HideScreen());
  }

  public void SetupForGameLoading() {
    screen.SetActive(true);
    loadingText.text = "Loading City...";
    loadingHolder.SetActive(true);
    retryButton.SetActive(false);
    startButton.SetActive(false);
    blackShade.SetActive(false);
    // Fill and target are both 1, so Update leaves the bar alone.
    loadingBar.fillAmount = 1;
    toProgress = 1;
  }

  public void SetupForGameStart() {
    screen.SetActive(true);
    loadingText.text = "Tap to skip video..";
    loadingHolder.SetActive(false);
    retryButton.SetActive(false);
    startButton.SetActive(false);
    blackShade.SetActive(false);
    loadingBar.fillAmount = 1;
    toProgress = 1;
    StopAllCoroutines();
    blackShade.GetComponent<Image>().DOKill(false);
  }

  public void InitialSetup() {
    screen.SetActive(true);
    loadingText.text = "Trying to have a chat with our server, please hold on a sec...";
    loadingHolder.SetActive(true);
    retryButton.SetActive(false);
    startButton.SetActive(false);
    blackShade.SetActive(false);
    // The bar starts empty and creeps toward 0.05. At a step of 0.02 it goes 0 → 0.02 → 0.04 and
    // then stops, because the remaining 0.01 is less than one step.
    loadingBar.fillAmount = 0;
    toProgress = 0.05f;

    versionLabel.text = string.Empty;
    usernameLabel.text = string.Empty;
    buildNumberLabel.text = string.Empty;
    var buildNumber = string.Empty;
    buildNumber = BuildInfo.BuildNumber.ToString();
  }

  /// <summary>
  /// Yielding null waits exactly one frame before deactivating.
  /// </summary>
  protected IEnumerator HideScreenCoroutine() {
    yield return null; // Skip a frame
    HideScreen();
  }

  #region Button Handlers

  public void TryAgainButtonClicked() {
    GameController.Instance.ReloadGame();
  }

  public void StartGameButtonClicked() {
    GameController.Instance.StartGameClicked();
  }

  #endregion

  /// <summary>
  /// Moves at most one step per frame and stops once within a step of the target, so the bar never
  /// oscillates. It can come to rest short of the target: for a target of 0.5, a fill of 0.49 stays
  /// at 0.49.
  /// </summary>
  void Update() {
    float delta = toProgress - loadingBar.fillAmount;
    if (delta >= progressStep) {
      loadingBar.fillAmount += progressStep;
    } else if (delta <= (-progressStep)) {
      loadingBar.fillAmount -= progressStep;
    }
  }
}
