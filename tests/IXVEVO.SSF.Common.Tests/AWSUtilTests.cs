using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class AWSUtilTests
    {
        private static string FreeLoopbackPrefix()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        private static string Call(string prefix, ref string resultCode)
        {
            // It starts at -1, so the range check proves the call set it.
            int timeCost = -1;
            string answer = AWSUtil.CallWebAPI("{\"os\":\"WIN10_64\"}", prefix.TrimEnd('/'), "updates", "cache info", ref timeCost, ref resultCode);
            Assert.InRange(timeCost, 0, 30);
            return answer;
        }

        [Fact]
        public void SignedCallReachesTheApiAndComesBack()
        {
            string prefix = FreeLoopbackPrefix();
            using (SudfApi.Program.Start(prefix))
            {
                string resultCode = null;
                string answer = Call(prefix, ref resultCode);

                Assert.Equal("0", resultCode);
                // The cacheId is the x-api-cacheId header sent for the key "cache info", not that
                // text itself.
                Assert.Equal("{\"api\":\"updates\",\"cacheId\":\"31D8C6F27F86FDFEEF38D174E7686D659153E4A02378E5158BA3759B5AA1A165\",\"request\":{\"os\":\"WIN10_64\"}}", answer);
            }
        }

        [Fact]
        public void RefusedOrUnreachableCallGivesEmptyAndWebExceptionStatus()
        {
            string prefix = FreeLoopbackPrefix();
            string resultCode = null;
            Assert.Equal("", Call(prefix, ref resultCode));
            // WebExceptionStatus.ConnectFailure is 2, and ProtocolError (the 403 below) is 7.
            Assert.Equal("W_2", resultCode);

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // This handler answers a single request only.
                Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.StatusCode = 403;
                    context.Response.Close();
                });
                Assert.Equal("", Call(prefix, ref resultCode));
                Assert.Equal("W_7", resultCode);
            }
        }
    }
}
