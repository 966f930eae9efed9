using System.Runtime.Serialization;
using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class JsonHelperTests
    {
        [DataContract]
        public class Device
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public int[] Ports { get; set; }
        }

        [Fact]
        public void RoundTrip()
        {
            var json = JsonHelper.JsonSerializer(new Device { Name = "Printer \"A\"", Ports = new[] { 1, 2 } });
            var device = JsonHelper.JsonDeserialize<Device>(json);

            // Members appear in declaration order with no spaces, and inner quotes are escaped as
            // \".
            Assert.Equal("{\"Name\":\"Printer \\\"A\\\"\",\"Ports\":[1,2]}", json);
            Assert.Equal("Printer \"A\"", device.Name);
            Assert.Equal(new[] { 1, 2 }, device.Ports);
        }
    }
}
