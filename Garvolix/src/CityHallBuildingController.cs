/*
 * City hall controller that collects resident tax on tap and animates a money icon while tax is
 * ready. Outside visits, InitObject wires up edit-mode toggles, a TaxesCollected subscription, a
 * one-time FeatureLockChanged subscription for the Taxes unlock and a repeating readiness check.
 * OnDestroy undoes all of these. The Animator's Active bool is set only when money is ready and
 * edit mode is off.
 */
using System.Collections;
using UnityEngine;

public class CityHallBuildingController : CityBuildingController
{
    private CityManager manager;
    private Animator animator;
    private Transform money;
    private bool editModeActive;
    private bool moneyActive;
    private EventSubscription collectSub;
    private EventSubscription unlockSub;
    private IEnumerator refreshRoutine;

    protected override void InitObject(LevelObjectState objState)
    {
        base.InitObject(objState);
        if (!GameController.Instance.VisitManager.IsVisiting)
        {
            editModeActive = LevelController.Instance.EditModeActive;
            manager = GameController.Instance.CityManager;
            animator = meshNode.GetComponent<Animator>();
            LevelController.OnEditModeToggled += ToggledEditMode;
            collectSub = EventSubscription.Create(GameEvent.TaxesCollected, TaxesCollected);
            EventManager.Instance.Subscribe(collectSub, false);
            unlockSub = EventSubscription.Create(GameEvent.FeatureLockChanged, TaxesUnlocked);
            EventManager.Instance.Subscribe(unlockSub, false);
            // The "money" node anchors the collection animation. HandleTap falls back to the
            // building's top position when the node is not found.
            money = NanoUtils.Utility.FindInSubtree(animator.transform, "money");
            refreshRoutine = Refresh();
            // Runs on NanoScheduler rather than on this component, so OnDestroy stops it
            // explicitly.
            NanoScheduler.Instance.StartCoroutine(refreshRoutine);
        }
    }

    protected override void HandleTap()
    {
        // When tax is ready, a tap collects it and animates from the money node; otherwise it
        // opens the city hall menu.
        if (manager.IsResidentTaxReady())
        {
            ResourceDictionary resources = StateManager.Instance.CollectResidentsTax();
            Vector3 position = (!(money == null)) ? money.transform.position : (base.transform.position + GetTopPosition());
            AnimationData.Create(Camera.main.WorldToViewportPoint(position), resources.GetResourceMap()).Play();
            SoundManager.Instance.PlaySoundEffect("sold_collect_money");
            UpdateMoneyIcon();
        }
        else
        {
            MenuManager.Instance.ShowMenu(CityHallMenu.Create());
        }
    }

    private void TaxesCollected(EventData eventData)
    {
        UpdateMoneyIcon();
    }

    private void TaxesUnlocked(EventData eventData)
    {
        if (eventData.Get("feature", Feature.None) == Feature.Taxes)
        {
            UpdateMoneyIcon();
            // After Taxes unlocks, the subscription is dropped and nulled so OnDestroy does not
            // unsubscribe it a second time.
            EventManager.Instance.Unsubscribe(unlockSub);
            unlockSub = null;
        }
    }

    private IEnumerator Refresh()
    {
        // The first check runs after half a second, then once every 60 seconds until the coroutine
        // is stopped.
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            UpdateMoneyIcon();
            yield return new WaitForSeconds(60f);
        }
    }

    private void UpdateMoneyIcon()
    {
        SetMoneyActive(manager.IsResidentTaxReady());
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        LevelController.OnEditModeToggled -= ToggledEditMode;
        if (collectSub != null)
        {
            EventManager.Instance.Unsubscribe(collectSub);
        }
        if (unlockSub != null)
        {
            EventManager.Instance.Unsubscribe(unlockSub);
        }
        // NanoScheduler is checked first because it may already be gone during teardown.
        if (NanoScheduler.Instance != null && refreshRoutine != null)
        {
            NanoScheduler.Instance.StopCoroutine(refreshRoutine);
            refreshRoutine = null;
        }
    }

    private void ToggledEditMode(bool isOn)
    {
        editModeActive = isOn;
        if (animator)
        {
            animator.SetBool("Active", moneyActive && !editModeActive);
        }
    }

    public void SetMoneyActive(bool active)
    {
        moneyActive = active;
        // The stored flag is applied to the Animator only while it is active and enabled;
        // ToggledEditMode reapplies it later.
        if ((bool)animator && animator.isActiveAndEnabled)
        {
            animator.SetBool("Active", moneyActive && !editModeActive);
        }
    }
}
