// Stands in for the engine's Input, fed by the host: keys pressed for one frame, one pointer (mouse and touch), no location service.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Return = 13, Escape = 27 }
	public enum DeviceOrientation { Unknown, Portrait, FaceUp = 5, FaceDown }
	public enum LocationServiceStatus { Stopped, Initializing, Failed = 3 }

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
		public float altitude { get; set; }
		public float horizontalAccuracy { get; set; }
		public double timestamp { get; set; }
	}

	public class LocationService
	{
		public bool isEnabledByUser { get { return false; } }
		public LocationServiceStatus status { get; private set; }
		public LocationInfo lastData { get { return new LocationInfo(); } }
		/// <summary>
		/// Fails at once; Unity's service first reports Initializing before it reaches Running or
		/// Failed.
		/// </summary>
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) { status = LocationServiceStatus.Failed; }
		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		internal static Vector3 s_mousePosition;
		internal static bool s_down;

		public static bool multiTouchEnabled { get; set; } = true;
		public static LocationService location { get; } = new LocationService();
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }
		public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key); }
		/// <summary>
		/// True only in the frame the key went down, the same as GetKeyDown; Unity's GetKey stays
		/// true while the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && s_down; }
		public static Vector3 mousePosition { get { return s_mousePosition; } }
		public static int touchCount { get { return s_down ? 1 : 0; } }
		public static Touch[] touches { get { return s_down ? new[] { new Touch { position = s_mousePosition } } : new Touch[0]; } }

		internal static void EndFrame() { s_keys.Clear(); }

		internal static void Reset()
		{
			s_keys.Clear();
			s_mousePosition = default(Vector3);
			s_down = false;
			multiTouchEnabled = true;
		}
	}
}
