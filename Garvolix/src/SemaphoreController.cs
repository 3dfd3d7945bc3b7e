/*
 * Runs a four-way traffic light that cycles between a short all-stop phase and a green phase for
 * one direction, queuing vehicles that arrive on red and releasing them when their direction turns
 * green. Start picks a random first direction, builds one queue per direction and enters the
 * all-stop phase. The cycle then alternates through Invoke: AllStopAndCalculateNextState picks the
 * next direction and schedules ChangeState one second later, and ChangeState applies it, updates
 * the lights, releases that queue and schedules the next all-stop four seconds later. The fields
 * current, next and allStop are shared by these steps and by VehicleOnSemaphore.
 */
using System.Collections.Generic;
using UnityEngine;

public class SemaphoreController : MonoBehaviour {

    /// <summary>
    /// Seconds a direction stays green before the next all-stop phase begins.
    /// </summary>
    private const float stateChangePeriod = 4.0f;
    /// <summary>
    /// Seconds of all-stop between two green phases, so one full cycle lasts 5 seconds.
    /// </summary>
    private const float timeBetweenChange = 1.0f;
    /// <summary>
    /// Waiting count at or above which the busiest direction jumps the normal rotation.
    /// </summary>
    private const int maxWaitingVehiclesForDirection = 4;

    /// <summary>
    /// One queue of stopped vehicles per direction, filled in Start for every enum value so lookups
    /// by any direction never miss.
    /// </summary>
    private Dictionary<LevelObjectState.Direction, List<VehicleController>> vehicles;

    /// <summary>
    /// Must be assigned before the first ChangeState, one second after Start, because the light
    /// update reads its rotation.
    /// </summary>
    public RoadController RoadController {
        get; set;
    }

    public TrafficLightPresenter TrafficLightPresenter {
        get;
        set;
    }

    private LevelObjectState.Direction current;
    private LevelObjectState.Direction next;
    private bool allStop;

    private void Start() {
        // The upper bound is exclusive for the int overload, so the index covers every enum value.
        int randomStartDirectionIndex = Random.Range(0, System.Enum.GetValues(typeof(LevelObjectState.Direction)).Length);
        current = (LevelObjectState.Direction)System.Enum.GetValues(typeof(LevelObjectState.Direction)).GetValue(randomStartDirectionIndex);
        vehicles = new Dictionary<LevelObjectState.Direction, List<VehicleController>>();
        foreach (LevelObjectState.Direction direction in System.Enum.GetValues(typeof(LevelObjectState.Direction))) {
            vehicles[direction] = new List<VehicleController>();
        }
        // Starts the self-rescheduling cycle, so the first green comes one second after Start.
        AllStopAndCalculateNextState();
    }

    /// <summary>
    /// Enters the all-stop phase and chooses the next green direction. Queue sizes count stopped
    /// vehicles plus those behind them; the strict comparison keeps the earliest direction in enum
    /// order on ties, and DOWN with zero stands in when every queue is empty. Example: UP holds two
    /// vehicles with 2 and 1 behind, giving 3 + 2 = 5, which is at least 4, so UP goes next even if
    /// it was just green. Below the limit the rotation is DOWN to LEFT to UP to RIGHT to DOWN.
    /// </summary>
    private void AllStopAndCalculateNextState() {
        allStop = true;
        int vehiclesWaitingInMaxQueue = 0;
        LevelObjectState.Direction queueWithMoreVehicles = LevelObjectState.Direction.DOWN;
        // Find queue with max number of vehicles waiting
        foreach (LevelObjectState.Direction direction in System.Enum.GetValues(typeof(LevelObjectState.Direction))) {
            int numWaitingVehicles = GetNumberOfVehiclesWaiting(direction);
            if (numWaitingVehicles > vehiclesWaitingInMaxQueue) {
                vehiclesWaitingInMaxQueue = numWaitingVehicles;
                queueWithMoreVehicles = direction;
            }
        }
        if (vehiclesWaitingInMaxQueue >= maxWaitingVehiclesForDirection) {
            next = queueWithMoreVehicles;
        } else {
            // If no queue with too many vehicles show next lane
            switch (current) {
                case LevelObjectState.Direction.DOWN:
                    next = LevelObjectState.Direction.LEFT;
                    break;
                case LevelObjectState.Direction.UP:
                    next = LevelObjectState.Direction.RIGHT;
                    break;
                case LevelObjectState.Direction.LEFT:
                    next = LevelObjectState.Direction.UP;
                    break;
                // RIGHT reaches this branch, closing the rotation back to DOWN.
                default:
                    next = LevelObjectState.Direction.DOWN;
                    break;
            }
        }
        // Invoke calls by name, so renaming ChangeState breaks the cycle without a compile error.
        Invoke("ChangeState", timeBetweenChange);
    }

