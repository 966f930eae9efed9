// Stand-in for the update web API, a cloud server that can't be had here. It checks the headers
// that AWSUtil.CallWebAPI signs and sends, and answers with what it received.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace SudfApi
{
    public static class Program
    {
        /// <summary>
        /// Usage: mono SudfApi.exe http://127.0.0.1:8085/
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Stand-in update web API listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on the prefix and answers each request on a background thread, until
        /// the listener is closed.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status;
            string answer;
            if (request.HttpMethod != "POST")
            {
                status = 405;
                answer = Message("Only POST is allowed.");
            }
            else
            {
                var received = new MemoryStream();
                request.InputStream.CopyTo(received);
                byte[] bodyBytes = received.ToArray();
                string body = Encoding.UTF8.GetString(bodyBytes);
                string failed = Check(request, bodyBytes);
                status = failed == null ? 200 : 403;
                answer = failed != null ? Message(failed) : string.Format("{{\"api\":{0},\"cacheId\":{1},\"request\":{2}}}",
                    HttpUtility.JavaScriptStringEncode(request.Url.AbsolutePath.TrimStart('/'), true),
                    HttpUtility.JavaScriptStringEncode(request.Headers["x-api-cacheId"], true), body);
            }
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.AbsolutePath, status);

            byte[] data = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Returns what the request lacks, or null when it holds all that a signed call carries.
        /// </summary>
        private static string Check(HttpListenerRequest request, byte[] body)
        {
            string contentHash;
            using (SHA256 sha256 = SHA256.Create())
            {
                contentHash = BitConverter.ToString(sha256.ComputeHash(body)).Replace("-", string.Empty).ToLowerInvariant();
            }
            if (request.Headers["x-amz-content-sha256"] != contentHash)
            {
                return "x-amz-content-sha256 is not the SHA-256 of the body.";
            }
            string authorization = request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("AWS4-HMAC-SHA256 Credential=", StringComparison.Ordinal))
            {
                return "Authorization is not an AWS4-HMAC-SHA256 signature.";
            }
            foreach (string header in new[] { "X-Amz-date", "x-api-cacheId" })
            {
                if (string.IsNullOrEmpty(request.Headers[header]))
                {
                    return header + " is missing.";
                }
            }
            return null;
        }

        private static string Message(string text)
        {
            return "{\"message\":" + HttpUtility.JavaScriptStringEncode(text, true) + "}";
        }
    }
}
