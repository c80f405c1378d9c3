/*
 * Shared runtime types: the callback for async service results, handler shapes for exception,
 * pre-request, request and response events, error sources, and HMAC signing variants.
 */
namespace Amazon.Runtime
{
    public delegate void AmazonServiceCallback(AmazonServiceResult result);

    public enum ErrorType
    {
        Sender,
        Receiver,
        Unknown,
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs args);

    public delegate void PreRequestEventHandler(object sender, PreRequestEventArgs args);

    public delegate void RequestEventHandler(object sender, RequestEventArgs args);

    public delegate void ResponseEventHandler(object sender, ResponseEventArgs args);

    public enum SigningAlgorithm
    {
        HmacSHA1,
        HmacSHA256,
    }
}
