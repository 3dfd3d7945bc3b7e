using UnityEngine;

namespace Garvolix {
    /// <summary>
    /// What kind of build is running and what kind of device it runs on. The build type is sent
    /// to the server as its number.
    /// </summary>
    public static class Build {
        public enum BuildType {
            Release = 0,
            Debug = 1
        }

        /// <summary>
        /// Devices with at least this much memory (in MB) count as high end.
        /// </summary>
        const int HighEndMemorySize = 3072;
        /// <summary>
        /// Devices with less memory than this (in MB) count as low end.
        /// </summary>
        const int LowEndMemorySize = 1536;

        public static BuildType GetBuildType() {
            return IsDebug() ? BuildType.Debug : BuildType.Release;
        }

        public static bool IsDebug() {
            return UnityEngine.Debug.isDebugBuild;
        }

        public static bool IsHighEndDevice() {
            return SystemInfo.systemMemorySize >= HighEndMemorySize;
        }

        public static bool IsLowEndDevice() {
            return SystemInfo.systemMemorySize < LowEndMemorySize;
        }
    }
}
