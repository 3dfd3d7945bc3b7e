/*
 * Loads guide definitions from JSON and builds a name-to-action table holding the code-defined
 * primitive methods and the JSON sequences, then starts guides in response to game events. The
 * JSON comes from the server copy under persistent data when server profiles are on, otherwise
 * from the bundled asset. A running guide is a copy of the stored action. The copy is tracked with
 * a random call ID that is later handed to cleanup. There is one slot for the walkthrough and one
 * for the tutorial. Sequence metadata blocks input or UI when a guide starts and is undone when it
 * ends. Tutorial progress goes to the state manager so a tutorial can resume from its checkpoint.
 * The profile methods hash the cached JSON and replace the server file.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GuideManager : IGuideActionListener, IEventListener, ELVIVEX.IGameData {
    private static NanoLog logger = NanoLog.CreateLogger ("GuideManager", new Color (0.2f, 0.57f, 0.67f), true);

    private GuideMethods guideMethods;
    /// <summary>
    /// Stored templates keyed by name; these are never run directly, only copied by StartGuide.
    /// </summary>
    private readonly Dictionary<string, IGuideAction> guides = new Dictionary<string, IGuideAction>();
    /// <summary>
    /// Maps each running copy to the call ID passed to CleanUp. An action absent here is treated as
    /// already finished.
    /// </summary>
    private readonly Dictionary<IGuideAction, int> activeGuides = new Dictionary<IGuideAction, int>();
    private IGuideAction activeTutorial;
    private IGuideAction activeWalkthrough;
    public TutorialTapHandler TutorialTapHandler;
    /// <summary>
    /// Toggled by sequence metadata while a guide runs; true when no guide restricts off-road
    /// building.
    /// </summary>
    public bool OffRoadConstructionEnabled = true;

    private TutorialState state;
    private StateManager stateManager;
    private List<EventSubscription> subscriptions;

    private readonly bool isDevelopmentBuild;
    /// <summary>
    /// Holds the last JSON string handed to LoadFromString, even if parsing then failed. Hashes
    /// uses it, and null makes Hashes reload first.
    /// </summary>
    private string cache = null;

    private readonly string guidesFilename = "Guides";
    private readonly string assetsGuidesPath = "Config/";
    private readonly string serverGuidesPath = Application.persistentDataPath + "/Guides/";

    public GuideManager() {
        guideMethods = GuideMethods.Instance;
    }
    public static GuideManager Instance {
        get { return GameController.Instance.GuideManager; }
    }

    public void Init(StateManager sm) {
        stateManager = sm;
        state = sm.GameState.TutorialState;

        // The tap handler must exist before HandleMetaData can install it for a touch-blocking
        // sequence.
        TutorialTapHandler = new TutorialTapHandler (); // Must be initialized before any tutorial starts and not earlier. (not in a constructor)
        subscriptions = new List<EventSubscription>();
        subscriptions.Add(EventSubscription.Create(GameEvent.TriggerFeatureTutorial, FeatureTutorialTriggered));
        subscriptions.Add(EventSubscription.Create(GameEvent.LevelUpRewardCollected, LevelUpRewardCollected));
        subscriptions.Add(EventSubscription.Create(GameEvent.IntroAnimationFinished, GameBegan));

        // The listener's event list is exposed through GetSubscriptions.
        EventManager.Instance.Subscribe (this);
    }
    public void Clean() {
        GameController.Instance.StopCoroutine(ContinueGuide());
        EventManager.Instance.Unsubscribe (this);
    }

    public void Load() {
        bool success = false;
        // When server profiles are off, any stale downloaded guides are deleted so a later session
        // cannot pick them up.
        if (GameController.Instance.Config.ServerEnabled && GameController.Instance.Config.ServerProfilesEnabled) {
            string guidesStr = NanoUtils.Utility.LoadFile(serverGuidesPath + guidesFilename);
            if (guidesStr.Length > 0) {
                success = LoadFromString(guidesStr);
            }
        } else {
            RemoveServerGuides();
        }

        // Also covers an empty server file and a server JSON that failed to decode.
        if (!success) { // if server profiles didn't load, use local guides
            string guidesStr = NanoUtils.Utility.LoadAssetTextFile(assetsGuidesPath + guidesFilename);
            if (guidesStr.Length > 0) {
                success = LoadFromString(guidesStr);
            }
        }

        if (!success) {
            logger.W("Loading local guides failed.");
        }
    }
    private bool LoadFromString(string guidesJson) {
        cache = guidesJson;
        JSONObject rootNode = new JSONObject(guidesJson, int.MaxValue, false, false);
        return LoadFromJson(rootNode);
    }
    private bool LoadFromJson(JSONObject rootNode) {
        // Only a non-empty JSON object is accepted. Anything else reports failure so Load falls
        // back to the bundled asset.
        if(rootNode.IsObject && rootNode.Count > 0) {
            IDecoder decoder = new JSONDecoder(rootNode);
            return Decode(decoder);
        } else {
            return false;
        }
    }

    public bool Decode(IDecoder decoder) {
        // Primitives are added before sequences. Dictionary.Add throws if a sequence reuses a
        // primitive's name or another sequence's name.
        guides.Clear();

        var methods = guideMethods.LoadMethods();
        foreach(var method in methods) { // Methods
            guides.Add(method.Key, new GuidePrimitive(method.Key, method.Value));
        }
        Dictionary<GuideSequence, IDecoder> sequences = new Dictionary<GuideSequence, IDecoder>();
        // Each root entry is expected to hold an array of sequence objects, each with a "name". A
        // nameless entry is skipped with a warning.
        for(var i = 0; i < decoder.Count; i++) { // Sequences
            IDecoder tutorials;
            decoder.Get(i, out tutorials);
            if(tutorials != null) {
                for(var j = 0; j < tutorials.Count; j++) {
                    var sequence = new GuideSequence();
                    IDecoder seq;
                    tutorials.Get(j, out seq);
                    string name;
                    seq.Get("name", out name, string.Empty);
                    if(string.IsNullOrEmpty(name)) {
                        logger.W("Invalid sequence name, recheck JSON");
                        continue;
                    }
                    guides.Add(name, sequence);
                    sequences.Add(sequence, seq);
                }
            }
            else {
                logger.W("Sequences not loaded.");
            }
        }
        // All sequence names are already in the table before any sequence's actions are decoded.
        // Decoding still returns true when some sequences were skipped.
        foreach(var pair in sequences) { // decode sequence actions
            pair.Key.Decode(pair.Value);
        }
        return true;
    }
    private void GameBegan(EventData eventData) {
        if(!eventData.Get<bool>("isFirst")) {
            return;
        }

        // A new game starts the level-1 tutorial from checkpoint 0. A resumed game restarts the
        // saved tutorial at its saved checkpoint, unless that tutorial is a feature tutorial.
        if(state.IsNewGame()) {
            if(!isDevelopmentBuild || GameController.Instance.Config.TutorialEnabled) {
                string tutorial = Parameters.Instance.GetTutorialForLevel(1);
                if(tutorial != null) {
                    StartGuide(tutorial, null, 0);
                }
            }
        }
        else if(!string.IsNullOrEmpty(state.CurrentTutorial) && !IsFeatureTutorial(Get(state.CurrentTutorial))) {
            NanoScheduler.Instance.StartCoroutine(ContinueGuide());
        }
    }
    private void LevelUpRewardCollected(EventData data) {
        // This local shadows the tutorial-state field and refers to the player state.
        var state = GameState.Instance.PlayerState;
        if(!isDevelopmentBuild || GameController.Instance.Config.TutorialEnabled) {
            string tutorial = Parameters.Instance.GetTutorialForLevel(state.Level);
            if(tutorial != null && !GameState.Instance.TutorialState.IsFinished(tutorial)) {
                // A running feature tutorial is skipped and recorded as finished, so the level
                // tutorial can take the slot.
                if(activeTutorial != null && IsFeatureTutorial(activeTutorial)) {
                    SkipTutorial();
                }
                StartGuide(tutorial);
            }
        }
    }

    private void FeatureTutorialTriggered(EventData data) {
        // A feature value takes precedence; the plain "name" is used only when the feature is
        // None.
        Feature feature = data.Get<Feature>("feature", Feature.None);
        if(feature != Feature.None) {
            StartFeatureTutorial(feature, data.Get<string>("suffix", string.Empty), data.Get<GuideParameters>("parameters", null));
        }
        else {
            string name = data.Get<string>("name", string.Empty);
            if(!string.IsNullOrEmpty(name)) {
                StartFeatureTutorial(name, data.Get<GuideParameters>("parameters", null));
            }
        }

    }

    public bool StartGuide(string guideName, GuideParameters parameters = null, int checkpoint = 0)
    {
        // Any running walkthrough is ended before a new guide starts, whatever kind the new guide
        // is.
        EndWalkthrough();

        var action = Get(guideName);
        if (action != null)
        {
            action = action.Copy(); // Creates a copy for running, so that the stored actions stay in staring positions.
            GuideParameters guideParameters = parameters ?? GuideParameters.Create();

            if (IsWalkthrough(action))
            {
                activeWalkthrough = action;
                guideParameters.Add("walkthrough", true);
            }
            else
            {
                activeTutorial = action;
                stateManager.TutorialStarted(activeTutorial.Name);
            }
            HandleMetaData(action);

            // Random.value lies in [0,1], so with a hash of 1000 and a value of 0.5 the ID is 500.
            // Two runs can collide only if the product truncates to the same int.
            guideParameters.UniqueGuideCallID = (int)(UnityEngine.Random.value * action.GetHashCode());
            activeGuides.Add(action, guideParameters.UniqueGuideCallID);
            // Activate returning true means the guide completed synchronously, so completion is
            // handled straight away.
            if (action.Activate(this, guideParameters, checkpoint))
            {
                ActionCompleted(action);
            }
            // An instant-finish tutorial just started is recorded as finished here, even if
            // activation already completed it.
            if (!IsWalkthrough(action) && IsInstantFinish(action))
            {
                stateManager.TutorialFinished(action.Name);
            }
            // Returns true whenever the name was found, even if the guide already finished during
            // activation.
            return true;
        }
        else
        {
            logger.I("No guide found under name {0}.", guideName);
            return false;
        }
    }

    public bool StartFeatureTutorial(Feature feature, string suffix = "", GuideParameters parameters = null)
    {
        // For a feature X with suffix "_B" the name is "Feature_X_B". A None feature returns false
        // without looking anything up.
        string name = "Feature_" + feature + suffix;
        return feature != Feature.None && StartFeatureTutorial(name, parameters);
    }

    public bool StartFeatureTutorial(string name, GuideParameters parameters = null)
    {
        // A running walkthrough does not block a feature tutorial, but any active tutorial does,
        // and so does a finished one.
        if (activeTutorial == null && !state.IsFinished(name))
        {
            return StartGuide(name, parameters);
        }
        return false;
    }

    public void RegisterCheckpoint(int checkpointId, string description)
    {
        // Checkpoints are recorded only for the tutorial slot; walkthroughs never save progress.
        if (activeTutorial != null)
        {
            stateManager.TutorialCheckpointReached(activeTutorial, checkpointId, description);
        }
    }

    private IEnumerator ContinueGuide()
    {
        // Waits until the end of the current frame before restarting the saved tutorial at the
        // saved checkpoint.
        yield return new WaitForEndOfFrame();
        StartGuide(state.CurrentTutorial, null, state.Checkpoint);
    }

    public void EndWalkthrough() {
        if(activeWalkthrough != null) {
            // Cleanup runs only if the walkthrough is still tracked; the slot is cleared either
            // way.
            if(activeGuides.ContainsKey(activeWalkthrough)) {
                guideMethods.CleanUp(activeGuides[activeWalkthrough]);
                activeGuides.Remove(activeWalkthrough);
                ClearMetaData(activeWalkthrough);
            }
            activeWalkthrough = null;
        }
    }

    private void HandleMetaData(IGuideAction action) {
        var seq = action as GuideSequence;
        // Only sequences carry metadata, so primitive actions change nothing here.
        if(seq != null) {
            if(seq.Meta.BlockTouch) {
                LevelTouchController.Instance.TapHandler = TutorialTapHandler;
                TutorialTapHandler.Enable();
            }
            if (seq.Meta.BlockBillboards) {
                guideMethods.UIBlock(MenuManager.Instance.BillboardManager.gameObject, GuideMethods.BlockType.Block, false, true);
            }
            if(seq.Meta.BlockHUD) {
                guideMethods.UIBlock(MenuManager.Instance.HudMenu.gameObject, GuideMethods.BlockType.Block, false, true);
            }
            // These two are assigned whatever the flags say, while ClearMetaData resets them only
            // when the flag was set.
            GameController.Instance.CityManager.BlockRefreshing = seq.Meta.BlockResidentialRefresh;
            OffRoadConstructionEnabled = !seq.Meta.BlockOffRoadConstruction;
            if (seq.Meta.AutoPowering)
            {
                LevelController.Instance.AutoPowering = true;
                LevelController.Instance.RefreshPowerGrid(true, true);
            }
        }
    }
    private void ClearMetaData(IGuideAction action) {
        var seq = action as GuideSequence;
        if(seq != null) {
            // The standard handler is restored only if the tutorial handler is still installed, so
            // a handler swapped in meanwhile is kept.
            if(seq.Meta.BlockTouch && LevelTouchController.Instance.TapHandler == TutorialTapHandler) {
                LevelTouchController.Instance.TapHandler = new StandardTapHandler();
                TutorialTapHandler.Disable();
            }
            if (seq.Meta.BlockBillboards) {
                guideMethods.UIBlock(MenuManager.Instance.BillboardManager.gameObject, GuideMethods.BlockType.Release, false, true);
            }
            if (seq.Meta.BlockHUD) {
                guideMethods.UIBlock(MenuManager.Instance.HudMenu.gameObject, GuideMethods.BlockType.Release, false, true);
            }
            if (seq.Meta.BlockResidentialRefresh) {
                GameController.Instance.CityManager.BlockRefreshing = false;
            }
            if (seq.Meta.BlockOffRoadConstruction) {
                OffRoadConstructionEnabled = true;
            }
            if(seq.Meta.AutoPowering)
            {
                LevelController.Instance.AutoPowering = false;
                LevelController.Instance.RefreshPowerGrid(true, true);
            }
            // Runs for every sequence regardless of its flags.
            MenuManager.Instance.CharacterLayer.RemovePartner();
            LevelTouchController.Instance.AssumedDirectControl = false;
        }
    }

    /// <summary>
    /// Returns null for an unknown name.
    /// </summary>
    public IGuideAction Get(string guideName) {
        IGuideAction action;
        guides.TryGetValue(guideName, out action);
        return action;
    }
    private static bool IsWalkthrough(IGuideAction action) {
        GuideSequence seq = action as GuideSequence;
        return seq != null && seq.Meta.IsWalkthrough;
    }
    private static bool IsFeatureTutorial(IGuideAction action) {
        GuideSequence seq = action as GuideSequence;
        return seq != null && seq.Meta.IsFeatureTutorial;
    }
    private static bool IsInstantFinish(IGuideAction action) {
        GuideSequence seq = action as GuideSequence;
        return seq != null && seq.Meta.InstantFinish;
    }

    public void SkipTutorial() {
        if(activeTutorial != null) {
            if(activeGuides.ContainsKey(activeTutorial)) {
                guideMethods.CleanUp(activeGuides[activeTutorial]);
                activeGuides.Remove(activeTutorial);
                // Skipping records the tutorial as finished, so it will not resume on the next
                // start or be offered again.
                stateManager.TutorialFinished(activeTutorial.Name);
                ClearMetaData(activeTutorial);
                DialogueManager.Instance.CancelCurrentDialogue();
            }
            activeTutorial = null;
        }
    }

    public void ActionCompleted(IGuideAction action, bool endedPrematurely = false) {
        // Completion of an untracked action, such as a second report for the same run, is ignored.
        if(activeGuides.ContainsKey(action)) {
            guideMethods.CleanUp(activeGuides[action]);
            activeGuides.Remove(action);
            if(activeWalkthrough == action) {
                activeWalkthrough = null;
            }

            if(activeTutorial == action) {
                // Instant-finish tutorials were already recorded as finished by StartGuide.
                if(!IsInstantFinish(activeTutorial)) {
                    stateManager.TutorialFinished(activeTutorial.Name);
                }
                activeTutorial = null;
            }
            else {
                // The TutorialFinished event fires only for actions that are not the active
                // tutorial, such as walkthroughs.
                EventManager.Instance.CallEvent(GameEvent.TutorialFinished);
            }

            ClearMetaData(action);
        }
    }

    public List<EventSubscription> GetSubscriptions() {
        return subscriptions;
    }

    public Dictionary<string, string> Hashes(string secretKey) { // ProfileManagement
        var d = new Dictionary<string, string>();
        if(cache == null) {
            // Load refills the cache from the server file or the asset, so a hash is produced
            // whenever some source was read.
            Load();
        }
        if(cache != null) {
            string hash = NanoUtils.Utility.GetHash(cache, secretKey);
            d["guides"] = hash;
        }
        return d;
    }

    public void UpdateProfiles(Dictionary<string, string> profiles) { // ProfileManagement
        if(profiles.ContainsKey("guides")) {
            // The new JSON replaces the live guide table first. Only if it decodes is the server
            // directory recreated and the file written, so Load picks it up next time.
            bool success = LoadFromString(profiles["guides"]);
            if(success) {
                RemoveServerGuides();
                CreateServerGuidesDir();
                WriteServerGuides(profiles["guides"]);
            } else {
                logger.W("Loading server guides failed.");
            }
        }
        // Clearing the cache makes the next Hashes call reload and hash what is now stored.
        cache = null;
    }

    private void CreateServerGuidesDir() { // ProfileManagement
        if(!Directory.Exists(serverGuidesPath)) {
            Directory.CreateDirectory(serverGuidesPath);
        }
    }
    private void RemoveServerGuides() { // ProfileManagement
        if(Directory.Exists(serverGuidesPath)) {
            Directory.Delete(serverGuidesPath, true);
        }
    }
    private void WriteServerGuides(string guidesStr) { // ProfileManagement
        File.WriteAllText(serverGuidesPath + guidesFilename, guidesStr);
    }
}
