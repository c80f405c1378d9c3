/*
 * Builds a read-only reward from a server data tree. CreateFromDataTree returns null when the tree
 * has no "guid". Otherwise it reads "amount" and "item" with 0 as their default, and "data" as any
 * object.
 */
using System.Collections.Generic;

namespace MelriLor.FenbeLio.Services
{
    // A reward claimed from the server: what RewardService.CreateReward made for the user.
    public class Reward
    {
        public string GUID { get; private set; }
        public int Amount { get; private set; }
        public int ItemType { get; private set; }
        public object Data { get; private set; }

        public static Reward CreateFromDataTree(IDictionary<string, object> dataTree)
        {
            string guid;
            if (!Helpers.TryGetTypedValue(dataTree, "guid", out guid))
                return null;

            int amount;
            int itemType;
            object data;
            Helpers.TryGetTypedValue(dataTree, "amount", 0, out amount);
            // The server key "item" fills ItemType.
            Helpers.TryGetTypedValue(dataTree, "item", 0, out itemType);
            Helpers.TryGetTypedValue(dataTree, "data", out data);

            return new Reward() { GUID = guid, Amount = amount, ItemType = itemType, Data = data };
        }
    }
}
