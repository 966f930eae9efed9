using System.Net;

namespace IXVEVO.SupportFramework.Common
{
    /// <summary>
    /// Turns on the TLS versions that the web API calls need.
    /// </summary>
    public static class SslProtocolUtil
    {
        /// <summary>
        /// Adds TLS 1.2 and TLS 1.1 to the protocols already allowed.
        /// </summary>
        public static void SetSecurityProtocol()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolTypeExtensions.Tls12 | SecurityProtocolTypeExtensions.Tls11;
        }
    }
}
