/*
 * While enabled, collects every Unity log message into a shared list for display. The lazily
 * created singleton subscribes to the threaded log event, so entries may be added from other
 * threads; writers and readers lock the list itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevConsole {
  private static DevConsole instance = null;

  public class DevLogLine {
    public string Text;
    public string StackTrace;
    public LogType LogType;

    public DevLogLine(string text, string stackTrace, LogType logType) {
      this.Text = text;
      this.StackTrace = stackTrace;
      this.LogType = logType;
    }
  }

  public List<DevLogLine> LogList = new List<DevLogLine>();
  public bool IsEnabled;

  private DevConsole() {
    IsEnabled = true;
    Application.logMessageReceivedThreaded += HandleLog;
  }

  public static DevConsole Instance {
    get {
      if (instance == null) {
        instance = new DevConsole();
      }
      return instance;
    }
  }

  private void HandleLog(string logString, string stackTrace, LogType type) {
    lock (LogList) {
      LogList.Add(new DevLogLine(logString, stackTrace, type));
    }
  }

  public void Toggle() {
    IsEnabled = !IsEnabled;

    // Removing before re-adding keeps HandleLog attached at most once, whatever the prior state.
    Application.logMessageReceivedThreaded -= HandleLog;
    if (IsEnabled) {
      Application.logMessageReceivedThreaded += HandleLog;
    }
  }
}
