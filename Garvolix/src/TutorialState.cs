using System.Collections.Generic;

/// <summary>
/// Saved tutorial progress: the tutorial being played with its last checkpoint, and the names of
/// finished tutorials. Feature tutorials are named "Feature_" + feature + suffix.
/// </summary>
public class TutorialState : IMultiSerializable
{
    private string currentTutorial = string.Empty;
    private int checkpoint;
    private List<string> finishedTutorials = new List<string>();

    public bool IsInTutorial
    {
        get { return !string.IsNullOrEmpty(currentTutorial); }
    }

    /// <summary>
    /// Empty when no tutorial is playing.
    /// </summary>
    public string CurrentTutorial
    {
        get { return currentTutorial; }
    }

    public int Checkpoint
    {
        get { return checkpoint; }
    }

    public void StartTutorial(string tutorial)
    {
        currentTutorial = tutorial;
        checkpoint = 0;
    }

    public void CheckpointReached(IGuideAction tutorial, int checkpointId)
    {
        currentTutorial = tutorial.Name;
        checkpoint = checkpointId;
    }

    public void FinishTutorial(string tutorial)
    {
        if (!finishedTutorials.Contains(tutorial))
            finishedTutorials.Add(tutorial);

        if (currentTutorial == tutorial)
        {
            currentTutorial = string.Empty;
            checkpoint = 0;
        }
    }

    public bool IsFinished(string tutorial)
    {
        return finishedTutorials.Contains(tutorial);
    }

    /// <summary>
    /// Feature.None has no tutorial, so it counts as finished.
    /// </summary>
    public bool IsFeatureTutorialFinished(Feature feature, string suffix = "")
    {
        return feature == Feature.None || IsFinished("Feature_" + feature + suffix);
    }

    /// <summary>
    /// A game where no tutorial was ever started or finished.
    /// </summary>
    public bool IsNewGame()
    {
        return !IsInTutorial && finishedTutorials.Count == 0;
    }

    #region Saving
    public void Encode(IEncoder coder)
    {
        coder.Add("currentTutorial", currentTutorial);
        coder.Add("checkpoint", checkpoint);
        coder.Add("finishedTutorials", finishedTutorials);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("currentTutorial", out currentTutorial, string.Empty);
        coder.Get("checkpoint", out checkpoint, 0);
        List<string> finished;
        if (coder.Get("finishedTutorials", out finished))
        {
            finishedTutorials = finished;
        }
        return true;
    }
    #endregion
}
