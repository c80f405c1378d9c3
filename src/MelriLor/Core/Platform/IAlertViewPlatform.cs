/*
 * The native side of an AlertView: it shows the dialog and sends the tapped button's index, as text, in
 * an OnAlertResponse message to the listener object named at Initialise.
 */
namespace MelriLor.Core.Platform
{
    public interface IAlertViewPlatform
    {
        void Initialise(string listenerName);
        void Show(string title, string message, string button0, string button1, string button2, bool always);
        bool IsVisible();
        void Hide();
    }
}
