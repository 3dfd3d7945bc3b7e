/*
 * Renders one captured log entry as a list row: Init stores the entry, shows the icon for its
 * severity, sets a shortened copy of its text and alternates the background colour by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugLogCellView : MonoBehaviour {
  public Color oddColor;
  public Color evenColor;
  public Text textLabel;
  public Image background;

  public GameObject InfoIcon;
  public GameObject WarningIcon;
  public GameObject ErrorIcon;
  public int MaxLines = 2;
  public int MaxChars = 256;

  public DevConsole.DevLogLine LogLine;
  public int Index;
  public LogType LogType;

  public void Init(DevConsole.DevLogLine logLine, int index) {
    this.Index = index;

    LogLine = logLine;
    LogType = LogLine.LogType;

    InfoIcon.SetActive(this.LogType == LogType.Log);
    WarningIcon.SetActive(this.LogType == LogType.Warning);
    ErrorIcon.SetActive(this.LogType != LogType.Log && this.LogType != LogType.Warning);

    textLabel.text = FormatLog(logLine.Text);
    background.color = index % 2 == 0 ? evenColor : oddColor;
  }

  /// <summary>
  /// Cuts the text at the MaxLines-th newline or after MaxChars characters, whichever comes first;
  /// e.g. with MaxLines 2, "a\nb\nc" breaks at index 3 on the second newline and yields "a\nb".
  /// </summary>
  protected string FormatLog(string input) {
    int lines = 1;
    int ci = 0;

    for (; ci < input.Length && ci < MaxChars; ci++) {
      if (input[ci] == '\n') {
        if (lines >= MaxLines) {
          break;
        } else {
          lines += 1;
        }
      }
    }

    if (ci < input.Length) {
      return input.Substring(0, ci);
    } else {
      return input;
    }
  }

  public string FormattedStackTrace() {
    var formatted = LogLine.StackTrace + "\n\n" + LogLine.Text;
    return formatted.Substring(0, Mathf.Clamp(formatted.Length, 0, 10000));
  }
}
