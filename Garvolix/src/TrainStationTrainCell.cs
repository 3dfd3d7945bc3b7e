/*
 * Drives one train's row in the train station menu. Init chooses between three views. A locked
 * view shows the activation level. A waiting sign shows a countdown coroutine. The train view
 * binds cars to steps in wagon order and locks any extra cars. The pack, collect and speedup
 * actions go through StateManager. Their callbacks chain DOTween sequences of departure, Reinit,
 * and arrival or sign animations, then raise the static OnRefreshMenu. The moving flag, set in
 * TrainDepart and cleared in Reinit, stops UpdateCells while a departure plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using NanoUtils;

public class TrainStationTrainCell : BaseUIElement {
    [SerializeField]
    private Text cityName;
    [SerializeField]
    private RectTransform train;
    [SerializeField]
    private RectTransform sign;
    [SerializeField]
    private RectTransform locked;
    [SerializeField]
    private TrainStationCarCell[] cars;
    [SerializeField]
    private TrainStationSign signInfo;
    [SerializeField]
    private Text levelRequirement;

    [Header("Animation")]
    [SerializeField]
    private RectTransform engine;

    public delegate void RefreshMenu(TrainStationTrainCell cell);
    public static event RefreshMenu OnRefreshMenu;

    /// <summary>
    /// Stored so Reinit can call Init again with the same handler.
    /// </summary>
    private Action insufficientStorageAction;
    public  TrainState State;
    private bool moving;
    /// <summary>
    /// The running countdown, if any. It is stopped on re-init, on speedup and on destroy, so that
    /// no two countdowns run at once.
    /// </summary>
    private Coroutine tickerCoroutine;
    
    public void Init(TrainState state, Action toTriggerWhenStorageIsInsufficient)
    {
        State = state;
        cityName.text = GameState.Instance.CityState.CityName;
        insufficientStorageAction = toTriggerWhenStorageIsInsufficient;

        if (tickerCoroutine != null) StopCoroutine(tickerCoroutine);

        if (!state.IsActivated)
        {
            sign.gameObject.SetActive(false);
            train.gameObject.SetActive(false);
            locked.gameObject.SetActive(true);

            levelRequirement.text = state.Profile.ActivationLevel.ToThousandsString();
        }
        else if (state.IsWaiting)
        {
            sign.gameObject.SetActive(true);
            train.gameObject.SetActive(false);
            locked.gameObject.SetActive(false);
            // The speedup price is the gem cost of the time left until ReturnTime.
            signInfo.Init(state.CurrentCity, Parameters.Instance.GetSpeedupGemsCostForDuration(state.ReturnTime - NanoTime.CurrentTime), state.ReturnTime);

            tickerCoroutine = StartCoroutine(Tick());
        }
        else
        {
            sign.gameObject.SetActive(false);
            train.gameObject.SetActive(true);
            locked.gameObject.SetActive(false);
            for (int i = 0; i < cars.Length; i++)
            {
                if (i < state.Steps.Count)
                {
                    cars[i].Init(state, state.GetStepByWagonOrder(i));
                }
                else
                {
                    cars[i].InitLocked(i, state.Profile, true);
                }
            }
            
            // Holds the ids of trains whose arrival has already been shown. For example, if
            // profile 3 is absent, its arrival plays once and 3 is saved, so later Inits of that
            // train skip the animation.
            HashSet<int> trainSet = NanoPrefs.GetIntHashSet(PreferenceParameters.TrainStationMenuNewTrains);

            if (!trainSet.Contains(state.ProfileId))
            {
                Sequence seq = DOTween.Sequence();
                TrainArrive(seq);

                trainSet.Add(state.ProfileId);
                NanoPrefs.SetIntHashSet(PreferenceParameters.TrainStationMenuNewTrains, trainSet);
            }
        }
    }

    public void UpdateCells()
    {
        // Skips rebinding while the engine is leaving, so the cars keep their packed or collected
        // look until Reinit.
        if (moving)
        {
            return;
        }
        
        for (int i = 0; i < cars.Length; i++)
        {
            if (i < State.Steps.Count)
            {
                cars[i].UpdateCell(State);
            }
            else
            {
                cars[i].InitLocked(i, State.Profile, true);
            }
        }
    }

    /// <summary>
    /// Shows the train and switches each car that has a step to its ready look. Cars without a step
    /// are left unchanged.
    /// </summary>
    void InitPackedOrCollected()
    {
        sign.gameObject.SetActive(false);
        train.gameObject.SetActive(true);
        locked.gameObject.SetActive(false);
        for (int i = 0; i < cars.Length; i++)
        {
            if (cars[i].Step != null)
            {
                cars[i].InitReady();
            }
        }
    }

    void Reinit()
    {
        // Cleared before Init so that UpdateCells works again after an animation.
        moving = false;
        Init(State, insufficientStorageAction);
    }

    IEnumerator Tick()
    {
        // Waits in real-time seconds, so a paused timeScale does not stall the countdown. The loop
        // ends once CheckForReturn reports the train back.
        while (!State.CheckForReturn(NanoTime.CurrentTime))
        {
            signInfo.Tick(State.ReturnTime - NanoTime.CurrentTime);
            yield return new WaitForSecondsRealtime(1f);
        }
        TrainManager.Instance.Update();
        signInfo.Tick(0);

        Sequence seq = DOTween.Sequence();
        HideSign(seq);
        // Reinit runs between hiding the sign and the arrival, so the train view is active when
        // the engine slides in.
        seq.AppendCallback(Reinit);
        TrainArrive(seq);
    }

    void TrainDepart(Sequence seq)
    {
        // Set while the sequence is being built, not when it plays, so updates are blocked from
        // this point on.
        moving = true;
        seq.AppendCallback(PlayTrainDepartingSound);
        seq.Append(engine.DOAnchorPosX(-2300f, 3f).SetEase(Ease.InCubic));
    }

    void TrainArrive(Sequence seq)
    {
        seq.AppendCallback(SetEnginePosition);
        seq.AppendInterval(0.1f);
        seq.AppendCallback(PlayTrainArriveSound);
        seq.Append(engine.DOAnchorPosX(-520f, 3f).SetEase(Ease.OutCubic));
    }

    /// <summary>
    /// Puts the engine at x 1200 so that the arrival tween moves it from there to -520.
    /// </summary>
    void SetEnginePosition()
    {
        engine.anchoredPosition = engine.anchoredPosition.SetX(1200f);
    }

    static void PlayTrainArriveSound() { SoundManager.Instance.PlaySoundEffect("train_arriving_1"); }
    static void PlayTrainDepartingSound() { SoundManager.Instance.PlaySoundEffect("train_leaving_1"); }

    #region Sign animation
    void ShowSign(Sequence seq)
    {
        seq.AppendCallback(() => sign.gameObject.SetActive(true));
        // A zero-length tween flattens the sign first, so it always grows from nothing.
        seq.Append(sign.DOScaleY(0,0));
        seq.Append(sign.DOScaleY(1, 0.5f).SetEase(Ease.OutBack));
    }

    void HideSign(Sequence seq)
    {
        // Activates the sign before shrinking it, so the hide still shows even if the sign was
        // inactive.
        seq.AppendCallback(() => sign.gameObject.SetActive(true));
        seq.Append(sign.DOScaleY(1, 0));
        seq.Append(sign.DOScaleY(0, 0.5f));
    }
    #endregion

    #region Public actions

    public void Button_Shuffle(TrainStationCarCell cell)
    {
        
    }

    public void Button_ShuffleSkip(TrainStationCarCell cell)
    {
        
    }
    public void Button_Pack(TrainStationCarCell cell)
    {
        if (cell == null) return;

        StateManager.Instance.PackTrainOrderStep(State, State.StepIndex(cell.Step), () =>
        {
            SoundManager.Instance.PlaySoundEffect("train_pack_crate");
            // After a pack, IsWaiting means the train has left. The cars show as ready, the engine
            // departs, Reinit swaps to the sign view, and the sign pops in. Otherwise the view is
            // simply rebuilt.
            if (State.IsWaiting)
            {
                InitPackedOrCollected();

                Sequence seq = DOTween.Sequence();
                TrainDepart(seq);
                seq.AppendCallback(Reinit);
                ShowSign(seq);
            }
            else
            {
                Reinit();
            }

            if (OnRefreshMenu != null)
            {
                OnRefreshMenu.Invoke(this);
            }
        });

    }

    public void Button_InstantPack(TrainStationCarCell cell)
    {
        // Acts only while the train station menu is on top. Once the missing resources are bought,
        // it packs through Button_Pack.
        if (MenuManager.Instance.TopMenu is TrainStationMenu)
        {
            StateManager.Instance.ShowRequiredMissingResourcesMenu(cell.Step.Request, "TrainStepCollectiblesBought",
                () =>
                {
                    Button_Pack(cell);
                });
        }
    }

    public void Button_Collect(TrainStationCarCell cell)
    {
        // Captured before collection; this same dictionary drives both the storage check and the
        // reward animation.
        ResourceDictionary reward = cell.Step.Reward.Copy();
        // When over the storage limit, it shows floating text and invokes the handler passed to
        // Init, without collecting.
        if (GameState.Instance.CityState.IsOverStorageLimitIfAdded(reward))
        {
            FloatingTextBillboard.CreateAsChild("Insufficient storage!", cell.transform);
            insufficientStorageAction();
            return;
        }

        StateManager.Instance.CollectTrainOrderStep(State, State.StepIndex(cell.Step), () =>
        {
            AnimationData.Create(reward, cell.RewardPosition).Play();
            SoundManager.Instance.PlaySoundEffect("mycity_collect_collectible");
            // While the train is not ready to leave, it departs and arrives again after Reinit.
            // Otherwise only the view is rebuilt.
            if (!State.IsReadyToLeave)
            {
                InitPackedOrCollected();

                Sequence seq = DOTween.Sequence();
                TrainDepart(seq);
                seq.AppendCallback(Reinit);
                TrainArrive(seq);
                
            }
            else
            {
                Reinit();
            }

            if (OnRefreshMenu != null)
            {
                OnRefreshMenu.Invoke(this);
            }
        });
    }

    public void Button_Speedup()
    {
        StateManager.Instance.TrainOrderSpeedup(State, OnTrainSpeedup);
    }

    void OnTrainSpeedup()
    {
        if (tickerCoroutine != null)
        {
            // Stops the countdown so that it cannot play a second arrival after this one.
            StopCoroutine(tickerCoroutine);
        }

        Sequence seq = DOTween.Sequence();
        HideSign(seq);
        seq.AppendCallback(Reinit);
        TrainArrive(seq);
    }

    void OnDestroy()
    {
        if (tickerCoroutine != null)
        {
            StopCoroutine(tickerCoroutine);
        }
    }
    #endregion
}
