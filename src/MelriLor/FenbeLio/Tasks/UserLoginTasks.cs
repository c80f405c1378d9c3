/*
 * Builds ServerTaskMachine instances that run the user sign-in flows as chains of server tasks,
 * each machine freshly created with its own task objects. Linear flows are built with
 * AddLinearSuccessServerTasks from array order. Branching flows register every task with
 * AddServerTasks and then wire each task's success and failure successors with LinkServerTask,
 * passing null where no next task is wanted. UserUpgradeUserTask is the one task defined here,
 * reusing the shared login task base.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Network;
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio.Tasks
{
    public class UserUpgradeUserTask : UserLoginTaskBase
    {
        public UserUpgradeUserTask()
        {
        }

        /// <summary>
        /// Swaps the base class's login call for UserService.UpgradeUser, passing the same
        /// callback, service name and token, so this step upgrades the current user rather than
        /// logging in.
        /// </summary>
        override protected void DoLoginAction(UserService.UserServiceCallback callback, string service, string token)
        {
            CoreObjectManager.ServiceManager.GetService<UserService>().UpgradeUser(callback, service, token);
        }
    }

    public static class UserLoginTaskMachineFactory
    {
        public static ServerTaskMachine CreateAutoLogin()
        {
            ServerTaskMachine tasks = new ServerTaskMachine();
    
            UserGetUserForAutoLoginTask getUser = new UserGetUserForAutoLoginTask();
            UserLoginTask login = new UserLoginTask();
            UserLoginCheckTokenFailureTask failure = new UserLoginCheckTokenFailureTask();
            UserAuthTask auth = new UserAuthTask();
            UserLoginTask login2 = new UserLoginTask();

            // Array order only registers the tasks; the run order comes from the links below:
            // getUser then login, a failed login goes to the token-failure check, and that check's
            // success reauthenticates and logs in again as login2.
            tasks.AddServerTasks(new ServerTask[]{getUser, auth, login, failure, login2});
            tasks.LinkServerTask(getUser, login, null);
            tasks.LinkServerTask(login, null, failure);
            tasks.LinkServerTask(failure, auth, null);
            tasks.LinkServerTask(auth, login2, null);

            return tasks;
                        
        }


		/// <summary>
		/// Same first two steps as CreateAutoLogin but with no failure branch, so a rejected login
		/// is not retried through a fresh auth.
		/// </summary>
		public static ServerTaskMachine CreateAutoLoginNoReAuth()
		{
			ServerTaskMachine tasks = new ServerTaskMachine();

			tasks.AddLinearSuccessServerTasks(new ServerTask[]{new UserGetUserForAutoLoginTask(), new UserLoginTask()});

			return tasks;

		}

        public static ServerTaskMachine CreateUpgrade()
        {
            ServerTaskMachine tasks = new ServerTaskMachine();
            
			tasks.AddLinearSuccessServerTasks(new ServerTask[]{new UserIsAnonymousUserLoggedIn(), new UserAuthTask(), new UserUpgradeUserTask()});
            
            return tasks;
            
        }
        
        public static ServerTaskMachine CreateAttach()
        {
            ServerTaskMachine tasks = new ServerTaskMachine();
            
			tasks.AddLinearSuccessServerTasks(new ServerTask[]{new UserAuthTask(), 
																new UserAttachServiceTask()});
            
            return tasks;
            
        }
        
        
        public static ServerTaskMachine CreateSimpleLogin()
        {
            ServerTaskMachine tasks = new ServerTaskMachine();
    
			tasks.AddLinearSuccessServerTasks(new ServerTask[]{ new UserAuthTask(), 
																new UserLoginTask()});
            
            return tasks;
            
        }

        public static ServerTaskMachine CreateSignInWith()
        {
            ServerTaskMachine tasks = new ServerTaskMachine();

            // Start auto login
            UserAuthTask auth = new UserAuthTask();
            // No token -> login with
            UserLoginTask login = new UserLoginTask();
            // Are we anonymous user
            UserIsAnonymousUserLoggedIn anonCheck = new UserIsAnonymousUserLoggedIn();
            // yes
            UserUpgradeUserTask upgradeUser = new UserUpgradeUserTask();
            // no
            UserLoginCreateAuthenticatedUserTask registerWith = new UserLoginCreateAuthenticatedUserTask();
                     
            UserLoginTask login2 = new UserLoginTask();

            tasks.AddServerTasks(new ServerTask[]{auth, login, anonCheck, upgradeUser,  registerWith, login2});
            tasks.LinkServerTask(auth, login, null);
            // Only login's failure is linked here, so a successful login has no successor while a
            // failed one decides between upgrading the anonymous user and creating a new
            // authenticated user.
            tasks.LinkServerTask(login, null, anonCheck);
            tasks.LinkServerTask(anonCheck, upgradeUser, registerWith);
            tasks.LinkServerTask(registerWith, login2, null);

            return tasks;
            
        }

    }
}
