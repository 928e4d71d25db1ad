/*
 * Reads the token signing secret, issuer and audience from appSettings on each access; a key that
 * is absent gives null.
 */
using System.Configuration;

namespace SharedKernel.Global_Net
{
    public class TokenData
    {
        public static string secret
        {
            get { return ConfigurationManager.AppSettings["TokenSecret"]; }
        }

        public static string issuer
        {
            get { return ConfigurationManager.AppSettings["TokenIssuer"]; }
        }

        public static string audience
        {
            get { return ConfigurationManager.AppSettings["TokenAudience"]; }
        }
    }
}
