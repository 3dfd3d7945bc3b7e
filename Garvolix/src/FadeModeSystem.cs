/*
 * Shows a tinted overlay of a separate camera view: FadeRtCamera renders into a screen-sized
 * RenderTexture that FadeRtImage displays, fading from white to FadeColor when enabled. Start
 * builds the texture and leaves the system off, so EnableFadeSystem relies on Start having run.
 * The layer indices and the reference position are stored for other code to read.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FadeModeSystem : MonoBehaviour {

  public static FadeModeSystem Instance { get; set; }

  public Camera FadeRtCamera;
  public RawImage FadeRtImage;
  public GameObject EditCamera;

  [System.NonSerialized]
  public int DefaultModeLayer;
  [System.NonSerialized]
  public int FadeModeLayer;
  protected RenderTexture fadeRenderTexture;
  [System.NonSerialized]
  public bool IsFadeModeActive;
  public Color FadeColor = new Color(255f/255, 255f/255, 255f/255, 0.157f);
  [System.NonSerialized]
  public Vector3 BuldingFadeReferencePos = Vector3.zero;

  void Awake()
  {
    // A newer instance replaces the older one and destroys its GameObject.
    if (Instance != null) Destroy(Instance.gameObject);
    Instance = this;
  }

  // Use this for initialization
  void Start () {
    InitFadeSystem();
	}
	
	private void InitFadeSystem()
  {
    DefaultModeLayer = LayerMask.NameToLayer("Default");
    FadeModeLayer = LayerMask.NameToLayer("Fade Mode");
    // The texture size is the screen size at Start, with a 16-bit depth buffer, and it is not
    // resized later.
    fadeRenderTexture = new RenderTexture(Screen.width, Screen.height, 0x10);
    FadeRtImage.texture = fadeRenderTexture;
    FadeRtCamera.targetTexture = fadeRenderTexture;
    DisableFadeSystem();
  }

  public void EnableFadeSystem(Vector3 referencePos)
  {
    FadeRtCamera.gameObject.SetActive(true);
    FadeRtImage.gameObject.SetActive(true);
    FadeRtImage.color = Color.white;
    // Killing the running tween lets repeated calls restart the 0.3-second fade from white.
    FadeRtImage.DOKill();
    FadeRtImage.DOColor(FadeColor, 0.3f);
    BuldingFadeReferencePos = referencePos;
    IsFadeModeActive = true;
  }

  public void DisableFadeSystem()
  {
    // Disabling hides the overlay at once without a tween and leaves BuldingFadeReferencePos
    // unchanged.
    FadeRtCamera.gameObject.SetActive(false);
    FadeRtImage.gameObject.SetActive(false);
    IsFadeModeActive = false;
  }
}
