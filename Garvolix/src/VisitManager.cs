using System;
using System.Collections.Generic;
using System.IO;
using ELVIVEX;
using NanoUtils;
using UnityEngine;

/// <summary>
/// Loads another player's save, or the built-in default city when none is found, and swaps the live
/// game data to it for the visit.
/// </summary>
public class VisitManager
{
    public VisitManager()
    {
    }

    public delegate void VisitRequestAnsweredHandler(bool visiting);

    public delegate void VisitSaveGameReceivedHandler(GameState save, string username);

    /// <summary>
    /// Set while a request is in flight so repeated taps cannot start a second request; cleared
    /// when the visit starts or the request fails.
    /// </summary>
    private bool isRequestingVisit;

    private GameState visitGameState;

    public event VisitSaveGameReceivedHandler VisitSaveGameReceived;

    public event VisitRequestAnsweredHandler VisitRequestAnswered;

    /// <summary>
    /// Gets a value indicating whether this <see cref="VisitManager"/> is currently visiting.
    /// </summary>
    /// <value><c>true</c> if is visiting; otherwise, <c>false</c>.</value>
    public bool IsVisiting { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="VisitManager"/> is currently visiting the default virtual friend.
    /// </summary>
    /// <value><c>true</c> if is default friend; otherwise, <c>false</c>.</value>
    public bool IsDefaultFriend => IsVisiting && visitGameState != null && visitGameState.UserState.IsDefaultFriend;

    /// <summary>
    /// Gets or sets the visiting game state.
    /// </summary>
    /// <value>The visit game state.</value>
    public GameState VisitGameState
    {
        get
        {
            return visitGameState;
        }

        // Assigning a state builds the separate managers for the visited city; assigning null
        // tears them down.
        private set
        {
            visitGameState = value;

            if (value != null)
            {
                Init();
            }
            else
            {
                Reset();
            }
        }
    }

    /// <summary>
    /// Gets the username of the visited friend after a succesful request.
    /// </summary>
    public string VisitUsername { get; protected set; }

    /// <summary>
    /// Gets the transaction manager for the visiting process.
    /// </summary>
    public TransactionManager VisitTransactionManager { get; private set; }

    /// <summary>
    /// Gets the contract manager for the visiting process.
    /// </summary>
    public ContractManager VisitContractManager { get; private set; }

    /// <summary>
    /// Gets the state manager for the visiting process.
    /// </summary>
    public StateManager VisitStateManager { get; private set; }

    /// <summary>
    /// Gets the marketplace manager for the visiting process.
    /// </summary>
    public IMarketManager VisitMarketManager { get; private set; }

    /// <summary>
    /// Starts a visit to another player.
    /// </summary>
    /// <param name="userId">User identifier.</param>
    public void RequestVisit(string userId)
    {
        if (!this.isRequestingVisit)
        {
            // Fire up loading splash screen
            MenuManager.Instance.ShowMenu(VisitLoadingMenu.Create(this.Visit), MenuManager.MenuDisplayMode.Instant);

            // The flag is set after the call; should the callback run synchronously, a failure
            // would clear it and then this line would set it again.
            GameController.Instance.ELVIVEXGameBridge.GetVisitSaveGame(
                userId,
                (WorkerResponse obj) =>
                {
                    this.StartVisit(obj, userId);
                });

            this.isRequestingVisit = true;
        }
    }

    private void StartVisit(WorkerResponse response, string username)
    {

        // A success with missing or unreadable save data falls to the failure path below instead
        // of using the default city.
        if (response.Status == StatusType.Success)
        {
            object data;
            if (response.Data.TryGetValue("savegame", out data))
            {
                GameState state;
                if (VisitManager.LoadSaveGame(data.ToString(), out state))
                {
                    this.SendVisitSaveGameReceived(state, username);
                    if (GameController.Instance.Config.AssetBundleDownloading)
                    {
                        AssetBundleController.Instance.BeginDownloading(state.PlayerState.Level);
                    }

                    this.SendVisitRequestAnswered(true);
                    return;
                }
            }
        }
        else if (response.Status == StatusType.Failed)
        {
            // The visit request did not find any users.
            // We send the default savegame, so the user visits and jack,
            // the virtual friend.
            string defaultSave = SaveGameController.GetDefaultSaveGameString();
            GameState state;
            if (VisitManager.LoadSaveGame(defaultSave, out state))
            {
                this.SendVisitSaveGameReceived(state, username);
                if (GameController.Instance.Config.AssetBundleDownloading)
                {
                    AssetBundleController.Instance.BeginDownloading(state.PlayerState.Level);
                }

                this.SendVisitRequestAnswered(true);
                return;
            }
        }

        // Close Loading Screen
        this.isRequestingVisit = false;
        this.SendVisitRequestAnswered(false);
    }

    /// <summary>
    /// On failure the out value stays null and the whole save text is written to the log.
    /// </summary>
    private static bool LoadSaveGame(string save, out GameState gameState)
    {
        Debug.LogFormat("[VisitManager] <b>Loading save game</b>");

        gameState = null;
        IDecoder decoder = new JSONDecoder(save);
        if (decoder.Get("gameState", ref gameState))
        {
            return true;
        }

        Debug.LogFormat("[VisitManager] <b>GameState loading failed<b/>\n{0}", save);
        return false;
    }

    /// <summary>
    /// Internal  visit start.
    /// </summary>
    /// <param name="state">State to visit.</param>
    /// <param name="username">Username of visiting friend.</param>
    private void Visit(GameState state, string username)
    {
        GameController.Instance.ResetPlayerData();
        Resources.UnloadUnusedAssets();

        IsVisiting        = true;
        this.isRequestingVisit = false;
        VisitGameState    = state;
        VisitUsername     = username;
        GameController.Instance.LoadPlayerData(state);
        CamCinematicController.Instance.PlayVisitAnimation();
    }

    /// <summary>
    /// Ends the current visit.
    /// </summary>
    public void EndVisit()
    {
        // The own city is reloaded only after the visit managers are torn down.
        GameController.Instance.ResetPlayerData();
        Resources.UnloadUnusedAssets();

        VisitGameState = null;
        VisitUsername  = string.Empty;
        IsVisiting     = false;

        GameController.Instance.LoadPlayerData(GameState.Instance);

        // Recover notifications on friend's profiles status
        EventData data = EventData.Create(GameEvent.PlayerVisited, StateManager.Instance);
        EventManager.Instance.CallEvent(data);

        MenuManager.Instance.ShowMenu(SocialMenu.CreateForLastCategorySeen(), MenuManager.MenuDisplayMode.Single);
        CamCinematicController.Instance.VisitAnimationEnded();
    }

    /// <summary>
    /// Inits the visiting managers.
    /// </summary>
    private void Init()
    {
        this.VisitStateManager = new StateManager(this.visitGameState);
        this.VisitStateManager.Init();

        this.VisitTransactionManager = this.VisitStateManager.TransactionManager;

        this.VisitContractManager = new ContractManager(this.VisitStateManager, this.visitGameState);
        this.VisitContractManager.Init();

        // The default friend's contracts are prepared only if it was not sped up in the last hour.
        if (this.visitGameState.UserState.IsDefaultFriend && !GameState.Instance.PlayerVisitState.DefaultFriendSpedUpInTheLastHour)
        {
            this.InitializeContractsForDefaultFriend();
        }

        this.VisitMarketManager = new OnlineMarketManager(StateManager.Instance, this.VisitGameState);
    }

    /// <summary>
    /// Resets the visiting managers.
    /// </summary>
    private void Reset()
    {
        this.VisitTransactionManager = null;

        this.VisitStateManager = null;

        // Reset is called on the contract manager before its reference is dropped; assumes Init
        // ran first so it is not null.
        this.VisitContractManager.Reset();
        this.VisitContractManager = null;

        this.VisitMarketManager = null;
    }

    /// <summary>
    /// Initializes the contracts for default friend, jack: each idle business starts the starting
    /// contracts it offers, else one of the random contracts it offers, so there is work to speed up.
    /// </summary>
    private void InitializeContractsForDefaultFriend()
    {
        List<int> starting = Parameters.Instance.GetDefaultFriendStartingContracts();
        List<int> random = Parameters.Instance.GetDefaultFriendRandomContracts();
        long now = NanoTime.CurrentTime;

        foreach (BusinessBuildingState business in this.visitGameState.LevelState.GetAllLevelObjectsWithType<BusinessBuildingState>())
        {
            ContractList contracts = this.visitGameState.CityState.GetContracts(business);
            List<int> offered = business.Profile.GetAllContracts();
            List<int> chosen = starting.FindAll(offered.Contains);
            int randomContract = random.FindAll(offered.Contains).Random();
            if (chosen.Count == 0 && randomContract != 0)
            {
                chosen.Add(randomContract);
            }
            if (!contracts.IsBusy)
            {
                chosen.ForEach(contract => contracts.AddContract(contract, now));
            }
        }

        // The visit's contract manager counts the new contracts down.
        this.VisitContractManager.Init();
    }

    private void SendVisitRequestAnswered(bool visiting)
    {
        if (this.VisitRequestAnswered != null)
        {
            this.VisitRequestAnswered(visiting);
        }
    }

    private void SendVisitSaveGameReceived(GameState save, string username)
    {
        if (this.VisitSaveGameReceived != null)
        {
            this.VisitSaveGameReceived(save, username);
        }
    }
}
