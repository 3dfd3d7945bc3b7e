/*
 * Moves one traffic vehicle through a cycle of sleeping, route finding, driving and destruction,
 * asking its delegate for permission, waypoints and what to do at each end of a trip. Driving
 * follows a DOTween path tween whose timeScale acts as the vehicle's speed factor. Every target
 * speed goes through ChangeSpeed, which caps it by a road limit taken from the traffic areas the
 * trigger touches and by a limit from the linked vehicle in front. Vehicles link into front and
 * back chains when the trigger, stretched 0.7 m past the front, touches another vehicle, and each
 * speed change reaches the next vehicle back 0.15 s later.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// Vehicle trip stages
// 
// ======================    Depends also on the available routes (random choice)    ========================
// 1) spawn point ------> entrance point ------> parking lot ------> entrance point ------> exit point 
// 2) spawn point ------> entrance point ------> destination -----> entrance point ------> exit point 
// 3) exit point --------> entrance point ------> parking lot ------> entrance point ------> spawn point
// 4) exit point --------> entrance point ------> destination -----> entrance point ------> spawn point
// 5) destination -------> entrance point ------> parking lot ------> entrance point ------> spawn point
// 6) destination -------> entrance point ------> exit point

public class VehicleController : MonoBehaviour
{
    public enum VehicleState
    {
        Sleeping,
        RouteFinding,
        Driving,
        Destroyed
    }

    /// <summary>
    /// InitVehicle sets this tag on the vehicle, and OnTriggerStay uses it to filter colliders
    /// before looking up a controller.
    /// </summary>
    private const string VehicleTag = "vehicle";
    private const int MaxWaitForStartSeconds = 10;
    /// <summary>
    /// Road speeds in m/s are divided by this to get a timeScale, so 1.75 m/s becomes 0.5.
    /// </summary>
    private const float Speed = 3.5f; // Speed in m/s. Only 3.5 m/s good.

    /// <summary>
    /// Extra trigger length ahead of the mesh. It is also reused as the braking distance on
    /// entering a traffic area and as the speed factor when the gap to the vehicle in front is
    /// below SpaceBetweenVehicles.
    /// </summary>
    private const float ColliderFrontLength = 0.7f;
    /// <summary>
    /// Gap in metres kept to the vehicle in front; below it the follower drops to a fraction of the
    /// front vehicle's speed.
    /// </summary>
    private const float SpaceBetweenVehicles = 0.2f;
    /// <summary>
    /// Change of timeScale per second for distance-free speed changes, so going from 0 to 1 takes
    /// about 3.3 s.
    /// </summary>
    private const float Acceleration = 0.3f;

    /// <summary>
    /// Number of failed random-trip searches allowed before StartTrip destroys the vehicle.
    /// </summary>
    private const int MaxPathFindTries = 5;

    // Components, vehicle reference
    private VehiclePresenter presenter = null;
    private VehicleDelegate vehicleDelegate = null;
    private BoxCollider vehicleCollider = null;

    // Private vars
    private List<Vector3> waypoints = null;
    /// <summary>
    /// Counts consecutive empty results from StartNewTrip and is reset by any trip that starts.
    /// </summary>
    private int pathNotFound = 0;

    /// <summary>
    /// Set when a trip ends without a wait. The next StartTrip then skips the CanStartTrip check,
    /// and Drive keeps the previous trip's speed instead of starting from a standstill; Drive
    /// clears the flag.
    /// </summary>
    private bool dontWait = false;
    /// <summary>
    /// When set, StartTrip skips the random-trip branch. StartHomeTrip clears it.
    /// </summary>
    private bool returnHome = false;

    private Tweener pathTween = null;
    /// <summary>
    /// Created once with auto-kill off and reused for every later speed change; StopTrip only
    /// pauses it.
    /// </summary>
    private Tweener speedChangeTween = null;

    /// <summary>
    /// Last target timeScale requested through ChangeSpeed. It can differ from pathTween.timeScale
    /// while a speed change is still animating.
    /// </summary>
    private float timeScale = 0;
    /// <summary>
    /// Mesh length along local z, taken from the mesh bounds in AddColider. The front and back
    /// points sit half of this from the transform position.
    /// </summary>
    private float length;

    /// <summary>
    /// The links are kept in pairs: when A follows B, A.frontVehicle is B and B.backVehicle is A.
    /// </summary>
    public VehicleController frontVehicle;
    public VehicleController backVehicle;

    // Public vars
    public VehicleProfile Profile = null;
    public VehicleState CurrentState { get; private set; }

    // Current position
    private readonly HashSet<ITrafficArea> currentAreas = new HashSet<ITrafficArea>();
    /// <summary>
    /// timeScaleRoads comes from traffic areas and timeScaleVehicle from the vehicle in front.
    /// ChangeSpeed never targets more than the smaller of the two.
    /// </summary>
    private float timeScaleRoads = 1; 
    private float timeScaleVehicle = 1;
    /// <summary>
    /// pathTween.timeScale is saved here when a trip stops and used to start the next path tween at
    /// the same speed.
    /// </summary>
    private float lastTripTimeScale = 1;

    public ParkingSpace ParkingSpace;
    public ITrafficEndpoint Home;
    public ITrafficObject Destination;

    //
    //
    // Loading
    //
    //

    public static VehicleController CreateVehicle(VehicleProfile vehicleProfile, VehicleDelegate vehicleDelegate)
    {
        var vehicle = Instantiate(Assets.Load<VehicleController>(vehicleProfile.TypePrefabName));
        // InitVehicle runs right after Instantiate, before Start, so Profile and the delegate are
        // already set when Start loads the model.
        vehicle.InitVehicle(vehicleProfile, vehicleDelegate);
        return vehicle;
    }

    protected virtual void InitVehicle(VehicleProfile vehicleProfile, VehicleDelegate vehicleDelegate)
    {
        Profile = vehicleProfile;
        this.vehicleDelegate = vehicleDelegate;

        gameObject.tag = VehicleTag;
    }

    void Start()
    {
        // Order matters. AddColider reads the presenter that LoadModel sets, and the collider must
        // exist before a trip started after waking can enable it.
        LoadModel();
        AddRigidBody();
        AddColider();

        ChangeState(VehicleState.Sleeping);
    }

    private void LoadModel()
    {
        var meshObject = Instantiate(Assets.Load<GameObject>(Profile.GetPrefabPath()));

        if (meshObject)
        {
            meshObject.transform.localPosition = Vector3.zero;
            // The model is parented with worldPositionStays false, so it sits at the vehicle's
            // origin.
            meshObject.transform.SetParent(gameObject.transform, false);

            presenter = meshObject.GetComponent<VehiclePresenter>();
            if (presenter != null)
            {
                presenter.Init(this);
            }
            else
            {
                logger.W("Vehicle "+Profile.ProfileId+" missing presenter!");
            }
        }
    }

    private void AddRigidBody()
    {
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        // Kinematic, so physics does not move the vehicle, while the rigidbody lets the trigger
        // collider receive trigger events.
        rb.isKinematic = true;
    }

    private void AddColider()
    {
        MeshFilter meshFilter = null;

        if (presenter != null)
        {
            meshFilter = presenter.mainMesh;
        }

        if (meshFilter == null)
        {
            // fallback
            meshFilter = gameObject.GetComponentInChildren<MeshFilter>();
        }

        // Example: a mesh 1.2 long centred at z 0 gives length 1.2 and a collider 1.9 long centred
        // at z -0.35, spanning z -1.3 to 0.6. The extra 0.7 therefore lies on the -z side, which
        // is the vehicle's front.
        Bounds vehicleBounds = meshFilter.sharedMesh.bounds;
        length = vehicleBounds.size.z;

        Vector3 size = vehicleBounds.size;
        size.z += ColliderFrontLength;

        Vector3 position = vehicleBounds.center;
        position.z -= 0.5f * ColliderFrontLength;

        vehicleCollider = gameObject.AddComponent<BoxCollider>();
        vehicleCollider.size = size;
        vehicleCollider.center = position;

        vehicleCollider.isTrigger = true;
        // The trigger stays off until Drive enables it for a trip.
        vehicleCollider.enabled = false;

        gameObject.layer = 9;
    }

    // 
    // 
    // Private methods
    //
    //

    private void ChangeState(VehicleState newState)
    {
        // Stops any StartTrip retries left from RouteFinding before the new state takes effect,
        // including when StartTrip itself switches to Driving.
        CancelInvoke("StartTrip");

        switch (newState)
        {
            case VehicleState.Sleeping:
                Sleep();
                break;

            case VehicleState.RouteFinding:
                // StartTrip runs at once and then every 2 s until a state change cancels it.
                InvokeRepeating("StartTrip", 0, 2);
                break;

            case VehicleState.Driving:
                Drive();
                break;

            case VehicleState.Destroyed:
                // do nothing
                break;
        }

        // CurrentState is set after the handler runs, so Drive and the other handlers still see
        // the previous state.
        CurrentState = newState;
    }

    private void Sleep()
    {
        // Put vehicle to sleep and wakeup after random time interval
        Invoke("WakeUp", Random.value * MaxWaitForStartSeconds);
    }

    private void WakeUp()
    {
        ChangeState(VehicleState.RouteFinding);
    }

    /// <summary>
    /// Runs repeatedly while route finding, and each call destroys the vehicle, waits for
    /// permission, or picks one trip type. Example: random-trip misses at 0, 2, 4, 6 and 8 s bring
    /// pathNotFound to 5, and the call at 10 s destroys the vehicle.
    /// </summary>
    private void StartTrip()
    {
        // Destroy timer
        if (!vehicleDelegate.IsPathPointValid(gameObject.transform.position, this) ||
            vehicleDelegate.ShouldDestroy() || 
            pathNotFound >= MaxPathFindTries)
        {
            DestroyVehicle();
            return;
        }

        // can not start new trip now
        if (!dontWait && !vehicleDelegate.CanStartTrip(this))
        {
            // Returning leaves the repeating invoke in place, so the vehicle asks again in 2 s.
            return;
        }

        // This is null when the destination is not an endpoint, and then the exit-point branch is
        // skipped.
        var destinationEndpoint = Destination as ITrafficEndpoint;

        // Choose trip type
        // If not returning home and has no destination or is at home => Driving to random destination
        if (!returnHome && (Destination == null || Home == Destination))
        {
            // New random trip. No specific stations. Can be sent to any destination.
            StartNewTrip(null);
        }
        else if (destinationEndpoint != null && destinationEndpoint.GetEndpointType() == TrafficEndpointType.ExitPoint)
        {
            // Try to transfer vehicle to the destination
            if (vehicleDelegate.TransferVehicleToDestination(this, 
                vehicleDelegate.GetRandomSpawnPoint(this) as BuildingController))
            {
                // Destination is spawn point
                if (Destination == Home)
                {
                    // Reached only after a successful transfer to a random spawn point, cast to
                    // BuildingController. A vehicle whose destination was home starts another
                    // random trip; otherwise it heads home.
                    StartNewTrip(null);
                }
                else
                {
                    // Try to go home
                    StartHomeTrip();
                }
            }
            else
            {
                // destroy it
                DestroyVehicle();
                return;
            }
        }
        else if (Home.GetEndpointType() == TrafficEndpointType.SpawnPoint)
        {
            // Spawned from idle, find other destination to go
            // Can be spawned only using spawnpoint, is idle and has no destination
            var newDestination = vehicleDelegate.GetRandomExitPoint(this);
            // In this branch Home is a spawn point. If the delegate offers no exit point, the
            // vehicle is destroyed instead of retried.
            if (newDestination != null)
            {
                StartNewTrip(newDestination);
            }
            else
            {
                // destroy it
                DestroyVehicle();
                return;
            }
        }
        else
        {
            // Remaining case: returnHome is set, or the vehicle has a destination other than home
            // that is not an exit point and a home that is not a spawn point.
            StartHomeTrip();
        }
    }

    private void StartNewTrip(ITrafficEndpoint destinationEndpoint)
    {
        // An empty list means no route. The state stays RouteFinding so the repeating StartTrip
        // tries again, and five misses in a row destroy the vehicle.
        waypoints = vehicleDelegate.StartNewTrip(this, destinationEndpoint);

        if (waypoints.Count > 0)
        {            
            // Success!
            pathNotFound = 0;
            ChangeState(VehicleState.Driving);

            if (presenter != null)
            {
                presenter.SwitchHeadlights();
            }
        }
        else
        {
            pathNotFound++;
        }
    }

    private void StartHomeTrip()
    {
        waypoints = vehicleDelegate.StartHomeTrip(this);

        returnHome = false;

        if (waypoints.Count > 0)
        {
            // Success!
            pathNotFound = 0;
            ChangeState(VehicleState.Driving);

            if (presenter != null)
            {
                presenter.SwitchHeadlights();
            }
        }
        else
        {
            // Unlike a random trip, a failed home route is not retried, and the vehicle is
            // destroyed at once.
            DestroyVehicle();
        }
    }

    private void FixWaypoints()
    {
        // Remove too close points. Problem with LookAt target.

        int outputIndex = -1;
        for (int i = 0; i < waypoints.Count; i++)
        {
            // Each point is compared with the last kept point, not its raw neighbour. Points at x
            // 0, 0.06 and 0.12 keep 0 and 0.12, since 0.06 is within 0.1 of 0 and 0.12 is not.
            if (outputIndex < 0 || Vector3.Distance(waypoints[outputIndex], waypoints[i]) > 0.1f)
            {
                outputIndex++;
                if (outputIndex != i)
                {
                    waypoints[outputIndex] = waypoints[i];
                }
            }
        }

        outputIndex++;
        // Kept points were compacted to the front of the list in place, and the leftover tail is
        // cut off; an empty list stays empty.
        if (outputIndex < waypoints.Count)
        {
            waypoints.RemoveRange(outputIndex, waypoints.Count - outputIndex);
        }
    }

    private void Drive()
    {
        FixWaypoints();

        // pathType | pathMode | Ease | orientation (LookAt + up)
        // Linear | Linear | Linear | +-0.03
        // Linear | Linear | EaseOut | +-0.01
        // Linear | XZ | EaseOut | +-0.01
        // CatmullRom | Linear | EaseOut | +-0.056
        // CatmullRom | XZ | EaseOut | +-0.01
        // CatmullRom | XZ | Linear | +-0.01

        pathTween = transform
            .DOLocalPath(waypoints.ToArray(), Speed, PathType.CatmullRom, PathMode.Full3D, 5, Color.yellow)
            .SetLookAt(0.001f, Vector3.back)
            .SetSpeedBased()
            .SetEase(Ease.Linear)
            .OnComplete(ArrivedToDestination);

        // The tween moves at 3.5 m/s times timeScale, faces along local -z and starts at the
        // previous trip's speed factor. ForceInit initialises it immediately.
        pathTween.timeScale = lastTripTimeScale;
        pathTween.ForceInit();

        EnableCollider();

        if (!dontWait)
        {
            // Without dontWait the vehicle starts from a standstill. Both the tween and the stored
            // target drop to 0 so ChangeSpeed(1f) does not return early. The climb takes about 3.3
            // s, or less when a limit caps it: a road limit of 0.5 gives about 1.7 s.
            pathTween.timeScale = 0;
            timeScale = 0;
            ChangeSpeed(1f);
        }
        dontWait = false;
    }

    private void ArrivedToDestination()
    {       
        // StopTrip runs while CurrentState is still Driving, so the delegate's EndTrip is called.
        StopTrip();

        // should wait?
        if (vehicleDelegate.ShouldWaitOnDestination(this))
        {
            // A waiting vehicle drops its trigger and its front and back links, so the vehicle
            // behind is released and speeds back up. A vehicle that continues at once keeps both.
            DisableCollider();
            ChangeState(VehicleState.Sleeping);
        }
        else
        {
            // The next StartTrip runs immediately on entering RouteFinding, and with dontWait set
            // it skips the CanStartTrip check.
            dontWait = true;
            ChangeState(VehicleState.RouteFinding);
        }

        if (presenter != null)
        {
            presenter.SwitchHeadlights();
        }
    }

    private void StopTrip()
    {
        waypoints = null;

        // cancel animations
        if (speedChangeTween != null)
        {
            // Paused rather than killed, because AnimateSpeedChange reuses this tween.
            speedChangeTween.Pause();
        }

        if (pathTween != null)
        {
            // Saved before the kill so the next trip can start at the same speed factor.
            lastTripTimeScale = pathTween.timeScale;
            pathTween.Kill();
            pathTween = null;
        }

        // vehicle was driving and reached end
        if (CurrentState == VehicleState.Driving)
        {
            // Only a trip in progress is reported; a destroy during sleep or route finding does
            // not call EndTrip.
            vehicleDelegate.EndTrip(this);
        }
    }

    public void DestroyVehicle()
    {
        // The trip is stopped while the old state is still set. Then the neighbours are unlinked,
        // and the Destroyed state cancels pending StartTrip calls before the delegate is told.
        StopTrip();
        DisableCollider();
        ChangeState(VehicleState.Destroyed);

        vehicleDelegate.DestroyVehicle(this);
    }

    // 
    // 
    // COLLIDER LOGIC AND SPEED CHANGE
    // 
    //

    private void EnableCollider()
    {
        vehicleCollider.enabled = true;
    }

    private void DisableCollider()
    {
        if (vehicleCollider != null)
        {
            vehicleCollider.enabled = false;
        }

        if (frontVehicle != null)
        {
            // Each neighbour drops its own reference to this vehicle. The one behind also resets
            // its front limit to 1 and accelerates.
            frontVehicle.ProcessVehicleExit(this);
            frontVehicle = null;
        }

        if (backVehicle != null)
        {
            backVehicle.ProcessVehicleExit(this);
            backVehicle = null;
        }
    }

    /// <summary>
    /// Animates pathTween.timeScale through getter and setter lambdas, so it acts on whichever
    /// pathTween is current. From the second call on, the same tween restarts from the present
    /// timeScale with the new target and duration.
    /// </summary>
    private void AnimateSpeedChange(float toTimeScale, float duration)
    {
        if (speedChangeTween == null)
        {
            speedChangeTween = DOTween
                .To(() => pathTween.timeScale, (x) => pathTween.timeScale = x, toTimeScale, duration)
                .SetAutoKill(false)
                .SetEase(Ease.OutQuad);
        }
        else
        {
            speedChangeTween.ChangeValues(pathTween.timeScale, toTimeScale, duration);
            speedChangeTween.Play();
        }
    }

    // 
    // 
    // FRONT VEHICLE SPEED CHANGE LOGIC
    // 
    //

    // 0 --------------- to vehicle is front point
    // ===============   the vehicle
    // ...............   the vehicle
    // ______________
    // colliderFront

    //     ___
    // ___|   |-------------
    // |   |
    // the vehicle -- from vehicle is back point
    private static Vector3 GetFrontPoint(VehicleController vehicle, float offset = 0)
    {
        // The front is local -z, and the point lies half the mesh length plus the offset from the
        // transform position, not from the mesh bounds centre.
        return vehicle.gameObject.transform.position +
            Vector3.Normalize(vehicle.gameObject.transform.TransformDirection(Vector3.back)) * (vehicle.length / 2 + offset);
    }

    private static Vector3 GetBackPoint(VehicleController vehicle, float offset = 0)
    {
        return vehicle.gameObject.transform.position +
            Vector3.Normalize(vehicle.gameObject.transform.TransformDirection(Vector3.forward)) * (vehicle.length / 2 + offset);
    }

    private float GetDistanceFromVehicleInFront(VehicleController vehicle)
    {
        if (CollidingWithVehicleInFront(vehicle))
        {
            // Overlapping vehicles report a gap of 0 instead of the distance between the two
            // points.
            return 0;
        }
        else
        {
            return Vector3.Distance(GetFrontPoint(this, 0 ), GetBackPoint(vehicle, 0));
        }
    }

    private bool CollidingWithVehicleInFront(VehicleController vehicle)
    {
        Vector3 frontVector = gameObject.transform.TransformDirection(Vector3.back);
        Vector3 frontPoint = GetBackPoint(vehicle, 0);
        Vector3 vehiclePoint = GetFrontPoint(this);
        Vector3 distanceVector = frontPoint - vehiclePoint;

        // A negative dot product means the other vehicle's back point lies behind this vehicle's
        // front point along its driving direction, so the two overlap.
        return Vector3.Dot(frontVector, distanceVector) < 0;
    }

    private bool ShouldBeInFrontOfMe(VehicleController vehicle)
    {
        Vector3 vehicleFrontVector = vehicle.gameObject.transform.TransformDirection(Vector3.back);
        Vector3 myFrontPoint = GetFrontPoint(this, 0);
        Vector3 vehicleFrontPoint = GetFrontPoint(vehicle, 0);
        Vector3 vehicleDistanceVector = vehicleFrontPoint - myFrontPoint;

        // Measured along the other vehicle's direction: true when its front point is ahead of this
        // vehicle's front point.
        return Vector3.Dot(vehicleFrontVector, vehicleDistanceVector) > 0;
    }

    private bool IsDrivingInSameDirection(VehicleController vehicle)
    {
        Vector3 myFrontVector = Vector3.Normalize(gameObject.transform.TransformDirection(Vector3.back));
        Vector3 vehicleFrontVector = Vector3.Normalize(vehicle.gameObject.transform.TransformDirection(Vector3.back));

        // Directions less than 90 degrees apart count as the same direction.
        return Vector3.Dot(myFrontVector, vehicleFrontVector) > 0;
    }

    /// <summary>
    /// Example: going from 0 to 1 takes 1 / 0.3 ≈ 3.3 s, and going from 1 to 0.5 takes about 1.7 s.
    /// </summary>
    private static float GetDurationForAcceleration(float fromTimeScale, float toTimeScale)
    {
        // Acceleration time in seconds (deceleration should be same)
        return System.Math.Abs(toTimeScale - fromTimeScale) / Acceleration;
    }

    /// <summary>
    /// Treats the distance as covered at half the speed change in m/s, so t = 2d / (|Δ| × 3.5),
    /// capped at 1 s. Example: 0.5 m and a drop from 1 to 0 give 2 × 0.5 / 3.5 ≈ 0.29 s.
    /// </summary>
    private static float GetDurationForAccelerationForDistance(float fromTimeScale, float toTimeScale, float distance)
    {
        // Acceleration time in seconds for specific distance
        return System.Math.Min(2f * distance / (System.Math.Abs(toTimeScale - fromTimeScale) * Speed), 1);
    }

    // 
    // 
    // BACK VEHICLE SPEED CHANGE LOGIC
    // 
    //

    public int GetNumberOfVehiclesBehind()
    {
        int count = 0;
        var vehicle = backVehicle;

        while (vehicle != null)
        {
            count++;
            vehicle = vehicle.backVehicle;
            // The walk stops once the count passes 20, so the most it returns is 21.
            if (count > 20) // debug helper
            {
                logger.W("Too many vehicles");
                break;
            }
        }

        return count;
    }

    private void RefreshBackVehicleSpeed()
    {
        if (backVehicle != null)
        {
            backVehicle.FrontVehicleSpeedChanged();
        }
    }

    private void ChangeSpeed(float toTimeScale, float distance = -1)
    {
        // The request is capped by both limits: asking for 1 with a road limit of 0.5 and a front
        // limit of 0.8 gives 0.5.
        if (toTimeScale > timeScaleRoads)
        {
            toTimeScale = timeScaleRoads;
        }

        if (toTimeScale > timeScaleVehicle)
        {
            toTimeScale = timeScaleVehicle;
        }

        // Compared with the last requested target, not the tween's live timeScale, so repeating
        // the current target does not restart the animation.
        if (toTimeScale == timeScale)
        {
            return;
        }

        timeScale = toTimeScale;

        float duration;
        // -1 means no distance was given, and the duration then comes from the fixed acceleration
        // rate.
        if (distance != -1)
        {
            duration = GetDurationForAccelerationForDistance(pathTween.timeScale, toTimeScale, distance);
        }
        else
        {
            duration = GetDurationForAcceleration(pathTween.timeScale, toTimeScale);
        }

        AnimateSpeedChange(toTimeScale, duration);

        if (backVehicle != null)
        {
            // The vehicle behind reacts 0.15 s later, so a slowdown spreads down a queue one link
            // at a time.
            Invoke("RefreshBackVehicleSpeed", 0.15f);
        }
    }

    private void FrontVehicleSpeedChanged()
    {
        if (frontVehicle != null)
        {
            float distance = GetDistanceFromVehicleInFront(frontVehicle);
            // A front vehicle with no path tween, such as one between trips, counts at the speed
            // factor its last trip ended with.
            float frontTimeScale = frontVehicle.pathTween != null ? frontVehicle.pathTween.timeScale : frontVehicle.lastTripTimeScale;

            if (distance < SpaceBetweenVehicles)
            {
                // Too close: the limit becomes 0.7 times the front vehicle's current speed factor,
                // so 1.0 gives 0.7 and a stopped vehicle gives 0. The Acceleration value 0.3 is
                // passed as the distance.
                timeScaleVehicle = ColliderFrontLength * frontTimeScale;
                ChangeSpeed(timeScaleVehicle, Acceleration);
            }
            else if (frontTimeScale < frontVehicle.timeScale) // temporary stoped to other route
            {
                // The front vehicle runs below its own target, so this vehicle follows its actual
                // speed. It speeds up at the normal rate if it is slower; otherwise it brakes
                // within the gap minus 0.2.
                timeScaleVehicle = frontTimeScale;

                if (pathTween.timeScale < timeScaleVehicle)
                {
                    ChangeSpeed(timeScaleVehicle);
                }
                else
                {
                    ChangeSpeed(timeScaleVehicle, distance - SpaceBetweenVehicles);
                }
            }
            else
            {
                // Otherwise the front vehicle's target becomes this vehicle's limit, reached
                // within the remaining gap. The gap here is at least 0.2, so the distance passed
                // is not negative.
                timeScaleVehicle = frontVehicle.timeScale;
                ChangeSpeed(timeScaleVehicle, distance - SpaceBetweenVehicles);
            }
        }
    }

    // 
    // 
    // ROAD SPEED CHANGE COMPONENT
    //
    //

    public void Drive(float speed)
    {
        if (CurrentState == VehicleState.Driving)
        {
            // Converts m/s to a factor of Speed, so 1.75 becomes 0.5. It is applied only while
            // driving.
            timeScaleRoads = speed / Speed;
            ChangeSpeed(timeScaleRoads);
        }
    }

    // 
    // 
    // COLLIDERS LOGIC
    // 
    //

    private static ITrafficArea FindTrafficArea(Collider collider)
    {
        // Walks from the collider's object up through its parents and returns the first
        // ITrafficArea component, or null after the root.
        for (var area = collider.gameObject.transform;
            area != null;
            area = area.parent)
        {
            var trafficArea = area.GetComponent<ITrafficArea>();
            if (trafficArea != null)
            {
                return trafficArea;
            }
        }
        return null;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Vehicles are checked first, so a collider that belongs to a vehicle is never treated as
        // an area on entry.
        var vehicle = other.gameObject.GetComponent<VehicleController>();
        if (vehicle != null)
        {
            ProcessVehicleEnter(vehicle);
            return;
        }

        var trafficArea = FindTrafficArea(other);
        if (trafficArea != null)
        {
            ProcessTrafficAreaEnter(trafficArea);
            return;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Repeats the link attempt on every physics step while another tagged vehicle overlaps. A
        // link refused on entry, for example because this vehicle already had one in front, can
        // form once conditions change.
        if (frontVehicle != other.gameObject &&
            other.gameObject.CompareTag(VehicleTag))
        {
            var vehicle = other.gameObject.GetComponent<VehicleController>();
            if (vehicle != null)
            {
                ProcessVehicleEnter(vehicle);
                return;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        var trafficArea = FindTrafficArea(other);
        if (trafficArea != null)
        {
            ProcessTrafficAreaExit(trafficArea);
            return;
        }

        var vehicle = other.gameObject.GetComponent<VehicleController>();
        if (vehicle != null)
        {
            ProcessVehicleExit(vehicle);
            return;
        }
    }

    private void ProcessVehicleEnter(VehicleController vehicle)
    {
        // Links only when this vehicle has no front vehicle, the other neither follows this one
        // nor already has a follower, both point the same way, and the other is ahead.
        if (frontVehicle == null && 
            vehicle.frontVehicle != this && 
            vehicle.backVehicle == null &&
            IsDrivingInSameDirection(vehicle) && 
            ShouldBeInFrontOfMe(vehicle))
        {
            frontVehicle = vehicle;
            vehicle.backVehicle = this;

            // BreakCycles clears any loop the new link closed, and FrontVehicleSpeedChanged then
            // sets this vehicle's limit from the new front vehicle at once.
            BreakCycles();
            FrontVehicleSpeedChanged();
        }
    }

    private void BreakCycles()
    {
        // Safe test: should be no need to use it
        if (frontVehicle != null)
        {
            var vehicle = this;
            // Walks back along the chain from this vehicle. Finding the new front vehicle behind
            // cuts that back link, and finding the front vehicle's own front clears that front
            // link. Example: if this vehicle's follower has B behind it and this vehicle now
            // follows B, the follower's link to B is removed.
            while (vehicle.backVehicle != null)
            {
                if (vehicle.backVehicle == frontVehicle)
                {
                    vehicle.backVehicle = null;
                    break;
                }
                else if (vehicle.backVehicle == frontVehicle.frontVehicle)
                {
                    frontVehicle.frontVehicle = null;
                }
                vehicle = vehicle.backVehicle;
            }
        }
    }

    private void ProcessVehicleExit(VehicleController vehicle)
    {
        if (frontVehicle != null && frontVehicle == vehicle)
        {
            frontVehicle = null;

            // Losing the front vehicle lifts that limit to 1, and ChangeSpeed still caps the
            // target by the road limit.
            timeScaleVehicle = 1;
            ChangeSpeed(timeScaleVehicle);

        }
        else if (backVehicle != null && backVehicle == vehicle)
        {
            backVehicle = null;
        }
    }

    private void ProcessTrafficAreaEnter(ITrafficArea area)
    {
        // Entering vehicle - car can not stop in middle of way, so we need to add checking it correctly.
        currentAreas.Add(area);

        // Notify area getting speed for vehicle
        float speed = area.VehicleAreaEnter(this, vehicleDelegate.GetGridPosition(this));
        // The latest area entered sets the road limit even while others still overlap. While
        // driving, the change is reached within 0.7 m, the trigger's stretch past the front;
        // otherwise the limit is only stored.
        timeScaleRoads = speed / Speed;

        if (CurrentState == VehicleState.Driving)
        {
            ChangeSpeed(timeScaleRoads, ColliderFrontLength);
        }
    }

    private void ProcessTrafficAreaExit(ITrafficArea area)
    {
        currentAreas.Remove(area);
        // Leaving one of several areas keeps the limit from the last area entered; only leaving
        // all of them lifts it to 1.
        if (currentAreas.Count == 0)
        {
            timeScaleRoads = 1;
        }

        if (CurrentState == VehicleState.Driving)
        {
            ChangeSpeed(timeScaleRoads);
        }
    }

    private void OnDrawGizmos()
    {
        // Draws the front and back points and the tip of the trigger's front extension.
        Gizmos.DrawSphere(GetFrontPoint(this, 0), 0.05f);
        Gizmos.DrawSphere(GetBackPoint(this, 0), 0.05f);
        Gizmos.DrawSphere(GetFrontPoint(this, ColliderFrontLength), 0.05f);
    }

    private static NanoLog logger = NanoLog.CreateLogger("VehicleCtrl", new Color(0.46f, 0.64f, 0.2f));
}
