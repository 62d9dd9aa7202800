/*
 * Declares the contract for turning gateway replies into typed responses. IAopParser<T> parses a
 * body in a given charset, yields a SignItem from a request and its response body, and encrypts
 * request content. IAopReader reads fields from a parsed reply.
 */
using Aop.Api.Request;
using Aop.Api.Response;
using Aop.Api.Util;
using System;
using Aop.Api.Domain;
using System.Collections;
using Newtonsoft.Json;
using System.Web;
using Newtonsoft.Json.Linq;
namespace Aop.Api.Parser
{
    /// <summary>
    /// Conversion callback passed into the reader to build a nested object or a list item of the
    /// given type.
    /// </summary>
    public delegate object DAopConvert(IAopReader reader, Type type);
    public interface IAopParser<T> where T : AopResponse
    {
        T Parse(string body, string charset);
        SignItem GetSignItem(IAopRequest<T> request, string responseBody);
        string EncryptSourceData(IAopRequest<T> request, string body, string encryptType, string encryptKey, string charset);
    }

    public interface IAopReader
    {
        bool HasReturnField(object name);
        object GetPrimitiveObject(object name);
        object GetReferenceObject(object name, Type type, DAopConvert convert);
        IList GetListObjects(string listName, string itemName, Type type, DAopConvert convert);
    }
}
