// The example that does the traceback SDK's part (the SDK is not part of this project): it loads the
// integrations' assembly, finds each NativeTracebackIntegration subclass, obtains its one object
// through the private Instance as the SDK does, and prints what the integration describes. Nothing else.
using System;
using System.Reflection;
using System.Text;
using Soomla.Traceback.Integrations;

public static class TracebackHost
{
	/// <summary>The description of every integration in <paramref name="assembly"/>, one block each.</summary>
	public static string Describe(Assembly assembly)
	{
		StringBuilder text = new StringBuilder();
		foreach (Type type in assembly.GetTypes())
		{
			if (type.IsAbstract || !type.IsSubclassOf(typeof(NativeTracebackIntegration))) continue;
			PropertyInfo instance = type.GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
			NativeTracebackIntegration integration = (NativeTracebackIntegration)instance.GetValue(null);
			text.AppendLine(integration.GetIntegrationDisplayName() + " (" + integration.GetIntegrationName() + ") version " + integration.GetIntegrationVersion());
			foreach (string dependency in integration.GetDependencies())
				text.AppendLine("  dependency: " + dependency);
			text.AppendLine("  iOS class: " + integration.GetiOSClassName());
			text.AppendLine("  Android class: " + integration.GetAndroidClassName());
		}
		return text.ToString();
	}

	public static void Main()
	{
		Console.Write(Describe(Assembly.Load("SoomlaTracebackIntegrations")));
	}
}
