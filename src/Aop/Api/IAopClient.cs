/*
 * Declares the typed client contract: each call takes an IAopRequest<T> and returns that request's
 * AopResponse subtype. Overloads add a session, an app auth token or a request method.
 */
using Aop.Api.Domain;
using Aop.Api.Request;
using Aop.Api.Response;
namespace Aop.Api
{
    public interface IAopClient
    {
        T Execute<T>(IAopRequest<T> request) where T : AopResponse;
        T Execute<T>(IAopRequest<T> request, string session) where T : AopResponse;
        T Execute<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse;
        T pageExecute<T>(IAopRequest<T> request) where T : AopResponse;
        T pageExecute<T>(IAopRequest<T> request, string session, string reqMethod) where T : AopResponse;
        T SdkExecute<T>(IAopRequest<T> request) where T : AopResponse;
    }
}
