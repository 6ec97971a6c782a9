// Stand-in for UnityEngine.Application (Unity engine): reports this machine honestly (a Linux player) and a real data folder.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public static class Application
	{
		static string s_persistentDataPath;

		public static int targetFrameRate = -1;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		/// <summary>A folder for the game's saved files, created on first use; the host may point it elsewhere.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					s_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-player", "persistent");
				}
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}

		/// <summary>Local area network when the machine has a network interface that is up, otherwise not reachable.</summary>
		public static NetworkReachability internetReachability
		{
			get
			{
				return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			}
		}

		/// <summary>Nothing opens a browser here; the request is logged.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>Asks the host to stop: sets Engine.quitRequested.</summary>
		public static void Quit()
		{
			Engine.quitRequested = true;
		}
	}
}
