/*
 * Runs the bridge without a server. Start loads the local save game, or the default one, through
 * SaveGameLoader and reports first communication; Stop saves the game state once a game is loaded.
 * Requests queue a response that a later Update passes to ResponseReceived.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELVIVEX
{
    public class OfflineGameBridge : GameBridge
    {
        List<WorkerResponse> responseQueue = new List<WorkerResponse>();

        public OfflineGameBridge(): base()
        { }

        public override void Start(bool soft)
        {
            // A soft start loads nothing.
            if(!soft && SaveGameLoader != null)
            {
                String localSaveGame = SaveGameController.GetLocalSaveGameString("SaveGame");
                if(localSaveGame == null)
                {
                    localSaveGame = SaveGameController.GetDefaultSaveGameString();
                    Debug.Log("Loading default save game.");
                }

                SaveGameLoader.LoadSaveGame(localSaveGame);

                this.FirstCommunicationFinished();
            }
        }

        public override void Stop()
        {
            if(GameController.Instance.GameLoaded)
            {
                SaveGameController.SaveLocalSaveGame(GameController.Instance.GameState, "SaveGame");
            }
        }

        public override void Update()
        {
            base.Update();

            // Swapping in a new list first means responses queued by callbacks during dispatch
            // wait for the next Update instead of changing the list being iterated.
            List<WorkerResponse> pending = responseQueue;
            responseQueue = new List<WorkerResponse>();
            foreach(WorkerResponse response in pending)
            {
                ResponseReceived(response);
            }
            pending.Clear();
        }

        public override String GetVisitSaveGame(String username, Action<WorkerResponse> callback)
        {
            String reqId = ELVIVEXUtility.GenerateRequestIdentifier();
            activeResponseHandlers.Add(reqId, callback);

            String saveGameString = SaveGameController.GetDefaultSaveGameString();

            // Reusing reqId lets ResponseReceived find the callback registered above and remove it
            // after one call; any username gets the default save game.
            WorkerResponse response = new WorkerResponse(ResponseType.VisitSaveGame, reqId, StatusType.OK);
            response.Data["savegame"] = saveGameString;

            responseQueue.Add(response);

            return reqId;
        }
    }
}
