/*
 * Login step that creates a new server account from the service and token read by the base class;
 * the base Finish then stores the resulting user in metadata.
 */
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio.AppIntegration;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserLoginCreateAuthenticatedUserTask : UserLoginTaskBase
    {
        public UserLoginCreateAuthenticatedUserTask() : base()
        {
        }

        protected override void DoLoginAction(UserService.UserServiceCallback callback, string service, string token)
        {
            var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            userService.CreateAuthenticatedUser(callback, service, token);
        }
    }
}
