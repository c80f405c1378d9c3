/*
 * Names how a client sends requests: by query string, by REST, or unknown.
 */
namespace Amazon.Runtime.Internal.Auth
{
    public enum ClientProtocol
    {
        QueryStringProtocol,
        RestProtocol,
        Unknown,
    }
}
