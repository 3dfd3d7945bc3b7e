using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

namespace Quests
{
    [System.Serializable]
    public class ActiveQuestData : IMultiSerializable
    {
        public enum QuestPhase
        {
            New,
            InProgress,
            Fulfilled,
            Completed,
            Expired
        }

        public bool IsViewed; //This is used to display the reward only to quests the player has already seen.
        private long linkedBuildingID;

        /// <summary>
        /// Passive steps are evaluated from current game state instead of from event amounts;
        /// progress for them is overwritten, not accumulated.
        /// </summary>
        private static readonly GameEvent[] PASSIVE_ACTIONS = new[]{GameEvent.HaveBuildings,
            GameEvent.HaveResidents,
            GameEvent.HaveTourists,
            GameEvent.HaveStorageLevel,
            GameEvent.HaveBuildingUpgraded,
            GameEvent.HaveBuildingOpened,
            GameEvent.HaveManager,
            GameEvent.HaveTrainOpened,
        	GameEvent.HaveAirportOpened
        };

        public QuestProfile Profile { get; private set; }
        [SerializeField]
        private QuestPhase phase;
        private long endTime;
        public long EndTime { get { return endTime; } }
        /// <summary>
        /// Fixed value; the per-step skip cost lives on QuestStep.
        /// </summary>
        public int SkipCost { get { return 10; } }

        private Dictionary<int, int> progress = new Dictionary<int, int>();
        public QuestPhase Phase { get { return phase; } }

