// Stand-in for the Soomla SDK's NativeTracebackIntegration (Soomla.Traceback.Integrations): the
// description of one native integration plugin, filled in by each subclass.
namespace Soomla.Traceback.Integrations
{
	public abstract class NativeTracebackIntegration
	{
		public abstract string GetIntegrationName();

		public abstract string GetIntegrationDisplayName();

		public abstract string GetIntegrationVersion();

		/// <summary>Paths of the native libraries the integration needs.</summary>
		public abstract string[] GetDependencies();

		public abstract string GetiOSClassName();

		public abstract string GetAndroidClassName();
	}
}
