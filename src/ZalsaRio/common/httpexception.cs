/*
 * Exception for a failed HTTP request: Message and Response both hold the response body, while
 * ReasonPhrase holds a formatted summary of code, reason and body rather than the bare reason.
 */
using System;
using System.Net;

namespace ZalsaRio.common
{
    public class HttpException : Exception
    {
        public HttpStatusCode Code { get; set; }
        public string Response { get; set; }
        public string ReasonPhrase { get; set; }

        public HttpException(HttpStatusCode code, string reasonPhrase, string response) : base(response)
        {
            Code = code;
            Response = response;
            ReasonPhrase = $"Request Failed, Code[ {code.ToString()} ], ErrorType[ {reasonPhrase} ], ErrorResponse[ {response} ]";
        }
    }
}
