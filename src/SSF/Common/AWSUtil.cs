using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SUDFClient.ScanParams;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// This static class provides the utility used for calling the AWS API.
    /// </summary>
    public static class AWSUtil
    {
        // The REGION_NAME and SERVICE_NAME are the values used for creating an Authentication Signature.
        private const string RegionName = "us-west-2";
        /// <summary>
        /// Region and service name feed both the credential scope and the signing-key chain in
        /// Sign, so changing one changes every signature.
        /// </summary>
        private const string ServiceName = "apigateway";

        // The ContentType and Algorithm are also used for creating an Authentication Signature.
        private const string ContentType = "application/json";
        private const string Algorithm = "AWS4-HMAC-SHA256";

        // The SignedHeaders is the header sent in the request when call AWS API.
        private const string SignedHeaders = "content-type;host;x-amz-date;x-api-key";

        // Current request's contentLength.
        private static string ContentLength;

        // Registry value name of the API key.
        private static string ApiKeyRegName;

        // the time out setting in millisecond for webrequest
        private static int Timeout
        {
            // 30000 ms is used for both the connect/response timeout and the read/write timeout of
            // each request.
            get
            {
                return 30000;
            }
        }

        // <summary>
        // Constructor for static class AWSUtil.
        // </summary>
        static AWSUtil()
        {
            // Any failure while setting protocols or the cache policy is swallowed, so the class
            // still loads and requests go out with the platform defaults.
            ApiKeyRegName = "ApiKeySUDF";
            try
            {
                SslProtocolUtil.SetSecurityProtocol();
                // NoCacheNoStore makes every POST reach the network instead of being answered from
                // a local cache.
                HttpWebRequest.DefaultCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            }
            catch
            {
            }
        }

        // The _errorList is used to store the exceptions of SUDF service.
        private static List<string> _errorList;

        /// <summary>
        /// ErrorList is a list used for logging the exceptions occurred when calling the AWS. 
        /// </summary>
        public static List<string> ErrorList
        {
            get
            {
                // Created on first read; assigning null through the setter just makes the next
                // read start a fresh list.
                if (_errorList == null)
                {
                    _errorList = new List<string>();
                }

                return _errorList;
            }
            set
            {
                _errorList = value;
            }
        }

        /// <summary>
        /// OS is the first operating system parameter of the scan parameters.
        /// </summary>
        public static string OS
        {
            get
            {
                // FirstOrDefault yields null when the creator returns no parameters.
                return new OSParamsCreator().Create().FirstOrDefault();
            }
        }

        /// <summary>
        /// GetIEProxyForCurrentUser is the method get proxy for HPSF.
        /// </summary>
        /// <returns>The proxy string of proxy server.</returns>
        public static string GetIEProxyForCurrentUser()
        {
            var proxyString = string.Empty;
            try
            {
                //get the process of HPSA to get the current logon user dis
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]Start get proxy.");
                }
                // The proxy is read from the registry hive of the user who owns the host process.
                // Processes are tried in the order HPSF, WWAHost, backgroundTaskHost, and only the
                // first match is used.
                Process[] hpSA = Process.GetProcessesByName("HPSF");
                //If HPSA's process does not exist, try the other host processes.
                if(hpSA.Length == 0)
                {
                    hpSA = Process.GetProcessesByName("WWAHost");
                }
                if (hpSA.Length == 0)
                {
                    hpSA = Process.GetProcessesByName("backgroundTaskHost");
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]After get processes.");
                }
                if (hpSA.Length > 0)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Info]HPSA process exist.");
                    }
                    // The SID names the user's subkey under HKEY_USERS; an empty SID leaves the
                    // proxy empty.
                    string displaySid = ProcessAPI.GetSidFromPid(hpSA[0].Id);
                    if (!string.IsNullOrEmpty(displaySid))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("[Info]HPSA process dis=" + displaySid);
                        }
                        // define the registry path of the user's Internet settings
                        string regKeyPath = displaySid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
                        using (RegistryKey reg = Registry.Users.OpenSubKey(regKeyPath))
                        {
                            if (reg != null)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("[Info]Internet Settings is not null.");
                                }
                                //check the proxy enable string
                                var proxyEnable = reg.GetValue("ProxyEnable", "0").ToString();
                                // ProxyServer is read only when ProxyEnable is exactly "1";
                                // otherwise the empty string makes the caller fall back to the
                                // default proxy.
                                if (proxyEnable == "1")
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("[Info]proxyEnable=1.");
                                    }
                                    proxyString = reg.GetValue("ProxyServer", "").ToString();
                                    //check the proxy
                                    try
                                    {
                                        // A per-protocol list such as
                                        // "http=proxy:8080;https=proxy:8443;" is reduced to
                                        // "proxy:8080". A plain "host:port" value has no match and
                                        // is kept as it is.
                                        Match m = Regex.Match(proxyString, "http=.+?;");
                                        if (m.Success)
                                        {
                                            proxyString = m.Value.Replace("http=", "").Replace(";", "");
                                        }
                                    }
                                    catch { }
                                }
                                reg.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves whatever proxyString held at that point and is recorded in
                // ErrorList.
                ErrorList.Add(ex.Message);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]Exception in GetIEProxyForCurrentUser: " + ex.Message);
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Info]proxyString= " + proxyString);
            }


            return proxyString;
        }

        /// <summary>
        /// CallWebAPI is the method used for calling the AWS api.
        /// </summary>
        /// <param name="requestData">The request data sent to the AWS API.</param>
        /// <returns>Returns the response of the AWS API.</returns>
        public static string CallWebAPI(string requestData, string webHost, string apiName, string cacheInfo, ref int timeCost, ref string resultCode)
        {
            // WebPost handles its own exceptions and returns an empty string on failure, so null
            // here means an exception escaped WebPost itself.
            try
            {
                return WebPost(requestData, webHost, apiName, cacheInfo, ref timeCost, ref resultCode);
            }
            catch (WebException ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]Exception in CallWebAPI: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorList.Add(ex.Message);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]Exception in CallWebAPI: " + ex.Message);
                }
            }
            
            return null;
        }

        /// <summary>
        /// WebPost is the method used for calling the AWS API with the SigV4 preferred account.
        /// </summary>
        /// <param name="requestData">The request data sent to the AWS API.</param>
        /// <returns>The response of the AWS.</returns>
        private static string WebPost(string requestData, string webHost, string apiName, string cacheInfo, ref int timeCost, ref string resultCode)
        {
            HttpWebResponse currentWebResponse = null;
            Stream currentResponseStream = null;
            ServerCertificateValidationScope validationScope = null;

            // Local time is used only to measure elapsed seconds for timeCost.
            DateTime start = DateTime.Now;

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]In WebPost, the request data=" + requestData);
                }                
                // This is the character count of the string. It is kept in a static field that
                // Sign reads, so concurrent calls share it.
                ContentLength = requestData.Length.ToString();
                string url = webHost + "/" + apiName;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]In WebPost, the request URL=" + url);
                }
                // The payload hash is taken from the same string that is sent as the body, so
                // x-amz-content-sha256 and the signature describe the same content.
                var hashedRequestPayload = CreateRequestPayload(requestData);
                var authString = Sign(hashedRequestPayload, "POST", apiName, string.Empty, webHost);
                var webRequest = WebRequest.Create(url) as HttpWebRequest;
                
                webRequest.KeepAlive = false;
                 // The proxy is looked up on every call, so registry changes take effect without a
                 // restart. Passing true bypasses the proxy for local addresses.
                 string proxy = GetIEProxyForCurrentUser();
                 if (!string.IsNullOrEmpty(proxy))
                 {
                    webRequest.Proxy = new WebProxy(proxy, true);
                }
                 else
                 {
                     webRequest.Proxy = WebRequest.DefaultWebProxy;
                 }
                
                webRequest.Method = "POST";
                webRequest.ReadWriteTimeout = Timeout;
                webRequest.Timeout = Timeout;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]Timeout is set to: " + Timeout);
                }
                webRequest.ContentType = "application/json; charset=utf-8";
                webRequest.KeepAlive = false;

                //To avoid cache for each scan, we add the X-Amz-date in the header, so AWS will treat it as different request for every call.                
                var datetimeNow = DateTime.UtcNow.ToString("yyyyMMddTHHmmss") + "Z";
                webRequest.Headers.Add("X-Amz-date", datetimeNow);

                //To decrypt API key  
                var api_key = Resource.ResourceManager.GetString("Key_V4");
                var cipherAPIKey = Resource.ResourceManager.GetString("Token_V4");
                var IV = Resource.ResourceManager.GetString("IV");
                // Decryption failure yields an empty string, and the header is still added with
                // that value.
                var api_key_decrypt = AesDecryptString(cipherAPIKey, api_key, IV);
                webRequest.Headers.Add("x-api-key", api_key_decrypt);

                //The authorization includes the singature string which content cannot be changed.
                webRequest.Headers.Add("Authorization", authString);
                webRequest.Headers.Add("x-amz-content-sha256", hashedRequestPayload);

                // Create a cacheId by the cacheInfo string for identifying the AWS function's pipline.
                string cacheId = Guid.NewGuid().ToString();
                if (!string.IsNullOrEmpty(cacheInfo))
                {
                    cacheId = CreateSHA256(cacheInfo);
                }
                webRequest.Headers.Add("x-api-cacheId", cacheId);

                // Create the byte stream of the jsonString
                var data = Encoding.UTF8.GetBytes(requestData);
                // ContentLength is the UTF-8 byte count, which matches exactly what is written to
                // the request stream.
                webRequest.ContentLength = data.Length;

                StreamReader currentResponseStreamReader = null;

                // The scope is created before the connection opens so that certificate validation
                // results are recorded in validationScope. It is disposed in finally.
                validationScope = new ServerCertificateValidationScope(webRequest, false);
                Stream writeStream = webRequest.GetRequestStream();
                writeStream.Write(data, 0, data.Length);
                writeStream.Close();

                // Non-success HTTP statuses throw a WebException here and are handled below.
                currentWebResponse = (HttpWebResponse)webRequest.GetResponse();              

                if (DebugLog.IsDebug && currentWebResponse == null)
                {
                    DebugLog.LogDebugMessage("[Info]In WebPost, the response of webrequest is null");
                }

                currentResponseStream = currentWebResponse.GetResponseStream();
                if (DebugLog.IsDebug && currentResponseStream == null)
                {
                    DebugLog.LogDebugMessage("[Info]In WebPost, the response's stream is null");
                }

                currentResponseStreamReader = new StreamReader(currentResponseStream);
                if (DebugLog.IsDebug && currentResponseStreamReader == null)
                {
                    DebugLog.LogDebugMessage("[Info]In WebPost, the streamreader is null");
                }

                var responseStr = currentResponseStreamReader.ReadToEnd();

                if (DebugLog.IsDebug && string.IsNullOrEmpty(responseStr))
                {
                    DebugLog.LogDebugMessage("[Info]In WebPost, the response of webrequest is empty");
                }

                // "0" is the success code; the catch blocks below set every other code.
                resultCode = "0";

                return responseStr;
            }
            catch (WebException wex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]In WebPost " + wex.Status);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]In WebPost " + wex.ToString());
                }   
                // A WebException is first coded as "W_" plus the numeric status, or "5" on
                // timeout. Any certificate error recorded by validationScope then overrides that code with
                // "X_…", "P_…", "3" or "4".
                resultCode = "W_" + ((int)wex.Status).ToString();
                if (wex.Status == WebExceptionStatus.Timeout)
                {
                    resultCode = "5";
                }

                if (validationScope.ErrorType == (int)CertificateValidationErrorType.X509ChainStatusFlags)
                {
                    resultCode = "X_" + validationScope.X509ChainStatusFlagsError.ToString();
                }
                else if (validationScope.ErrorType == (int)CertificateValidationErrorType.SslPolicyErrors)
                {
                    resultCode = "P_" + validationScope.PolicyError.ToString();
                }
                else if (validationScope.ErrorType == (int)CertificateValidationErrorType.TargetCertificateHashInvalid)
                {
                    resultCode = "3";
                }
                else if (validationScope.ErrorType == (int)CertificateValidationErrorType.TargetCertificateNotSigned)
                {
                    resultCode = "4";
                }
            }
            catch (Exception ex)
            {
                ErrorList.Add(ex.Message);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]In WebPost " + ex.Message);
                }
                // "2" marks any non-web failure, including errors raised while building the
                // request.
                resultCode = "2";
            }
            finally
            {
                if (validationScope != null)
                {
                    validationScope.Dispose();
                }
                // Elapsed time is rounded up to whole seconds; for example, 1.2 s becomes 2.
                timeCost = (int)Math.Ceiling((DateTime.Now - start).TotalSeconds);
                if (currentResponseStream != null)
                {
                    currentResponseStream.Close();
                }
                if (currentWebResponse != null)
                {
                    currentWebResponse.Close();
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]WebPost finished.");
                }
            }
            // Reached only after a catch block; resultCode tells the caller why the result is
            // empty.
            return string.Empty;
        }

        /// <summary>
        /// AESdecrypt is the method decode the API key in this dll
        /// </summary>
        /// <param name="encryptedString"> the API key encrypted in this dll</param>
        /// <param name="key"> The string the AES key is derived from.</param>
        /// <param name="IV"> The string the AES IV is derived from.</param>
        /// <returns></returns>
        internal static string AesDecryptString(string encryptedString, string key, string IV)
        {
            string decryptedString = "";
            try
            {
                // Key and IV are both SHA-256 hashes of the given strings. The 32-byte hash gives
                // an AES-256 key, and the IV is cut to its first 16 bytes to match the AES block
                // size.
                byte[] encryptedBytes = Convert.FromBase64String(encryptedString);
                byte[] aesKey = GetSHA256Hash(key);
                byte[] aesIV = GetSHA256Hash(IV);
                Array.Resize(ref aesIV, 16);

                using (var aes = new AesManaged())
                {
                    var decryptor = aes.CreateDecryptor(aesKey, aesIV);
                    using (MemoryStream memoryStream = new MemoryStream(encryptedBytes))
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    using (StreamReader streamReader = new StreamReader(cryptoStream))
                    {
                        decryptedString = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in AesDecryptString method:" + ex.Message);
                }
            }

            // Returns an empty string on any failure, including bad Base64 input or wrong padding.
            return decryptedString;
        }
        /// <summary>
        /// Gets a SHA256 hash of the content provided
        /// </summary>
        /// <param name="plainString">value to hash</param>
        /// <returns></returns>
        static byte[] GetSHA256Hash(string plainString)
        {
            try
            {
                using (var sha256Hash = SHA256.Create())
                {
                    return sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(plainString));
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetSHA256Hash method:" + ex.Message);
                }
                // The fallback keeps the 32-byte length so callers that resize or use the result
                // as a key do not fail on length.
                return new byte[32];
            }
        }

        private static string CreateRequestPayload(string jsonString)
        {
            // Lowercase hex of the SHA-256 of the UTF-8 payload, always 64 characters.
            return HexEncode(Hash(ToBytes(jsonString)));
        }

        /// <summary>
        /// Sign is the method used for creating the authorization header of the AWS api request.
        /// </summary>
        /// <param name="hashedRequestPayload">The hex encoded hash of the request payload.</param>
        /// <param name="requestMethod">The HTTP method, such as GET, when making the request.</param>
        /// <param name="apiName">The URI-encoded version of the absolute path component of the URI.</param>
        /// <param name="canonicalQueryString">The canonical query string.</param>
        /// <returns>The authorization header.</returns>
        private static string Sign(string hashedRequestPayload, string requestMethod, string apiName, string canonicalQueryString, string host)
        {
            try
            {
                DateTime dt = DateTime.UtcNow;
                string accessKey = string.Empty;
                string dateStamp = dt.ToString("yyyyMMdd");
                string datetimeNow = dt.ToString("yyyyMMddTHHmmss") + "Z";
                string scope = $"{dateStamp}/{RegionName}/{ServiceName}/aws4_request";

            
                var token = string.Empty;
                
                if (string.IsNullOrEmpty(token))
                {
                    token = "<API_KEY>";
                   
                }

                // SortedDictionary orders the entries by header name, which gives the alphabetical
                // order the canonical header block needs.
                var canonicalRequest = new SortedDictionary<string, string>
                {
                    {"content-length", ContentLength},
                    {"content-type", ContentType},
                    {"host", host},
                    {"x-amz-date", datetimeNow},
                    {"x-api-key", token }
                    
                };

                // Create the canonical headers
                var canonicalHeaders = string.Join("\n", canonicalRequest.Select(x => x.Key.ToLowerInvariant() + ":" + x.Value.Trim()).ToArray()) + "\n";


                // Compute the hash of the canonical request
                var canonicalRequestHashEncoded = HexEncode(Hash(ToBytes(requestMethod + "\n" + apiName + "\n" + canonicalQueryString + "\n" + canonicalHeaders + "\n" +
                                            SignedHeaders + "\n" + hashedRequestPayload)));

                // Create the string to sign
                var stringToSign = Algorithm + "\n" + datetimeNow + "\n" + scope + "\n" +
                                    canonicalRequestHashEncoded;

                // Create the signing key
                byte[] signingKey = GetSignatureKey(accessKey, dateStamp, RegionName, ServiceName);

                // Calculate the signature 
                var signature = HexEncode(HmacSha256(stringToSign, signingKey));

                // Create the authorization header
                var authorizationHeader = string.Format("{0} Credential=/{1}/{2}/{3}/aws4_request, SignedHeaders={4}, Signature={5}",
                    Algorithm, dateStamp, RegionName, ServiceName, SignedHeaders, signature);
                return authorizationHeader;
            }
            catch (Exception ex)
            {
                ErrorList.Add(ex.Message);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Sign method of WebPost in AWSUtil.cs: " + ex.Message);
                }
                // A null result is passed on to the Authorization header.
                return null;
            }
        }

        private static byte[] GetSignatureKey(string key, string dateStamp, string regionName, string serviceName)
        {
            var kdate = HmacSha256(dateStamp, ToBytes("AWS4" + key));
            var kregion = HmacSha256(regionName, kdate);
            var kservice = HmacSha256(serviceName, kregion);
            return HmacSha256("aws4_request", kservice);
        }

        private static byte[] ToBytes(string str)
        {
            return Encoding.UTF8.GetBytes(str.ToCharArray());
        }

        private static string HexEncode(byte[] bytes)
        {
            // Example: bytes {0xAB, 0x01} become "ab01".
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static byte[] Hash(byte[] bytes)
        {
            // Returns a 32-byte digest.
            return SHA256.Create().ComputeHash(bytes);
        }

        private static byte[] HmacSha256(String data, byte[] key)
        {
            return new HMACSHA256(key).ComputeHash(ToBytes(data));
        }

        private static string CreateSHA256(string input)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ASCII encoding turns every non-ASCII character into '?', so inputs that differ
                // only in such characters produce the same id. The output is uppercase hex, unlike
                // HexEncode.
                byte[] bytes = sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(input));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("X2"));
                }
                return builder.ToString();
            }
        }
    }
}
