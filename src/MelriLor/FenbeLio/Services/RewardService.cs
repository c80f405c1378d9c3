/*
 * Sends reward requests to the server: ClaimReward posts a guid to claim an existing reward, and
 * CreateReward posts a user, amount, item type and data to create one. Both build a Request bound
 * to UserService's current user, attach a completion handler, send it through the request manager
 * and return an async operation at once. The handler later parses the response, completes that
 * operation and then invokes the optional delegate. Start must run first, since that is where the
 * UserService dependency is resolved.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio.Services.Online;

namespace MelriLor.FenbeLio.Services
{
    public class RewardService : OnlineService
    {
        //Dependent OnlineServices
        UserService m_userService;

        /// <summary>
        /// Result of ClaimReward; Reward stays null when the request failed, with RequestStatus
        /// carrying the outcome.
        /// </summary>
        public class RewardClaimedData
        {
            public Reward Reward;
            public RequestStatus RequestStatus;
        }

        public RewardService()
        {
        }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            // Grab other services
            m_userService = serviceManager.GetService<UserService>();
        }

        /**
         * Claim an available reward using its guid.
         */
        public AsyncFenbeLioOperation<RewardService.RewardClaimedData> ClaimReward(string guid, Action<RequestStatus, Reward> onRewardClaimed)
        {
            Request req = new Request("/reward/award", m_userService.CurrentUser);
            var asyncOp = new AsyncFenbeLioOperation<RewardService.RewardClaimedData>(req);

            req.SetArgument("guid", guid);
            req.SetCompleteCallback((Request r) => {
                OnRewardClaimed(r, asyncOp, onRewardClaimed);
            });
            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        /**
         * Create a reward for a user. The guid of the new reward is returned.
         */
        public AsyncFenbeLioOperation<string> CreateReward(long userId, int amount, int rewardItemType, object rewardData, Action<bool,string> onRewardCreated = null)
        {
            Request req = new Request("/reward/create", m_userService.CurrentUser);
            var asyncOp = new AsyncFenbeLioOperation<string>(req);

            req.SetArgument("reward", new Dictionary<string, object> {
                { "user", userId },
                { "amount", amount },
                { "item", rewardItemType },
                { "data", rewardData },
            });
            req.SetCompleteCallback((Request r) => {
                OnRewardCreated(r, asyncOp, onRewardCreated);
            });
            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        private void OnRewardClaimed(Request request, AsyncFenbeLioOperation<RewardService.RewardClaimedData> op, Action<RequestStatus, Reward> onRewardClaimed)
        {
            Reward reward = null;
            if (request.IsSuccessful)
            {
                // The reward is parsed only on success; otherwise null flows into both the
                // operation result and the delegate.
                reward = Reward.CreateFromDataTree(request.ResponseData);
            }

            // The async operation is completed before the delegate runs, so both see the same
            // reward and status.
            op.Complete(new RewardService.RewardClaimedData
            {
                Reward = reward,
                RequestStatus = request.Status
            });

            if(onRewardClaimed!=null)
            {
                onRewardClaimed(request.Status, reward);
            }
        }

        private void OnRewardCreated(Request request, AsyncFenbeLioOperation<string> op, Action<bool,string> onRewardCreated)
        {
            // Starts empty, and a failed request completes the operation with this empty key, so
            // the bool passed to the delegate is what tells failure apart.
            string reward_key = string.Empty;

            if (request.IsSuccessful)
            {
                Helpers.TryGetTypedValue(request.ResponseData, "guid", out reward_key);
            }

            op.Complete(reward_key);

            if (onRewardCreated != null)
            {
                onRewardCreated(request.IsSuccessful, reward_key);
            }
        }
    }
}
