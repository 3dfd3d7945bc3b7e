// Stands in for Unity's SystemInfo, DeviceType and UnityEngine.Profiling.Profiler: facts about the machine this runs on, from .NET.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return RuntimeInformation.OSDescription; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		/// <summary>Memory in megabytes, as .NET sees it available.</summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
		public static int maxTextureSize { get { return 0; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsRawShadowDepthSampling { get { return false; } }

		/// <summary>No graphics device, so no texture format is supported.</summary>
		public static bool SupportsTextureFormat(TextureFormat format) { return false; }
	}

	public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }
}

namespace UnityEngine.Profiling
{
	public sealed class Profiler
	{
		/// <summary>The memory the process has reserved, in bytes.</summary>
		public static long GetTotalReservedMemoryLong() { return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64; }
	}
}
