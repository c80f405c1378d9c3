// Stands in for the engine's Application (the shipped Android build) with the RuntimePlatform, SystemLanguage and NetworkReachability enums.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	public enum SystemLanguage
	{
		Danish = 8, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15, Indonesian = 20, Italian = 21, Japanese = 22,
		Korean = 23, Norwegian = 26, Portuguese = 28, Russian = 30, Spanish = 34, Swedish = 35, Turkish = 37, Vietnamese = 39
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>
		/// These are fixed here whatever the host runs on; Unity reports the real platform, device
		/// language and player settings.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string version { get { return "1.0.0"; } }
		public static string productName { get { return "WordGame"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath { get { return EngineHost.DataPath; } }
		public static string temporaryCachePath { get { return EngineHost.CachePath; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>
		/// Only prints the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		public static void Quit() { EngineHost.QuitRequested = true; }
	}
}
