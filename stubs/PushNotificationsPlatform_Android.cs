// Stands in for the Android push notification service behind MelriLor.Notifications.PushNotifications: each registration
// and the unregistering of the device print to standard output; no notification is delivered.
using System;

namespace MelriLor.Notifications.Platform
{
    internal class PushNotificationsPlatform_Android : IPushNotificationsPlatform
    {
        private bool m_registered;

        public void RegisterDevice()
        {
            Console.WriteLine("Push notifications: device registered");
            m_registered = true;
        }

        public void UnregisterDevice()
        {
            if (m_registered)
                Console.WriteLine("Push notifications: device unregistered");
            m_registered = false;
        }

        public void Dispose()
        {
            UnregisterDevice();
        }
    }
}
