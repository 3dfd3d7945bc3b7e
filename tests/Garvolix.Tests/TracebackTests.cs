/*
 * Checks that TracebackHost.Describe, run on the integrations assembly, reports the expected
 * integration's name, version and dependency path.
 */
using System.Reflection;
using Xunit;

public class TracebackTests
{
	[Fact]
	public void TheSdkFindsTheVungleIntegrationAndReadsItsDescription()
	{
		string description = TracebackHost.Describe(Assembly.Load("SoomlaTracebackIntegrations"));

		Assert.Contains("Vungle (vungle) version 3.5.2", description);
		Assert.Contains("dependency: Plugins/Android/SoomlaTraceback/libs/VungleTracebackIntegration.jar", description);
	}
}
