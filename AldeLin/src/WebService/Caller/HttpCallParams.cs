/*
 * Declares the HTTP verbs a call can use and the standard Content-Type, Accept and Accept-Language
 * header names.
 */
using System;

namespace AldeLin.WebService.Caller
{
    public enum HttpMethodType
    {
        POST,
        GET,
        PUT,
        DELETE,
        PATCH
    }

    public static class HttpConstants
    {
        public const string HEADER_CONTENT_TYPE = "Content-Type";
        public const string HEADER_ACCEPT = "Accept";
        public const string HEADER_ACCEPT_LANGUAGE = "Accept-Language";
    }
}
