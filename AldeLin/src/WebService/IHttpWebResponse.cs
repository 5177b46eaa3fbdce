/*
 * Exposes an HTTP response's status code and status description.
 */
using System.Net;

namespace AldeLin.WebService
{
    public interface IHttpWebResponse
    {
        HttpStatusCode StatusCode { get; }
        string StatusDescription { get; }
    }
}
