/*
 * Exposes a fixed build number through a read-only property.
 */
namespace Garvolix {
    public static class BuildInfo {
        static int buildNumber = 197;

        public static int BuildNumber { get { return buildNumber; } }
    }
}
