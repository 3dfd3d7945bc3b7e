/*
 * Loads the LoadingScene or GameScene scene by name, replacing the currently loaded scenes.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class DebugScene : MonoBehaviour {

  public void Start() {}

  public void LoadLoadingScene() {
    SceneManager.LoadScene("LoadingScene");
  }

  public void LoadGameScene() {
    SceneManager.LoadScene("GameScene");
  }
}
