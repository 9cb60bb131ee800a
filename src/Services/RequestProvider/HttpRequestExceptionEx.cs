/*
 * Extends HttpRequestException with the HTTP status code of a failed request. The two shorter
 * constructors chain to the three-argument one, passing null for the missing message and inner
 * exception.
 */
using System.Net.Http;
using System;
using System.Net;

namespace GarroVia.Core.Services.RequestProvider
{
    public class HttpRequestExceptionEx : HttpRequestException
    {
        public HttpStatusCode HttpCode { get; }

        public HttpRequestExceptionEx(HttpStatusCode code) : this(code, null, null) { }

        public HttpRequestExceptionEx(HttpStatusCode code, string message) : this(code, message, null) { }

        public HttpRequestExceptionEx(HttpStatusCode code, string message, Exception inner) : base(message, inner) =>
            HttpCode = code;
    }
}
