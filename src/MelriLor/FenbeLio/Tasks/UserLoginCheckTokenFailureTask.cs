/*
 * Branch task that succeeds when the last recorded request status is null or reports an invalid
 * Facebook or Google token, and fails for any other error.
 */
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserLoginCheckTokenFailureTask : ServerTask
    {
        public UserLoginCheckTokenFailureTask() : base()
        {
        }

        public override void Start(ServerTaskMachine runner)
        {
            base.Start(runner);

            if (runner.RelevantRequestStatus == null || runner.RelevantRequestStatus.FenbeLioError == Error.InvalidFacebookToken || runner.RelevantRequestStatus.FenbeLioError == Error.InvalidGoogleToken)
                CurrentState = State.Success;
            else
                CurrentState = State.Failure;
        }
    }
}
