/*
 * Obtains an auth token for a chosen auth service and stores it in the machine metadata. Start
 * picks the service from metadata, falling back to the stored user's primary service, and asks
 * that service to authenticate. The callback sets Success or Failure, and Finish writes the token
 * back under token for later login tasks.
 */
using System;
using MelriLor.FenbeLio.AppIntegration;
using P31RestKit;
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserAuthTask : ServerTask
    {
        User m_targetUser = null;
        string m_service = string.Empty;
        string m_token = string.Empty;

        public UserAuthTask() : base()
        {
        }

        public override void Start(ServerTaskMachine runner)
        {
            base.Start(runner);

            Helpers.TryGetTypedValue<User>(runner.MachineMetaData, "user", out m_targetUser);
            Helpers.TryGetTypedValue<string>(runner.MachineMetaData, "service", out m_service);
            // When only a user is present, its primary service is used and written back so later
            // tasks find it.
            if (m_targetUser != null && string.IsNullOrEmpty(m_service))
            {
                m_service = m_targetUser.PrimaryAuthService.Type;
                runner.MachineMetaData["service"] = m_service;
            }

            var authService = AuthServiceManager.Instance.GetAuthService(m_service);
            if (authService == null)
            {
                // An unknown service fails at once, without any request.
                CurrentState = State.Failure;
            }
            else
            {
                authService.AuthenticateUser(true, OnAuthenticated);
            }
        }

        public override void Finish(ServerTaskMachine runner)
        {
            base.Finish(runner);

            if(!string.IsNullOrEmpty(m_token))
            {
                runner.MachineMetaData["token"] = m_token;
            }
        }

        private void OnAuthenticated(bool success, string token)
        {
            if(success && !string.IsNullOrEmpty(token))
            {
                // anonymous users keep their own stored token
                if (m_targetUser != null && m_targetUser.PrimaryAuthService.Type == AuthType.Anonymous)
                {
                    // Anonymous users log in with the token stored on the user, not the one just
                    // returned.
                    token = m_targetUser.PrimaryAuthService.Token;
                }
                m_token = token;
                CurrentState = State.Success;
            }
            else
            {
                CurrentState = State.Failure;
            }
        }
    }
}
