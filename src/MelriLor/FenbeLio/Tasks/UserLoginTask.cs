/*
 * Login step that signs in through UserService, using the service and token the base class read
 * from metadata.
 */
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserLoginTask : UserLoginTaskBase
    {
        public UserLoginTask() : base()
        {
        }

        protected override void DoLoginAction(UserService.UserServiceCallback callback, string service, string token)
        {
            var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            userService.Login(callback, service, token);
        }
    }
}
