// Stands in for the engine's device and platform types: Screen, SystemInfo, Handheld, Camera and their enums.
using System;
using System.IO;

namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0 }

	public static class Screen
	{
		/// <summary>
		/// Fixed here, unlike Unity, which reports the real screen size.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static ScreenOrientation orientation { get { return ScreenOrientation.Portrait; } }
	}

	public static class SystemInfo
	{
		static string s_deviceUniqueIdentifier;

		public static string deviceModel { get { return "Host " + System.Runtime.InteropServices.RuntimeInformation.OSArchitecture; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		/// <summary>
		/// Always claims Android, unlike Unity, which names the system it runs on.
		/// </summary>
		public static string operatingSystem { get { return "Android OS (" + System.Runtime.InteropServices.RuntimeInformation.OSDescription + ")"; } }

		// An identifier made once and kept in a file in the data folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_deviceUniqueIdentifier == null)
				{
					string path = Path.Combine(Application.persistentDataPath, "device_id");
					s_deviceUniqueIdentifier = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
					if (s_deviceUniqueIdentifier.Length == 0)
					{
						s_deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
						Directory.CreateDirectory(Application.persistentDataPath);
						File.WriteAllText(path, s_deviceUniqueIdentifier);
					}
				}
				return s_deviceUniqueIdentifier;
			}
		}
	}

	public static class Handheld
	{
		public static AndroidActivityIndicatorStyle ActivityIndicatorStyle { get; private set; } = AndroidActivityIndicatorStyle.DontShow;
		public static bool ActivityIndicatorShown { get; private set; }

		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { ActivityIndicatorStyle = style; }
		public static void StartActivityIndicator() { ActivityIndicatorShown = ActivityIndicatorStyle != AndroidActivityIndicatorStyle.DontShow; }
		public static void StopActivityIndicator() { ActivityIndicatorShown = false; }
	}

	public class Camera : Behaviour
	{
		public static Camera main { get { return Array.Find(FindObjectsOfType<Camera>(), c => c.gameObject.tag == "MainCamera"); } }
	}
}
