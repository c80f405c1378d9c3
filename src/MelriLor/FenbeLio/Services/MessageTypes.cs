/*
 * Integer codes for how a message is shown, with custom kinds set apart at 100.
 */
namespace MelriLor.FenbeLio.Services
{
    public static class MessageTypes
    {
        public const int MessageTypeBackground = 0;
        public const int MessageTypeInbox = 1;
        public const int MessageTypePopup = 2;
        public const int MessageTypeFullScreen = 3;
        public const int MessageTypeCustom = 100;
    }
}