    /// <summary>
    /// Ends the all-stop phase. The lights must change and the queue must be released before the
    /// next all-stop is scheduled, which keeps the 4 second green window.
    /// </summary>
    public void ChangeState() {
        current = next;
        allStop = false;
        ChangeTrafficLights(current);
        VehiclesDrive();
        Invoke("AllStopAndCalculateNextState", stateChangePeriod);
    }

    /// <summary>
    /// Each queued vehicle adds itself plus the count it reports behind it, so one queued leader
    /// with three followers already counts as 4.
    /// </summary>
    private int GetNumberOfVehiclesWaiting(LevelObjectState.Direction direction) {
        int vehiclesWaiting = 0;
        for (int i = 0; i < vehicles[direction].Count; i++) {
            vehiclesWaiting += vehicles[direction][i].GetNumberOfVehiclesBehind() + 1;
        }
        return vehiclesWaiting;
    }

    /// <summary>
    /// Releases every vehicle queued for the green direction, then empties that queue so none is
    /// sent twice.
    /// </summary>
    private void VehiclesDrive() {
        for (int i = 0; i < vehicles[current].Count; i++) {
            vehicles[current][i].Drive(1.4f);
        }
        vehicles[current].Clear();
    }

    /// <summary>
    /// Returns true when the vehicle must stop: during all-stop or when its direction is not green,
    /// in which case it is queued until that direction turns green. On green it returns false and
    /// the vehicle is not tracked.
    /// </summary>
    public bool VehicleOnSemaphore(VehicleController vehicle, LevelObjectState.Direction inDirection) {
        if (allStop || current != inDirection) {
            vehicles[inDirection].Add(vehicle);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps a world direction into the road piece's local frame by its rotation step. Step 1 maps
    /// UP to LEFT and RIGHT to UP, step 3 is the reverse of that, and step 2 gives the opposite
    /// direction. Any other value, or an unmatched direction, returns the input unchanged.
    /// </summary>
    private static LevelObjectState.Direction GetRelativeDirection(LevelObjectState.Direction direction, int rotation) {
        switch (rotation) {
            case 0:
                return direction;
            case 1:
                switch (direction) { 
                    case LevelObjectState.Direction.UP:
                        return LevelObjectState.Direction.LEFT;
                    case LevelObjectState.Direction.DOWN:
                        return LevelObjectState.Direction.RIGHT;
                    case LevelObjectState.Direction.RIGHT:
                        return LevelObjectState.Direction.UP;
                    case LevelObjectState.Direction.LEFT:
                        return LevelObjectState.Direction.DOWN;
                }
                break;
            case 2:
                 return RoadState.OppositeDirection(direction);
            case 3:
                switch (direction) {
                    case LevelObjectState.Direction.UP:
                        return LevelObjectState.Direction.RIGHT;
                    case LevelObjectState.Direction.DOWN:
                        return LevelObjectState.Direction.LEFT;
                    case LevelObjectState.Direction.RIGHT:
                        return LevelObjectState.Direction.DOWN;
                    case LevelObjectState.Direction.LEFT:
                        return LevelObjectState.Direction.UP;
                }
                break;
        }
        return direction;
    }

    /// <summary>
    /// Exactly one of the four lights is switched on, the one matching the green direction after
    /// rotation. Without a presenter, only a warning is logged and the cycle keeps running.
    /// </summary>
    private void ChangeTrafficLights(LevelObjectState.Direction direction) {
        LevelObjectState.Direction relativeDirection = GetRelativeDirection(direction, RoadController.State.Rotation);
        if (TrafficLightPresenter != null) {
            TrafficLightPresenter.SetUpLightsState(relativeDirection == LevelObjectState.Direction.UP);
            TrafficLightPresenter.SetDownLightsState(relativeDirection == LevelObjectState.Direction.DOWN);
            TrafficLightPresenter.SetLeftLightsState(relativeDirection == LevelObjectState.Direction.LEFT);
            TrafficLightPresenter.SetRightLightsState(relativeDirection == LevelObjectState.Direction.RIGHT);
        } else {
            Debug.LogWarning("SemaphoreController.ChangeTrafficLights - Missing TrafficLightPresenter!");
        }
    }

    /// <summary>
    /// Marks the green direction's entry point in the editor; nothing is drawn during all-stop.
    /// </summary>
    void OnDrawGizmos() {
        if (!allStop) {
            Gizmos.DrawSphere(RoadController.GetEnterPoint(current), 0.1f);
        }
    }
}
