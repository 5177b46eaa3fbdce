/*
 * Wraps an HTTP status code, description, body stream and header list as a WebResponse that also
 * implements IHttpWebResponse. Headers are copied into a WebHeaderCollection once, in the
 * constructor; the body stream is returned as given and is disposed together with the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace AldeLin.WebService
{
    public class MNHttpWebResponse : WebResponse, IHttpWebResponse
    {
        private Stream _ResponseStream;
        private WebHeaderCollection _Headers;

        public HttpStatusCode StatusCode { private set; get; }
        public string StatusDescription { private set; get; }

        public MNHttpWebResponse(HttpStatusCode statusCode, Stream responseStream, IList<KeyValuePair<string, string>> headers, string statusDescription)
        {
            StatusCode = statusCode;
            _ResponseStream = responseStream;
            _Headers = new WebHeaderCollection();
            StatusDescription = statusDescription;

            // The header list must not be null; a repeated name is appended to that header's
            // existing value by WebHeaderCollection.Add.
            foreach (var header in headers)
            {
                _Headers.Add(header.Key, header.Value);
            }
        }

        public override WebHeaderCollection Headers
        {
            get
            {
                return _Headers;
            }
        }

        public override Stream GetResponseStream()
        {
            // Returns the same stream object on every call, and null once the response is
            // disposed.
            return _ResponseStream;
        }

        public override long ContentLength
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override string ContentType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override Uri ResponseUri
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the field makes repeated Dispose calls harmless.
            _ResponseStream?.Dispose();
            _ResponseStream = null;

            base.Dispose(disposing);
        }
    }
}
