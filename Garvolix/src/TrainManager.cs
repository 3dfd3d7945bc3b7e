/*
 * Drives the train station each tick. Once the feature is unlocked and the station is open, each
 * train gets StartTrainOrder, and a returned train gets its rewards generated. Init prepares the
 * state from the game profile before the first update.
 */
using System;
using UnityEngine;

[Serializable]
public class TrainManager {
    [SerializeField] TrainStationState state;

    public TrainManager(GameState gameState) {
        state = gameState.TasksState.TrainStation;
    }

    public static TrainManager Instance {
        get { return GameController.Instance.TrainManager; }
    }

    public void Init() {
        state.Init(GameProfile.Instance);
        Update();
    }

    public void Update() {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.TrainRequests) && state.IsStationOpened) {
            foreach (var train in state.Trains) {
                StateManager.Instance.StartTrainOrder(train.Value);

                if (train.Value.CheckForReturn(NanoTime.CurrentTime)) {
                    StateManager.Instance.GenerateTrainRewards(train.Value);

                    // PlayedSound limits the chime to one per train. The extra check against a
                    // time two units earlier plays it only on ticks close to the return.
                    if (!train.Value.PlayedSound && !train.Value.CheckForReturn((long)(NanoTime.CurrentTime - 2))) {
                        SoundManager.Instance.PlaySoundEffect("train_arrived_notification");
                        train.Value.PlayedSound = true;
                    }
                }
            }
        }
    }
}
