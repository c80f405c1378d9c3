/*
 * Registers the device for push notifications through the platform layer; one shared Instance.
 */
using MelriLor.Notifications.Platform;

namespace MelriLor.Notifications
{
    public class PushNotifications
    {
        private static PushNotifications s_instance;

        /// <summary>
        /// Always the Android platform layer, since it is created without any check of the device.
        /// </summary>
        private IPushNotificationsPlatform m_platform = new PushNotificationsPlatform_Android();

        /// <summary>
        /// Created on first access and reused on every later access.
        /// </summary>
        public static PushNotifications Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new PushNotifications();
                return s_instance;
            }
        }

        public void RegisterDevice()
        {
            // Hands the registration over to the platform layer.
            m_platform.RegisterDevice();
        }
    }
}
