/*
 * Shows the DevConsole's collected log lines as cloned rows under Content and filters them by
 * severity. Each frame, while the console is enabled, Update appends a row for every entry past
 * nextLine, holding the list's lock as the logger does. Clicking a row puts its stack trace into
 * the detail text. The three toggles flip a severity flag and re-run Filter over existing rows,
 * while new rows read the same flags when created.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevConsoleView : MonoBehaviour {
  public GameObject DebugLineCell;
  public Transform Content;
  public Text StackTrace;
  public Text ToggleButtonLabel;

  /// <summary>
  /// Index of the next DevConsole entry without a row; it is not reset by Clear, so cleared entries
  /// are not shown again.
  /// </summary>
  int nextLine = 0;

  bool info = true;
  bool warning = true;
  bool error = true;

  private void Start() {
    // The template cell is hidden so only clones show; AddCell then activates or leaves each clone
    // hidden by severity.
    DebugLineCell.SetActive(false);
  }

  private void Update() {
    DevConsole console = DevConsole.Instance;
    if (console.IsEnabled) {
      lock (console.LogList) {
        while (nextLine < console.LogList.Count) {
          AddCell(console.LogList[nextLine], nextLine);
          nextLine++;
        }
      }
    }
  }

  private void AddCell(DevConsole.DevLogLine line, int index) {
    var cell = GameObject.Instantiate(DebugLineCell);
    cell.transform.SetParent(Content, false);

    var deugCell = cell.GetComponent<DebugLogCellView>();
    deugCell.Init(line, index);

    switch (deugCell.LogType)
    {
      case LogType.Log:
        cell.SetActive(info);
        break;
      case LogType.Warning:
        cell.SetActive(warning);
        break;
      case LogType.Error:
      case LogType.Assert:
      case LogType.Exception:
        cell.SetActive(error);
        break;
    }
  }

  public void CellClicked (DebugLogCellView cell) {
    if (cell.LogLine != null) {
      StackTrace.text = cell.FormattedStackTrace();
    }
  }


  public void Filter() {
    foreach (var child in Content) {
      var cell = ((Transform)child).GetComponent<DebugLogCellView>();

      if(cell) {
        if(cell.LogLine == null) {
          cell.gameObject.SetActive(false);
        }
        else {
          switch (cell.LogType)
          {
            case LogType.Log:
              cell.gameObject.SetActive(info);
              break;
            case LogType.Warning:
              cell.gameObject.SetActive(warning);
              break;
            case LogType.Error:
            case LogType.Assert:
            case LogType.Exception:
              cell.gameObject.SetActive(error);
              break;
          }
        }
      }
    }
  }

  public void Clear() {
    for (int i = 0; i < Content.childCount; i++) {
      // Skips the hidden template so later rows can still be cloned from it.
      if (Content.GetChild(i) != DebugLineCell.transform) { Destroy(Content.GetChild(i).gameObject); }
    }
  }

  public void InfoToggle () {
    info = !info;
    Filter();
  }

  public void WarningToggle () {
    warning = !warning;
    Filter();
  }

  public void ErrorToggle () {
    error = !error;
    Filter();
  }

  public void Toggle() {
    var instance = DevConsole.Instance;
    instance.Toggle();
    ToggleButtonLabel.text = instance.IsEnabled ? "Disable" : "Enable";
  }
}
