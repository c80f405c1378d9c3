using UnityEngine;
using MelriLor.FenbeLio.Services;
using P31RestKit;

namespace MelriLor.FenbeLio.Tasks
{
    // base class is used to call the login task for normal or logging handling
    public abstract class UserLoginTaskBase : ServerTask
    {
        protected User m_targetUser = null;
        protected RequestStatus m_requestStatus = null;
        protected abstract void DoLoginAction(UserService.UserServiceCallback callback, string service, string token);
        protected string m_service = string.Empty;

        protected UserLoginTaskBase()
        {
        }

        public override void Start(ServerTaskMachine runner)
        {
            base.Start(runner);

            // we set this value somewhere else and it's used to perform a user service task
            // it should have a service and a token for an auth login
            // all of this should be stored in runnertask

            string token;
            Helpers.TryGetTypedValue<string>(runner.MachineMetaData, "token", out token);
            Helpers.TryGetTypedValue<string>(runner.MachineMetaData, "service", out m_service);

            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(m_service))
            {
                DoLoginAction(OnCompleted, m_service, token);
            }
            else
            {
                CurrentState = State.Failure;
            }
        }

        public override void Finish(ServerTaskMachine runner)
        {
            base.Finish(runner);

            runner.RelevantRequestStatus = m_requestStatus;

            if (m_targetUser != null)
                runner.MachineMetaData["user"] = m_targetUser;
        }

        protected void OnCompleted(bool success, User user, RequestStatus error)
        {
            if(success)
            {
                CurrentState = State.Success;
                m_targetUser = user;
            }
            else
            {
                m_requestStatus = error;
                CurrentState = State.Failure;
            }
        }
    }
}
