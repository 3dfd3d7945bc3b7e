/*
 * A tagged, coloured logger that writes each message to the Unity console and to Bugfender. Each
 * instance holds a tag, a colour, an optional sender and an on/off switch. Every public log method
 * funnels into GenericLog, which refreshes the tag from the sender, builds a coloured header and
 * chooses the console call and the Bugfender severity. The static Info, Debug and similar helpers
 * lazily create one shared global logger and forward to it.
 */
using System.Diagnostics;
using System;

using UnityEngine;

public class NanoLog
{
#region LOG SYSTEM OPTIONS

/// <summary>
/// The development filter lists all six levels; the production filter leaves out Debug and Assert.
/// </summary>
public static readonly NanoLogLevel[] DEVELOPMENT_LOG_FILTER = new NanoLogLevel[] {
    NanoLogLevel.Debug,
    NanoLogLevel.Info,
    NanoLogLevel.Warning,
    NanoLogLevel.Assert,
    NanoLogLevel.Error,
    NanoLogLevel.Exception
};
public static readonly NanoLogLevel[] PRODUCTION_LOG_FILTER = new NanoLogLevel[] {
    NanoLogLevel.Info,
    NanoLogLevel.Warning,
    NanoLogLevel.Error,
    NanoLogLevel.Exception
};
public static readonly bool LOG_BUGFENDER_DEV = true;
public static readonly bool LOG_BUGFENDER_PROD = true;
public static readonly bool LOG_TIMESTAMPS = true;
public static readonly bool LOG_BUGFENDER_ONLY = false;

#endregion

	private string tag;
	private object sender;
	private Color color;
	/// <summary>
	/// GenericLog checks this first, so a disabled logger drops messages even though their
	/// arguments were already evaluated by the caller.
	/// </summary>
	private bool isLogging;
	
	public bool Enabled { get { return isLogging; } set { isLogging = value; } }
	
	/// <summary>
	/// Sets the sender, will extract the name of the sender and optionally use the supplier (if available).
	/// </summary>
	public void SetSender(object sender)
	{
		this.sender = sender;
	}
	
	/// <summary>
	/// Logs an information message.
	/// </summary>
    [Conditional("LOG_INFO")]
    [Conditional("UNITY_EDITOR")]
	public void I(string format, params object[] args)
	{
		GenericLog(NanoLogLevel.Info, false, format, args);
	}
	
	/// <summary>
	/// Logs a debug message.
	/// </summary>
    [Conditional("LOG_DEBUG")]
    [Conditional("UNITY_EDITOR")]
	public void D(string format, params object[] args)
	{
		GenericLog(NanoLogLevel.Debug, false, format, args);
	}
	
	/// <summary>
	/// Logs a warning message.
	/// </summary>
    [Conditional("LOG_WARNING")]
    [Conditional("UNITY_EDITOR")]
	public void W(string format, params object[] args)
	{
		GenericLog(NanoLogLevel.Warning, false, format, args);
	}
	
	/// <summary>
	/// Logs an error message.
	/// </summary>
    [Conditional("LOG_ERROR")]
    [Conditional("UNITY_EDITOR")]
	public void E(string format, params object[] args)
	{
		GenericLog(NanoLogLevel.Error, false, format, args);
	}
	
	/// <summary>
	/// Logs an assert message.
	/// </summary>
    [Conditional("LOG_ASSERT")]
    [Conditional("UNITY_EDITOR")]
	public void A(string format, params object[] args)
	{
		GenericLog(NanoLogLevel.Assert, false, format, args);
	}
	
	/// <summary>
	/// Logs an exception.
	/// </summary>
    [Conditional("LOG_EXCEPTION")]
    [Conditional("UNITY_EDITOR")]
	public void X(Exception exception, UnityEngine.Object context = null)
	{
		// Exception.ToString carries the type, message and stack trace.
		string format = exception.ToString();
		// The exception text is logged raw, so braces in it print literally.
		GenericLog(NanoLogLevel.Exception, true, format);
	}

    /// <summary>
    /// Logs an information message raw (no format string manipulation).
    /// </summary>
    [Conditional("LOG_INFO")]
    [Conditional("UNITY_EDITOR")]
    public void IR(string message)
    {
        GenericLog(NanoLogLevel.Info, true, message);
    }

