// Stand-in for UnityEngine.SystemInfo (Unity engine): this machine's real values.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		/// <summary>Physical memory in MB.</summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string deviceModel
		{
			get
			{
				const string product = "/sys/devices/virtual/dmi/id/product_name";
				string model = File.Exists(product) ? File.ReadAllText(product).Trim() : "";
				return model.Length > 0 ? model : RuntimeInformation.OSArchitecture.ToString();
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		/// <summary>The machine id of the OS, or the machine name when it has none.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				const string machineId = "/etc/machine-id";
				return File.Exists(machineId) ? File.ReadAllText(machineId).Trim() : Environment.MachineName;
			}
		}
	}
}
