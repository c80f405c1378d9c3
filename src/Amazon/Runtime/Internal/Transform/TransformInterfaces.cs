/*
 * Conversion contracts. A marshaller turns R into T, and an unmarshaller turns R into T. A
 * response unmarshaller can also build a service exception from the input, an inner exception and
 * an HTTP status. IWebResponseData exposes the content type, status code and headers.
 */
using System;
using System.Net;

namespace Amazon.Runtime.Internal.Transform
{
    public interface IMarshaller<T, R>
    {
        T Marshall(R input);
    }

    public interface IResponseUnmarshaller<T, R> : IUnmarshaller<T, R>
    {
        AmazonServiceException UnmarshallException(R input, Exception innerException, HttpStatusCode statusCode);
    }

    public interface IUnmarshaller<T, R>
    {
        T Unmarshall(R input);
    }

    public interface IWebResponseData
    {
        string ContentType { get; }

        HttpStatusCode StatusCode { get; }

        string[] GetHeaderNames();

        bool IsHeaderPresent(string headerName);

        string GetHeaderValue(string headerName);
    }
}
