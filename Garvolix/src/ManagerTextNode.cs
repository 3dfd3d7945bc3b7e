/*
 * Pops up a manager speech bubble: hire lines always appear, while mood lines appear with a chance
 * that shrinks as more lines are shown. The show count and the set of managers already seen are
 * static, so every instance shares them. Show sets the formatted text, sizes the box to the line
 * count, opens it, and schedules Hide after 5 s.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public class ManagerTextNode : MonoBehaviour {
    [SerializeField] private string DefaultHire = "Hey, thanks for hiring me, you won't regret this!";
    [SerializeField] private string DefaultMood = "Hello there!";
    [SerializeField] private RunningText line;
    [SerializeField] private Animator textboxAnimator;
    private static int timesShown;

    private static readonly HashSet<int> usedManagers = new HashSet<int>();

    public void ShowMood(ManagerProfile profile) {
        if (profile == null) return;
        if (ShouldShow(profile.ProfileId)) {
            timesShown++;
            Show(profile.MoodLines.Count > 0 ? profile.MoodLines.Random() : DefaultMood);
        }
        // The manager is recorded even when no line was shown, so later rolls for it use the lower
        // chance.
        usedManagers.Add(profile.ProfileId);
    }

    public void ShowHire(ManagerProfile profile) {
        if (profile == null) return;
        timesShown++;
        Show(profile.HireLines.Count > 0 ? profile.HireLines.Random() : DefaultHire);
    }

    private static bool ShouldShow(int managerId) {
        // Chance is 0.9 minus 0.1 per line shown, clamped to 0.2..1, then cut tenfold for a seen
        // manager: 0 shown and new gives 0.9, 3 shown gives 0.6, 7 or more gives 0.2, and a seen
        // manager at that floor gets 0.02.
        var p = Mathf.Clamp(0.9f - timesShown * 0.1f, 0.2f, 1f) * (usedManagers.Contains(managerId) ? 0.1f : 1f);
        return UnityEngine.Random.value < p;
    }

    private void Show(string text) {
        line.text = NanoText.Format(text);
        textboxAnimator.gameObject.SetActive(true);
        textboxAnimator.GetComponent<TextboxSizer>().Resize(line.Lines);
        textboxAnimator.SetBool("Active", true);
        // Hide is invoked by name; calling Hide directly cancels this pending call.
        Invoke("Hide", 5f);
    }

    public void Hide() {
        CancelInvoke("Hide");
        if (textboxAnimator.isActiveAndEnabled) {
            textboxAnimator.SetBool("Active", false);
        }
    }
}
