/*
 * A disposable client that sends a batch of events asynchronously and reports through a callback
 * with caller state.
 */
using System;

namespace Amazon.MobileAnalytics
{
    public interface IAmazonMobileAnalytics : IDisposable
    {
        void PutEventsAsync(Amazon.MobileAnalytics.Model.PutEventsRequest request, Amazon.Runtime.AmazonServiceCallback callback, object state);
    }
}
