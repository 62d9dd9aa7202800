/*
 * Sends JSON-over-HTTP calls with HttpWebRequest and turns the reply into a typed object or a
 * signed business payload. Every public verb method takes the same path. GET and DELETE first fold
 * their parameters into the query string through BuildGetUrl, while POST and PUT serialize a body
 * instead. BuildRequest then sends the request and hands back a response whose status is 200 or
 * 201, which ReadContent<T> or ReadSignedBizContent reads as JSON before disposing it. Any other
 * status ends in an HttpException carrying the status, its description and the raw body text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ZalsaRio.common.util;

namespace ZalsaRio.common.http
{
    public static class HttpUtil
    {
        public static T Get<T>(
            string url,
            IDictionary<string, string> headers,
            IDictionary<string, string> requestParams)
        {
            url = BuildGetUrl(url, requestParams);
            return ReadContent<T>(BuildRequest(url, headers, null, "GET"));
        }

        /// <summary>
        /// Works like Get, but the reply is read as a BizContent together with the value of the
        /// x-aob-signature header; that signature is not checked here.
        /// </summary>
        public static SignedBizContent GetWithSignature(
            string url,
            IDictionary<string, string> headers,
            IDictionary<string, string> requestParams)
        {
            url = BuildGetUrl(url, requestParams);
            return ReadSignedBizContent(BuildRequest(url, headers, null, "GET"));
        }

        public static T Delete<T>(
            string url,
            IDictionary<string, string> headers,
            IDictionary<string, string> requestParams)
        {
            url = BuildGetUrl(url, requestParams);
            return ReadContent<T>(BuildRequest(url, headers, null, "DELETE"));
        }

        public static SignedBizContent DeleteWithSignature(
            string url,
            IDictionary<string, string> headers,
            IDictionary<string, string> requestParams)
        {
            url = BuildGetUrl(url, requestParams);
            return ReadSignedBizContent(BuildRequest(url, headers, null, "DELETE"));
        }

        public static T Post<T>(
            string url,
            IDictionary<string, string> headers,
            object requestBody)
        {
            return ReadContent<T>(BuildRequest(url, headers, requestBody, "POST"));
        }

        public static SignedBizContent PostWithSignature(
            string url,
            IDictionary<string, string> headers,
            object requestBody)
        {
            return ReadSignedBizContent(BuildRequest(url, headers, requestBody, "POST"));
        }

        public static T Put<T>(
            string url,
            IDictionary<string, string> headers,
            object requestBody)
        {
            return ReadContent<T>(BuildRequest(url, headers, requestBody, "PUT"));
        }

        public static SignedBizContent PutWithSignature(
            string url,
            IDictionary<string, string> headers,
            object requestBody)
        {
            return ReadSignedBizContent(BuildRequest(url, headers, requestBody, "PUT"));
        }

        /// <summary>
        /// Despite its name, this also sends the request and returns the still-open response, which
        /// the calling reader method disposes after reading the body.
        /// </summary>
        static HttpWebResponse BuildRequest(
            string url,
            IDictionary<string, string> headers,
            object requestBody,
            string method)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            if (headers != null)
            {
                foreach (var entry in headers)
                {
                    request.Headers.Add(entry.Key, entry.Value);
                }
            }

            request.Method = method;
            // A body is sent only when one is given. It is serialized to JSON and encoded as UTF-8
            // without a byte order mark, and ContentLength is set to the byte count before the
            // stream is written, so multi-byte characters are counted correctly.
            if (requestBody != null)
            {
                request.ContentType = "application/json";
                string json = JsonUtil.ToJson(requestBody);
                byte[] byteArray = new UTF8Encoding().GetBytes(json);
                request.ContentLength = byteArray.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(
                        byteArray,
                        0,
                        byteArray.Length);
                }
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();

                // Only 200 and 201 count as success, so a status such as 202 or 204 that arrives
                // here is also raised as an HttpException.
                if (response.StatusCode != HttpStatusCode.OK
                    && response.StatusCode != HttpStatusCode.Created)
                {
                    throw new HttpException(response.StatusCode,
                        response.StatusDescription,
                        ReadContent(response.GetResponseStream()));
                }

                return response;
            }
            catch (WebException webException)
            {
                // HttpWebRequest reports error statuses by throwing WebException, so the status is
                // checked again here. When there is no response at all, as on a timeout or
                // connection failure, the original exception propagates unchanged.
                HttpWebResponse response = (HttpWebResponse) webException.Response;
                if (response == null)
                {
                    throw;
                }

                if (response.StatusCode == HttpStatusCode.OK
                    || response.StatusCode == HttpStatusCode.Created)
                {
                    return response;
                }

                // The error response is disposed once its body has been read into the
                // HttpException.
                using (response)
                {
                    throw new HttpException(response.StatusCode,
                        response.StatusDescription,
                        ReadContent(response.GetResponseStream()));
                }
            }
        }

        /// <summary>
        /// Deserializes the whole body as JSON into T, and disposes the response even if parsing
        /// throws.
        /// </summary>
        static T ReadContent<T>(HttpWebResponse response)
        {
            using (response)
            {
                return JsonUtil.FromJson<T>(ReadContent(response.GetResponseStream()));
            }
        }

        static SignedBizContent ReadSignedBizContent(HttpWebResponse response)
        {
            // The header is read before the using block disposes the response; it is null if the
            // server sent no such header.
            string signature = response.Headers["x-aob-signature"];
            using (response)
            {
                BizContent bizContent = JsonUtil.FromJson<BizContent>(ReadContent(response.GetResponseStream()));
                return new SignedBizContent {BizContent = bizContent, Signature = signature};
            }
        }

        static string BuildGetUrl(string url, IDictionary<string, string> requestParams)
        {
            if (requestParams == null)
            {
                return url;
            }

            if (!url.EndsWith("?"))
            {
                url += "?";
            }

            int i = 0;
            foreach (var entry in requestParams)
            {
                url = url + entry.Key + "=" + entry.Value;
                ++i;
                // The counter keeps a '&' off the last pair.
                if (i < requestParams.Count)
                {
                    url += "&";
                }
            }

            return url;
        }

        /// <summary>
        /// Reads the whole stream as text; StreamReader defaults to UTF-8 unless a byte order mark
        /// says otherwise.
        /// </summary>
        static string ReadContent(Stream stream)
        {
            var streamReader = new StreamReader(stream);
            return streamReader.ReadToEnd();
        }
    }
}