        /// <summary>
        /// Only the first unfinished step is examined per event, so steps must be cleared in order.
        /// isStepCompleted is only ever set to true here, never reset, so callers should pass it in
        /// as false.
        /// </summary>
        public bool ActionCompleted(EventData eventData, ref bool isStepCompleted)
        {
            bool anyProgressChanged = false;
            bool actionMatches = true;
            for (int i = 0; i < Profile.Progression.Steps.Count; i++)
            {
                Pair<int, QuestStep> step = Profile.Progression.Steps[i];
                if (IsActionCompleted(step.Key))
                {
                    continue;
                }

                actionMatches = true;
                if (IsPassive(step.Value.Action))
                {
                    // Passive steps are recomputed on any event type, not only when the event
                    // matches the step's action.
                    anyProgressChanged = UpdateProgress(step.Key, step.Value);
                }
                else if (step.Value.Action == eventData.Type)
                {
                    foreach (string key in step.Value.ParameterKeys)
                    {
                        if (key == "objectType")
                        {
                            LevelObjectProfile.ObjectType objectType = eventData.Get<LevelObjectProfile.ObjectType>(key);
                            int questObjectType = step.Value.GetInt(key);
                            // Compared as ints, so the step's objectType parameter holds the
                            // enum's numeric value.
                            if ((int) objectType != questObjectType)
                            {
                                actionMatches = false;
                                break;
                            }
                        }
                        else if (key == "tag")
                        {
                            // Tags are a special case:
                            // First, we need to get the actual profile, which can be a Contract. In that case its first reward collectible is used.
                            // Then we check the tags on the matching CollectibleProfile.
                            int profileId = eventData.Get<int>("profileId");
                            Profile profile = GameProfile.Instance.GetProfile<Profile>(profileId);
                            if(profile is ContractProfile)
                            {
                                profileId = ((ContractProfile)profile).Reward.GetFirstCollectible();
                            }
                            // Contract events are judged by the tags of the contract's first
                            // reward collectible.
                            CollectibleProfile storedProfile = GameProfile.Instance.GetProfile<CollectibleProfile>(profileId);

                            if (!storedProfile.ContainsTag(step.Value.Get<string>(key)))
                            {
                                actionMatches = false;
                                break;
                            }
                        }
                        else if (key == "level")
                        {
                            int questLevel = step.Value.GetInt(key);
                            int eventLevel = eventData.Get<int>(key);
                            // "level" is a minimum: any event at or above the step's level
                            // matches.
                            if (eventLevel < questLevel)
                            {
                                actionMatches = false;
                                break;
                            }
                        }
                        else if (key == "amount")
                        {
                            // "amount" is the step's target, not a filter, so it is skipped when
                            // matching.
                            continue;
                        }
                        else
                        {
                            object value = eventData.Get(key);
                            // Event values that are neither int nor string are not compared and
                            // cannot block a match.
                            if (value is int)
                            {
                                if ((int) value != step.Value.GetInt(key))
                                {
                                    actionMatches = false;
                                    break;
                                }
                            }
                            else if (value is string)
                            {
                                if ((string) value != step.Value.GetString(key))
                                {
                                    actionMatches = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (actionMatches)
                    {
                        // Events without an "amount" count as one unit.
                        int amount = eventData.Get<int>("amount", 1);

                        //Needs to perform action
                        if (amount > 0)
                        {
                            if (IsPassive(eventData.Type))
                            {
                                progress[step.Key] = amount;
                            }
                            else
                            {
                                // Assumes the key was seeded by InitializeProgress; an unknown key
                                // would throw here.
                                progress[step.Key] += amount;
                            }
                            anyProgressChanged = true;
                        }
                    }
                }

                if (actionMatches && IsActionCompleted(step.Key))
                {
                    isStepCompleted = true;
                }

                //Only checks the first uncleared step.
                break;
            }

            if (isStepCompleted)
            {
            	SoundManager.Instance.PlaySoundEffect("mycity_quest_solve_one_task");
            }
            return anyProgressChanged;
        }

        private bool IsPassive(GameEvent action)
        {
            return System.Array.IndexOf(PASSIVE_ACTIONS, action) >= 0;
        }

        public int ActionProgress(int actionId)
        {
            if (progress.ContainsKey(actionId))
            {
                return progress[actionId];
            }

            return 0;
        }

        public bool IsActionCompleted(int actionId)
        {
            Pair<int, QuestStep> step = Profile.Progression.Steps.GetByKey(actionId);
            if (step == null)
            {
                // Unknown step ids count as complete, so stray progress keys never block
                // completion.
                return true;
            }

            // Once the quest is Fulfilled every step reads as complete regardless of stored
            // progress.
            return IsRewardReady || ActionProgress(actionId) >= step.Value.Amount;
        }


        // This function is used for the quest reset and only works correctly directly after loading data. It checks the first still
        // missing step and updates the progress with current game data. With that, the new current step is evaluated. After that, when
        // every step is completed, it is possible to tell if the quest is now completed.
        public bool CheckForTaskCompletion()
        {
            bool isCompleted = true;

            // Updates existing task progress in the actual Quest
            for (int i = 0; i < Profile.Progression.Steps.Count; i++)
            {
                Pair<int, QuestStep> step = Profile.Progression.Steps[i];
                if (IsActionCompleted(step.Key))
                {
                    continue;
                }

                UpdateProgress(step.Key, step.Value);
                break;
            }

            // Quest completion check
            foreach (int step in progress.Keys)
            {
                if (!IsActionCompleted(step))
                {
                    isCompleted = false;
                }
            }
            return isCompleted;
        }

        // Updates the progress of a passive step with current game data and returns whether it changed.
        private bool UpdateProgress(int key, QuestStep step)
        {
            // Throws if the key was never seeded into progress.
            int currentProgress = progress[key];           
            Pair<int, QuestStep> questStep = Profile.Progression.Steps.GetByKey(key);

            if(questStep != null)
            {
                GameEvent event_ = questStep.Value.Action;

                if(IsPassive(questStep.Value.Action))
                {
                    switch(event_)
                    {
                        case GameEvent.HaveBuildings:
                            if(step.ContainsParameter("objectType"))
                                progress[key] = GameState.Instance.LevelState.AmountOfBuildingsWithObjectType((LevelObjectProfile.ObjectType) step.GetInt("objectType"));
                            else if(step.ContainsParameter("profileId"))
                                progress[key] = GameState.Instance.LevelState.AmountOfBuildingsWithBaseProfileId(step.GetInt("profileId"));
                            break;

                        case GameEvent.HaveResidents:
                            progress[key] = GameState.Instance.CityState.Residents;
                            break;

                        case GameEvent.HaveTourists:
                            progress[key] = GameState.Instance.CityState.LimitedTourists;
                            break;

                        case GameEvent.HaveStorageLevel:
                            // Stored as 1 or 0, so the step's amount should be 1 for this to
                            // complete.
                            progress[key] = GameProfile.Instance.GetStorageLevelForProfileId(GameState.Instance.CityState.StorageLevel.ProfileId) >= step.GetInt("level") ? 1 : 0;
                            break;

                        case GameEvent.HaveBuildingOpened:
                            progress[key] = 0;
                            List<BuildingState> allOwnedBuildings = GameState.Instance.LevelState.GetAllLevelAndStoredObjectsWithType<BuildingState>();
                            foreach (BuildingState ownedBuilding in allOwnedBuildings)
                            {
                                if (ownedBuilding.ProfileId == step.GetInt("profileId") && ownedBuilding.IsOpened)
                                {
                                    progress[key]++;
                                }
                            }
                            break;

                        case GameEvent.HaveManager:
                            List<BusinessBuildingState> allBusinessBuildings = GameState.Instance.LevelState.GetAllLevelAndStoredObjectsWithType<BusinessBuildingState>();
                            foreach(BusinessBuildingState bb in allBusinessBuildings)
                            {
                                // Only ever raises progress to 1; it is never reset to 0 here, so
                                // a previous value stays.
                                if (bb.IsManagerUnlocked && bb.ProfileId == step.GetInt("buildingProfile"))
                                {
                                    progress[key] = 1;
                                    break;
                                }
                            }
                            break;

                        case GameEvent.HaveBuildingUpgraded:
                            progress[key] = 0;
                            List<BuildingState> allBuildings = new List<BuildingState>();

                            if (step.ContainsParameter("objectType"))
                                allBuildings = GameState.Instance.LevelState.GetAllBuildingsWithObjectType((LevelObjectProfile.ObjectType) step.GetInt("objectType"));
                            else if (step.ContainsParameter("profileId"))
                                allBuildings = GameState.Instance.LevelState.GetAllLevelObjectsWithProfileId<BuildingState>(step.GetInt("profileId"));

                            if (allBuildings.Count > 0)
                            {
                                foreach (BuildingState building in allBuildings)
                                {
                                    // Counts buildings at or above the required level; with
                                    // neither objectType nor profileId set the count stays 0.
                                    if (building.Level >= step.GetInt("level"))
                                    {
                                        progress[key]++;
                                    }
                                }
                            }
                            break;
						case GameEvent.HaveTrainOpened:
							progress[key] = GameState.Instance.TasksState.TrainStation.IsStationOpened ? 1 : 0;
							break;
                        case GameEvent.HaveAirportOpened:
                            progress[key] = GameState.Instance.TasksState.Airport.AirportOpened ? 1 : 0;
                            break;
                        default:
                            break;
                    }
                }
            }
            return currentProgress != progress[key];
        }

        public int NextStep
        {
            get
            {
                // We set this first to "find" issues, when loaded live server quests are set to a state that they are returned after completion by the backend
                // and the local quest profiles are not up to date. Another crash, CheckForTaskCompletion(), would come right after this.
                int step = Profile.Progression.Steps[Profile.Progression.Steps.Count - 1].Key;

                for (int i = 0; i < Profile.Progression.Steps.Count; i++)
                {
                    int thisStep = Profile.Progression.Steps[i].Key;
                    if (IsActionCompleted(thisStep))
                    {
                        continue;
                    }
                    else
                    {
                        step = thisStep;

                        break;
                    }
                }
                
                return step;
            }
        }

        public bool IsInProgress
        {
            get { return Phase.Equals(QuestPhase.InProgress); }
        }

        public bool WasAnyProgressMade()
        {
            foreach (KeyValuePair<int, int> p in progress)
            {
                if (p.Value > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public void AllStepsFinished()
        {
        	SoundManager.Instance.PlaySoundEffect("mycity_quest_solve_whole_quest");
            phase = QuestPhase.Fulfilled;
        }

        public void DialogueViewed()
        {
            IsViewed = true;
            phase = QuestPhase.InProgress;

            // Sometimes, the task progress in the quest is not up to date or the quest should just autocomplete. Check if that's the case. This also triggers
            // whenever a quest dialogue is viewed, but who cares? It's just two functions :)
            if(CheckForTaskCompletion())
            {
                AllStepsFinished();
            }
        }

        public bool IsRewardReady
        {
            get { return Phase.Equals(QuestPhase.Fulfilled); }
        }

        public void RewardCollected()
        {
            phase = QuestPhase.Completed;
        }

        public bool IsNew
        {
            get { return Phase.Equals(QuestPhase.New); }
        }

        public bool IsCompleted
        {
            get { return Phase.Equals(QuestPhase.Completed); }
        }

        public bool IsExpired
        {
            get { return Phase.Equals(QuestPhase.Expired); }
        }

        public void Expire()
        {
            phase = QuestPhase.Expired;
        }

        public void Skip()
        {
        	SoundManager.Instance.PlaySoundEffect("mycity_quest_solve_whole_quest");
            phase = QuestPhase.Fulfilled;
        }

        public void SkipNextStep()
        {
            // Sets progress to exactly the step's target, so the next CheckForTaskCompletion moves
            // past it.
            progress[NextStep] = Profile.Progression.GetStep(NextStep).Amount;

            if(CheckForTaskCompletion())
            {
                AllStepsFinished();
            }
            else
            {
            	SoundManager.Instance.PlaySoundEffect("mycity_quest_solve_one_task");
            }
        }

        public void RenewExpired(long time)
        {
            if (IsExpired)
            {
                // Restarting the timer from the given time gives a full TimedDuration, e.g. time
                // 1000 and duration 600 end at 1600.
                phase = QuestPhase.InProgress;

                SetExpiryTime(time);
            }
        }

        public void AbandonExpired()
        {
            if (IsExpired)
            {
                // Abandoning marks the quest Completed, so it is not kept apart from quests
                // finished normally.
                phase = QuestPhase.Completed;
            }
        }

        public bool CheckForTimeout
        {
            // Only timed quests that are InProgress can time out; New or Fulfilled ones never do.
            get { return Profile.IsTimed && IsInProgress && endTime <= NanoTime.CurrentTime; }
        }

        private void SetExpiryTime(long time)
        {
            this.endTime = time + Profile.TimedDuration;
        }

        public void InitWithQuestProfile(QuestProfile _profile, long time)
        {
            Profile = _profile;
            progress.Clear();

            phase = QuestPhase.New;
            
            // -1 is the "not linked" marker tested by IsLinked.
            linkedBuildingID = -1;

            InitializeProgress();

            if (Profile.IsTimed)
            {
                SetExpiryTime(time);
            }

        }

        private void InitializeProgress()
        {
            // We go through the quest steps
            foreach (Pair<int, QuestStep> step in Profile.Progression.Steps)
            {
                //And add progress entries for the steps that are missing from the list
                if (!progress.ContainsKey(step.Key))
                {
                    progress.Add(step.Key, 0);
                }
            }
        }
        
        public long LinkedBuildingID
        {
            get { return linkedBuildingID; }
        }

        public bool IsLinked
        {
            get { return linkedBuildingID != -1; }
        }

        public void Link(LevelObjectState objectState)
        {
            linkedBuildingID = objectState.ObjectId;
        }

        public void Unlink()
        {
            linkedBuildingID = -1;
        }

        #region Save / Load Methods

        public void Encode(IEncoder coder)
        {
            coder.Add("phase", (int) phase);
            coder.Add("endTime", endTime);
            coder.Add("questId", Profile.ProfileId);
            coder.Add("linkedBuilding", linkedBuildingID);

            // Progress is saved only while it matters; other phases reload with zeroed entries.
            if (IsInProgress || IsExpired)
            {
                coder.Add("progress", progress);
            }
        }

        public bool Decode(IDecoder coder)
        {
            int questId;
            // A missing questId falls back to profile 80000.
            coder.Get("questId", out questId, 80000);
            Profile = GameProfile.Instance.GetProfile<QuestProfile>(questId);

            int phaseInt;
            coder.Get("phase", out phaseInt, 0);
            phase = (QuestPhase) phaseInt;
            coder.Get("linkedBuilding", out linkedBuildingID, -1);
            coder.Get("endTime", out endTime, 0);           

            if (IsInProgress || IsExpired)
            {
                Dictionary<int, int> progress;
                if (coder.Get("progress", out progress))
                {
                    this.progress = progress;
                }
            }
            // Seeds zero entries for steps absent from the saved progress, e.g. steps added to the
            // profile after the save.
            InitializeProgress();

            return true;
        }

        #endregion Save / Load Methods
    }
}
