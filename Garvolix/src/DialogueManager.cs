using UnityEngine;

/// <summary>
/// Dialogues (Director's monologue) for introducing features to players spawned at certain triggering moments.
/// </summary>
public class DialogueManager {
  /// <summary>
  /// Gets the instance. 
  /// </summary>
  /// <value>The instance.</value>
  public static DialogueManager Instance
  {
    get{ return GameController.Instance.DialogueManager; }
  }

  /// <summary>
  /// Views the dialogue indicated by profile id.
  /// </summary>
  /// <param name="profileId">Profile identifier.</param>
  public bool ViewDialogue(int profileId, System.Action completionListener = null)
  {
    bool didView = false;
    DialogueProfile profile = GameProfile.Instance.GetProfile<DialogueProfile>(profileId);

    // The empty-dialogue id and an unknown id both leave nothing started and return false, so
    // callers can branch on the result.
    if (profileId != DialogueProfile.EMPTY_DIALOGUE && profile != null)
    {
      MenuManager.Instance.CharacterLayer.StartDialogue(profile, completionListener);
      didView = true;
    }
   
    return didView;
  }

  /// <summary>
  /// Cancels the current dialogue.
  /// </summary>
  public void CancelCurrentDialogue()
  {
    // Passing true marks the completion as a cancellation rather than a normal finish.
    MenuManager.Instance.CharacterLayer.CompleteDialogue(true);
  }
}
