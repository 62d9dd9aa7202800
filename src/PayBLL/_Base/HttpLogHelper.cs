/*
 * Wraps each outgoing HTTP call with logging, timing and JSON deserialization. The dictionary
 * overload forwards to the generic one, which logs URL, headers and serialized body through
 * Submit.Log, sends the request through the matching HttpHelper Get or Post overload, logs the raw
 * response with elapsed milliseconds and deserializes it into T. Failures are logged to Submit.Log
 * and WeixinPayApiV3.Log.Error2 and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Common;
using Common.Enums;
using NORVADEX.Pay.EvroLin.NoPay;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Newtonsoft.Json;

namespace PayBLL._Base
{
    public static class HttpLogHelper
    {
        public static T ExecuteRequest<T>(string logTag, string operationName, string out_trade_no,
            string url,
            Dictionary<string, object> requestData = null,
            Dictionary<string, string> headers = null,
            string _token = null,
            HttpMethodEnums method = HttpMethodEnums.POST,
            ContentType contentType = ContentType.Json)
        {
            // Fixes J to Dictionary<string, object>, so callers with plain key-value bodies need
            // not name the body type.
            return ExecuteRequest<Dictionary<string, object>, T>(logTag, operationName, out_trade_no, url, requestData, headers, _token, method, contentType);
        }

        public static T ExecuteRequest<J, T>(string logTag, string operationName, string out_trade_no,
            string url,
            J requestData = default(J),
            Dictionary<string, string> headers = null,
            string _token = null,
            HttpMethodEnums method = HttpMethodEnums.POST,
            ContentType contentType = ContentType.Json)
        {
            // Started before logging so the reported milliseconds include serialization and
            // logging, and stopped on every exit path.
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // 记录请求日志
                string requestDataJson = requestData != null ? JsonConvert.SerializeObject(requestData) : "null";
                string headersJson = headers != null ? JsonConvert.SerializeObject(headers) : "null";
                Submit.Log(logTag, out_trade_no + "======" + operationName + "-请求报文：URL=" + url + ", Headers=" + headersJson + ", Data=" + requestDataJson);

                // 执行请求
                string response;
                // J is only known at run time here, so type tests send dictionaries to the
                // matching HttpHelper.Get overloads and anything else to the generic one.
                if (method == HttpMethodEnums.GET)
                {
                    if (requestData is Dictionary<string, object> objDict)
                    {
                        response = HttpHelper.Get(url, objDict, _token, headers);
                    }
                    else if (requestData is Dictionary<string, string> strDict)
                    {
                        response = HttpHelper.Get<Dictionary<string, string>>(url, strDict, _token, headers);
                    }
                    else
                    {
                        response = HttpHelper.Get(url, requestData, _token, headers);
                    }
                }
                else
                {
                    // 根据 requestData 类型构建正确的参数字典
                    if (requestData != null && requestData is Dictionary<string, object> jsonDict)
                    {
                        // 如果已经是 Dictionary<string, object>，直接作为 requestData 参数
                        response = HttpHelper.Post(url, jsonDict, contentType, _token, headers);
                    }
                    else if (requestData != null && requestData.GetType().IsGenericType &&
                             requestData.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // 如果是 List 类型，使用特殊的 __list__ 键标记
                        var requestDict = new Dictionary<string, object> { { "__list__", requestData } };
                        response = HttpHelper.Post(url, requestDict, contentType, _token, headers);
                    }
                    else
                    {
                        // Every other body, including null, goes to the generic Post overload as
                        // is.
                        response = HttpHelper.Post(url, requestData, contentType, _token, headers);
                    }
                }

                stopwatch.Stop();

                // 记录响应日志
                Submit.Log(logTag, string.Format("{0}======{1}-返回报文：{2}，耗时：{3}ms", out_trade_no, operationName, response, stopwatch.ElapsedMilliseconds));

                // Deserialization runs after the response is logged, so a body that does not parse
                // into T is still on record before the JSON exception reaches the general handler
                // below.
                return JsonConvert.DeserializeObject<T>(response);
            }
            catch (WebException webEx)
            {
                // This handler must stay before the general one because WebException derives from
                // Exception; it exists so the body of an HTTP error reply can be read and kept.
                stopwatch.Stop();
                string errorResponse = string.Empty;
                // Response is null when no reply arrived at all, leaving errorResponse empty.
                if (webEx.Response != null)
                {
                    using (Stream stream = webEx.Response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        errorResponse = reader.ReadToEnd();
                    }
                }

                // 在异常中保存响应内容
                webEx.Data["ResponseBody"] = errorResponse;

                Submit.Log(logTag, string.Format("{0}======{1}-异常报文：{2},网络异常：Status={3}，Response={4}，耗时：{5}ms",
                    out_trade_no, operationName, webEx.Message, webEx.Status, errorResponse, stopwatch.ElapsedMilliseconds));
                // The second log goes to a separate error log and carries only status, message and
                // time, not the response body.
                WeixinPayApiV3.Log.Error2(logTag, string.Format("{0}======{1}网络异常：Status={2}, Message={3}，耗时：{4}ms",
                    out_trade_no, operationName, webEx.Status, webEx.Message, stopwatch.ElapsedMilliseconds));
                throw; // 重新抛出原有异常
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                Submit.Log(logTag, string.Format("{0}======{1}-普通异常：{2}，耗时：{3}ms",
                    out_trade_no, operationName, ex.Message, stopwatch.ElapsedMilliseconds));
                // The full exception is serialized to JSON only in the error log; Submit.Log above
                // gets just the message.
                WeixinPayApiV3.Log.Error2(logTag, string.Format("{0}======{1}异常：{2}，耗时：{3}ms\n完整异常\n{4}",
                    out_trade_no, operationName, ex.Message, stopwatch.ElapsedMilliseconds,JsonConvert.SerializeObject(ex)));
                throw; // 重新抛出原有异常
            }
        }
    }
}
