/*
 * Adds nothing to BaseApiClient: the constructor forwards its six arguments unchanged, so requests
 * behave exactly as the base class's methods.
 */
namespace ZalsaRio
{
    using common;
    using common.util;

    public class OpenApiClient : BaseApiClient
    {
        public OpenApiClient(string baseUrl, string signKey, string verifySignKey, string encryptKey,
                             string encryptIV, string appId) : base(baseUrl, signKey, verifySignKey, encryptKey,
                                                                    encryptIV, appId)
        {
        }
    }
}
