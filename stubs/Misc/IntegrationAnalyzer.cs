// Stand-in for Fyber's IntegrationAnalyzer (FyberPlugin.IntegrationAnalyzer; its caller,
// CheatControls, names no namespace): the SDK's integration test suite, which has no UI here.
using UnityEngine;

public static class IntegrationAnalyzer
{
	public static void ShowTestSuite()
	{
		Debug.Log("Fyber IntegrationAnalyzer: the test suite is not available here.");
	}
}
