/*
 * Holds world-tracking billboards and keeps their drawing order matched to their depth. Tracked
 * billboards live in a linked list that each Update re-tracks and insertion-sorts by local z, and
 * every frameInterval frames the list order is copied into sibling indices. Visibility is global:
 * all billboards stay hidden until the intro animation event, and showing is deferred to the end
 * of a frame. Billboards whose IsVisit flag does not match this manager's mode are parked hidden
 * under untrackedNode and never tracked. At most one tooltip billboard is kept, and adding a new
 * one closes the old.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BillboardManager : BaseUIElement
{
	#region SerializedFields
	#pragma warning disable 0649
	[SerializeField]
	protected RectTransform untrackedNode;
	#pragma warning restore 0649

	/// <summary>
	/// Sibling indices are re-synced only on every frameInterval-th Update.
	/// </summary>
	[SerializeField]
	private int frameInterval = 10;

	[SerializeField]
	private bool billboardsVisible = false;

	#endregion

	#region privateInstance
	/// <summary>
	/// Set by a removal so the next Update skips the sibling sync, then cleared there.
	/// </summary>
	private bool isRemoving = false;

	private BillboardBaseMenu tooltip;

	protected List<BillboardBaseMenu> untrackedBillboards = new List<BillboardBaseMenu>();

	private EventSubscription introAnimationSubscription;
	#endregion

	#region properties
	/// <summary>
	/// Kept in descending localPosition.z order, so larger z gets a lower sibling index and is
	/// drawn first.
	/// </summary>
	public LinkedList<BillboardBaseMenu> AllBillboards { get; private set; }

	public bool BillboardsVisible {
		get { return billboardsVisible; }
		// Showing waits until the end of the frame for each billboard, while hiding happens at
		// once.
		set {
			billboardsVisible = value;

			if(billboardsVisible) {
				foreach(BillboardBaseMenu billboard in AllBillboards) {
					StartCoroutine(RefreshWithFrameDelay(billboard));
				}
			} else {
				foreach(BillboardBaseMenu billboard in AllBillboards) {
					billboard.SetVisible(false);
				}
			}

		}
	}
	#endregion

	private long currentFrameInInterval;

	public static BillboardManager Create(Transform parent, bool isVisit = false) {
		return Instantiate(isVisit ? Assets.Load<BillboardVisitManager>("Prefabs/BillboardVisitManager", null) : Assets.Load<BillboardManager>("Prefabs/BillboardManager", null), parent);
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected void Awake() {
		AllBillboards = new LinkedList<BillboardBaseMenu>();
		// AllBillboards must exist before this, because the setter iterates it.
		BillboardsVisible = false;
		introAnimationSubscription = EventSubscription.Create(GameEvent.IntroAnimationFinished, new System.Action<EventData>(OnIntroAnimationDone), null);
		EventManager.Instance.Subscribe(introAnimationSubscription, false);
	}

	protected void OnIntroAnimationDone(EventData data) {
		BillboardsVisible = true;
	}

	/// <summary>
	/// Adds a Billboard and controls to the Billboard manager.
	/// </summary>
	/// <param name="billboard">Billboard to add.</param>
	public virtual void AddBillboardMenu(BillboardBaseMenu billboard, float secondDelay = 0) {
		// Non-visit billboards are tracked. Visit billboards are parked hidden under untrackedNode
		// and kept out of AllBillboards.
		if(!billboard.IsVisit) {
			AddBillboardMenuBase(billboard, secondDelay);
		} else { // untrackedNode handling
			billboard.SetVisible(false);
			billboard.transform.SetParent(untrackedNode, false);
			untrackedBillboards.Add(billboard);
		}
	}

	protected void AddBillboardMenuBase(BillboardBaseMenu billboard, float secondDelay = 0) {
		billboard.transform.SetParent(gameObject.transform, false);
		// While hidden, a newly added billboard stays invisible until BillboardsVisible turns
		// true.
		if(billboardsVisible) {
			if(secondDelay == 0) {
				StartCoroutine(RefreshWithFrameDelay(billboard));
			} else {
				StartCoroutine(ShowWithTimeDelay(billboard, secondDelay));
			}
		} else {
			billboard.SetVisible(false);
		}
		billboard.IsTracked = true;
		AllBillboards.AddLast(billboard);
		// A new tooltip closes the previous one.
		if(billboard.BillboardType == BillboardType.Tooltip) {
			ClearTooltip();
			tooltip = billboard;
		}
	}

	public virtual void RemoveBillboardMenu(BillboardBaseMenu billboard) {
		// RemoveBillboardMenuBase still runs for a parked billboard; LinkedList.Remove just
		// returns false when the item is absent.
		if(billboard.IsVisit) {
			untrackedBillboards.Remove(billboard);
		}
		RemoveBillboardMenuBase(billboard);
	}

	protected void RemoveBillboardMenuBase(BillboardBaseMenu billboard) {
		AllBillboards.Remove(billboard);
		isRemoving = true;
		if(tooltip == billboard) {
			tooltip = null;
		}
	}

	public void Reset() {
		// Snapshots are iterated so the loops stay valid even if DestroySelf changes AllBillboards
		// or untrackedBillboards.
		List<BillboardBaseMenu> activeBillboards = new List<BillboardBaseMenu>(AllBillboards.Count);
		foreach(BillboardBaseMenu billboard in AllBillboards) {
			activeBillboards.Add(billboard);
		}

		for(int i = 0; i < activeBillboards.Count; i++) {
			activeBillboards[i].DestroySelf();
		}

		List<BillboardBaseMenu> parkedBillboards = new List<BillboardBaseMenu>(untrackedBillboards);
		for(int i = 0; i < parkedBillboards.Count; i++) {
			parkedBillboards[i].DestroySelf();
		}
		untrackedBillboards.Clear();
	}

	private IEnumerator RefreshWithFrameDelay(BillboardBaseMenu billboard) {
		yield return new WaitForEndOfFrame();
		// Unity's null check skips a billboard destroyed during the wait.
		if(billboard != null) {
			billboard.SetVisible(BillboardsVisible);
		}
	}

	private IEnumerator ShowWithTimeDelay(BillboardBaseMenu billboard, float seconds) {
		// Hidden at once and then shown after the delay with whatever the global flag is at that
		// time.
		billboard.SetVisible(false);
		yield return new WaitForSeconds(seconds);
		if(billboard != null) {
			billboard.SetVisible(BillboardsVisible);
		}
	}

	/// <summary>
	/// Clears the tooltip.
	/// </summary>
	public void ClearTooltip() {
		if(tooltip != null) {
			tooltip.Close();
		}
	}

	#region updating methods
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		if(AllBillboards.Count == 0) {
			return;
		}

		// Insertion sort: each node from the second on walks back past predecessors with smaller z
		// and is moved before them. For example, z values [5,3,8] become [8,5,3] when 8 moves to
		// the front.
		AllBillboards.First.Value.TrackObject();
		for(LinkedListNode<BillboardBaseMenu> current = AllBillboards.First.Next; current != null; current = current.Next) {
			current.Value.TrackObject();

			LinkedListNode<BillboardBaseMenu> insertLocation = current;
			while(insertLocation.Previous != null && insertLocation.Previous.Value.RectTransform.localPosition.z < current.Value.RectTransform.localPosition.z) {
				insertLocation = insertLocation.Previous;
			}

			if(insertLocation == current) {
				continue;
			}

			LinkedListNode<BillboardBaseMenu> prev = current.Previous;
			AllBillboards.Remove(current);
			AllBillboards.AddBefore(insertLocation, current);

			if(prev == null) {
				break;
			}

			// Resuming from the old predecessor makes the loop continue with the node that
			// followed the moved one.
			current = prev;
		}

		int index = 0;
		if(!isRemoving) {
			// The post-increment makes the sync run on counts 0, 10, 20 and so on with the default
			// interval, writing indices only where they differ.
			if(currentFrameInInterval++ % frameInterval == 0) {
				for(LinkedListNode<BillboardBaseMenu> node = AllBillboards.First; node != null; node = node.Next) {
					if(node.Value.RectTransform.GetSiblingIndex() != index) {
						node.Value.RectTransform.SetSiblingIndex(index);
					}
					index++;
				}
			}
		}
		isRemoving = false;
	}
	#endregion

	/// <summary>
	/// Destroys every tracked and parked billboard and drops the intro subscription before
	/// destroying the manager.
	/// </summary>
	public override void DestroySelf() {
		Reset();
		EventManager.Instance.Unsubscribe(introAnimationSubscription);
		base.DestroySelf();
	}
}
