/*
 * IRequestData is a read-only view of one request: its unmarshaller, metrics, request, signer and
 * retry count. IRequestEvents registers before-request handlers and fires them.
 */
namespace Amazon.Runtime.Internal
{
    public interface IRequestData
    {
        Amazon.Runtime.Internal.Transform.ResponseUnmarshaller Unmarshaller { get; }

        Amazon.Runtime.Internal.Util.RequestMetrics Metrics { get; }

        IRequest Request { get; }

        Amazon.Runtime.Internal.Auth.AbstractAWSSigner Signer { get; }

        int RetriesAttempt { get; }
    }

    public interface IRequestEvents
    {
        void AddBeforeRequestHandler(RequestEventHandler handler);

        void FireBeforeRequestEvent(object sender, RequestEventArgs args);
    }
}
