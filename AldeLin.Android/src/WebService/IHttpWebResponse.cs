/*
 * Exposes a response's HttpStatusCode and its status description, both read-only.
 */
#region Imports

using System.Net;

#endregion Imports

namespace AldeLin.WebService
{
    public interface IHttpWebResponse
    {
        HttpStatusCode StatusCode { get; }
        string StatusDescription { get; }
    }
}
