/*
 * Makes sure the machine has a user to log in with. A user already in metadata succeeds
 * immediately; otherwise an anonymous user is created on the server. Finish publishes the user,
 * along with its primary service type and token, into metadata, which is what the login task base
 * class reads.
 */
using System;
using MelriLor.FenbeLio.AppIntegration;
using P31RestKit;
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserGetUserForAutoLoginTask : ServerTask
    {
        User m_storedUser = null;
        RequestStatus m_requestStatus = null;

        public UserGetUserForAutoLoginTask() : base()
        {
        }

        public override void Start(ServerTaskMachine runner)
        {
            base.Start(runner);

            if(Helpers.TryGetTypedValue<User>(runner.MachineMetaData, "user", out m_storedUser) && m_storedUser != null)
            {
                // user already established, so don't need to get anything
                CurrentState = State.Success;
                return;
            }

            var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            userService.CreateAnonymousUser(OnAnonymousUserCreated);
        }

        public override void Finish(ServerTaskMachine runner)
        {
            base.Finish(runner);

            // Set on every Finish, so a following check task sees the status of the create
            // request.
            runner.RelevantRequestStatus = m_requestStatus;

            if (m_storedUser!=null)
            {
                runner.MachineMetaData["user"] = m_storedUser;
                runner.MachineMetaData["service"] = m_storedUser.PrimaryAuthService.Type;
                runner.MachineMetaData["token"] = m_storedUser.PrimaryAuthService.Token;
            }
        }

        private void OnAnonymousUserCreated(bool success, User newUser, RequestStatus error)
        {
            if (success)
            {
                m_storedUser = newUser;
            }
            m_requestStatus = error;

            CurrentState = success ? State.Success : State.Failure;
        }
    }
}
