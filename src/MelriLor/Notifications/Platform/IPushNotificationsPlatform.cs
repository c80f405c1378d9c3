/*
 * Contract for a disposable platform backend that registers and unregisters the device.
 */
namespace MelriLor.Notifications.Platform {
	public interface IPushNotificationsPlatform : System.IDisposable {
		void RegisterDevice();
		void UnregisterDevice();
	}
}
