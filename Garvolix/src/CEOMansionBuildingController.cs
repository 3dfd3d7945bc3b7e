/*
 * Drives a star animation on the CEO mansion in the player's own city: the Animator's Active bool
 * is set only when the star is on and edit mode is off. Outside visits, InitObject caches the
 * Animator, registers with the AchievementManager and follows edit-mode toggles. Start reapplies a
 * star flag that was set before the Animator was ready.
 */
using UnityEngine;

public class CEOMansionBuildingController : CityBuildingController
{
    private AchievementManager manager;
    private Animator animator;
    private bool editModeActive;
    private bool starActive;

    protected override void InitObject(LevelObjectState objState)
    {
        base.InitObject(objState);
        if (!GameController.Instance.VisitManager.IsVisiting)
        {
            editModeActive = LevelController.Instance.EditModeActive;
            manager = GameController.Instance.AchievementManager;
            animator = meshNode.GetComponent<Animator>();
            manager.SetMansion(this);
            LevelController.OnEditModeToggled += ToggledEditMode;
        }
    }

    private void Start()
    {
        SetStarActive(starActive);
    }

    private void ToggledEditMode(bool isOn)
    {
        editModeActive = isOn;
        // Skipped until the Animator exists and is initialized.
        if ((bool)animator && animator.isInitialized)
        {
            animator.SetBool("Active", starActive && !editModeActive);
        }
    }

    public void SetStarActive(bool active)
    {
        starActive = active;
        if ((bool)animator && animator.isInitialized)
        {
            animator.SetBool("Active", starActive && !editModeActive);
        }
    }
}
