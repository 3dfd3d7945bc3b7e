/*
 * Shows a tracked billboard listing reward resources, animates their icons and runs a
 * caller-supplied action when the reward is collected. The public Create overloads load the
 * billboard, set what it follows and its offset, and store the resource map and callback; the
 * With… methods then adjust it fluently. On Start, and whenever the map is replaced or merged,
 * RefreshReward rebuilds the layout and staggers each icon's pop and wobble. OnCollectClicked
 * plays a sound chosen from the tracked or parent building type, clears the tooltip and invokes
 * the stored action.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardBillboard : BillboardBaseMenu
{
	/// <summary>
	/// Resource amounts shown by the layout; the map overloads store the caller's dictionary
	/// itself, so AddResourceDictionary also changes that caller's dictionary.
	/// </summary>
	public Dictionary<GameResource, int> ResourceMap;

	private Action onCollectAction;
    private LevelObjectController levelObject;
    /// <summary>
    /// Fallback for PlayDefaultCollectSound when the tracked object carries no
    /// LevelObjectController.
    /// </summary>
    private LevelObjectController parentBuilding;
    [SerializeField]
    public ResourceLayout ResourceLayout;
    [SerializeField]
    private GameObject bajadera;
    private string collectSound;
    private int zOffset;
    public override int ZOffset { get { return zOffset; } }

    public static RewardBillboard Create(LevelObjectController trackedBuilding, ResourceDictionary resourceDictionary, Action collectAction)
    {
        RewardBillboard rewardBillboard = Create(trackedBuilding);

        rewardBillboard.ResourceMap = resourceDictionary.GetResourceMap();
        rewardBillboard.onCollectAction = collectAction;

        return rewardBillboard;
    }

    public static RewardBillboard Create(LevelObjectController trackedBuilding, Dictionary<GameResource, int> resourceMap, Action collectAction)
    {
        RewardBillboard rewardBillboard = Create(trackedBuilding);

        rewardBillboard.ResourceMap = resourceMap;
        rewardBillboard.onCollectAction = collectAction;

        return rewardBillboard;
    }

    /// <summary>
    /// Shared by the building overloads: the billboard sits one unit above the building's bottom
    /// position, and levelObject is kept so RefreshOffset can recompute that position later.
    /// </summary>
    private static RewardBillboard Create(LevelObjectController trackedBuilding)
    {
        RewardBillboard rewardBillboard = Load<RewardBillboard>();

        rewardBillboard.levelObject = trackedBuilding;
        rewardBillboard.TrackedObject = trackedBuilding.gameObject;
        rewardBillboard.Offset = trackedBuilding.GetBottomPosition();
        rewardBillboard.Offset.y++;

        return rewardBillboard;
    }

    /// <summary>
    /// GameObject overloads leave levelObject unset, so RefreshOffset keeps the fixed Vector3.up
    /// offset.
    /// </summary>
    public static RewardBillboard Create(GameObject trackedObject, Dictionary<GameResource, int> resourceMap, Action collectAction)
    {
        RewardBillboard rewardBillboard = Load<RewardBillboard>();

        rewardBillboard.TrackedObject = trackedObject;
        rewardBillboard.ResourceMap = resourceMap;
        rewardBillboard.onCollectAction = collectAction;
        rewardBillboard.Offset = Vector3.up;

        return rewardBillboard;
    }

    public static RewardBillboard Create(GameObject trackedObject, Dictionary<GameResource, int> resourceMap, Action collectAction, LevelObjectController parentBuilding)
    {
        var rewardBillboard = Create(trackedObject, resourceMap, collectAction);
        rewardBillboard.parentBuilding = parentBuilding;
        return rewardBillboard;
    }

    public RewardBillboard WithStandardPriority()
    {
        this.BillboardType = global::BillboardType.Standard;
        return this;
    }

    public RewardBillboard WithCollectSound(string sound)
    {
        this.collectSound = sound;
        return this;
    }

    public RewardBillboard WithZOffset(int offset)
    {
        this.zOffset = offset;
        return this;
    }

    private void Start()
	{
		RefreshReward();
	}

	public void DoTheBajadera()
	{
		bajadera.transform.localScale = Vector3.zero;
		bajadera.transform.DOScale(Vector3.one, 0.25f);
		bajadera.SetActive(true);
	}

	/// <summary>
	/// Adds amounts per key, for example {Cash: 10} merged with {Cash: 5} and another resource at 3
	/// gives Cash 15 plus that resource at 3; ResourceMap must already be non-null.
	/// </summary>
	public void AddResourceDictionary(ResourceDictionary resourceDictionary)
	{
		foreach (KeyValuePair<GameResource, int> current in resourceDictionary.GetResourceMap())
		{
			if (ResourceMap.ContainsKey(current.Key))
			{
				ResourceMap[current.Key] += current.Value;
			}
			else
			{
				ResourceMap.Add(current.Key, current.Value);
			}
		}
		RefreshReward();
	}

	public void RefreshWithResourceDictionary(ResourceDictionary resourceDictionary)
	{
		ResourceMap = resourceDictionary.GetResourceMap();
		RefreshReward();
	}

	public void RefreshWithResourceMap(Dictionary<GameResource, int> resourceMap)
	{
		ResourceMap = resourceMap;
		RefreshReward();
	}

	/// <summary>
	/// The map must be set before this runs, since Start calls it right after creation.
	/// </summary>
	private void RefreshReward()
	{		
		ResourceLayout.InitWithResourceMap(ResourceMap);

		// Each cell pops 0.1 s after the previous one, and its wobble starts 0.3 s earlier than
		// the previous one: with three cells the pops start at 0.1, 0.2 and 0.3 and the wobbles at
		// 2.7, 2.4 and 2.1.
		float popDelay = 0f;
		float wobbleDelay = 3f;
		foreach (KeyValuePair<GameResource, ResourceLayoutCell> current in ResourceLayout.Cells)
		{
			current.Value.Icon.transform.localScale = Vector3.zero;
			popDelay += 0.1f;
			current.Value.Icon.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(popDelay);
			wobbleDelay -= 0.3f;
			WobbleWithDelay(current.Value.Icon.transform, wobbleDelay);
		}

        // The created event is raised only for an active billboard, popDelay seconds later, which
        // is when the last icon's pop starts.
        if (gameObject.activeSelf)
        {
            ExecuteAfterSeconds(delegate
            {
                EventManager.Instance.CallEvent(GameEvent.RewardBillboardCreated);
            }, popDelay);
        }
    }

	/// <summary>
	/// The sound plays only when CanGive accepts the map, but the tooltip is cleared and the
	/// callback runs either way.
	/// </summary>
	public void OnCollectClicked()
	{
		if (TransactionManager.Instance.CanGive(ResourceDictionary.CreateWithResourceMap(ResourceMap)))
		{
			if(string.IsNullOrEmpty(collectSound))
			{
				PlayDefaultCollectSound();
			}
			else
			{
                SoundManager.Instance.PlaySoundEffect(collectSound);
            }
        }
        MenuManager.Instance.BillboardManager.ClearTooltip();
        if (onCollectAction != null)
		{
			onCollectAction();
		}
	}

	/// <summary>
	/// Picks the sound from the tracked object's LevelObjectController, or from parentBuilding if
	/// it has none; types not listed keep "mycity_collect".
	/// </summary>
	public void PlayDefaultCollectSound()
	{
		GameObject trackedObject = this.TrackedObject;
		LevelObjectController levelObjectController = null;

		if (trackedObject != null)
        {
			levelObjectController = trackedObject.GetComponent<LevelObjectController>();
		}

		if(levelObjectController == null)
        {
			levelObjectController = this.parentBuilding;
		}

		string sound = "mycity_collect";

		if (levelObjectController != null && levelObjectController is CityPortBuildingController)
        {
			sound = "mycity_collect_reward";
		}
		else if (levelObjectController != null && levelObjectController is AirportBuildingController)
		{
			sound = "mycity_collect_reward";
		}
		else if (levelObjectController != null && levelObjectController is MaterialShopBuildingController)
		{
			sound = NanoUtils.Utility.Random(Sound.CollectRewardWarehouseSounds);
		}
		else if (levelObjectController != null && levelObjectController is BusinessBuildingController)
		{
			sound = NanoUtils.Utility.Random(Sound.CollectRewardEventSounds);
		}
		else if (ResourceMap.Count > 1 || !ResourceMap.ContainsKey(GameResource.Cash))
		{
			sound = "mycity_collect";
		}

		SoundManager.Instance.PlaySoundEffect(sound);
	}

	/// <summary>
	/// Positions are captured at call time: the icon rises 20 units and returns twice, rests 2 s
	/// and repeats without end. The sequence stays paused until a zero-length tween with the given
	/// delay completes.
	/// </summary>
	protected void WobbleWithDelay(Transform node, float delay)
	{
		Sequence s = DOTween.Sequence()
			.Append(node.DOLocalMoveY(node.localPosition.y + 20f, 0.5f).SetEase(Ease.InSine))
			.Append(node.DOLocalMove(node.localPosition, 0.5f).SetEase(Ease.OutSine))
			.Append(node.DOLocalMoveY(node.localPosition.y + 20f, 0.5f).SetEase(Ease.InSine))
			.Append(node.DOLocalMove(node.localPosition, 0.5f).SetEase(Ease.OutSine))
			.AppendInterval(2f)
			.SetLoops(-1);

		s.Pause();
		node.DOLocalMove(node.localPosition, 0f).SetDelay(delay)
			.OnComplete(delegate ()
			{
				s.Play();
			})
			.Play();
	}

    public override void RefreshOffset()
    {
        if (levelObject != null)
        {
            Offset = levelObject.GetBottomPosition();
            Offset.y++;
        }
    }
}
