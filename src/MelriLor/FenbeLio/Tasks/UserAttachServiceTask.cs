/*
 * Login step that attaches a credential to the current user through UserService, using the service
 * and token gathered by the base class.
 */
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserAttachServiceTask : UserLoginTaskBase
    {
        public UserAttachServiceTask() : base()
        {
        }

        protected override void DoLoginAction(UserService.UserServiceCallback callback, string service, string token)
        {
            var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            userService.AttachService(callback, service, token);
        }
    }
}