    /// <summary>
    /// Logs a debug message raw (no format string manipulation).
    /// </summary>
    [Conditional("LOG_DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void DR(string message)
    {
        GenericLog(NanoLogLevel.Debug, true, message);
    }

    /// <summary>
    /// Logs a warning message raw (no format string manipulation).
    /// </summary>
    [Conditional("LOG_WARNING")]
    [Conditional("UNITY_EDITOR")]
    public void WR(string message)
    {
        GenericLog(NanoLogLevel.Warning, true, message);
    }

    /// <summary>
    /// Logs an error message raw (no format string manipulation).
    /// </summary>
    [Conditional("LOG_ERROR")]
    [Conditional("UNITY_EDITOR")]
    public void ER(string message)
    {
        GenericLog(NanoLogLevel.Error, true, message);
    }

    /// <summary>
    /// Logs an assert message raw (no format string manipulation).
    /// </summary>
    [Conditional("LOG_ASSERT")]
    [Conditional("UNITY_EDITOR")]
    public void AR(string message)
    {
        GenericLog(NanoLogLevel.Assert, true, message);
    }
	
	private void GenericLog(NanoLogLevel logLevel, bool isRaw, string format, params object[] args)
	{
        if (!isLogging) {
            return;
        }

		string prefix = "[" + timestamp + "]";
		
		string newTag = null;
		// The tag is derived again from the sender on every call and overwrites the stored one;
		// with no sender, the tag given to CreateLogger is kept.
		if (CreateSenderTag(out newTag))
			tag = newTag;
        
		// The colour becomes an eight-digit RGBA hex code inside a Unity rich-text colour tag;
		// Bugfender gets the bare tag and no header.
		string logHeader = "[<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + tag + "</color>] ";

        // Raw text still goes through the format calls below, so braces are doubled to survive
        // them: "{x}" becomes "{{x}}" and prints as "{x}".
        if (isRaw) {
            args = new object[0];
            format = format.Replace("{", "{{").Replace("}", "}}"); // Escape for processing.
        }

		// Debug and Info go out as plain logs. Warning, Error, Assert and Exception append the
		// current stack trace, but only to the Bugfender copy.
		switch (logLevel) {
        case NanoLogLevel.Debug:
		case NanoLogLevel.Info:
			{
				UnityEngine.Debug.LogFormat(logHeader + format, args);
                BugfenderController.Instance.LogExt(BFLogType.Log, tag, format, args);
				break;
			}
		case NanoLogLevel.Warning:
			{
				UnityEngine.Debug.LogWarningFormat(logHeader + format, args);
                BugfenderController.Instance.LogExt(BFLogType.Warning, tag, format + "\n" + Environment.StackTrace, args);
				break;
			}
		case NanoLogLevel.Error:
		case NanoLogLevel.Assert:
			{
				UnityEngine.Debug.LogErrorFormat(logHeader + format, args);
				BugfenderController.Instance.LogExt(BFLogType.Error, tag, format + "\n" + Environment.StackTrace, args);
				break;
			}
		case NanoLogLevel.Exception:
			{
				UnityEngine.Debug.LogErrorFormat(logHeader + format, args);
                BugfenderController.Instance.LogExt(BFLogType.Error, tag, format + "\n" + Environment.StackTrace, args);
				break;
			}
		}
	}
	
	private bool CreateSenderTag(out string senderTag)
	{
		// Returning false leaves the existing tag in place.
		if (sender == null) {
			senderTag = null;
			return false;
		}
		
		// The order of precedence is the supplier interface, then a NanoLogTag attribute, then the
		// type name.
		INanoLogTagSupplier supplier = sender as INanoLogTagSupplier;
		if (supplier != null) {
			senderTag = supplier.Tag;
			return true;
		}
		
		// This Attribute overload also searches base classes, so a tag on a parent type applies to
		// subclasses.
		var attributes = Attribute.GetCustomAttributes(sender.GetType()); 
		foreach (var attribute in attributes) {
			if (attribute is NanoLogTag) {
				senderTag = ((NanoLogTag)attribute).Tag;
				return true;
			}
		}

		// Use the type name.
		senderTag = sender.GetType().ToString();
		// The type name here is the namespace-qualified full name.
		return true;
	}
	
	/// <summary>
	/// Long time string followed by the milliseconds padded to three digits, so 7 ms gives "007".
	/// </summary>
	private static string timestamp { get { return DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("D3"); } }
	
	public static NanoLog CreateLogger(string tag, Color color, bool startLogging = true)
	{
		// Sender starts null, so the given tag is kept until SetSender supplies an object.
		return new NanoLog { tag = tag, color = color, isLogging = startLogging, sender = null };
	}
	
	static NanoLog globalLogger;
	/// <summary>
	/// The first static log call creates the shared logger with logging switched on.
	/// </summary>
	static void CreateGlobalLoggerIfMissing()
	{
		if (globalLogger == null)
			globalLogger = NanoLog.CreateLogger("NanoLog", new Color(0.65f, 0.73f, 0.66f));
	}
	
	/// <summary>
	/// Multiple Conditional attributes combine as OR: calls remain only if LOG_INFO or UNITY_EDITOR
	/// is defined, and otherwise the compiler removes each call along with its argument evaluation.
	/// The same pattern applies to every log method here.
	/// </summary>
	[Conditional("LOG_INFO")]
    [Conditional("UNITY_EDITOR")]
	public static void Info(string format, params object[] args)
	{
		CreateGlobalLoggerIfMissing();
		globalLogger.I(format, args);
	}
	[Conditional("LOG_DEBUG")]
    [Conditional("UNITY_EDITOR")]
	public static void Debug(string format, params object[] args)
	{
		CreateGlobalLoggerIfMissing();
		globalLogger.D(format, args);
	}
	[Conditional("LOG_WARNING")]
    [Conditional("UNITY_EDITOR")]
	public static void Warning(string format, params object[] args)
	{
		CreateGlobalLoggerIfMissing();
		globalLogger.W(format, args);
	}
	[Conditional("LOG_ERROR")]
    [Conditional("UNITY_EDITOR")]
	public static void Error(string format, params object[] args)
	{
		CreateGlobalLoggerIfMissing();
		globalLogger.E(format, args);
	}
	[Conditional("LOG_ASSERT")]
    [Conditional("UNITY_EDITOR")]
	public static void Assert(string format, params object[] args)
	{
		CreateGlobalLoggerIfMissing();
		globalLogger.A(format, args);
	}
	[Conditional("LOG_EXCEPTION")]
    [Conditional("UNITY_EDITOR")]
	public static void Exception(Exception exception, UnityEngine.Object context = null)
	{
		CreateGlobalLoggerIfMissing();
		globalLogger.X(exception, context);
	}
}
