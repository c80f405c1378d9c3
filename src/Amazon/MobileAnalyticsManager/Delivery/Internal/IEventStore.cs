/*
 * Stores events per app id. Events go in as strings and come out as JsonData; row ids select
 * events to delete or to count a delivery attempt. It also reports the event count and database
 * size.
 */
using System.Collections.Generic;
using ThirdParty.Json.LitJson;

namespace Amazon.MobileAnalyticsManager.Delivery.Internal
{
    internal interface IEventStore
    {
        bool PutEvent(string eventString, string appId);

        List<JsonData> GetAllEvents(string appid);

        bool DeleteEvent(List<string> rowIds);

        long NumberOfEvents(string appid);

        bool IncrementDeliveryAttempt(List<string> rowIds);

        long GetDatabaseSize();
    }
}
