/*
 * Branch task that succeeds when the current user is authenticated and anonymous and fails
 * otherwise, deciding immediately in Start without any request.
 */
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserIsAnonymousUserLoggedIn : ServerTask
    {
        public UserIsAnonymousUserLoggedIn() : base()
        {
        }

        public override void Start(ServerTaskMachine runner)
        {
            base.Start(runner);

            var userService = CoreObjectManager.ServiceManager.GetService<UserService>();

            var is_logged_in = userService.IsCurrentUserAuthenticated && userService.CurrentUser.IsAnonymous;
            CurrentState = is_logged_in ? State.Success : State.Failure;
        }
    }
}
